/*
 * Lists the employees flagged as sellers and lets the user create, edit or delete them, or pick
 * one to hand back to the cash register view model. New and Edit check a rights code, then open an
 * employee editing window through a windowed document service. Delete refuses any employee
 * referenced by cash journal rows or tickets and otherwise removes the row with raw SQL in its own
 * context and transaction. Grid column layouts come from stored master views chosen by Myviewid.
 * Once loadgrid has run, each change of Myviewid broadcasts "Myviewrefrech" through the default
 * messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Common;
using Galvalia.Model;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ViewModel;
using System.Reflection.Emit;
using System.IO;
using System.Management;
using System.Net.Mail;
using System.Xml.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.departmentContextDataModel;
using DevExpress.Mvvm.POCO;
using Syncfusion.XlsIO;
using Galvalia.Localization;


namespace Galvalia.ViewModels;
public class vendeurlistViewModel : CollectionViewModel<employee, int, IdepartmentContextUnitOfWork>
{
    /// <summary>
    /// Created on first access through mycontext and reused by every later lookup in this view
    /// model.
    /// </summary>
    private departmentContext _context = null;

    protected departmentContext mycontext
    {
        get
        {
            return _context is null ? _context = new departmentContext() : _context;
        }
    }

    /// <summary>
    /// A null entity or the employee with id 1 is ignored without any prompt.
    /// </summary>
    public override void Delete(employee? projectionEntity)
    {
        if (projectionEntity != null && projectionEntity.employeeid != 1)
        {
            if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }
            // Any single cash journal row for this employee blocks the delete.
            var m = mycontext.journalcaisses.Where(x => x.employeeid == projectionEntity.employeeid).FirstOrDefault();
            if (m != null)
            {
                DXMessageBox.Show("Suppression impossible", "Des mouvement affectés à ce Vendeur");
                return;
            }
            // Tickets are checked the same way after the journal, so both kinds of reference must
            // be absent.
            var x = mycontext.ctickets.Where(x => x.employeeid == projectionEntity.employeeid).FirstOrDefault();
            if (x != null)
            {
                DXMessageBox.Show("Suppression impossible ", "Des mouvement affectés à ce Vendeur");
                return;
            }
            // The delete runs in a new context rather than the shared one. A failure is rolled
            // back and swallowed, so the user gets no message.
            using (var cs = new departmentContext())
            {
                try
                {
                    cs.Database.BeginTransaction();
                    // The {0} placeholder is sent as a SQL parameter by ExecuteSqlRaw, not pasted
                    // into the text.
                    cs.Database.ExecuteSqlRaw("delete from employees where employeeid={0}", projectionEntity.employeeid);
                    cs.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    cs.Database.RollbackTransaction();
                }
            }
            // Reached after both success and failure of the transaction, but not after the early
            // returns above.
            base.Refresh();
        }
    }
    public override void New()
    {
        try
        {

            // A failed rights check returns with nothing shown from this method.
            if (!mydbinit.verifdroitcaisse("020"))
            {
                return;
            }

            // Unlike Edit, no PrimaryKey is set. The Individual policy gives the editor its own
            // unit of work.
            ViewModelInitInfo viewModelInfo = new() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = UnitOfWorkFactory, IsSharedTreeRoot = false };
            EmployeeViewModel mode = EmployeeViewModel.Create(UnitOfWorkFactory, false);

            IDocumentManagerService ds = this.GetService<IDocumentManagerService>("SimpleWindowedDocumentUIService");
            IDocument olddoc = ds.CreateDocument("employeeView", mode, viewModelInfo, this);
            // The window's view model is destroyed when the window is closed.
            olddoc.DestroyOnClose = true;
            olddoc.Show();
            ds.ActiveDocument = olddoc;




        }
        catch (Exception ex)
        {

        }

    }
    public override void Edit(employee? projectionEntity)
    {
        try
        {
            if (projectionEntity != null)
            {
                if (!mydbinit.verifdroitcaisse("021"))
                {
                    return;
                }
                // PrimaryKey carries the employee id so the editor works on this employee.
                ViewModelInitInfo viewModelInfo = new()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    PrimaryKey = projectionEntity.employeeid,
                    UnitOfWorkFactory = UnitOfWorkFactory,
                    IsSharedTreeRoot = false
                };
                EmployeeViewModel mode = EmployeeViewModel.Create(UnitOfWorkFactory, false);

                IDocumentManagerService ds = this.GetService<IDocumentManagerService>("SimpleWindowedDocumentUIService");
                IDocument olddoc = ds.CreateDocument("employeeView", mode, viewModelInfo, this);
                olddoc.DestroyOnClose = true;
                olddoc.Show();
                ds.ActiveDocument = olddoc;
            }
        }
        catch (Exception ex)
        {

        }
    }
    public static vendeurlistViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
    {
        // ViewModelSource builds the DevExpress POCO proxy, so callers use Create instead of the
        // protected constructor.
        return ViewModelSource.Create(() => new vendeurlistViewModel(unitOfWorkFactory));
    }
    private bool refrechcolumns = true;
    /// <summary>
    /// The base class reads the employees set and shapes it through employee.GetclientInfo.
    /// </summary>
    protected vendeurlistViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.employees, query => employee.GetclientInfo(query))
    {
        // Only employees with isvendeur set to true are listed.
        FilterExpression = m => m.isvendeur == true;
        // A view marked isdefault wins; otherwise the first standard view is used. If neither
        // exists, Myviewid stays 0. _is_first is still true here, so setting Myviewid sends no
        // message.
        var dm = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
        if (dm != null)
        {
            Myviewid = dm.masterviewid;
        }
        else
        {
            var dq = Lookupviews?.Where(x => x.standard).FirstOrDefault();
            if (dq != null)
            {
                Myviewid = dq.masterviewid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
    }

    /// <summary>
    /// Reloads the rows, then the view list for "ListClientView". The current Myviewid is saved and
    /// assigned again so its setter runs and, after the first load, sends "Myviewrefrech".
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        if (refrechcolumns)
        {
            var x = Myviewid;
            _view = mydbinit.GetListMasterview("ListClientView", mycontext);
            this.RaisePropertyChanged(x => x.Lookupviews);
            Myviewid = x;
            this.RaisePropertyChanged(x => x.Myviewid);
        }
    }
    private int _Myviewid;
    public int Myviewid
    {
        get
        {
            return _Myviewid;
        }
        set
        {
            _Myviewid = value;
            this.RaisePropertyChanged(x => x.Myviewid);
            // The message goes out only after loadgrid has been called once and refrechcolumns is
            // true.
            if (!_is_first && refrechcolumns)
            {
                Messenger.Default.Send("Myviewrefrech");
            }
        }
    }
    private masterview _Selectedview = null;
    public masterview Selectedview
    {
        get
        {
            return _Selectedview;
        }
        set
        {
            _Selectedview = value;
            this.RaisePropertyChanged(x => x.Selectedview);
        }
    }
    private List<masterview> _view = null;
    public List<masterview> Lookupviews
    {
        get
        {

            try
            {

                // Each read queries the database again through the shared context. Any error
                // yields null, which is why the constructor uses ?. on this property.
                _view = mydbinit.GetListMasterview("ListCaissierView", mycontext);
                return _view;
            }
            catch (Exception ex)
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
    private List<Syncfusion.UI.Xaml.Grid.GridColumn> _visiblecolumns = null;
    public List<Syncfusion.UI.Xaml.Grid.GridColumn> VisibleColumns
    {
        get
        {
            return _visiblecolumns;
        }
        set
        {
            _visiblecolumns = value;
        }
    }
    /// <summary>
    /// Builds one grid column per visible master view detail, in ordree order. A "System.Decimal"
    /// column gets three decimals, "." as separator and a space between groups, so 1234.5 shows as
    /// "1 234.500". Every other type gets a text column. An error returns the columns built so far,
    /// or an empty list if the view is missing.
    /// </summary>
    private List<GridColumn> Getvisiblecolumn()
    {
        List<GridColumn> listcol = new List<GridColumn>();
        try
        {
            var mref = mydbinit.GetMasterview("ListCaissierView", this.Myviewid, this.mycontext);
            if (mref != null)
            {
                foreach (var mn in mref.Mymasterviewdet.Where(x => x.visible).OrderBy(x => x.ordree).ToList())
                {
                    if (mn.coltype == "System.Decimal")
                    {
                        listcol.Add(new GridNumericColumn() { HeaderText = mn.caption, MappingName = mn.libelle, NumberDecimalDigits = 3, NumberDecimalSeparator = ".", NumberGroupSeparator = " ", TextAlignment = System.Windows.TextAlignment.Center });

                    }
                    else
                    {
                        listcol.Add(new GridTextColumn() { HeaderText = mn.caption, MappingName = mn.libelle });
                    }
                }
            }
        }
        catch (Exception ex)
        {

        }
        return listcol;
    }
    [Command]
    public void Cancel()
    {
        try
        {
            // Goes back to the cash register without changing its seller.
            caisseViewModel.DefaultCaisse.ShowCaisse();
        }
        catch (Exception ex)
        {

        }
    }
    [Command]
    public void Valider()
    {
        try
        {
            // SelectedEntity may be null if no row is selected; it is passed on as is before the
            // register is shown.
            caisseViewModel.DefaultCaisse.myrefreshVendeur(this.SelectedEntity);
            caisseViewModel.DefaultCaisse.ShowCaisse();
        }
        catch (Exception ex)
        {

        }
    }
    private caisseViewModel? ParentViewModel1 = null;
    private bool _iscardview = true;
    /// <summary>
    /// Setting IsCardView true forces IsTableView false, and the reverse holds below. Setting
    /// either one false leaves the other unchanged, and the false assignment does not recurse back.
    /// </summary>
    public bool IsCardView
    {
        get { return _iscardview; }

        set
        {
            _iscardview = value;
            this.RaisePropertyChanged(x => x.IsCardView);
            if (IsCardView)
            {
                this.IsTableView = false;
            }
        }
    }
    private bool _isTableView = false;
    public bool IsTableView
    {
        get { return _isTableView; }

        set
        {
            _isTableView = value;
            this.RaisePropertyChanged(x => x.IsTableView);
            if (IsTableView)
            {
                this.IsCardView = false;
            }
        }
    }
    /// <summary>
    /// The explicit RaisePropertyChanged calls repeat what the setters already raise.
    /// </summary>
    [Command]
    public void ShowCard()
    {
        try
        {
            this.IsCardView = true;
            this.RaisePropertyChanged(x => x.IsCardView);
            this.IsTableView = false;
            this.RaisePropertyChanged(x => x.IsTableView);
        }
        catch (Exception ex)
        {

        }
    }
    [Command]
    public void ShowList()
    {
        try
        {
            this.IsCardView = false;
            this.RaisePropertyChanged(x => x.IsCardView);
            this.IsTableView = true;
            this.RaisePropertyChanged(x => x.IsTableView);
        }
        catch (Exception ex)
        {

        }
    }
    /// <summary>
    /// Holds the grid control that the view passes to loadgrid.
    /// </summary>
    public DevExpress.Xpf.Grid.GridControl? grid_detail { get; set; }
    private bool _is_first = true;
    /// <summary>
    /// The first call only stores the grid and clears _is_first. Every later call refreshes the
    /// list, and any error is shown in a message box.
    /// </summary>
    [Command]
    public void loadgrid(object? obj)
    {
        try
        {
            if (obj != null)
            {
                grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
            }
            if (!_is_first)
            {
                this.Refresh();
            }
            _is_first = false;
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message);
        }

    }

}
