/*
 * Shows and edits the ordered steps of the current fichesuiveuse as etapesfabrication rows with
 * pageimpression 4 and typeid 3. The view model reads these rows through a context it keeps for
 * its lifetime. When the run has no steps yet, it first creates them, either by copying the latest
 * earlier run of the same product and nomenclature or from configuration rows. It then copies each
 * row into a Detailetapesfabrications item of itemdet, which the grid binds through Listedets.
 * Edits go back in two ways: a property change on an item writes consigne, reel and visa_operateur
 * at once, and Save rewrites every item in one transaction. Add, delete and save all end by
 * reloading through remplir_etapes.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour modeoperatoireView.xaml
    /// </summary>
    public class modeoperatoireViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Stamped as typelibelle on each row created by Addrow.
        /// </summary>
        private string Mytypelibelle = "MODE OPERATOIRE";

        /// <summary>
        /// Created on first access and kept for the view model's lifetime; it serves only reads,
        /// all made with AsNoTracking, while each write opens its own short-lived
        /// departmentContext.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
        }

        /// <summary>
        /// The run whose steps are shown, taken from fichesuiveuseViewModel.Defaultfichesuiveuse
        /// when the view model is built; its fichesuiveuseid filters the step queries and is
        /// stamped on each new row.
        /// </summary>
        private fichesuiveuse Entity;

        /// <summary>
        /// Editable copies bound to the grid; each id holds the etapesfabricationid of its database
        /// row, which Save, Deleterow and OnItemPropertyChanged use as the key.
        /// </summary>
        private ObservableCollection<Detailetapesfabrications> itemdet = new ObservableCollection<Detailetapesfabrications>();
        /// <summary>
        /// The rows as read from the database; OnItemPropertyChanged attaches these as entities,
        /// and Addrow counts them to number a new step.
        /// </summary>
        private ObservableCollection<etapesfabrication> _Detailfabrication = new ObservableCollection<etapesfabrication>();
        

        private Syncfusion.UI.Xaml.Grid.GridRowSizingOptions gridRowResizingOptions = new Syncfusion.UI.Xaml.Grid.GridRowSizingOptions();
        private List<string> excludeColumns = new List<string>();

        private double Height = double.NaN;
        Detailetapesfabrications myCurrentItem;
        /// <summary>
        /// Set while OnItemPropertyChanged writes a row, so any property change raised during that
        /// write is ignored instead of starting a nested save.
        /// </summary>
        bool IsLockedPrix = false;

        public modeoperatoireViewModel()
        {
            try
            {
                // Entity must be set before remplir_etapes, whose queries filter on its
                // fichesuiveuseid, and the handler must be subscribed first so that items added by
                // the fill get OnItemPropertyChanged attached.
                Entity = fichesuiveuseViewModel.Defaultfichesuiveuse.Entity;
                itemdet.CollectionChanged += _itemdet_CollectionChanged;
                remplir_etapes();
                
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }


        }

        void _itemdet_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Added items get the change handler; items listed in OldItems lose it.
                if (e.NewItems != null)
                    foreach (Detailetapesfabrications item in e.NewItems)
                        item.PropertyChanged += OnItemPropertyChanged;

                if (e.OldItems != null)
                    foreach (Detailetapesfabrications item in e.OldItems)
                        item.PropertyChanged -= OnItemPropertyChanged;


            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        /// <summary>
        /// The selected grid row, set through binding; OnItemPropertyChanged and Deleterow act on
        /// this row, whichever item raised the change.
        /// </summary>
        public Detailetapesfabrications MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }

        void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Also skips changes made while no row is selected, such as items being filled
                // before the user picks one.
                if (IsLockedPrix == true)
                    return;

                if (MyCurrentItem == null)
                    return;

                IsLockedPrix = true;

                // The edited grid row is matched by id, and its database row by that same id;
                // either lookup coming back empty throws on the next line, which the catch reports
                // after releasing IsLockedPrix.
                var toUpdate = itemdet.Where(item => item.id == MyCurrentItem.id).FirstOrDefault();
                var myrow = MyDetailfabrication.Where(x => x.etapesfabricationid == toUpdate.id).FirstOrDefault();

                // myrow was read with AsNoTracking, so attaching it to a new context and marking
                // it Modified makes SaveChanges update all its columns; only consigne, reel and
                // visa_operateur come from the edit, and etapes and ordre reach the database only
                // through Save.
                using (departmentContext context = new())
                {
                    myrow.consigne = toUpdate.consigne;
                    myrow.reel =toUpdate.reel;
                    myrow.visa_operateur = toUpdate.visa_operateur;
                    context.etapesfabrications.Attach(myrow);
                    context.Entry(myrow).State = EntityState.Modified;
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

        /// <summary>
        /// Each read runs a new query for configuration rows of page 4 and type 3, so the seeding
        /// loop in remplir_etapes queries the database several times per step.
        /// </summary>
        public ObservableCollection<configfichesuiveuse> Lookupconfigfichesuiveuse =>
   new ObservableCollection<configfichesuiveuse>(configfichesuiveuse.GetInfo(mycontext.configfichesuiveuses.AsNoTracking()
           .Where(x => x.pageimpression == 4 && x.typeid==3)));

        /// <summary>
        /// Each read wraps itemdet in a new view; the items themselves are shared, so edits made
        /// through any view land in itemdet.
        /// </summary>
        public ListCollectionView Listedets => new(itemdet);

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
        /// Reads the run's steps ordered by ordre, creates them when none exist, then rebuilds
        /// itemdet from them; each command calls it after writing so that the grid matches the
        /// database.
        /// </summary>
        public void remplir_etapes()
        {
            try
            {
                MyDetailfabrication = new ObservableCollection<etapesfabrication>(etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking()
      .Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 4 && x.typeid == 3)).OrderBy(x => x.ordre));
                if (itemdet != null) itemdet.Clear();
                // When the run has no steps yet, they are created once and then read back; if no
                // configuration rows exist, the method returns with itemdet empty.
                if (!MyDetailfabrication.Any())
                {
                    /* V 3.3 refaire le mode operatoire */
                    if (!Lookupconfigfichesuiveuse.Any())
                    {
                        return;
                    }

                    // The mydbinit.etapefabricationstatique flag picks the source: true copies the
                    // latest earlier run, false builds the steps from configuration rows.
                    if (mydbinit.etapefabricationstatique)
                    {
                        // The source is the most recent other run, by fichesuiveusedate, with the
                        // same produitid and nomenclatureid; if there is none, nothing is added
                        // and the reload below finds no rows.
                        var lastprod =
                            mycontext.fichesuiveuses.Where(x => x.fichesuiveuseid!=Entity.fichesuiveuseid && x.produitid == Entity.produitid && x.nomenclatureid == Entity.nomenclatureid)
                            .OrderByDescending(x => x.fichesuiveusedate)
                            .FirstOrDefault();
                        if (lastprod != null)
                        {
                            // Each copied step keeps its text and ordre but gets this run's
                            // fichesuiveuseid and a new key.
                            var oldetapes = etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking()
                                             .Where(x => x.fichesuiveuseid == lastprod.fichesuiveuseid
                                             && x.pageimpression == 4 && x.typeid == 3)).OrderBy(x => x.ordre);

                            using (departmentContext context = new departmentContext())
                            {
                                try
                                {
                                    foreach (var item in oldetapes)
                                    {
                                        context.etapesfabrications.Add(new etapesfabrication()
                                        {
                                            etapes =item.etapes,
                                            consigne = item.consigne,
                                            reel = item.reel,
                                            visa_operateur = item.visa_operateur,
                                            ordre = item.ordre,
                                            pageimpression = 4,
                                            typeid = 3,
                                            typelibelle = item.typelibelle,
                                            fichesuiveuseid = Entity.fichesuiveuseid
                                        });
                                    }

                                    context.SaveChanges();
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }
                    else
                    {
                        // One step per distinct ordre. For each, the four fields are looked up by
                        // trimmed paramname, and a missing name gives an empty string. Example:
                        // rows (1, Etapes, X), (1, Reel, Y) and (2, Etapes, Z) give two steps:
                        // ordre 1 with etapes X and reel Y, and ordre 2 with etapes Z, with the
                        // other fields empty.
                        List<int> conf = Lookupconfigfichesuiveuse.Select(x => x.ordre).Distinct().ToList();
                        using (departmentContext context = new departmentContext())
                        {
                            try
                            {

                                foreach (var myconf in conf)
                                {
                                    string myetapes = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Etapes")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Etapes").FirstOrDefault().paramvalue : "";
                                    string myconsigne = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Consigne")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Consigne").FirstOrDefault().paramvalue : "";
                                    string myreel = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Reel")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Reel").FirstOrDefault().paramvalue : "";
                                    string myvisa_operateur = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Visa operateur")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Visa operateur").FirstOrDefault().paramvalue : "";
                                    
                                    // Every step takes typelibelle from the first configuration
                                    // row.
                                    string typelibelle = Lookupconfigfichesuiveuse.FirstOrDefault().typelibelle;
                                    context.etapesfabrications.Add(new etapesfabrication() { etapes = myetapes, consigne = myconsigne, reel = myreel, visa_operateur = myvisa_operateur, ordre = myconf, pageimpression = 4, typeid = 3, typelibelle = typelibelle, fichesuiveuseid = Entity.fichesuiveuseid });

                                }
                                context.SaveChanges();
                            }
                            catch
                            {
                                context.Database.RollbackTransaction();
                            }
                        }
                    }

                    // This reload has no OrderBy, so right after seeding the rows keep the order
                    // the database returns; later calls sort by ordre.
                    MyDetailfabrication = new ObservableCollection<etapesfabrication>(etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking()
      .Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 4 && x.typeid == 3)));
                }

                if (MyDetailfabrication.Any())
                {
                    // itemdet, cleared above, is refilled, so the grid always shows a copy of the
                    // rows just read; its id keeps the database key used by Save and Deleterow.
                    foreach (var item in  MyDetailfabrication)
                    {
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
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// ------------------------------------COMMAND------------------------------------
        /// </summary>

        [CommandAttribute]
        public void Save()
        {
            // One UPDATE per item, keyed by id, runs inside a single transaction, with null text
            // stored as an empty string. A failure rolls back all rows and is rethrown to the
            // outer catch, which reports it.
            try
            {
                using (departmentContext context = new ())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        foreach (var item in itemdet)
                        {
                            context.Database.ExecuteSqlRaw("update etapesfabrications set ordre={0}, etapes={1},consigne={2},reel={3},visa_operateur={4} where etapesfabricationid={5}",
                                item.ordre, item.etapes ?? "", item.consigne ?? "", item.reel ?? "", item.visa_operateur ?? "", item.id);
                        }

                        context.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        context.Database.RollbackTransaction();
                        throw;
                    }

                    // This success message appears only after a successful commit.
                    DXMessageBox.Show("Opération Effectuée avec succès");
                    // The reload replaces itemdet with fresh copies, sorted by ordre, so a changed
                    // ordre shows up as a new position.
                    remplir_etapes();
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        [CommandAttribute]
        public void Addrow()
        {
            try
            {
               
                // The new step goes after the current count: with 3 steps loaded, it gets ordre 4.
                // The local context below hides the mycontext property.
                var myrow = MyDetailfabrication.Count;
                myrow++;
                using (departmentContext mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.etapesfabrications.Add(new etapesfabrication() { 
                            ordre = myrow, 
                            etapes = "", 
                            fichesuiveuseid = Entity.fichesuiveuseid, 
                            pageimpression = 4, 
                            typeid = 3, 
                            typelibelle =  Mytypelibelle });
                        mycontext.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        DXMessageBox.Show(e.Message);
                    }
                  

                }
                // Runs even when the insert failed, after its error has been shown.
                remplir_etapes();

            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        [CommandAttribute]
        public void Deleterow()
        {
            try
            {
                if (MyCurrentItem == null)
                    return;
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        // The key must also belong to the current run; if no row matches, the
                        // method does nothing, with no message.
                        var myrow = context.etapesfabrications.Where(x => x.etapesfabricationid == MyCurrentItem.id && x.fichesuiveuseid == Entity.fichesuiveuseid).FirstOrDefault();
                        if (myrow != null)
                        {
                            // Answering No returns before Remove, leaving the database and the
                            // grid unchanged.
                            if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                                return;
                            context.etapesfabrications.Remove(myrow);
                            context.SaveChanges();
                            remplir_etapes();
                        }
                    }
                    catch (Exception e)
                    {
                        DXMessageBox.Show(e.Message);
                    }
                }

            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }


        }
        public DevExpress.Xpf.Grid.GridControl griddet { get; set; }

        [CommandAttribute]
        public void loadgrid(object obj)
        {
            try
            {
                // Keeps the first non-null grid passed in; later calls never replace it, and an
                // argument that is not a GridControl throws into the catch.
                if (obj != null)
                {
                    if (griddet == null)
                        griddet = (DevExpress.Xpf.Grid.GridControl)obj;
                }


            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }

        }

        private void AssociatedObject_QueryRowHeight(object sender, Syncfusion.UI.Xaml.Grid.QueryRowHeightEventArgs e)
        {
           
        }
    }
    public partial class modeoperatoireView : Page
    {
        public modeoperatoireView()
        {
            try
            {
                // The view model is assigned before InitializeComponent, so bindings resolve
                // against it from the start; its constructor already loads the steps and reports
                // its own errors.
                this.DataContext = new modeoperatoireViewModel();
                InitializeComponent();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }

        }

        private void PART_NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Moves forward to the controleduvracView page through this page's
                // NavigationService.
                var mypage = new controleduvracView();
                this.NavigationService.Navigate(mypage);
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
                // GoBack throws when the journal has no back entry; the catch then shows that
                // message.
                this.NavigationService.GoBack();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
