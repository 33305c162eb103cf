/*
 * Edits the "vide de ligne" steps of the current fiche suiveuse on a wizard page. The page creates
 * videligneViewModel and moves forward to modeoperatoire2View or back through its
 * NavigationService. The view model takes the fiche from the shared
 * fichesuiveuseViewModel.Defaultfichesuiveuse and loads its etapesfabrication rows with
 * pageimpression 5 and typeid 6. If there are none, it seeds them, then copies each row into
 * itemdet, the editable collection the grid shows through Listedets. Edits to a row are saved at
 * once by OnItemPropertyChanged, and Save writes every row again. Addrow and Deleterow change the
 * table and then call remplir_etapes to rebuild itemdet. Reads go through the lazily created
 * mycontext, while each write opens its own short-lived departmentContext.
 */
using Galvalia.Localization;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour videligneView.xaml
    /// </summary>
    public partial class videligneView : Page
    {
        #region constructeurs
        public videligneView()
        {
            try
            {
                // The view model is created before InitializeComponent, so the XAML bindings find
                // it as soon as they are set up.
                DataContext = new videligneViewModel();
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }            
        }
        #endregion

        #region methodes
        private void PART_NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                modeoperatoire2View modeoperatoire2View = new modeoperatoire2View();
                // A new modeoperatoire2View is created on every click, so the next page never
                // keeps state from an earlier visit.
                NavigationService.Navigate(modeoperatoire2View);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void PART_PrecedentePageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // GoBack throws InvalidOperationException when there is no back entry, and the
                // catch then shows that message.
                NavigationService.GoBack();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion
    }

    public class videligneViewModel : ViewModelBase
    {
        #region variables privées

        /// <summary>
        /// Created on the first read of mycontext and kept for the life of the view model. It
        /// serves every tracked and untracked read below.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
        }

        /// <summary>
        /// The fiche being edited. Its fichesuiveuseid keys every query, insert and delete in this
        /// view model.
        /// </summary>
        private fichesuiveuse Entity;
        private Common.Detailetapesfabrications myCurrentItem;
        /// <summary>
        /// The typelibelle given to rows inserted by Addrow.
        /// </summary>
        private string Mytypelibelle = "VIDE DE LIGNE";
        private bool IsLockedPrix = false;
        #endregion
        #region constructeurs
        public videligneViewModel()
        {
            try
            {
                // The fiche is read once here, so this view model keeps the object it got at
                // construction.
                Entity = Galvalia.ViewModels.fichesuiveuseViewModel.Defaultfichesuiveuse.Entity;
                // The handler is attached before remplir_etapes fills itemdet, so every row added
                // later gets its PropertyChanged subscription.
                itemdet.CollectionChanged += _itemdet_CollectionChanged;
                remplir_etapes();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region collections

        /// <summary>
        /// Editable copies of the steps. Each id holds the etapesfabricationid of the database row
        /// it mirrors.
        /// </summary>
        private ObservableCollection<Common.Detailetapesfabrications> itemdet = new ObservableCollection<Common.Detailetapesfabrications>();
        private void _itemdet_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Rows added to itemdet subscribe to OnItemPropertyChanged and removed ones
                // unsubscribe, so only rows currently in itemdet can trigger a save.
                if (e.NewItems != null)
                    foreach (Common.Detailetapesfabrications newItem in e.NewItems)
                        newItem.PropertyChanged += OnItemPropertyChanged;

                if (e.OldItems != null)
                    foreach (Common.Detailetapesfabrications oldItem in e.OldItems)
                        oldItem.PropertyChanged -= OnItemPropertyChanged;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }

        public Common.Detailetapesfabrications MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // Setting the same row again returns before RaisePropertyChanged, so re-selecting
                // a row sends no notification.
                if (myCurrentItem == value)
                    return;

                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }

        /// <summary>
        /// Writes the current row straight to the database on any property change. IsLockedPrix
        /// blocks re-entry while a save runs. If MyCurrentItem has no match in itemdet or
        /// MyDetailfabrication, the null value throws, and the catch resets IsLockedPrix and shows
        /// the error.
        /// </summary>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix == true) return;
                if (MyCurrentItem == null) return;
                IsLockedPrix = true;
                // The row is looked up from MyCurrentItem, not from sender, so the write always
                // targets the selected row, whichever row raised the event.
                var toUpdate = itemdet.Where(item => item.id == MyCurrentItem.id).FirstOrDefault();

                // toModify comes from MyDetailfabrication, which was loaded with AsNoTracking. It
                // is therefore untracked and can be attached to the new context below. Only
                // consigne, reel and visa_operateur are copied onto it; changes to etapes or ordre
                // are written by Save.
                var toModify = MyDetailfabrication.Where(x => x.etapesfabricationid == toUpdate.id).FirstOrDefault();
                using (var mycontext = new departmentContext())
                {
                    toModify.consigne = toUpdate.consigne;
                    toModify.reel = toUpdate.reel;
                    toModify.visa_operateur = toUpdate.visa_operateur;
                    mycontext.etapesfabrications.Attach(toModify);
                    // Marking the entry Modified makes SaveChanges update every mapped column of
                    // the row, not only the three just copied.
                    mycontext.Entry(toModify).State = EntityState.Modified;
                    mycontext.SaveChanges();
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
                // Runs a fresh query on every read and returns a new collection each time, so each
                // use of this property in remplir_etapes is a separate database round trip. The
                // filter pageimpression 5 and typeid 6 matches the steps it configures.
                var p = configfichesuiveuse.GetInfo(mycontext.configfichesuiveuses.AsNoTracking().Where(x => x.pageimpression == 5 && x.typeid == 6));

                return new ObservableCollection<configfichesuiveuse>(p);
            }

        }

        public ListCollectionView Listedets

        {
            get
            {
                // Each read wraps the same itemdet in a new ListCollectionView, so the rows are
                // shared but sorting, filtering and current position are not.
                return new ListCollectionView(itemdet);
            }
        }

        /// <summary>
        /// Untracked etapesfabrication rows of the current fiche. Addrow uses their count to number
        /// a new row, and OnItemPropertyChanged finds the entity to update here.
        /// </summary>
        private ObservableCollection<etapesfabrication> _Detailfabrication = new ObservableCollection<etapesfabrication>();
        public ObservableCollection<etapesfabrication> MyDetailfabrication
        {
            get
            {
                try
                {
                    return _Detailfabrication;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Detailfabrication = value;
                RaisePropertyChanged("Detailfabrication");
            }
        }
        
        /// <summary>
        /// Loads the batch's steps. When there are none and configuration rows exist, it seeds them
        /// in one of two ways: copy the newest other batch with the same produitid and
        /// nomenclatureid, or build one step per distinct config ordre. After seeding it reloads,
        /// then rebuilds itemdet. With no configuration it returns and leaves itemdet empty.
        /// </summary>
        public void remplir_etapes()
        {
            try
            {
                // The first load sorts the steps by ordre before they are copied into itemdet.
                MyDetailfabrication = new ObservableCollection<etapesfabrication>(etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 5 && x.typeid == 6)).OrderBy(x => x.ordre));
                // Clearing before the rebuild keeps repeated calls from Save, Addrow and Deleterow
                // from duplicating rows.
                if (itemdet != null) itemdet.Clear();
                if (!MyDetailfabrication.Any())
                {
                    if (!Lookupconfigfichesuiveuse.Any())
                    {
                        return;
                    }
                    // The etapefabricationstatique flag picks the seeding mode: true copies an
                    // earlier fiche's steps, false builds steps from the configuration rows.
                    if (mydbinit.etapefabricationstatique == true)
                    {
                        // This is the newest fiche by fichesuiveusedate, other than the current
                        // one, with the same produitid and nomenclatureid. If none exists, nothing
                        // is inserted and the reload below finds no rows.
                        var lastprod = mycontext.fichesuiveuses.Where(x => x.fichesuiveuseid != Entity.fichesuiveuseid && x.produitid == Entity.produitid && x.nomenclatureid == Entity.nomenclatureid).OrderByDescending(x => x.fichesuiveusedate).FirstOrDefault();
                        if (lastprod != null)
                        {
                            // Each copied row keeps etapes, consigne, reel, visa_operateur, ordre
                            // and typelibelle. pageimpression and typeid are fixed at 5 and 6, and
                            // fichesuiveuseid points to the current fiche.
                            var pytheapf = etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == lastprod.fichesuiveuseid && x.pageimpression == 5 && x.typeid == 6)).OrderBy(x => x.ordre);

                            // This local mycontext hides the property of the same name inside the
                            // block, so the inserts go to this short-lived context.
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    foreach (var myelt in pytheapf)
                                    {
                                        mycontext.etapesfabrications.Add(new etapesfabrication()
                                        {
                                            etapes = myelt.etapes,
                                            consigne = myelt.consigne,
                                            reel = myelt.reel,
                                            visa_operateur = myelt.visa_operateur,
                                            ordre = myelt.ordre,
                                            pageimpression = 5,
                                            typeid = 6,
                                            typelibelle = myelt.typelibelle,
                                            fichesuiveuseid = Entity.fichesuiveuseid
                                        });
                                    }
                                    // One SaveChanges inserts all copied steps together.
                                    mycontext.SaveChanges();
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        // Each distinct ordre in the configuration becomes one step. For example,
                        // config rows (ordre 1, Etapes), (ordre 1, Consigne) and (ordre 2, Etapes)
                        // give two steps. Step 1 gets etapes and consigne from config, with reel
                        // and visa_operateur empty; step 2 gets only etapes.
                        var ordres = Lookupconfigfichesuiveuse.Select(x => x.ordre).Distinct().ToList();
                        using (var mycontext = new departmentContext())
                        {
                            try
                            {
                                foreach (var myconf in ordres)
                                {
                                    // For each of the four parameter names, the paramvalue of the
                                    // first row with that ordre and trimmed paramname is used, or
                                    // "" when the count of such rows is zero. Trim lets a stored
                                    // "Etapes " still match.
                                    var myet = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Etapes")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Etapes").FirstOrDefault().paramvalue : "";
                                    var mycons = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Consigne")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Consigne").FirstOrDefault().paramvalue : "";
                                    var myre = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Reel")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Reel").FirstOrDefault().paramvalue : "";
                                    var myvis = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Visa operateur")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Visa operateur").FirstOrDefault().paramvalue : "";
                                    // typelibelle comes from the first configuration row, whatever
                                    // its ordre, so every seeded step gets the same value.
                                    var mytypelibelle = Lookupconfigfichesuiveuse.FirstOrDefault().typelibelle;
                                    mycontext.etapesfabrications.Add(new etapesfabrication()
                                    {
                                        etapes = myet,
                                        consigne = mycons,
                                        reel = myre,
                                        visa_operateur = myvis,
                                        ordre = myconf,
                                        pageimpression = 5,
                                        typeid = 6,
                                        typelibelle = mytypelibelle,
                                        fichesuiveuseid = Entity.fichesuiveuseid
                                    });
                                }
                                // All generated steps are inserted by one SaveChanges.
                                mycontext.SaveChanges();
                            }
                            catch (Exception ex)
                            {
                                mycontext.Database.RollbackTransaction();
                            }
                        }
                    }
                    // Unlike the first load, this reload is not sorted by ordre, so rows keep the
                    // order GetInfo returns them in.
                    MyDetailfabrication = new ObservableCollection<etapesfabrication>(etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 5 && x.typeid == 6)));
                }

                if (MyDetailfabrication.Any())
                {
                    foreach (var myelt in MyDetailfabrication)
                    {
                        // Adding to itemdet raises CollectionChanged, which subscribes the new row
                        // to OnItemPropertyChanged. id carries etapesfabricationid so later writes
                        // can find the database row.
                        itemdet.Add(new Common.Detailetapesfabrications()
                        {
                            id = myelt.etapesfabricationid,
                            etapes = myelt.etapes,
                            consigne = myelt.consigne,
                            reel = myelt.reel,
                            visa_operateur = myelt.visa_operateur,
                            ordre = myelt.ordre,
                            pageimpression = myelt.pageimpression,
                            typeid = myelt.typeid,
                            typelibelle = myelt.typelibelle
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region commands
        /// <summary>
        /// Writes every row of itemdet in one transaction, with a null text written as an empty
        /// string. On failure the transaction is rolled back and the error is shown.
        /// </summary>
        [Command]
        public void Save()
        {
            try
            {
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        // All row updates below share one transaction, so either every row is
                        // written or none is.
                        mycontext.Database.BeginTransaction();
                        foreach (var myelt in itemdet)
                        {
                            // EF Core turns the {0} to {5} placeholders into database parameters.
                            // ordre is written here as well, so renumbering done in the grid is
                            // saved only by Save.
                            mycontext.Database.ExecuteSqlRaw("update etapesfabrications set ordre={0}, etapes={1},consigne={2},reel={3},visa_operateur={4} where etapesfabricationid={5}",
                                myelt.ordre, myelt.etapes ?? "", myelt.consigne ?? "", myelt.reel ?? "", myelt.visa_operateur ?? "", myelt.id);
                        }
                        mycontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        mycontext.Database.RollbackTransaction();
                        // Rethrowing skips the success message and the reload, and lets the outer
                        // catch show the error.
                        throw;
                    }
                    DXMessageBox.Show("Opération Effectuée avec succès");
                    // The reload replaces the itemdet rows with new objects built from the
                    // database.
                    remplir_etapes();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Addrow()
        {
            try
            {
                // The new ordre is the row count plus one, not the largest existing ordre. Four
                // loaded rows give ordre 5, while three rows with ordre 1, 2 and 4 give 4.
                var maxordre = MyDetailfabrication.Count;
                maxordre++;
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.etapesfabrications.Add(
                            new etapesfabrication()
                            {
                                ordre = maxordre,
                                etapes = "",
                                fichesuiveuseid = Entity.fichesuiveuseid,
                                pageimpression = 5,
                                typeid = 6,
                                typelibelle = Mytypelibelle
                            });
                        // An insert failure is shown here, but remplir_etapes below still runs and
                        // reloads the steps.
                        mycontext.SaveChanges();
                    }
                    catch (Exception ex)
                    {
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
        [Command]
        public void Deleterow()
        {
            try
            {
                if (MyCurrentItem == null)
                    return;
                var maxordre = MyDetailfabrication.Count;

                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        // Matching on both id and fichesuiveuseid limits deletion to a row of the
                        // current fiche. The query is tracked in this context, so Remove can
                        // delete what it returns.
                        var mytodelete = mycontext.etapesfabrications.Where(x => x.etapesfabricationid == MyCurrentItem.id && x.fichesuiveuseid == Entity.fichesuiveuseid).FirstOrDefault();
                        if (mytodelete != null)
                        {
                            // Confirmation is asked only after the row is found. Answering No
                            // returns before anything changes.
                            var result = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                            if (result == MessageBoxResult.No)
                                return;

                            mycontext.etapesfabrications.Remove(mytodelete);
                            mycontext.SaveChanges();
                            // The remaining rows keep their ordre values; nothing is renumbered
                            // after a delete.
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
        /// <summary>
        /// The grid handed in by loadgrid, kept for the life of the view model.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl griddet { get; set; }
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                // Only the first non-null grid is stored and later calls are ignored. An object
                // that is not a GridControl makes the cast throw, and the message is shown.
                if (obj != null && griddet == null)
                {
                    griddet = (DevExpress.Xpf.Grid.GridControl)obj;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #endregion

        Syncfusion.UI.Xaml.Grid.GridRowSizingOptions gridRowResizingOptions = new Syncfusion.UI.Xaml.Grid.GridRowSizingOptions();
        List<string> excludeColumns = new List<string>();
        double Height = double.NaN;

        private void AssociatedObject_QueryRowHeight(object sender, Syncfusion.UI.Xaml.Grid.QueryRowHeightEventArgs e)
        {
        }
    }

}
