/*
 * Builds the list of groups for the inventory view from the caption chosen in a combo box. The
 * command takes the selected item, or null, and stores its caption in TypeGroupe. The "Tous"
 * caption turns grouping off. Any other caption loads id/label pairs from one of five tables on
 * mycontext into ProduitGroupe and makes the first pair SelectedGroupe. IsGroup and explicit
 * change notifications tell bound views which state applies, and any exception is shown in a
 * message box instead of propagating.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    public partial class inventaireViewModel : SingleObjectViewModel<inventaire, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// The DevExpress attribute exposes this method as a bindable command, with obj being the
        /// combo box's selected item.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void RemplirGroupe(object obj)
        {
            try
            {
                // No selection counts as "Tous", which takes the no-grouping branch below.
                if (obj == null)
                {
                    TypeGroupe = "Tous";
                }
                else
                {
                    TypeGroupe = obj.ToString();
                }
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                // This test and the branch tests below compare the stripped caption in TypeGroupe.
                if (obj == null || TypeGroupe == "Tous")
                {
                    IsGroup = false;
                    // Clearing the selection keeps a previous group from lingering once grouping
                    // is off.
                    SelectedGroupe = null;
                }
                else
                {
                    ProduitGroupe = new ObservableCollection<mygroupeproduit>();
                    // Each branch yields a list of a different anonymous type, so val is dynamic
                    // and the loop reads members by name at runtime.
                    dynamic val = null;
                    string text = TypeGroupe;
                    // A caption outside these five leaves val null, so ProduitGroupe stays empty
                    // while IsGroup still becomes true.
                    if (text == "Famille")
                    {
                        // ToList runs the query at once, so iteration below works on loaded rows.
                        val = mycontext.familles.Select(x => new
                        {
                            x.familleid,
                            x.famillelibelle
                        }).ToList();
                    }
                    else if (text == "Sous Famille")
                    {
                        val = mycontext.sousfamilles.Select(x => new
                        {
                            x.sousfamilleid,
                            x.sousfamillelibelle
                        }).ToList();
                    }
                    else if (text == "Categorie")
                    {
                        val = mycontext.categories.Select(x => new
                        {
                            x.categoryid,
                            x.categorylibelle
                        }).ToList();
                    }
                    else if (text == "Type Produit")
                    {
                        val = mycontext.typeproduits.Select(x => new
                        {
                            x.typeproduitid,
                            x.typeproduitlibelle
                        }).ToList();
                    }
                    else if (text == "Fournisseur")
                    {
                        val = mycontext.fournisseurs.Select(x => new
                        {
                            x.fournisseurid,
                            x.nom
                        }).ToList();
                    }
                    if (val != null)
                    {
                        foreach (dynamic item in val)
                        {
                            // These defaults only survive if no branch matches, which cannot
                            // happen because val is filled for the same five captions.
                            int id = 0;
                            string text2 = null;
                            string text3 = TypeGroupe;
                            if (!(text3 == "Famille"))
                            {
                                if (!(text3 == "Sous Famille"))
                                {
                                    if (!(text3 == "Categorie"))
                                    {
                                        if (!(text3 == "Type Produit"))
                                        {
                                            if (text3 == "Fournisseur")
                                            {
                                                id = (int)item.fournisseurid;
                                                text2 = (string)item.nom;
                                            }
                                        }
                                        else
                                        {
                                            id = item.typeproduitid;
                                            text2 = item.typeproduitlibelle;
                                        }
                                    }
                                    else
                                    {
                                        id = item.categoryid;
                                        text2 = item.categorylibelle;
                                    }
                                }
                                else
                                {
                                    id = item.sousfamilleid;
                                    text2 = item.sousfamillelibelle;
                                }
                            }
                            else
                            {
                                id = item.familleid;
                                text2 = item.famillelibelle;
                            }
                            ProduitGroupe.Add(new mygroupeproduit
                            {
                                id = id,
                                libelle = text2
                            });
                            // Runs on every pass, each time picking the same first entry; with no
                            // rows SelectedGroupe keeps its previous value.
                            if (ProduitGroupe.Count > 0)
                            {
                                SelectedGroupe = ProduitGroupe.FirstOrDefault();
                            }
                        }
                    }
                    this.RaisePropertyChanged((inventaireViewModel x) => x.ProduitGroupe);
                    IsGroup = true;
                }
                // Raised on both branches so anything bound to IsGroup refreshes whether grouping
                // was turned on or off.
                this.RaisePropertyChanged((inventaireViewModel x) => x.IsGroup);
            }
            catch (Exception ex)
            {
                // Database or runtime-binding failures end here; values assigned before the
                // failure are kept.
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
