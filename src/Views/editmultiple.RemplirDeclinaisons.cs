/*
 * Builds an editable colour-by-size grid for the current product: one ExpandoObject row per
 * colour, with one column per size id. Each cell takes its value from the product's detail rows in
 * Listedets, or from the site stock, or falls back to 0. The colour, size and variant lookups are
 * loaded from the context only when they are empty, and are then reused on later calls. After the
 * rows are bound to griddynamique, the generated columns are turned into centred spin editors
 * headed by size labels. The colour id and colour code columns are hidden. Any exception ends the
 * method silently.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour editmultiple.xaml
    /// </summary>
    public partial class editmultiple : Window
    {
        public void remplir_declinaisons()
        {
            try
            {
                // A product id of 0 means no product is selected, so the method returns before the
                // grid is rebound and the grid keeps its previous rows.
                if (Myproduitid == 0)
                {
                    return;
                }

                remplir_griddet();
                // lasrrow becomes the first detail row of this product, or null when Listedets has
                // none.
                lasrrow = Listedets.Where(x => x.produitid == Myproduitid).FirstOrDefault();

                if (LookUpcouleurs == null || !LookUpcouleurs.Any())
                {
                    // AsNoTracking loads the lookups as read-only snapshots, so editing them does
                    // not mark entities in mycontext as changed.
                    LookUpcouleurs = new ObservableCollection<couleur>(mycontext.couleurs.AsNoTracking());
                }
                
                if (LookUptailles == null || !LookUptailles.Any())
                {
                    LookUptailles = new ObservableCollection<taille>(mycontext.tailles.AsNoTracking());
                }               
                
                if (LookUpproduit2s == null || !LookUpproduit2s.Any())
                {
                    // This list is filtered by the product id at the time it is loaded and is
                    // cached from then on, which is why the query below filters on Myproduitid
                    // again.
                    LookUpproduit2s = new ObservableCollection<produit2>(mycontext.produit2s.AsNoTracking().Where(x => x.produitid == Myproduitid));
                }

                Mydata = new ObservableCollection<dynamic>();

                //recupérer la liste des id des produit2 dans Listedets 
                var distproduit2id = Listedets.Select(x => x.produit2id).Distinct();

                // When iseditcolor is set, only variants that already appear in Listedets are
                // kept; otherwise every variant of the product is kept.
                var temppro2 = LookUpproduit2s.Where(x => x.produitid == Myproduitid && (iseditcolor ? distproduit2id.Contains(x.produit2id) : true));

                if (temppro2 != null && temppro2.Any())
                {
                    // Sizes and colours are collected in the order of their first appearance by
                    // ordree. For example, variants (size 3, colour 1), (5, 1), (3, 2) give sizes
                    // [3, 5] and colours [1, 2], which sets the column order and the row order.
                    List<int> Mylitaille = new List<int>();
                    List<int> Mylistcouleur = new List<int>();

                    foreach (produit2 p in temppro2.OrderBy(p => p.ordree))
                    {
                        if (!Mylitaille.Contains(p.tailleid))
                        {
                            Mylitaille.Add(p.tailleid);
                        }

                        if (!Mylistcouleur.Contains(p.couleurid))
                        {
                            Mylistcouleur.Add(p.couleurid);
                        }
                    }


                    // ToDictionary throws on a duplicate id; the outer catch then abandons the
                    // whole rebuild.
                    Dictionary<int, string> Mydiccoul = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    Dictionary<int, string> Mydictail = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                    Dictionary<int, string> MydictCode = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurcode);

                    foreach (var uu in Mylistcouleur)
                    {
                        // The keys of each expando become the grid field names. Size cells use the
                        // size id as text, such as "3", which the column setup relies on.
                        IDictionary<string, object> test1 = new ExpandoObject();

                        //ici j'ai ajouté l'ajout de la couleur en premièr                       
                        test1["couleurid"] = uu;
                        if (Mydiccoul.ContainsKey(uu))
                        {
                            test1["couleur"] = Mydiccoul[uu];
                        }
                        else
                        {
                            // A colour id with no lookup entry still gets a row, labelled
                            // "inconnu".
                            test1["couleur"] = "inconnu";
                        }

                        if (MydictCode.ContainsKey(uu))
                        {
                            test1["couleurcode"] = MydictCode[uu];
                        }

                        //ici on parcourt les tailles

                        foreach (var tt in Mylitaille)
                        {
                            //chercher le produit2                         
                            var pp2 = temppro2.Where(x => x.tailleid == tt && x.couleurid == uu).FirstOrDefault();
                            // A size/colour pair with no variant gets 0, so every row has a cell
                            // for every size column.
                            if (pp2 != null)
                            {
                                var K = Listedets.Where(x => x.produit2id == pp2.produit2id).FirstOrDefault();

                                if (K != null)
                                {
                                    // Type 99 shows the real stock. Other types show the discount
                                    // when modeid is non-zero, and the quantity otherwise.
                                    if (Mytypeid == 99)
                                    {
                                        var _myval = K.stockreel;
                                        // K is dynamic, so Convert.ToDecimal normalises the member
                                        // to decimal for the spin editor.
                                        decimal mselect = Convert.ToDecimal(_myval);
                                        test1[tt.ToString()] = mselect;
                                    }
                                    else
                                    {
                                        var _myval = modeid != 0 ? K.remise : K.qte;
                                        decimal mselect = Convert.ToDecimal(_myval);
                                        test1[tt.ToString()] = mselect;
                                    }
                                }
                                else
                                {
                                    //Chercher stock2
                                    if (Mytypeid == 99)
                                    {
                                        // A variant with no detail row falls back to its stock
                                        // record for Mysiteid, using one database query per cell.
                                        var ss = mycontext.stock2s.AsNoTracking().Where(x => x.produit2id == pp2.produit2id && x.siteid==Mysiteid).FirstOrDefault();
                                        if (ss != null)
                                        {
                                            test1[tt.ToString()] = ss.qtestock;
                                        }
                                        else
                                        {
                                            test1[tt.ToString()] = 0m;
                                        }
                                    }
                                    else
                                    {
                                        test1[tt.ToString()] = 0m;
                                    }
                                }
                                
                            }
                            else
                            {
                                test1[tt.ToString()] = 0m;
                            }

                        }


                        // A finished row looks like {couleurid: 1, couleur: label, couleurcode:
                        // code, "3": 2, "5": 0}.
                        Mydata.Add(test1 as ExpandoObject);
                    }                   

                }
                griddynamique.ItemsSource = Mydata;              

                // PopulateColumns generates the columns from the bound rows, so the loop below
                // configures whatever columns were produced.
                griddynamique.PopulateColumns();               

                int idtaille = 0;
                //configurer les colonnes
                foreach (GridColumn c in griddynamique.Columns)
                {
                   
                    // Any field other than the three colour fields is treated as a possible size
                    // column.
                    if (c.FieldName != "couleurid" && c.FieldName != "couleur"  && c.FieldName != "couleurcode")
                    {
                        try
                        {
                            // Size columns are named by the numeric size id, so this conversion
                            // tells size columns apart from any other field. If it throws, that
                            // column keeps the default settings and idtaille keeps the value from the
                            // previous column.
                            idtaille = Convert.ToInt32(c.FieldName);
                            c.Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                            c.MinWidth = 50;
                            c.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                            c.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                            c.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings()
                            {
                                DisplayFormat = "0.###",
                                HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center
                            };
                        }
                        catch (Exception)
                        {

                        }

                        // idtaille is not reset per column, so a column whose name fails to convert can
                        // take the header of the previous size.
                        if (idtaille > 0)
                        {
                            // The header is the size label; if the size id is not in
                            // LookUptailles, the header stays the field name.
                            var myt = LookUptailles.Where(p => p.tailleid.Equals(idtaille)).FirstOrDefault();
                            if (myt != null)
                            {
                                c.Header = myt.taillelibelle;
                            }
                        }
                    }
                    else
                    {
                        // couleurid and couleurcode are hidden. The colour label stays visible as
                        // a row caption that cannot be focused or tabbed into, and it has an empty
                        // header.
                        if (c.FieldName != "couleur")
                        {
                            c.Visible = false;
                       }
                        else
                        {
                            c.AllowFocus = false;
                            c.TabStop = false;                           
                            c.Header = "";
                        }
                       
                    }
                    
                }

                // RefreshData redraws the grid with the new rows and the column settings made
                // above.
                griddynamique.RefreshData();
            }
            catch (Exception)
            {
            }
        }
        public decimal Myremise { get; set; }
        public decimal Myqte { get; set; }
        /// <summary>
        /// The EF context that supplies the colour, size and variant lookups and the per-site stock
        /// records read above.
        /// </summary>
        private departmentContext mycontext { get; set; }
        /// <summary>
        /// Detail rows are dynamic, so produitid, produit2id, stockreel, remise and qte are
        /// resolved only at runtime. A missing member throws, and the outer catch swallows it.
        /// </summary>
        public ObservableCollection<dynamic> Listedets { get; set; }
    }
}
