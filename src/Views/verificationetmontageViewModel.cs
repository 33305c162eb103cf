/*
 * Presents the steps of one follow sheet (the rows with pageimpression 5 and typeid 5) as editable
 * grid rows, and keeps them in step with the database. The constructor takes the sheet from
 * fichesuiveuseViewModel.Defaultfichesuiveuse and then calls remplir_etapes. remplir_etapes reads
 * the etapesfabrication rows and seeds them if none exist. It then copies them into
 * Detailetapesfabrications rows held in itemdet, which the grid sees through Listedets. Any
 * property change on a row is written back at once through OnItemPropertyChanged. Save rewrites
 * every row in one transaction, and Addrow and Deleterow change the database and then reload
 * through remplir_etapes. Reads go through one lazily created context with AsNoTracking, while
 * each write opens its own short-lived context.
 */
using Galvalia.Localization;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Mvvm.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Collections.Specialized;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.Views
{
    public class verificationetmontageViewModel : DevExpress.Mvvm.ViewModelBase
    {
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // The context is created on first use and then reused by every read in this view
            // model. Writes never use it.
            get { return _context ?? (_context = new departmentContext()); }
        }

        /// <summary>
        /// This label becomes the typelibelle of rows created by Addrow.
        /// </summary>
        string Mytypelibelle = "VERIFICATION ET MONTAGE MATERIEL DE REMPLISSAGE MANUEL";

        /// <summary>
        /// The sheet whose steps are shown. Its fichesuiveuseid filters every query and is stamped
        /// on every row this class inserts.
        /// </summary>
        private fichesuiveuse Entity;
        /// <summary>
        /// These are the grid rows. Their id holds the etapesfabricationid of the entity they were
        /// copied from.
        /// </summary>
        private ObservableCollection<Detailetapesfabrications> itemdet = new ObservableCollection<Detailetapesfabrications>();
        private ObservableCollection<etapesfabrication> _Detailfabrication = new ObservableCollection<etapesfabrication>();
        private Detailetapesfabrications myCurrentItem;
        /// <summary>
        /// This flag is set while OnItemPropertyChanged writes to the database, so change
        /// notifications raised during the write return early.
        /// </summary>
        private bool IsLockedPrix;


        public verificationetmontageViewModel()
        {
            try
            {
                // Entity must be set before remplir_etapes, because every query there reads
                // Entity.fichesuiveuseid. The handler is attached before the load so that each row
                // added during the load gets a PropertyChanged subscription.
                Entity = fichesuiveuseViewModel.Defaultfichesuiveuse.Entity;

                itemdet.CollectionChanged += _itemdet_CollectionChanged;
                remplir_etapes();
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Keeps exactly one PropertyChanged handler on each row in the collection. Added rows
        /// subscribe and removed rows unsubscribe. The constructor hooks it to
        /// itemdet.CollectionChanged before the first load.
        /// </summary>
        private void _itemdet_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (Detailetapesfabrications item in e.NewItems)
                    {
                        item.PropertyChanged += OnItemPropertyChanged;
                    }
                }


                if (e.OldItems != null)
                {
                    foreach (Detailetapesfabrications item in e.OldItems)
                    {
                        item.PropertyChanged -= OnItemPropertyChanged;
                    }
                }
            }
            catch (Exception ex) { DXMessageBox.Show("Erreur", ex.Message); }
        }

        public Detailetapesfabrications MyCurrentItem
        {
            get => myCurrentItem;
            set
            {
                // The setter compares references, so assigning the same row again raises no
                // notification.
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }

        /// <summary>
        /// Writes the edited row straight to the database. IsLockedPrix stops re-entry while the
        /// write runs. It is reset on success and after an exception.
        /// </summary>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix)
                {
                    return;
                }

                if (MyCurrentItem == null)
                {
                    return;
                }

                IsLockedPrix = true;
                // The row to save is located through MyCurrentItem.id; the sender argument is not
                // used. A change therefore writes the grid's current row.
                Detailetapesfabrications item_to_update = itemdet.Where(item => item.id == MyCurrentItem.id).FirstOrDefault();
                // The grid row is mapped back to its entity in MyDetailfabrication by matching id
                // to etapesfabricationid, the link that remplir_etapes sets up.
                etapesfabrication entity = MyDetailfabrication.Where(x => x.etapesfabricationid == item_to_update.id).FirstOrDefault();

                using (departmentContext context = new departmentContext())
                {
                    entity.consigne = item_to_update.consigne;
                    entity.reel = item_to_update.reel;
                    entity.visa_operateur = item_to_update.visa_operateur;
                    // The entity was loaded without tracking. Attaching it and marking it Modified
                    // makes SaveChanges issue an UPDATE that writes all of its columns, including
                    // the three values just copied.
                    context.etapesfabrications.Attach(entity);
                    context.Entry(entity).State = EntityState.Modified;
                    context.SaveChanges();
                }

                IsLockedPrix = false;

            }
            catch (Exception ex)
            {
                IsLockedPrix = false;
                DXMessageBox.Show(ex.Message);
            }
        }

         public ObservableCollection<configfichesuiveuse> Lookupconfigfichesuiveuse
        {
            get
            {
                // Each read of this property runs a new query and builds a new collection.
                // remplir_etapes reads it several times for every ordre.
                return new ObservableCollection<configfichesuiveuse>(configfichesuiveuse.GetInfo(mycontext.configfichesuiveuses.AsNoTracking().Where(x => x.pageimpression== 5 && x.typeid == 5)));
            }
        }

         /// <summary>
         /// Every get returns a new view over the same itemdet collection.
         /// </summary>
         public ListCollectionView Listedets => new ListCollectionView(itemdet);

        public ObservableCollection<etapesfabrication> MyDetailfabrication
        {
            get
            {
                try
                {
                    return _Detailfabrication;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Detailfabrication = value;
                RaisePropertyChanged("Detailfabrication");
            }
        }

        /// <summary>
        /// Loads the steps of this sheet. When the sheet has none, it first seeds them, then copies
        /// them into itemdet for the grid. With no steps and no configuration rows, it returns and
        /// the grid is empty.
        /// </summary>
        public void remplir_etapes()
        {
            try
            {
                // The steps are loaded ordered by ordre, which fixes the order in which itemdet is
                // filled.
                MyDetailfabrication = new ObservableCollection<etapesfabrication>(etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 5 && x.typeid==5)).OrderBy(x => x.ordre));
                // itemdet is cleared before any seeding, so every return from here on leaves the
                // grid empty unless rows are added below.
                if (itemdet != null) itemdet.Clear();
                if (!MyDetailfabrication.Any())
                {
                    // Seeding needs at least one configuration row, even on the branch that copies
                    // steps from an earlier sheet.
                    if (!Lookupconfigfichesuiveuse.Any())
                    {
                        return;
                    }
                    // This flag chooses the seed source: true copies the steps of an earlier
                    // sheet, false builds the steps from the configuration rows.
                    if (mydbinit.etapefabricationstatique == true)
                    {
                        // Picks the most recent other sheet, by fichesuiveusedate, with the same
                        // produitid and nomenclatureid. If there is none, nothing is inserted and
                        // the grid stays empty.
                        fichesuiveuse lastprod = mycontext.fichesuiveuses.Where(x => x.fichesuiveuseid != Entity.fichesuiveuseid && x.produitid == Entity.produitid && x.nomenclatureid == Entity.nomenclatureid).OrderByDescending(x => x.fichesuiveusedate).FirstOrDefault();
                        if (lastprod != null)
                        {

                            IOrderedQueryable<etapesfabrication> mydata = etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == lastprod.fichesuiveuseid && x.pageimpression == 5 && x.typeid==5)).OrderBy(x => x.ordre);
                            using (departmentContext context = new departmentContext())
                            {
                                try
                                {

                                    foreach (var item in mydata)
                                    {
                                        // Each copied step keeps its text and ordre but is stamped
                                        // with this sheet's id. Because it is a new entity, the
                                        // database assigns its key.
                                        context.etapesfabrications.Add(new etapesfabrication()
                                        {
                                            etapes = item.etapes,
                                            consigne = item.consigne,
                                            reel = item.reel,
                                            visa_operateur = item.visa_operateur,
                                            ordre = item.ordre,
                                            pageimpression = 5,
                                            typeid = 5,
                                            typelibelle = item.typelibelle,
                                            fichesuiveuseid = Entity.fichesuiveuseid
                                        });
                                    }
                                    // All copied steps are inserted by a single SaveChanges call.
                                    context.SaveChanges();
                                }
                                catch (Exception) { }
                            }
                        }


                    }
                    else
                    {
                        // Each distinct ordre becomes one step. For example, configuration rows
                        // ordre 1 with Etapes and Consigne, plus ordre 2 with Etapes, give two
                        // steps. Step 2 then gets "" for consigne, reel and visa_operateur.
                        List<int> distinctordre = Lookupconfigfichesuiveuse.Select(x => x.ordre).Distinct().ToList();
                        using (departmentContext context = new departmentContext())
                        {
                            try
                            {
                                foreach (int myconf in distinctordre)
                                {
                                    // paramname is trimmed before it is compared. The first
                                    // matching row supplies the value, and a missing parameter
                                    // gives "".
                                    string etapes = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Etapes")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Etapes").FirstOrDefault().paramvalue : "";
                                    string consigne = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Consigne")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Consigne").FirstOrDefault().paramvalue : "";
                                    string reel = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Reel")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Reel").FirstOrDefault().paramvalue : "";
                                    string visa_operateur = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Visa operateur")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Visa operateur").FirstOrDefault().paramvalue : "";
                                    // Every seeded step takes the typelibelle of the first
                                    // configuration row.
                                    string mytypelibelle = Lookupconfigfichesuiveuse.FirstOrDefault().typelibelle;
                                    context.etapesfabrications.Add(new etapesfabrication()
                                    {
                                        etapes = etapes,
                                        consigne = consigne,
                                        reel = reel,
                                        visa_operateur = visa_operateur,
                                        ordre = myconf,
                                        pageimpression = 5,
                                        typeid = 5,
                                        typelibelle = mytypelibelle,
                                        fichesuiveuseid = Entity.fichesuiveuseid
                                    });


                                }
                                context.SaveChanges();
                            }
                            catch (Exception)
                            { context.Database.RollbackTransaction(); }
                        }
                    }
                    // The rows are re-read after seeding so that they carry their
                    // database-generated etapesfabricationid values. This read does not sort by
                    // ordre.
                    MyDetailfabrication = new ObservableCollection<etapesfabrication>(etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 5 && x.typeid==5)));
                }

                if (MyDetailfabrication.Any())
                {
                    foreach (var item in MyDetailfabrication)
                    {
                        // Adding each row raises CollectionChanged, which attaches
                        // OnItemPropertyChanged to the new row.
                        itemdet.Add(new Detailetapesfabrications()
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
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        [Command]
        public void Save()
        {
            try
            {
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        // All the updates share one transaction, so a failure on any row rolls
                        // back the updates already made.
                        context.Database.BeginTransaction();
                        foreach (Detailetapesfabrications item in itemdet)
                        {
                            // ExecuteSqlRaw turns the {0}..{5} placeholders into database
                            // parameters. Null text fields are written as "".
                            context.Database.ExecuteSqlRaw("update etapesfabrications set ordre={0}, etapes={1},consigne={2},reel={3},visa_operateur={4} where etapesfabricationid={5}", item.ordre, item.etapes ?? "", item.consigne ?? "", item.reel ?? "", item.visa_operateur ?? "", item.id);
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        context.Database.RollbackTransaction();
                        // The rethrow reaches the outer catch, which shows the message. The
                        // success message and the reload are skipped.
                        throw;
                    }
                    // This message and the reload run only after a successful commit.
                    DXMessageBox.Show("Opération Effectuée avec succès");
                    remplir_etapes();
                }
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }

        }

        [Command]
        public void Addrow()
        {
            try
            {
                // The new step's ordre is the current step count plus one. For example, three
                // loaded steps give ordre 4.
                int n = MyDetailfabrication.Count;
                n++;

                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        // Only etapes is set to ""; consigne, reel and visa_operateur are left at
                        // their defaults.
                        context.etapesfabrications.Add(new etapesfabrication() { ordre = n, etapes = "", fichesuiveuseid = Entity.fichesuiveuseid, pageimpression = 5, typeid=5, typelibelle = Mytypelibelle });
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // The reload runs even when the insert failed, because the inner catch only shows
                // the error.
                remplir_etapes();
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        [Command]
        public void Deleterow()
        {
            try
            {
                // Nothing is deleted unless the grid has a current row.
                if (MyCurrentItem == null)
                {
                    return;
                }

                var myrowcount = MyDetailfabrication.Count;

                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        // The lookup matches both the row id and this sheet's id, so only a step
                        // belonging to this sheet can be removed.
                        var dataentity = context.etapesfabrications.Where(x => x.etapesfabricationid == MyCurrentItem.id && x.fichesuiveuseid == Entity.fichesuiveuseid).FirstOrDefault();
                        if (dataentity != null)
                        {
                            // Confirmation is asked only once the row has been found. Answering No
                            // leaves both the database and the grid unchanged.
                            if(DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                                return;
                            context.etapesfabrications.Remove(dataentity);
                            context.SaveChanges();
                            // The reload rebuilds itemdet and MyDetailfabrication without the
                            // deleted step.
                            remplir_etapes();
                        }

                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        #region Property
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                // Only the first non-null grid passed in is kept. Later calls leave griddet
                // unchanged.
                if (obj != null && griddet == null)
                {
                    griddet = (DevExpress.Xpf.Grid.GridControl)obj;
                }
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// This holds the grid control captured by loadgrid.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl griddet { get; set; }
        #endregion

        GridRowSizingOptions gridRowResizingOptions = new GridRowSizingOptions();

        List<string> excludeColumns = new List<string>();
        private double Height = double.NaN;
        private void AssociatedObject_QueryRowHeight(object sender, QueryRowHeightEventArgs e)
        {

        }
    }
}
