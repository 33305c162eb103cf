/*
 * Lists employees as cashiers in a grid and opens an employee editor window to add or edit one.
 * The constructor picks a starting saved view from the "ListCaissierView" view list, and Myviewid
 * tells the view to rebuild its grid columns through the "Myviewrefrech" message. Getgriddet,
 * called from the view with the grid, drives Refresh and the _is_first and refrechcolumns flags
 * that decide when that message goes out. Delete checks for linked journal and ticket rows before
 * it runs a raw SQL delete in its own context. Card and table display modes are kept mutually
 * exclusive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using DevExpress.Mvvm.POCO;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    public class listCaissierViewModel: CollectionViewModel<employee, int, IdepartmentContextUnitOfWork>
    {
        #region statique
        /// <summary>
        /// Builds the instance through ViewModelSource so that the methods marked [Command] are
        /// exposed as commands; with no factory given, the constructor falls back to
        /// UnitOfWorkSource.
        /// </summary>
        public static listCaissierViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new listCaissierViewModel(unitOfWorkFactory));
        }
        #endregion
        #region Public ProjectionView



        int _Myviewid;
        masterview _Selectedview;
        List<masterview> _view;
        List<GridColumn> _visiblecolumns;
        private bool refrechcolumns = true;
        /// <summary>
        /// Reads employees from the unit of work, each row shaped by employee.GetclientInfo. The
        /// starting view is the first saved view flagged isdefault, or else the first flagged
        /// standard. If neither exists, or the lookup returns null, Myviewid stays 0.
        /// </summary>
        protected listCaissierViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.employees, x => Model.employee.GetclientInfo(x))
        {
            var view = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (view != null)
            {
                Myviewid = view.masterviewid;
            }
            else
            {
                var view_standard = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (view_standard != null)
                {
                    Myviewid = view_standard.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

        }

        /// <summary>
        /// After the base reload, and only while refrechcolumns is true, reloads the view list and
        /// writes the current Myviewid back. The setter then sends "Myviewrefrech" once the first
        /// Getgriddet call has finished, so the grid rebuilds its columns.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns == true)
            {
                var id = Myviewid;
                _view = mydbinit.GetListMasterview("ListClientView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = id;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }

        /// <summary>
        /// The setter always raises change notification. It sends the refresh message only after
        /// the first Getgriddet call and only while refrechcolumns is true.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (_is_first == false && refrechcolumns == true)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        /// <summary>
        /// Each read runs a new query against mycontext and stores the result in _view. If the
        /// query throws, the getter returns null, and callers use ?. for that case.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("ListCaissierView", mycontext);
                    return _view;
                }
                catch (Exception)
                {

                }
                return null;

            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        public List<GridColumn> VisibleColumns
        {
            get { return _visiblecolumns; }
            set { _visiblecolumns = value; }
        }

        /// <summary>
        /// Builds grid columns for the current Myviewid from its visible detail rows, ordered by
        /// ordree. Rows typed System.Decimal become right-aligned numeric columns with 3 decimals,
        /// "." as the decimal separator and a space between groups. All other rows become text
        /// columns. On an exception it returns the columns built so far.
        /// </summary>
        List<GridColumn> Getvisiblecolumn()
        {
            List<GridColumn> temp = new List<GridColumn>();
            try
            {
                var myview = mydbinit.GetMasterview("ListCaissierView", Myviewid, mycontext);
                if (myview != null)
                {
                    foreach (var item in myview.Mymasterviewdet.Where(x => x.visible == true).OrderBy(x => x.ordree).ToList())
                    {
                        if (item.coltype == "System.Decimal")
                        {
                            temp.Add(new GridNumericColumn() { HeaderText = item.caption, MappingName = item.libelle, NumberDecimalDigits = 3, NumberDecimalSeparator = ".", NumberGroupSeparator = " ",TextAlignment= System.Windows.TextAlignment.Right  });
                        }
                        else
                        {
                            temp.Add(new GridTextColumn() { HeaderText = item.caption, MappingName = item.libelle });
                        }
                    }
                }
            }
            catch (Exception)
            {

                return temp;
            }
            return temp;
        }
        #endregion
 
        /// <summary>
        /// Opens a blank employee editor in a separate window that shares this list's unit of work.
        /// The window is destroyed on close and made the active document.
        /// </summary>
        public override void New()
        {
            try
            {

                ViewModelInitInfo info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.UseParentUnitOfWork,
                    UnitOfWorkFactory = UnitOfWorkFactory,
                    IsSharedTreeRoot = false
                };
                var view = EmployeeViewModel.Create(UnitOfWorkFactory, true);
                var service = this.GetService<IDocumentManagerService>("SimpleWindowedDocumentUIService");
                var document = service.CreateDocument("employeeView", view, info, this);
                document.DestroyOnClose = true;

                document.Show();
                service.ActiveDocument = document;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Same as New, but PrimaryKey loads the chosen employee into the editor. A null selection
        /// does nothing.
        /// </summary>
        public override void Edit(employee projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    ViewModelInitInfo info = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.UseParentUnitOfWork,
                        PrimaryKey = projectionEntity.employeeid,
                        UnitOfWorkFactory = UnitOfWorkFactory,
                        IsSharedTreeRoot = false
                    };
                    var view = EmployeeViewModel.Create(UnitOfWorkFactory, true);
                    var service = this.GetService<IDocumentManagerService>("SimpleWindowedDocumentUIService");
                    var document = service.CreateDocument("employeeView", view, info, this);
                    document.DestroyOnClose = true;

                    document.Show();
                    service.ActiveDocument = document;
                }
            }
            catch (Exception)
            {
            }
        }
        departmentContext _context;

        /// <summary>
        /// Lazily creates one departmentContext, kept for the life of this view model and separate
        /// from the base unit of work. It serves the view lookups and the delete checks.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
        }
        public override void Delete(employee projectionEntity)
        {
            // The employee with id 1 is never deleted, and neither is a null selection.
            if (projectionEntity == null || projectionEntity.employeeid == 1)
            {
                return;
            }
            if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            // Deletion is refused while any cash journal row or ticket still refers to this
            // employee.
            var journalexistant = mycontext.journalcaisses.Where(x => x.employeeid == projectionEntity.employeeid).FirstOrDefault();
            if (journalexistant != null)
            {
                DXMessageBox.Show("Suppression impossible", "Des mouvement affectés à ce Caissier");
                return;
            }
            var ticketexistant = mycontext.ctickets.Where(x => x.employeeid == projectionEntity.employeeid).FirstOrDefault();
            if (ticketexistant != null)
            {
                DXMessageBox.Show("Suppression impossible ", "Des mouvement affectés à ce Caissier");
                return;
            }
            // A fresh context, which hides the mycontext property inside this block, runs the
            // delete as raw SQL in its own transaction, so it does not go through the base unit of
            // work.
            using (var mycontext = new departmentContext())
            {
                try
                {
                    mycontext.Database.BeginTransaction();
                    mycontext.Database.ExecuteSqlRaw("delete from employees where employeeid={0}", projectionEntity.employeeid);
                    mycontext.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // On any failure the delete is rolled back and the error is shown. The
                    // grid is still refreshed.
                    mycontext.Database.RollbackTransaction();
                    DXMessageBox.Show(ex.Message);
                }
            }
            // Calls the base Refresh directly, so only the employee rows reload and the saved view
            // list is left alone.
            base.Refresh();

        }
        [Command]
        public void Cancel()
        {
            try
            {
                // Returns to the cash register screen through the static default caisse view
                // model.
                Galvalia.ViewModels.caisseViewModel.DefaultCaisse.ShowCaisse();
            }
            catch (Exception)
            {
            }
        }
        public bool IsCardView
        {
            get { return _iscardview; }
            // Setting true clears IsTableView. Setting false leaves the other flag unchanged, so
            // both can be false.
            set
            {
                _iscardview = value;
                this.RaisePropertyChanged(x => x.IsCardView);
                if (IsCardView == true) IsTableView = false;
            }
        }
        public bool IsTableView
        {
            get { return _isTableView; }
            set
            {
                _isTableView = value;
                this.RaisePropertyChanged(x => x.IsTableView);
                if (IsTableView == true) IsCardView = false;
            }
        }
        /// <summary>
        /// Both modes are set explicitly because setting a flag to false does not switch the other
        /// one on.
        /// </summary>
        [Command]
        public void ShowCard()
        {
            try
            {
                IsCardView = true;
                this.RaisePropertyChanged(x => x.IsCardView);
                IsTableView = false;
                this.RaisePropertyChanged(x => x.IsTableView);
            }
            catch (Exception Ex)
            {
            }
        }
        [Command]
        public void ShowList()
        {
            try
            {
                IsCardView = false;
                this.RaisePropertyChanged(x => x.IsCardView);
                IsTableView = true;
                this.RaisePropertyChanged(x => x.IsTableView);
            }
            catch (Exception Ex)
            {
            }
        }
        public Syncfusion.UI.Xaml.Grid.SfDataGrid grid_detail { get; set; }
        /// <summary>
        /// The view starts in card mode.
        /// </summary>
        bool _iscardview = true;
        bool _isTableView;
        bool _is_first = true;
        /// <summary>
        /// On the first call (_is_first true), refrechcolumns stays true, so Refresh reloads the
        /// views. The Myviewid write inside Refresh still sends no message, because _is_first is
        /// cleared only afterwards. On later calls, refrechcolumns is dropped to false for the
        /// Refresh and restored after it, so only the data reloads and no column message is sent.
        /// </summary>
        [Command]
        public void Getgriddet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    this.grid_detail = (Syncfusion.UI.Xaml.Grid.SfDataGrid)obj;
                }
                if (_is_first == false)
                {
                    refrechcolumns = false;
                }
                Refresh();
                refrechcolumns = true;
                _is_first = false;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

        }
    }
}
