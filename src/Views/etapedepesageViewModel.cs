/*
 * Shows and edits the production steps stored for one fiche, using only rows with pageimpression 3
 * and typeid 2. The constructor takes the fiche from fichesuiveuseViewModel.Defaultfichesuiveuse
 * and calls remplir_etapes. That method reads the stored steps into MyDetailfabrication. When the
 * fiche has none, it first creates them, either by copying the latest matching fiche or from
 * configfichesuiveuse parameters. It then mirrors each step into itemdet, the collection the grid
 * edits. An edit on an item writes the selected row straight back. Save, Addrow and Deleterow
 * change the database with short-lived contexts and then call remplir_etapes to rebuild both
 * collections.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Localization;
using Galvalia.Model;
using Galvalia.Services;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Galvalia.Views
{
    public class etapedepesageViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on first use by mycontext and kept for the life of the view model; it serves the
        /// reads, while every write opens its own departmentContext.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                {
                    _context = new departmentContext();
                }
                return _context;
            }
        }
        /// <summary>
        /// The fiche being edited; its fichesuiveuseid filters every query and is stamped on every
        /// row this class inserts.
        /// </summary>
        fichesuiveuse Entity;
        Detailetapesfabrications myCurrentItem;
        /// <summary>
        /// Re-entrancy guard: it is set while an edited item is being saved, so property changes
        /// raised during that save do not start a nested save.
        /// </summary>
        bool IsLockedPrix;
        /// <summary>
        /// typelibelle written on rows created by Addrow.
        /// </summary>
        string Mytypelibelle = "ETAPE DE PESAGE";
        public etapedepesageViewModel()
        {
            try
            {
                // Entity must be set before remplir_etapes, because every query filters on its
                // fichesuiveuseid.
                Entity = fichesuiveuseViewModel.Defaultfichesuiveuse.Entity;
                // Subscribing before the first fill means every item added by remplir_etapes gets
                // its PropertyChanged handler attached.
                itemdet.CollectionChanged += _itemdet_CollectionChanged;
                remplir_etapes();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Editable copies of the steps; each item's id holds the etapesfabricationid of the
        /// database row it mirrors.
        /// </summary>
        private ObservableCollection<Detailetapesfabrications> itemdet = new ObservableCollection<Detailetapesfabrications>();

        /// <summary>
        /// Keeps item subscriptions in step with added and removed items, so property edits reach
        /// OnItemPropertyChanged.
        /// </summary>
        void _itemdet_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                    foreach (Detailetapesfabrications newItem in e.NewItems)
                        newItem.PropertyChanged += this.OnItemPropertyChanged;
                if (e.OldItems != null)
                    foreach (Detailetapesfabrications oldItem in e.OldItems)
                        oldItem.PropertyChanged -= this.OnItemPropertyChanged;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        /// <summary>
        /// Selected grid row; OnItemPropertyChanged and Deleterow act on this item, not on the item
        /// that raised the event.
        /// </summary>
        public Detailetapesfabrications MyCurrentItem
        {
            get => this.myCurrentItem;
            set
            {
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }

        /// <summary>
        /// Any property change on any item saves the row whose id matches MyCurrentItem. It copies
        /// consigne, reel and visa_operateur onto the matching etapesfabrication in
        /// MyDetailfabrication and saves that entity. Changes to other fields, such as etapes or
        /// ordre, reach the database only through Save.
        /// </summary>
        void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix) return;
                if (MyCurrentItem == null) return;
                // Locked before the write and unlocked after it or in the catch, so a failed save
                // does not block later edits.
                this.IsLockedPrix = true;

                //On recupere l Item selectionné
                var toUpdate = itemdet.Where(item => item.id == MyCurrentItem.id).FirstOrDefault();

                //On recupere l'étape correspondante
                var prodselect = MyDetailfabrication.Where(x => x.etapesfabricationid == toUpdate.id).FirstOrDefault();

                // The entity comes from an AsNoTracking query, so it is attached to a fresh
                // context. Marking it Modified makes EF Core update every mapped column from its
                // current values.
                using (var context = new departmentContext())
                {
                    prodselect.consigne = toUpdate.consigne;
                    prodselect.reel = toUpdate.reel;
                    prodselect.visa_operateur = toUpdate.visa_operateur;
                    context.etapesfabrications.Attach(prodselect);
                    context.Entry(prodselect).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                    context.SaveChanges();
                }
                this.IsLockedPrix = false;
                return;



            }
            catch (Exception ex)
            {
                this.IsLockedPrix = false;
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Each read runs a new query and returns a new collection; remplir_etapes reads this
        /// property several times per step while seeding from configuration.
        /// </summary>
        public ObservableCollection<configfichesuiveuse> Lookupconfigfichesuiveuse { get => new ObservableCollection<configfichesuiveuse>(configfichesuiveuse.GetInfo(mycontext.configfichesuiveuses.AsNoTracking().Where(x => x.pageimpression == 3 && x.typeid == 2))); }
        /// <summary>
        /// Returns a new view over the same itemdet on every read.
        /// </summary>
        public ListCollectionView Listedets { get => new ListCollectionView(itemdet); }
        private ObservableCollection<etapesfabrication> _Detailfabrication = new ObservableCollection<etapesfabrication>();
        public ObservableCollection<etapesfabrication> MyDetailfabrication
        {
            get
            {
                try
                {
                    return this._Detailfabrication;
                }
                catch (Exception)
                {
                }
                return null;
            }
            // Replaces the whole collection; OnItemPropertyChanged and Addrow read whatever
            // collection is current.
            set
            {
                _Detailfabrication = value;
                RaisePropertyChanged("Detailfabrication");
            }
        }

        /// <summary>
        /// Loads the fiche's steps, seeds them once if none exist, and then rebuilds itemdet from
        /// the result; Save, Addrow and Deleterow all end by calling it.
        /// </summary>
        public void remplir_etapes()
        {
            try
            {
                // The existing steps, ordered by ordre.
                MyDetailfabrication = new ObservableCollection<etapesfabrication>(etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 3 && x.typeid == 2)).OrderBy(x => x.ordre));
                // Cleared before refilling so that repeated reloads do not duplicate grid rows.
                itemdet.Clear();

                // Seeding happens only for a fiche with no steps yet; once rows exist, later calls
                // just reload them.
                if (!MyDetailfabrication.Any())
                {
                    // Without configuration for this page nothing is seeded, and itemdet stays
                    // empty.
                    if (!Lookupconfigfichesuiveuse.Any())
                        return;

                    // The flag picks how steps are seeded: copied from the previous fiche of the
                    // same product, or built from the configuration parameters.
                    if (mydbinit.etapefabricationstatique)
                    {
                        //Recuperation de la dernière fiche ouverte 
                        //On recupère la dernière fiche existant pour ce produit 
                        var lastprod = mycontext.fichesuiveuses.Where(x => x.fichesuiveuseid != Entity.fichesuiveuseid && x.produitid == Entity.produitid && x.nomenclatureid == Entity.nomenclatureid).OrderByDescending(x => x.fichesuiveusedate).FirstOrDefault();
                        // lastprod is the other fiche with the same produitid and nomenclatureid
                        // that has the latest fichesuiveusedate; if there is none, nothing is
                        // created.
                        if (lastprod != null)
                        {
                            // The copies keep the previous fiche's texts and ordre, but are saved
                            // under the current fiche and get new ids.
                            var Myconfiglist = etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == lastprod.fichesuiveuseid && x.pageimpression == 3 && x.typeid == 2)).OrderBy(x => x.ordre);
                            using (var context = new departmentContext())
                            {
                                try
                                {
                                    foreach (var item in Myconfiglist)
                                    {
                                        context.etapesfabrications.Add(new etapesfabrication
                                        {
                                            etapes = item.etapes,
                                            consigne = item.consigne,
                                            reel = item.reel,
                                            visa_operateur = item.visa_operateur,
                                            ordre = item.ordre,
                                            pageimpression = 3,
                                            typeid = 2,
                                            typelibelle = item.typelibelle,
                                            fichesuiveuseid = Entity.fichesuiveuseid
                                        });
                                    }
                                    // All copies are written by one SaveChanges; an exception here
                                    // is swallowed, and the reload below reads whatever rows
                                    // exist.
                                    context.SaveChanges();
                                }
                                catch (Exception)
                                {

                                }

                            }
                            // This reload queries through the long-lived context with tracking
                            // enabled, unlike the other reads in this class.
                            MyDetailfabrication = new ObservableCollection<etapesfabrication>(etapesfabrication.GetInfo(mycontext.etapesfabrications.Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 3 && x.typeid == 2)).OrderBy(x => x.ordre));

                        }

                    }
                    else
                    {
                        // One step is created for each distinct ordre in the configuration; for
                        // example, rows with ordre 1, 1 and 2 give two steps, with ordre 1 and 2.
                        var Myconfiglist = Lookupconfigfichesuiveuse.Select(x => x.ordre).Distinct().ToList();
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                foreach (var item in Myconfiglist)
                                {
                                    // Each field takes the paramvalue of the first configuration
                                    // row with this ordre whose trimmed, upper-cased paramname
                                    // equals the key, or "" when there is none. For example, "
                                    // Consigne " matches CONSIGNE.
                                    string etapes = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == item && x.paramname.Trim().ToUpper() == "ETAPES")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == item && x.paramname.Trim().ToUpper() == "ETAPES").FirstOrDefault().paramvalue : "";
                                    string consigne = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == item && x.paramname.Trim().ToUpper() == "CONSIGNE")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == item && x.paramname.Trim().ToUpper() == "CONSIGNE").FirstOrDefault().paramvalue : "";
                                    string reel = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == item && x.paramname.Trim().ToUpper() == "REEL")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == item && x.paramname.Trim().ToUpper() == "REEL").FirstOrDefault().paramvalue : "";
                                    string visa = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == item && x.paramname.Trim().ToUpper() == "VISA OPERATEUR")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == item && x.paramname.Trim().ToUpper() == "VISA OPERATEUR").FirstOrDefault().paramvalue : "";
                                    // typelibelle comes from the first configuration row overall,
                                    // whatever its ordre; this local hides the class field of the
                                    // same name.
                                    var Mytypelibelle = Lookupconfigfichesuiveuse.FirstOrDefault().typelibelle;

                                    context.etapesfabrications.Add(new etapesfabrication
                                    {
                                        etapes = etapes,
                                        consigne = consigne,
                                        reel = reel,
                                        visa_operateur = visa,
                                        ordre = item,
                                        pageimpression = 3,
                                        typeid = 2,
                                        typelibelle = Mytypelibelle,
                                        fichesuiveuseid = Entity.fichesuiveuseid
                                    });
                                }
                                // One SaveChanges inserts all seeded steps together.
                                context.SaveChanges();
                            }
                            catch (Exception)
                            {
                                context.Database.RollbackTransaction();
                            }

                        }
                        // This reload does not sort by ordre, so after seeding from configuration
                        // the grid follows the query's row order.
                        MyDetailfabrication = new ObservableCollection<etapesfabrication>(etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 3 && x.typeid == 2)));
                    }



                }
                if (MyDetailfabrication.Any())
                {
                    foreach (var item in MyDetailfabrication)
                    {

                        // The id copies etapesfabricationid; Save, Deleterow and
                        // OnItemPropertyChanged rely on it to find the database row.
                        this.itemdet.Add(new Detailetapesfabrications
                        {
                            id = item.etapesfabricationid,
                            etapes = item.etapes,
                            consigne = item.consigne,
                            reel = item.reel,
                            visa_operateur = item.visa_operateur,
                            ordre = item.ordre,
                            pageimpression = item.pageimpression,
                            typeid = item.typeid,
                            typelibelle = item.typelibelle

                        });
                    }
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }



        /// <summary>
        /// Writes every item back with one raw UPDATE per row inside a single transaction, and
        /// turns null texts into "". On any failure it rolls back and rethrows to the outer catch,
        /// so the success message and the reload are skipped.
        /// </summary>
        [Command]
        public void Save()
        {
            try
            {
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        foreach (var item in itemdet)
                        {
                            // ExecuteSqlRaw sends the {0} to {5} placeholders as database
                            // parameters, not as spliced text.
                            context.Database.ExecuteSqlRaw("update etapesfabrications set ordre={0}, etapes={1},consigne={2},reel={3},visa_operateur={4} where etapesfabricationid={5}", item.ordre, item.etapes ?? "", item.consigne ?? "", item.reel ?? "", item.visa_operateur ?? "", item.id);
                        }
                        context.Database.CommitTransaction();

                    }
                    catch (Exception)
                    {
                        context.Database.RollbackTransaction();
                        throw;
                    }
                    // This message is shown only after a successful commit.
                    DXMessageBox.Show("Opération Effectuée avec succès");
                    // Rebuilds itemdet from the database so the grid shows the committed values.
                    remplir_etapes();

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Inserts an empty step whose ordre is the current step count plus one; for example, 3
        /// steps give ordre 4, even if existing ordre values have gaps.
        /// </summary>
        [Command]
        public void Addrow()
        {
            try
            {
                var Count = MyDetailfabrication.Count;
                Count += 1;
                using (var context = new departmentContext())
                {

                    try
                    {
                        context.etapesfabrications.Add(new etapesfabrication
                        {
                            ordre = Count,
                            etapes = "",
                            fichesuiveuseid = Entity.fichesuiveuseid,
                            pageimpression = 3,
                            typeid = 2,
                            typelibelle = Mytypelibelle
                        });
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        // An insert error is shown, but the reload below still runs.
                        DXMessageBox.Show(ex.Message);
                    }

                }
                remplir_etapes();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deletes the selected step after confirmation; nothing happens when no row is selected or
        /// the row is not found.
        /// </summary>
        [Command]
        public void Deleterow()
        {
            try
            {

                if (MyCurrentItem == null)
                    return;

                using (var context = new departmentContext())
                {
                    try
                    {
                        // The lookup also matches the current fiche, so only a row belonging to
                        // this fiche can be removed.
                        var Declarationfab = context.etapesfabrications.Where(x => x.etapesfabricationid == MyCurrentItem.id && x.fichesuiveuseid == Entity.fichesuiveuseid).FirstOrDefault();
                        if (Declarationfab != null)
                        {
                            // The question is asked only after the row is found; answering No
                            // leaves the database unchanged.
                            if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                                return;
                            context.etapesfabrications.Remove(Declarationfab);
                            context.SaveChanges();
                            remplir_etapes();
                        }
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public DevExpress.Xpf.Grid.GridControl griddet { get; set; }

        /// <summary>
        /// Stores the first non-null object passed in as the grid; later calls leave it unchanged.
        /// An object that is not a GridControl makes the cast throw, and the message is shown.
        /// </summary>
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null && griddet == null)
                {
                    griddet = ((DevExpress.Xpf.Grid.GridControl)obj);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #region Syncfusion
        /// <summary>
        /// State for Syncfusion row sizing; the QueryRowHeight handler below leaves its event
        /// arguments unchanged.
        /// </summary>
        private GridRowSizingOptions gridRowResizingOptions = new GridRowSizingOptions();
        private List<string> excludeColumns = new List<string>();
        private double Height = Double.NaN;
        private void AssociatedObject_QueryRowHeight(object sender, QueryRowHeightEventArgs e)
        {
        }
        #endregion
    }
}
