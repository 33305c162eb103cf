/*
 * Edits one cpointage record through a DevExpress single-object view model and keeps the
 * creglement rows linked to it in step. The view hands in its detail grid through loadgrid2, which
 * triggers Remplirbord: it loads the creglement rows whose cpointageid equals the current key,
 * publishes them through cpointageDets and writes their montantnet total into Entity.montant.
 * SaveCore fills the site and number for a new record, saves through the base class, then sets the
 * status of the linked rows to Mystatusid in a separate context. Inserer opens a search dialog for
 * attaching rows. Filtrer detaches the selected rows by clearing their cpointageid and resetting
 * their status to 1, then reloads.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using GridColumn = DevExpress.Xpf.Grid.GridColumn;

namespace Galvalia.ViewModels
{
    public class cpointageViewModel : SingleObjectViewModel<cpointage, long, IdepartmentContextUnitOfWork>
    {
        protected cpointageViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cpointages, x => x.cpointageid)
        {
            // The document id is the same string that CreateDocument also passes as the tab key.
            OnParameterChanged(parametre); Docid = docid;
        }
        public WindowState WindowState
        {
            get;
            set;
        }
        bool _is_first = true;
        /// <summary>
        /// The constructor is protected, so this is the entry point; ViewModelSource builds the
        /// DevExpress POCO proxy that turns [Command] methods into bindable commands.
        /// </summary>
        public static cpointageViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new cpointageViewModel(unitOfWorkFactory, parametre, docid));
        }
        bool _isloaded;
        bool _isopen;
        public override void OnLoaded()
        {
            base.OnLoaded();
            try
            {

                // The flag makes every later OnLoaded call skip this block; exceptions here are
                // swallowed without a message.
                if (!_isloaded)
                {


                    _isloaded = true;



                }
            }
            catch (System.Exception ex)
            {
            }


        }
        public DevExpress.Xpf.Grid.GridControl grid_detail2
        {
            get; set;
        }
        [Command]
        public virtual void loadgrid2(object obj)
        {
            try
            {

                // Only the first non-null grid is kept, so later calls from the view neither
                // replace it nor reload the rows.
                if ((obj != null) && (grid_detail2 == null))
                {
                    grid_detail2 = (GridControl)obj;

                    Remplirbord(null);

                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        public bool ISOPEN
        {
            get { return _isopen; }
            set
            {
                _isopen = value;
                this.RaisePropertyChanged(x => x.ISOPEN);
            }
        }



        #region cpointage
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();

                // Only a record that already has a primary key copies its mode and status into the
                // bound properties. A null status maps to 0; if Mystatusid is already 0, its
                // setter returns early and Entity.statusreglementid stays null.
                if ((Entity != null) && (Repository.HasPrimaryKey(Entity)))
                {

                    Mymodeid = Entity.modereglementid;
                    this.RaisePropertyChanged(vm => vm.Mymodeid);
                    Mystatusid = Entity.statusreglementid.HasValue ? Entity.statusreglementid.Value : 0;
                    this.RaisePropertyChanged(vm => vm.Mystatusid);


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        protected override bool SaveCore()
        {
            var result = false;
            try
            {
                var insert = IsNew();

                if (IsNew())
                {
                    // These must be set before base.SaveCore so they are persisted. The number
                    // comes from Getnumber over untracked cpointages for the year of Entity.date,
                    // for example 2024 when the date falls in that year.
                    Entity.siteid = mydbinit.mysite.siteid;
                    Entity.numero = Model.cpointage.Getnumber(mycontext.cpointages.AsNoTracking(), Entity.date.Year);

                }
                // A chosen Selectedmode takes precedence over the mode already written through
                // Mymodeid.
                if (Selectedmode != null)
                    Entity.modereglementid = Selectedmode.modereglementid;

                result = base.SaveCore();

                // Linked rows are updated only after the base save succeeds, so Entity.cpointageid
                // holds the stored key. The update runs in its own context and transaction; if it
                // fails, it is rolled back silently and the method still returns true.
                if (result)
                using (var db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        // ExecuteSqlRaw turns the {0} and {1} placeholders into database
                        // parameters. Every creglement that points at this record takes the new
                        // status.
                        db.Database.ExecuteSqlRaw("update creglements  set statusreglementid={0} where cpointageid={1}", Mystatusid, Entity.cpointageid);

                        db.Database.CommitTransaction();
                    }
                    catch (System.Exception ex)
                    {
                        db.Database.RollbackTransaction();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return result;
        }
        #region Selectedmode
        public modereglement Selectedmode
        {
            get { return selectedmode; }
            set
            {
                // This is a reference comparison, so assigning the same object raises no
                // notification.
                if (selectedmode == value)
                    return;
                selectedmode = value;
                RaisePropertyChanged(x => x.Selectedmode);
            }
        }
        modereglement selectedmode;
        #endregion

        #region Selectedbord
        creglement _Selectedbord;
        public creglement Selectedbord
        {
            get { return _Selectedbord; }
            set
            {
                if (_Selectedbord == value)
                    return;
                _Selectedbord = value;
                RaisePropertyChanged(x => x.Selectedbord);

            }
        }

        #endregion
        #region Selectedbords
        public ObservableCollection<object> Selectedbords
        {
            get { return _Selectedbords; }
            set
            {
                if (_Selectedbords == value)
                    return;
                _Selectedbords = value;
                RaisePropertyChanged(x => x.Selectedbords);

            }
        }

        #endregion
        /// <summary>
        /// The backing list is replaced by Remplirbord rather than modified in place, so bindings
        /// see a new instance after the change notification.
        /// </summary>
        List<creglement> _cpointageDets = new List<creglement>();
        public List<creglement> cpointageDets
        {
            get
            {
                try
                {

                    return _cpointageDets;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                if (_cpointageDets == value)
                    return;
                _cpointageDets = value;

                RaisePropertyChanged(x => x.cpointageDets);
            }


        }
        #region Selectedstore
        int mymodeid;
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value)
                    return;
                mymodeid = value;
                RaisePropertyChanged(x => x.Mymodeid);
                // The setter writes through to Entity, so it needs a loaded Entity;
                // OnEntityChanged relies on this to keep the property and the entity in step.
                Entity.modereglementid = Mymodeid;
            }
        }
        int mystatusid;
        public int Mystatusid
        {
            get { return mystatusid; }
            set
            {
                if (mystatusid == value)
                    return;
                mystatusid = value;
                RaisePropertyChanged(x => x.Mystatusid);
                Entity.statusreglementid = Mystatusid;
            }
        }
        agenceb selectedagence;
        public agenceb Selectedagence
        {
            get { return selectedagence; }
            set
            {
                // Unlike the other setters, this one raises the change notification even when the
                // value is unchanged.
                if (selectedagence != value)
                {
                    selectedagence = value;

                }

                this.RaisePropertyChanged(x => x.Selectedagence);
            }
        }
        agenceb selectedstatus;
        public agenceb Selectedstatus
        {
            get { return selectedstatus; }
            set
            {
                if (selectedstatus != value)
                {
                    selectedstatus = value;

                }

                this.RaisePropertyChanged(x => x.Selectedstatus);
            }
        }

        public IEntitiesViewModel<agenceb> Lookupagences
        {

            // The lookup lists for the pickers come from the unit of work's agencebs,
            // statusreglements and modereglements sets.
            get { return GetLookUpEntitiesViewModel((cpointageViewModel x) => x.Lookupagences, x => x.agencebs); }
        }
        public IEntitiesViewModel<statusreglement> Lookupstatus
        {

            get { return GetLookUpEntitiesViewModel((cpointageViewModel x) => x.Lookupstatus, x => x.statusreglements); }
        }
        public IEntitiesViewModel<modereglement> Lookupmode
        {

            get { return GetLookUpEntitiesViewModel((cpointageViewModel x) => x.Lookupmode, x => x.modereglements); }
        }
        #endregion
        #region CreateDocument
        //Command to create new Galvalia.Model.cpointage
        [Command]
        public void CreateDocument(object arg)
        {
            try
            {


                var v = "cpointageViewNew";
                // The current document is closed before the new one is opened in its place.
                MyClose();
                // PerChildViewModel with a null factory lets the new view model fall back to
                // UnitOfWorkSource in its constructor, so it gets its own unit of work.
                var viewModelInitInfo = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.PerChildViewModel,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };

               


                // The key is the prefix followed by the long date string of the current day, and
                // it serves as both the docid and the tab identifier.
                v = "cpointageViewNew" + DateTime.Now.ToLongDateString();

                var temp = cpointageViewModel.Create(null, viewModelInitInfo, v);
                // Sharing the parent places the new editor under the same parent as this one.
                temp.ParentViewModel = ParentViewModel;
                DevAVDbViewModel.DefaultMenu.Adddetail(new
                        TabItem(new Galvalia.Views.cpointageView { DataContext = temp }, "Nouveau cpointage",
                        v));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region Inserer
        [Command]
        public void Inserer(object obj)
        {
            try
            {
                // Rows are attached by cpointageid, so an unsaved record has no key to attach them
                // to, and the method returns without opening the dialog.
                if (IsNew()) return;
                var f = new Views.creglementsearch(Mymodeid, Entity.cpointageid, 0,Mystatusid,true);

                // The dialog gets this view model as its parent before it is shown modally.
                f.DataContext.SetParentViewModel(this);
                f.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region Remplirbord
        [Command]
        public void Remplirbord(object obj)
        {
            try
            {

                // Assigning the backing field directly bypasses the setter's equality check, so
                // the change notification is raised by hand on the next line. The rows are read
                // without tracking, so they are not attached to the unit of work.
                _cpointageDets = Enumerable.ToList(creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.cpointageid == Entity.cpointageid)));
               

                this.RaisePropertyChanged(x => x.cpointageDets);
                // For example, two rows with montantnet 100 and 250.5 give 350.5; with no rows the
                // sum is 0.
                Entity.montant = _cpointageDets  .Sum(x => x.montantnet);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        ObservableCollection<object> _Selectedbords = null;

        #endregion
        #region Filtre
        [Command]
        public void Filtrer(object obj)
        {
            try
            {
                // If the grid's SelectedItems is not an ObservableCollection<object>, the as cast
                // yields null and the code falls back to the single Selectedbord.
                if (grid_detail2 != null && grid_detail2.SelectedItems != null)
                    Selectedbords = grid_detail2.SelectedItems as ObservableCollection<object>;

                // Nothing is selected, so nothing happens and no confirmation is shown.
                if (Selectedbord == null && Selectedbords == null) return;
                
                if (DXMessageBox.Show("Voulez Vous Supprimer les lignes selectionnées ?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                using (var db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        if (Selectedbords != null)
                        {
                            foreach (var item in Selectedbords)
                            {
                                var bon = item as creglement;

                                // Each selected row is detached from this record and its status is
                                // reset to 1, all inside one transaction.
                                db.Database.ExecuteSqlRaw("update creglements  set cpointageid=null,statusreglementid=1 where creglementid={0}", bon.creglementid);
                            }
                        }
                        else
                            db.Database.ExecuteSqlRaw("update creglements  set cpointageid=null,statusreglementid=1 where creglementid={0}", Selectedbord.creglementid);

                        db.Database.CommitTransaction();
                    }
                    catch (System.Exception ex)
                    {
                        // A failure rolls back every update in the batch without any message to
                        // the user.
                        db.Database.RollbackTransaction();
                    }
                }
                // The list is reloaded after every confirmed attempt, so the grid shows what is
                // actually in the database.
                Remplirbord(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region print
        [Command]
        public void Myprint(object obj)
        {

        }
        #endregion
        #endregion
    }
}
