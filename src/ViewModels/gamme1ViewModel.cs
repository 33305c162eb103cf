/*
 * Lets the user edit a gamme1 record and its ordered list of detgamme1 lines, each line tying the
 * record to one taille. Available tailles are read from a separate departmentContext into
 * itemstaille. Selected tailles are appended as lines with rising ordree values. Rows can be moved
 * up or down, which swaps their ordree values, or deleted in memory, in which case they are kept
 * in deleteddetgamme1 until Savedetgamme writes inserts, deletes and the new order in one
 * transaction. Getgriddet must have stored the lines grid before MoveRowUp or MoveRowDown run, and
 * ViewLoaded resets the per-view state.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;

namespace Galvalia.ViewModels
{
    [POCOViewModel]
    public class gamme1ViewModel : SingleObjectViewModel<gamme1, int, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>
    {

        /// <summary>
        /// Builds the instance through ViewModelSource, so the public methods marked [Command] are
        /// exposed as commands on the generated view model.
        /// </summary>
        public static gamme1ViewModel Create(
     DevExpress.Mvvm.DataModel.IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null,ViewModelInitInfo parametre = null, string docid = null )
        {
            return ViewModelSource.Create(() => new gamme1ViewModel(unitOfWorkFactory,parametre, docid));
        }
        private departmentContext _context;
        /// <summary>
        /// Lazily creates a departmentContext of its own, apart from the unit of work used by the
        /// base class, and reuses it for every later read of tailles and stored lines.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
        }
        /// <summary>
        /// Falls back to the shared unit of work factory when none is passed. The available tailles
        /// are loaded once here, sorted by tailleid. The add, delete and save commands are gated by
        /// MYISenabled.
        /// </summary>
        public gamme1ViewModel(DevExpress.Mvvm.DataModel.IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.gamme1s, x => x.gamme1libelle)
        {
            OnParameterChanged(parametre);
            Docid = docid;
            this.Selected = new System.Collections.ObjectModel.ObservableCollection<object>();
            this.itemstaille = new System.Collections.ObjectModel.ObservableCollection<taille>(mycontext.tailles.Where(x => x.bloque.Equals(false)).OrderBy(x => x.tailleid).ToList());   
            this.AddselecttailleCommand = new RelayCommand(Addselecttaille, MYISenabled);
            this.AddtailleCommand = new RelayCommand(Addtaille);
            this.DeletedetgammeCommand = new RelayCommand(Deletedetgamme, MYISenabled);
            this.SavedetgammeCommand = new RelayCommand(Savedetgamme, MYISenabled);
            this.NewCommand = new RelayCommand(New);
            this.RefreshtailleCommand = new RelayCommand(Refreshtaille);

        }
        /// <summary>
        /// Commands that write lines need gamme1id, so they stay disabled while the entity is new.
        /// </summary>
        private bool MYISenabled(object o)
        {
            return !IsNew();
        }
        /// <summary>
        /// Lines removed in memory, holding at most one entry per tailleid, that Savedetgamme may
        /// delete from the database.
        /// </summary>
        ObservableCollection<detgamme1> deleteddetgamme1 = new ObservableCollection<detgamme1>();

        private ObservableCollection<taille> _Selected = new ObservableCollection<taille>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler eh = PropertyChanged;
            if (eh != null)
            {
                eh(this, e);
            }
        }
        [Command]
        public void Getgriddet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    this.griddet = obj as SfDataGrid;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void MoveRowUp(object obj)
        {
            try
            {
                //enreg ligne selectionnée
                detgamme1 MyselctLigne = MyCurrentItem;

                //recupeartion numero ligne
                int selectedIndex = this.griddet.SelectedIndex;
                // The first row has nothing above it to swap with.
                if (selectedIndex == 0)
                {
                    return;
                }
                griddet.ResolveToRowIndex(MyCurrentItem);

                //recupération des lignes                
                detgamme1 myligneencour = griddet.View.Records[selectedIndex - 1].Data as detgamme1;
                detgamme1 obj2 = griddet.View.Records[selectedIndex].Data as detgamme1;
                //Update row index values
                int val;
                int val1;
                val = obj2.ordree;
                val1 = myligneencour.ordree;

                // Writing through the view's property accessor makes the grid show the swapped
                // ordree values at once. Example: A (ordree 1) at index 0 and selected B (ordree
                // 2) at index 1 give val 2 and val1 1, so A becomes 2 and B becomes 1.
                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[selectedIndex - 1].Data, "ordree", val);

                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[selectedIndex].Data, "ordree", val1);

                // index is the position of the upper row. After both rows are removed, inserting
                // the lower row at index and the upper row at index+1 swaps them in the list.
                int index = itemsgamme1.IndexOf(myligneencour);
                itemsgamme1.Remove(myligneencour);
                itemsgamme1.Remove(obj2);
                obj2.ordree = val1;
                myligneencour.ordree = val;
                itemsgamme1.Insert(index, obj2);
                itemsgamme1.Insert(index + 1, myligneencour);
                // The selected row moves with the swap, so the current item is restored and
                // announced to keep the selection on it.
                griddet.View.MoveCurrentTo(MyCurrentItem);
                MyCurrentItem = MyselctLigne;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }
        [Command]
        public void MoveRowDown(object obj)
        {
            try
            {
                //enreg ligne selectionnée
                detgamme1 MyselctLigne = MyCurrentItem;

                //recupeartion numero ligne
                int selectedIndex = this.griddet.SelectedIndex;
                // The last row has nothing below it to swap with.
                if (selectedIndex == this.griddet.View.Records.Count - 1)
                {
                    return;
                }

                //recupération des lignes           
                detgamme1 myligneencour = griddet.View.Records[selectedIndex + 1].Data as detgamme1;
                detgamme1 obj2 = griddet.View.Records[selectedIndex].Data as detgamme1;

                //Update row index values
                int val;
                int val1;
                val = obj2.ordree;
                val1 = myligneencour.ordree;

                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[selectedIndex + 1].Data, "ordree", val);

                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[selectedIndex].Data, "ordree", val1);

                // index is the position of the lower neighbour. Example: selected A at 0 and B at
                // 1 give index 1. After both are removed, A is inserted at 0 and then B at 0,
                // which pushes A to 1 and leaves the order B, A.
                int index = itemsgamme1.IndexOf(myligneencour);
                itemsgamme1.Remove(myligneencour);
                itemsgamme1.Remove(obj2);
                obj2.ordree = val1;
                myligneencour.ordree = val;
                itemsgamme1.Insert(index - 1, obj2);
                itemsgamme1.Insert(index - 1, myligneencour);
                griddet.View.MoveCurrentTo(MyCurrentItem);
                MyCurrentItem = MyselctLigne;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// Raises this class's own PropertyChanged event. Isenabled and MyCurrentItem use it, while
        /// Itemsgamme1 uses RaisePropertyChanged.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        SfDataGrid griddet;
        /// <summary>
        /// Also assigned directly in OnEntityChanged and ViewLoaded, where no change notification
        /// is raised.
        /// </summary>
        bool _isenabled;
        /// <summary>
        /// get / set is enabled property.
        /// </summary>
        public bool Isenabled
        {
            get
            {
                return _isenabled;
            }
            set
            {
                _isenabled = value;
                this.OnPropertyChanged("Isenabled");
            }
        }
        detgamme1 myCurrentItem;
        /// <summary>
        /// get / set My Current Item property.
        /// </summary>
        public detgamme1 MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                myCurrentItem = value;
                this.OnPropertyChanged("MyCurrentItem");
            }
        }
             /// <summary>
             /// Backing list for the grid. An empty list is loaded from the database by the
             /// getter until a load has been done.
             /// </summary>
             ObservableCollection<detgamme1> itemsgamme1 = new ObservableCollection<detgamme1>();
             bool itemsgamme1charge;
        /// <summary>
        /// get / set Itemsgamme1 property.
        /// </summary>
        public ObservableCollection<detgamme1> Itemsgamme1
        {
            get
            {
                try
                {
                    // The lines are loaded lazily, sorted by ordree, when the list is null, or
                    // empty and not yet loaded, and an entity exists. Rows deleted in memory
                    // stay deleted.
                    if (this.Entity != null)
                    {
                        // itemsgamme1charge is set after the first load. Without it, deleting
                        // every line would leave an empty list that the next read reloads from the
                        // database.
                        if (itemsgamme1 == null || (itemsgamme1.Count == 0 && !itemsgamme1charge))
                        {
                            // Stored lines for the current gamme1id are read through mycontext in
                            // ordree order and passed through detgamme1.Getdetgamme1Info before
                            // being copied into a new collection.
                            itemsgamme1 = new ObservableCollection<detgamme1>(detgamme1.Getdetgamme1Info( this.mycontext.detgamme1s.Where(x=>x.gamme1id== this.Entity.gamme1id).OrderBy(x=>x.ordree)).ToList());
                            itemsgamme1charge = true;
                        }
                    }
                    return itemsgamme1;
                }
                catch (Exception ex)
                { }
                // When loading throws, the exception is swallowed and bindings get null.
                return null;
            }
            set
            {
                itemsgamme1 = value;
                this.RaisePropertyChanged(x => x.Itemsgamme1);
            }
        }
        ObservableCollection<taille> itemstaille = new ObservableCollection<taille>();
        /// <summary>
        /// A new view is built on each read, so sorting, filtering or the current position on one
        /// view is not kept by the next. Every view shares itemstaille, so Refreshtaille's in-place
        /// changes show through all of them.
        /// </summary>
        public ListCollectionView Viewtaille
        {
            get
            {
                return new ListCollectionView(this.itemstaille);
            }
        }
        public ICommand NewCommand { get; set; }

        public ICommand AddselecttailleCommand { get; set; }
        public ICommand AddtailleCommand { get; set; }
        public ICommand RefreshtailleCommand { get; set; }
        public ICommand SavedetgammeCommand { get; set; }
        public ICommand DeletedetgammeCommand { get; set; }
        private void New(object myvals)
        {
            try
            {
                // The current document is closed first, then an empty gamme1 document is opened.
                // Errors are swallowed.
                Close();
                DocumentManagerService.ShowNewEntityDocument<gamme1>(this, null);
            }
            catch (Exception ex)
            { }
        }

        private void Refreshtaille(object myvals)
        {
            try
            {
                // The collection is cleared and refilled in place so that existing bindings keep
                // the same instance.
                this.itemstaille.Clear();
                this.itemstaille.OrderBy(x => x.tailleid);
                // Blocked tailles are left out. Unlike the constructor, this sorts by ordre, and
                // the entities are not tracked by mycontext.
                var mylistaille = mycontext.tailles.AsNoTracking().Where(x => x.bloque == false).OrderBy(x => x.ordre).ToList();
                foreach (var item in mylistaille)
                {
                    this.itemstaille.Add(item);
                }
            }
            catch (Exception ex)
            { }
        }
        private void Deletedetgamme(object myvals)
        {
            try
            {
                if (this.myCurrentItem != null)
                {
                    if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, DXMessageBox.MessageBoxType.ConfirmationWithYesNo) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    // The line is found by the entity id and the current row's tailleid, which
                    // works because Addselecttaille adds at most one line per taille.
                    detgamme1 mydetgmame1 = this.itemsgamme1.Where(x=>x.gamme1id.Equals(this.Entity.gamme1id) && x.tailleid.Equals(this.myCurrentItem.tailleid)).FirstOrDefault();
                    if (mydetgmame1 != null)
                    {
                       // The tailleid check keeps deleteddetgamme1 to one entry per taille even if
                       // the same taille is added and deleted again.
                       if( deleteddetgamme1.Where(x => x.tailleid.Equals(this.myCurrentItem.tailleid)).FirstOrDefault() == null)
                        {
                            deleteddetgamme1.Add(mydetgmame1);
                        }
                        itemsgamme1.Remove(mydetgmame1);
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        private void Addtaille(object myvals)
        {
            try
            {
               
                var viewModelInitInfo = new ViewModelInitInfo();
                viewModelInitInfo.UnitOfWorkPolicy = UnitOfWorkPolicy.None;
                viewModelInitInfo.UnitOfWorkFactory = null;
                viewModelInitInfo.IsSharedTreeRoot = false;
                var tailleCollectionView = new LorraFen.Views.tailleCollectionView();
                // Opens the taille list in a new tab so tailles can be edited there.
                // RefreshtailleCommand reloads the local list afterwards.
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(tailleCollectionView, "Tailles", "tailleCollectionView", null));
            }
            catch (Exception ex)
            { }

        }

        [Command]
        public void Rorder(object arr)
        {
            try
            {
                // Nothing is written for an empty list.
                if (!this.Itemsgamme1.Any())
                {
                    return;
                }

                if (DXMessageBox.Show("Modification ordre", "Voulez vous Enregistrer l'ordre affiché ?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                // A short-lived context with its own transaction stores each line's current ordree
                // as shown, without renumbering. The {0} and {1} placeholders are sent as
                // parameters by ExecuteSqlRaw. A line with detgamme1id 0 matches no row. On
                // failure the transaction is rolled back and no message is shown.
                using (var _context = new Model.departmentContext())
                {
                    try
                    {
                        _context.Database.BeginTransaction();
                        foreach (var item in Itemsgamme1)
                        {
                          
                            int p_cbmarq = item.ordree;
                           
                            _context.Database.ExecuteSqlRaw("update detgamme1s set ordree={0} where detgamme1id={1} ", p_cbmarq, item.detgamme1id);
                        }
                        _context.Database.CommitTransaction();
                    }
                    catch (Exception ex1)
                    {
                        _context.Database.RollbackTransaction();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

            private void Savedetgamme(object myvals)
        {
            try
            {
                if (DXMessageBox.Show(Localization.ViewResources.Confirmation_Caption, Localization.ViewResources.Confirmation_Save, DXMessageBox.MessageBoxType.ConfirmationWithYesNo)!=MessageBoxResult.Yes)
                {
                    return;
                }
               int compteur = 0;
                // This query runs on mycontext, outside the transaction opened on _context below,
                // and is run again for each lookup.
                IQueryable<detgamme1> mytable  = this.mycontext.detgamme1s.Where(x => x.gamme1id.Equals(this.Entity.gamme1id));
                using (var _context = new Model.departmentContext())
                {
                    try
                    {

                        _context.Database.BeginTransaction();
                        foreach (var item in itemsgamme1)
                        {
                            compteur ++;
                            item.ordree = compteur;
                            detgamme1 mystored = mytable.Where(x=>x.tailleid.Equals(item.tailleid)).FirstOrDefault();
                            // A line added in memory for a taille that is already stored takes
                            // over the stored row's id, so no duplicate row is inserted.
                            if (mystored != null && item.detgamme1id == 0)
                            {
                                item.detgamme1id = mystored.detgamme1id;
                            }
                            if (mystored==null)
                            {
                                // Only tailles with no stored row are inserted, and they carry
                                // their new ordree.
                                _context.detgamme1s.Add(new detgamme1
                                {
                                    gamme1id = item.gamme1id,
                                    tailleid = item.tailleid,
                                    ordree = item.ordree
                                });
                            }                            
                        }                       
                        foreach (var item in deleteddetgamme1)
                        {
                            detgamme1 mydetgmame10 = mytable.Where(x => x.tailleid.Equals(item.tailleid)).FirstOrDefault();
                            // A stored row is deleted only if its taille has not been added back
                            // to the list since it was removed.
                            if (mydetgmame10!=null && !itemsgamme1.Any(x => x.tailleid.Equals(item.tailleid)))
                            {
                                _context.detgamme1s.Remove(mydetgmame10);
                            }
                        }
                        // Inserts and deletes are saved first, so new rows get their generated ids
                        // before the ordree updates that follow.
                        _context.SaveChanges();
                        //mise a jour ordre
                        foreach (var item in Itemsgamme1)
                        {
                              
                            int p_cbmarq = item.ordree;
                            
                            // A new line takes its id from the entity tracked by _context with the
                            // same tailleid. Example: for [T5 stored as id 12, T7 new], T5 gets
                            // ordree 1 and T7 ordree 2, T7 is inserted and given an id, and then
                            // both ordree values are written.
                            if (item.detgamme1id == 0)
                            {
                                item.detgamme1id = _context.detgamme1s.Local.First(x => x.tailleid.Equals(item.tailleid)).detgamme1id;
                            }
                            _context.Database.ExecuteSqlRaw("update detgamme1s set ordree={0} where detgamme1id={1} ", p_cbmarq, item.detgamme1id);
                        }
                        _context.Database.CommitTransaction();
                        DXMessageBox.Show("Enregistrement effectué avec succés");
                    }
                    catch (Exception ex1)
                    {
                        // Any failure rolls back the inserts, deletes and order updates together
                        // and shows the error.
                        _context.Database.RollbackTransaction();
                        DXMessageBox.Show("Erreur", ex1.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
           

        }
        [Command]
        public void onSelectionChanged(SfDataGrid obj)
        {
            if (obj != null)
            {
                var view = obj;
                // Selected becomes the grid's own SelectedItems collection, so it follows later
                // selection changes without this being called again.
                Selected = view.SelectedItems;
            }
        }
        public ObservableCollection<object> Selected { get; set; }
        private void Addselecttaille(object myvals)
        {
            try
            {
                if (Selected == null)
                {
                    return;
                }
                   int compteur = 0;

                
               
                // Numbering continues from the last line in the list. Example: if the last line
                // has ordree 4 and the user selects T2, which is already present, and T9, only T9
                // is added, with ordree 5.
                detgamme1 Datedocr = itemsgamme1.Where(x => x.gamme1id.Equals(this.Entity.gamme1id)).LastOrDefault();
                if (Datedocr != null)
                {
                    compteur = Datedocr.ordree;
                }
                   
                foreach (var item in Selected)
                {
                    // Each selected item must be a taille. Another type makes the cast throw, and
                    // the exception is swallowed after any earlier items were added.
                    taille ii = (taille)item;
                    // A taille is added only when mycalcul.Count reports zero existing lines with
                    // its tailleid.
                    if (mycalcul.Count(itemsgamme1.Where(x => x.tailleid == ii.tailleid))==0)                        
                    {
                        compteur++;
                        this.itemsgamme1.Add(new detgamme1
                        {
                            tailleid = ii.tailleid,
                            taille = ii,
                            gamme1id = this.Entity.gamme1id,
                            ordree = compteur,
                        });
                    }

                }
            }
            catch (Exception ex)
            { }


        }

        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            // Sets the backing field without raising a notification, so a bound control does not
            // refresh from this.
            this._isenabled = !this.IsNew();
        }
        [Command]
        public void ViewLoaded()
        {
            try
            {
                // Resets the per-view state: the current row, pending deletes and the taille list.
                // itemsgamme1 is not reloaded here.
                this.myCurrentItem = null;
                this._isenabled = !this.IsNew();                
                deleteddetgamme1.Clear();
                Refreshtaille(null);

            }
            catch (Exception ex)
            { }
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
    }
}
