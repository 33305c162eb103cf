/*
 * Backs a page that edits the ordered manufacturing steps of the current follow-up sheet: the
 * etapesfabrications rows with pageimpression 6 and typeid 7 whose fichesuiveuseid matches the
 * sheet taken from fichesuiveuseViewModel.Defaultfichesuiveuse. remplir_etapes loads those rows.
 * When none exist, it first seeds them from the previous sheet of the same product or from
 * configfichesuiveuses. It then mirrors the rows into itemdet as Detailetapesfabrications wrappers
 * whose id carries etapesfabricationid. Edits to a wrapper are written back at once for the row
 * selected in MyCurrentItem. The Save, Addrow and Deleterow commands write through short-lived
 * contexts and then call remplir_etapes to rebuild both collections.
 */
using Galvalia.Localization;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;



namespace Galvalia.Views
{
    public class modeoperatoire2ViewModel : ViewModelBase
    {

        /// <summary>
        /// Lazily created context that lives as long as the view model and serves the reads; every
        /// write below opens its own departmentContext instead and disposes it right after
        /// SaveChanges.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } }

       
        private departmentContext _context;
      





        #region Binding properties

        string myobservation;

        /// <summary>
        /// Shared observation text for the whole page; it is read from the first loaded row and
        /// written into every row by Save.
        /// </summary>
        public string Myobservation
        {          
            get { return myobservation; }
            set
            {
                if (myobservation != value)
                {
                    myobservation = value;
                  
                }
                // Raised even when the value is unchanged, so remplir_etapes can force the binding
                // to refresh.
                RaisePropertyChanged("Myobservation");

            }
        }
      

        /// <summary>
        /// Used as typelibelle for rows created by Addrow.
        /// </summary>
        string Mytypelibelle = "MODE OPERATOIRE";

        
        /// <summary>
        /// Grid-facing copies of the loaded rows; the collection keeps a PropertyChanged
        /// subscription on each item it holds, so edits reach OnItemPropertyChanged.
        /// </summary>
        private ObservableCollection<Detailetapesfabrications> itemdet = new ObservableCollection<Detailetapesfabrications>();
        private ObservableCollection<etapesfabrication> _Detailfabrication = new ObservableCollection<etapesfabrication>();
        Syncfusion.UI.Xaml.Grid.GridRowSizingOptions gridRowResizingOptions = new Syncfusion.UI.Xaml.Grid.GridRowSizingOptions();
        List<string> excludeColumns = new List<string>();
        double Height = double.NaN;
        #endregion
        /// <summary>
        /// The sheet every query and insert is scoped to through fichesuiveuseid. If
        /// Defaultfichesuiveuse is null, the assignment throws and the constructor only shows the
        /// message, leaving itemdet empty.
        /// </summary>
        fichesuiveuse Entity;
        public modeoperatoire2ViewModel()
        {
            try
            {
               

                Entity = fichesuiveuseViewModel.Defaultfichesuiveuse.Entity;
                // Subscribed before remplir_etapes fills itemdet, so the initial items already get
                // their handler.
                itemdet.CollectionChanged += _itemdet_CollectionChanged;
                remplir_etapes();
            
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void _itemdet_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Items added to itemdet start forwarding their property changes.
                if (e.NewItems != null)
                {

                    foreach (Detailetapesfabrications item in e.NewItems)
                    {
                        (item as INotifyPropertyChanged).PropertyChanged += OnItemPropertyChanged;
                    }
                }
                if (e.OldItems != null)
                {

                    // Items removed from itemdet stop forwarding, so a dropped wrapper no longer
                    // triggers database writes.
                    foreach (Detailetapesfabrications item in e.OldItems)
                    {
                        (item as INotifyPropertyChanged).PropertyChanged -= OnItemPropertyChanged;
                    }
                }
            }
            catch (Exception ex)
            {

                DXMessageBox.Show("Erreur", ex.Message);
            }

        }



        Detailetapesfabrications myCurrentItem;

        public Detailetapesfabrications MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
               

                RaisePropertyChanged("MyCurrentItem");

            }
        }

        /// <summary>
        /// Reentrancy guard for OnItemPropertyChanged; it is cleared on both the success and the
        /// exception path so later edits are not blocked.
        /// </summary>
        bool IsLockedPrix;

        /// <summary>
        /// The row written is the one in MyCurrentItem, not the sender. If nothing is selected, the
        /// edit stays only in memory until Save.
        /// </summary>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix)
                    return;
                if (MyCurrentItem == null)
                    return;

                IsLockedPrix = true;

                // Resolves the selected wrapper in itemdet by id, then its source entity in
                // MyDetailfabrication by etapesfabricationid, which remplir_etapes copied into
                // that id.
                var toUpdate = itemdet.Where(item => item.id == MyCurrentItem.id).FirstOrDefault();

                var mydet = MyDetailfabrication.Where(x => x.etapesfabricationid == toUpdate.id).FirstOrDefault();

                using (var context = new departmentContext())
                {


                    mydet.consigne=toUpdate.consigne;
                    mydet.reel=toUpdate.reel;
                    mydet.visa_operateur= toUpdate.visa_operateur;
                    // mydet was loaded with AsNoTracking, so it is attached to the fresh context
                    // and marked Modified. EF Core then updates every mapped column of that row
                    // from the entity, not only the three copied above.
                    context.etapesfabrications.Attach(mydet);
                    context.Entry(mydet).State = EntityState.Modified;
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
        /// Each read runs a new query and returns a new collection, so repeated reads in
        /// remplir_etapes each hit the database.
        /// </summary>
        public ObservableCollection<configfichesuiveuse> Lookupconfigfichesuiveuse
        {
            get
            {

                return new ObservableCollection<configfichesuiveuse>(configfichesuiveuse.GetInfo(mycontext.configfichesuiveuses.AsNoTracking().Where(x => x.pageimpression == 6 && x.typeid == 7)));
            }
        }

        /// <summary>
        /// Each read wraps itemdet in a new ListCollectionView; the items are shared, but sorting
        /// and current position are not carried between reads.
        /// </summary>
        public ListCollectionView Listedets
        {
            get
            {
                return new ListCollectionView(itemdet);
            }
        }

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
                _Detailfabrication = value; RaisePropertyChanged("Detailfabrication");
            }
        }

        /// <summary>
        /// Rebuilds MyDetailfabrication from the database and refills itemdet. It is called on
        /// construction and after each command that writes.
        /// </summary>
        public void remplir_etapes()
        {
            try
            {               

                // Loads this sheet's step rows for page 6, type 7, sorted by ordre.
                MyDetailfabrication = new ObservableCollection<etapesfabrication>(etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 6 && x.typeid == 7)).OrderBy(x => x.ordre));
                if (itemdet != null) itemdet.Clear();

                // Seeding only happens when the sheet has no rows yet. With no
                // configfichesuiveuses rows for page 6 and type 7, it returns, leaving itemdet
                // empty.
                if (!MyDetailfabrication.Any())
                {
                    if (!Lookupconfigfichesuiveuse.Any())
                        return;

                    if (mydbinit.etapefabricationstatique)
                    {

                        // Picks the most recent other sheet, by fichesuiveusedate, that has the
                        // same produitid and nomenclatureid as the current one.
                        var lastprod = mycontext.fichesuiveuses.Where(x => x.fichesuiveuseid != Entity.fichesuiveuseid && x.produitid == Entity.produitid && x.nomenclatureid == Entity.nomenclatureid).OrderByDescending(x => x.fichesuiveusedate).FirstOrDefault();
                        if (lastprod != null)
                        {
                            var list1 = etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking()
                        .Where(x => x.fichesuiveuseid == lastprod.fichesuiveuseid && x.pageimpression == 6 && x.typeid == 7)).OrderBy(x => x.ordre);


                            using (var context = new departmentContext())
                            {
                                try
                                {

                                    // Copies each step's text fields and ordre onto new rows owned
                                    // by the current sheet; observation is not copied. If anything
                                    // fails, the exception is swallowed and no message is shown.
                                    foreach (var item in list1)
                                    {
                                        context.etapesfabrications.Add(new etapesfabrication
                                        {
                                            etapes = item.etapes,
                                            consigne = item.consigne,
                                            reel = item.reel,
                                            visa_operateur = item.visa_operateur,
                                            ordre = item.ordre,
                                            pageimpression = 6,
                                            typeid = 7,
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
                        // Each distinct ordre among the config rows becomes one step row.
                        var mylist = Lookupconfigfichesuiveuse.Select(x => x.ordre).Distinct().ToList();
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                foreach (var myconf in mylist)
                                {
                                    // For this ordre, the first config row whose trimmed paramname
                                    // matches supplies paramvalue, falling back to an empty string
                                    // when mycalcul.Count reports none. For example, config rows
                                    // (ordre 1, Etapes, A), (ordre 1, Consigne, B) and (ordre 2,
                                    // Etapes, C) give two rows: ordre 1 with A and B, and ordre 2
                                    // with C and empty consigne, reel and visa_operateur.
                                    var etapes = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Etapes")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Etapes").FirstOrDefault().paramvalue : "";
                                    var consigne = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Consigne")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Consigne").FirstOrDefault().paramvalue : "";
                                    var reel = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Reel")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Reel").FirstOrDefault().paramvalue : "";
                                    var visa_operateur = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Visa operateur")) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Visa operateur").FirstOrDefault().paramvalue : "";
                                    // Every seeded row takes typelibelle from the first config
                                    // row.
                                    var typelibelle = Lookupconfigfichesuiveuse.FirstOrDefault().typelibelle;

                                    context.etapesfabrications.Add(new etapesfabrication
                                {
                                    etapes = etapes,
                                    consigne = consigne,
                                    reel =reel,
                                    visa_operateur =visa_operateur,
                                    ordre=myconf,
                                    pageimpression = 6,
                                    typeid = 7,
                                    typelibelle = typelibelle,
                                    fichesuiveuseid = Entity.fichesuiveuseid
                                });
                                }
                                context.SaveChanges();

                            }
                            catch (Exception)
                            {
                                context.Database.RollbackTransaction();
                            }
                        }

                    }
                    
                    // Re-reads the freshly inserted rows so the wrappers below carry their
                    // database-generated ids.
                    MyDetailfabrication = new ObservableCollection<etapesfabrication>(etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 6 && x.typeid == 7)));
                }

                if (MyDetailfabrication.Any())
                {

                    // The page shows one observation, taken from the first row.
                    Myobservation = MyDetailfabrication.FirstOrDefault().observation;
                    RaisePropertyChanged("Myobservation");

                    foreach (var item in MyDetailfabrication)
                    {

                        // id holds etapesfabricationid; OnItemPropertyChanged, Save and Deleterow
                        // all locate the database row through it.
                        itemdet.Add(new Detailetapesfabrications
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
        #region Vue Command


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

                            // Null text fields are stored as empty strings, and the single
                            // Myobservation value is written into every row of the page.
                            context.Database.ExecuteSqlRaw("update etapesfabrications set ordre={0}, etapes={1},observation={2} , consigne={3},reel={4},visa_operateur={5} " +
                                "where etapesfabricationid={6}", item.ordre, item.etapes ?? "", Myobservation ?? "", item.consigne ?? "", item.reel ?? "", item.visa_operateur ?? "", item.id);

                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception )
                    {
                        
                        context.Database.RollbackTransaction();
                        // Rethrown so the outer catch shows the error and the success message and
                        // reload are skipped.
                        throw;
                    }

                    DXMessageBox.Show("Opération Effectuée avec succès");
                    // The reload replaces all wrappers with fresh copies read from the database.
                    remplir_etapes();
                }
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        [Command]

        public void Addrow()
        {
            try
            {
                

                var count = MyDetailfabrication.Count();
                count = count + 1;
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.etapesfabrications.Add(new etapesfabrication { ordre = count, etapes = "", fichesuiveuseid = Entity.fichesuiveuseid,pageimpression=6,typeid=7,typelibelle=Mytypelibelle });
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {

                        // An insert failure is reported here, and remplir_etapes still runs
                        // afterwards.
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
                var count = MyDetailfabrication.Count();
              

                using (var context = new departmentContext())
                {
                    try
                    {

                        // Matches on both the row id and the current sheet, so only a row
                        // belonging to this sheet can be deleted.
                        var detoffre = context.etapesfabrications.Where(x => x.etapesfabricationid == MyCurrentItem.id && x.fichesuiveuseid == Entity.fichesuiveuseid).FirstOrDefault();

                        if (detoffre != null)
                        {
                            // The confirmation is asked only once the row is found; answering No
                            // returns before anything is removed.
                            if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                                return;

                            context.etapesfabrications.Remove(detoffre);
                            context.SaveChanges();
                            // Reloading drops the deleted row's wrapper, whose handler is detached
                            // by _itemdet_CollectionChanged.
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
        public GridControl griddet { get; set; }
        [Command]
        public void loadgrid(object obj)
        {
            try 
            {


                if (obj != null && griddet == null)
                {
                    griddet = (GridControl)obj;
                }

            } catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion

      
      
        private void AssociatedObject_QueryRowHeight(object sender, Syncfusion.UI.Xaml.Grid.QueryRowHeightEventArgs e)
        {
          
        }
    }
    }

namespace Galvalia.Views
{

    /// <summary>
    /// Logique d'interaction pour modeoperatoire2View.xaml
    /// </summary>
    public partial class modeoperatoire2View : Page
    {
        public modeoperatoire2View()
        {
           
            try
            {


                 // The view model is assigned before InitializeComponent so that bindings resolve
                 // against it as the XAML is built.
                 DataContext = new modeoperatoire2ViewModel();
                InitializeComponent();
            }
            catch(Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        private void PART_NextPageButton_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Each click builds a new controleduvracView and navigates to it.
                controleduvracView mynew = new controleduvracView();
                NavigationService.Navigate(mynew);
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
                // GoBack throws when the journal has no back entry; the catch turns that into a
                // message box.
                NavigationService.GoBack();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


    }
}
