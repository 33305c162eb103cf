/*
 * Lists cticket records newest first, with GetblInfo2 shaping each query against the employees
 * set. A FilterExpression keeps tickets that match an amount/credit condition, and users whose
 * userdroitid is not 1 see only tickets whose caissierid is their own mycaissier. FilterDate swaps
 * that filter for a date range. Saved masterview layouts loaded through mydbinit supply the view
 * id and the grid column definitions. Grid controls handed over by the Getgriddet, GetgridCart and
 * loadgrid commands are kept so that ScrolAction can scroll them. The chosen ticket goes to
 * caisseViewModel.DefaultCaisse through Valider or Edit, and Cancel calls its ShowCaisse.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;
using System.Security.Cryptography;


using DevExpress.Mvvm;
using DevExpress.Mvvm.Xpf;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataModel;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm.DataAnnotations;

using DevExpress.Xpf.Grid;


using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Common;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Galvalia.Views;
using MimeKit.Tnef;
using GridColumn = Syncfusion.UI.Xaml.Grid.GridColumn;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System.Data;

namespace Galvalia.ViewModels
{
    public class complementacompteViewModel : CollectionViewModel<cticket, long, IdepartmentContextUnitOfWork>
    {
        
        /// <summary>
        /// Backing store for mycontext; it stays null until mycontext is first read.
        /// </summary>
        private departmentContext _context;

        
        /// <summary>
        /// Creates one departmentContext on first read and returns that same instance afterwards,
        /// so layout lookups share a single context.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                    _context = new departmentContext();
                return _context;
            }
        }

        #region Constructors

        /// <summary>
        /// Builds the view model through ViewModelSource.Create, so the DevExpress POCO proxy adds
        /// the [Command] commands. A null factory falls back to the default source in the
        /// constructor.
        /// </summary>
        public static complementacompteViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new complementacompteViewModel(unitOfWorkFactory));
        }

        /// <summary>
        /// The base gets the ctickets set and a projection that runs GetblInfo2 with the employees
        /// of a separate new departmentContext and orders by cticketid descending. The highest id
        /// therefore appears first.
        /// </summary>
        protected complementacompteViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ctickets, query => (cticket.GetblInfo2(query, new departmentContext().employees)).OrderByDescending(x => x.cticketid))
        {
           

            // && binds tighter than ||, so a ticket passes if it has (no acompte and netapayer >
            // 0), or a client whose bloquercredit is false, or (acompte, netapayer and totalttc
            // all > 0). A ticket with acompte 0 and netapayer 50 passes; one with acompte 10,
            // netapayer 0 and a blocked client fails.
            if(mydbinit.CurrentUserdroit.userdroitid == 1)
            {
                FilterExpression = m => m.cticketdate.Date == DateTime.Now.Date && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0);
            }
            else
            {
                // Same condition, narrowed to the current cashier's tickets and to today's date.
                FilterExpression = m => m.caissierid == mydbinit.mycaissier.employeeid &&  m.cticketdate.Date == DateTime.Now.Date && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0);
            }
            // Lookupviews reloads from the database on each read and returns null on error, which
            // the null-conditional absorbs. A view flagged isdefault wins over one flagged
            // standard.
            var defaultview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (defaultview is not null)
            {
                Myviewid = defaultview.masterviewid;
            }
            else
            {
                var standardview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (standardview is not null)
                {
                    Myviewid = standardview.masterviewid;
                    RaisePropertyChanged(x => Myviewid);

                }
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// After the base reload, the layout list is fetched again only when refrechcolumns is set.
        /// The chosen view id is saved first and restored afterwards so that the reload does not
        /// lose the selection.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if(refrechcolumns)
            {
                var viewid = Myviewid;
                _view = mydbinit.GetListMasterview("complementacompteView", mycontext);
                RaisePropertyChanged(x => Lookupviews);
                Myviewid = viewid; RaisePropertyChanged(x => Myviewid);

            }
            

        }
        #endregion

        #region Properties
        /// <summary>
        /// Id of the selected masterview, used by Getvisiblecolumn to find the layout row.
        /// </summary>
        private int _Myviewid;
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            // Changing the id sends the "Myviewrefrech" string message, but only once _is_first is
            // false and refrechcolumns is set.
            set
            {

                _Myviewid = value;
                RaisePropertyChanged(x => Myviewid);
                if(!_is_first)
                {
                    if (refrechcolumns)
                        Messenger.Default.Send<string>("Myviewrefrech");

                }
               

            }
        }
        private masterview _Selectedview;
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged(x => Selectedview);
            }
        }
        private bool refrechcolumns;
        private List<masterview> _view;
        /// <summary>
        /// The getter queries mydbinit on every read and stores the result in _view. Any exception
        /// makes it return null rather than an empty list.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("complementacompteView", mycontext);
                    return _view;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            set
            {

                _view = value;
                RaisePropertyChanged(x => Lookupviews);
            }
        }


        private List<GridColumn> _visiblecolumns;
        public List<GridColumn> VisibleColumns
        {
            get { return _visiblecolumns; }
            set { this._visiblecolumns = value; }
        }
        /// <summary>
        /// Turns the selected masterview's detail rows into Syncfusion grid columns. Only rows with
        /// visible true are used, taken in ordree order, each mapped by libelle and titled by
        /// caption.
        /// </summary>
        private List<GridColumn> Getvisiblecolumn()
        {
            var mycolumns = new List<GridColumn>()
            {

            };
            try
            {


                // A missing layout leaves the list empty. An exception part way through returns
                // the columns built so far.
                var myview = mydbinit.GetMasterview("complementacompteView", Myviewid, mycontext);

                if (myview != null)
                {
                    foreach (var mydet in myview.Mymasterviewdet
                        .Where(x => x.visible == true)
                        .OrderBy(x => x.ordree)
                        .ToList())
                    {
                        // Decimal columns show three decimals with '.' and space grouping, so
                        // 1234.5 appears as "1 234.500". Every other type becomes a plain text
                        // column.
                        if (mydet.coltype == "System.Decimal")
                            mycolumns.Add(new GridNumericColumn()
                            {
                                HeaderText = mydet.caption,
                                MappingName = mydet.libelle,
                                NumberDecimalDigits = 3,
                                TextAlignment = TextAlignment.Right,
                                NumberDecimalSeparator = ".",
                                NumberGroupSeparator = " "
                            });
                        else
                        {
                            mycolumns.Add(new GridTextColumn()
                            {
                                HeaderText = mydet.caption,
                                MappingName = mydet.libelle,
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return mycolumns;
        }
        private int _displayItemCount;
        public int DisplayItemCount
        {
            get { return _displayItemCount; }
            set { this._displayItemCount = value; }
        }
        #endregion
        
        
        public void ViewLoaded()
        {
        }
        /// <summary>
        /// IsCardView and IsTableView exclude each other. Setting one to true sets the other to
        /// false, and that false assignment does not recurse further. Setting one to false leaves
        /// the other unchanged.
        /// </summary>
        private bool _iscardview;
        public bool IsCardView
        {
            get { return _iscardview; }
            set
            {
                _iscardview = value;
                RaisePropertyChanged(x => IsCardView);
                if(IsCardView)
                {
                    IsTableView = false;
                }
            }
        }

        private bool _isTableView;
        public bool IsTableView
        {
            get { return _isTableView; }
            set
            {
                _isTableView = value;
                RaisePropertyChanged(x => IsTableView);
                if(IsTableView)
                {
                    IsCardView = false;
                }
            }
        }

        /// <summary>
        /// Switches to card mode. The setters already raise change notifications, so the extra
        /// raises only repeat them.
        /// </summary>
        [Command]
        public void ShowCard()
        {
            try
            {
                IsCardView = true;
                RaisePropertyChanged(x => IsCardView);
                IsTableView = false;
                RaisePropertyChanged(x => IsTableView);
            }
            catch(Exception ex)
            {

            }
        }
        [Command]
        public void ShowList()
        {
            try
            {
                IsCardView = false;
                RaisePropertyChanged(x => IsCardView);
                IsTableView = true;
                RaisePropertyChanged(x => IsTableView);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Table-mode grid, stored by Getgriddet and read by ScrolAction when IsCardView is false.
        /// </summary>
        private DevExpress.Xpf.Grid.GridControl griddet = null;
        [Command]
        public void Getgriddet(object obj)
        {

            try
            {
                if (obj != null)
                {
                    // The as-cast leaves griddet null when the argument is not a DevExpress
                    // GridControl.
                    griddet = obj as DevExpress.Xpf.Grid.GridControl;

                }

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Card-mode grid, stored by GetgridCart and scrolled when IsCardView is true.
        /// </summary>
        DevExpress.Xpf.Grid.GridControl gridcart = null;
        [Command]
        public void GetgridCart(object obj)
        {

            try
            {
                if (obj != null)
                {
                    gridcart = obj as DevExpress.Xpf.Grid.GridControl;

                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Scrolls the active grid's ScrollViewer, found as the templated parent of the view's
        /// ScrollContentPresenter. The matching grid command must have run first; otherwise the
        /// null grid throws and the message box shows the error.
        /// </summary>
        [Command]
        public void ScrolAction(object obj)
        {
            try
            {

                DevExpress.Xpf.Grid.GridControl dGrid = null;
                System.Windows.Controls.ScrollViewer myScrollViewer = null;

                if (IsCardView)
                {
                    dGrid = gridcart;
                    myScrollViewer = (System.Windows.Controls.ScrollViewer)(gridcart.View.ScrollContentPresenter as System.Windows.Controls.ScrollContentPresenter).TemplatedParent;
                }
                else
                {
                    dGrid = griddet;
                    myScrollViewer = (System.Windows.Controls.ScrollViewer)(griddet.View.ScrollContentPresenter as System.Windows.Controls.ScrollContentPresenter).TemplatedParent;

                }

                if (myScrollViewer != null)
                {
                    // "First" and "Last" move the offset by 5 units up or down, and moving up is
                    // skipped at offset 0. "DoubleFirst" jumps to the top. "DoubleLast" uses the
                    // grid's VisibleRowCount as the target offset. Any other argument does
                    // nothing, and a null argument throws into the catch.
                    switch (obj.ToString())
                    {
                        case "First":

                            if (myScrollViewer.VerticalOffset > 0)
                                myScrollViewer.ScrollToVerticalOffset(myScrollViewer.VerticalOffset - 5);
                            break;
                        case "Last":
                            myScrollViewer.ScrollToVerticalOffset(myScrollViewer.VerticalOffset + 5);
                            break;
                        case "DoubleFirst":
                            myScrollViewer.ScrollToVerticalOffset(0);
                            break;
                        case "DoubleLast":
                            myScrollViewer.ScrollToVerticalOffset(dGrid.VisibleRowCount);
                            break;
                    }
                }


            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);

            }

        }
       

       
        /// <summary>
        /// Calls ShowCaisse on the shared default caisseViewModel. Any error is swallowed silently.
        /// </summary>
        [Command]
        public void Cancel()
        {


            try
            {
                var ms1 = ParentViewModel1;
                var ms = ((ISupportParentViewModel)this).ParentViewModel;
                caisseViewModel.DefaultCaisse.ShowCaisse();
            }
            catch (Exception ex)
            {

                
            }

        }

        /// <summary>
        /// Hands MyCurrentItem to the default caisse's myrefreshTicket with the "acompte" tag. A
        /// null current item is passed through as is, and errors are swallowed.
        /// </summary>
        [Command]
        public void Valider()
        {


            try
            {
                var ms1 = ParentViewModel1;
                var ms = ((ISupportParentViewModel)this).ParentViewModel;
                caisseViewModel.DefaultCaisse.myrefreshTicket(MyCurrentItem,"acompte");

            }
            catch (Exception ex)
            {


            }

        }
        caisseViewModel ParentViewModel1;

        cticket myCurrentItem = null;
        public cticket MyCurrentItem
        {
            get { return myCurrentItem; }
            // Keeps SelectedEntity in step with the current item. The equality check stops
            // repeated assignments from raising notifications again.
            set
            {
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                SelectedEntity = myCurrentItem;
                RaisePropertyChanged(x => MyCurrentItem);
                RaisePropertyChanged(x => SelectedEntity);


            }
        }


        #region GridLoad
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        
        /// <summary>
        /// Stores the detail grid with a direct cast, so a non-GridControl argument throws and is
        /// shown in a message box. Refresh runs while _is_first is false, which is its default
        /// value, and the flag is then set to false.
        /// </summary>
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                if(!_is_first)
                {
                    Refresh();
                }
                _is_first = false;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        

        #endregion
        #region defaultfunction

        bool _is_first;

        /// <summary>
        /// Editing a row does not call base.Edit; it forwards the selection through Valider
        /// instead.
        /// </summary>
        public override void Edit(cticket projectionEntity)
        {
            try
            {
                Valider();
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
        #region Date_filter

        /// <summary>
        /// Last dates chosen in the custom dialog, passed back in the next time the dialog opens.
        /// </summary>
        DateTime? StartDate;
        DateTime? DueDate;

        /// <summary>
        /// Bounds of the most recently applied range. Both are reset to null at the start of every
        /// FilterDate call.
        /// </summary>
        DateTime? Datedebut;
        DateTime? Datefin;
        /// <summary>
        /// Steps back one day at a time until the culture's first weekday is reached. With Monday
        /// as the first day, a Thursday steps back three days, and a Monday returns itself at
        /// midnight.
        /// </summary>
        public static DateTime GetFirstDayOfWeek(DateTime dayInWeek, CultureInfo cultureInfo)
        {
            DayOfWeek firstDay = cultureInfo.DateTimeFormat.FirstDayOfWeek;
            DateTime firstDayInWeek = dayInWeek.Date;
            while (firstDayInWeek.DayOfWeek != firstDay)
                firstDayInWeek = firstDayInWeek.AddDays(-1);
            return firstDayInWeek;
        }
        public enum MyDirection
        {
            Next,
            Previous
        }
       

        /// <summary>
        /// Picks a date range from the argument and rebuilds FilterExpression. It keeps the same
        /// amount/credit condition and the cashier restriction for users whose userdroitid is not
        /// 1.
        /// </summary>
        public void FilterDate(Object obj)
        {
            try
            {
              
                // Both branches below replace this starting expression. The result is used as-is
                // for "all", which has no date bound.
                System.Linq.Expressions.Expression<Func<cticket, bool>> myFilterExpression = m => m.acompte > 0 && m.netapayer > 0;

                if (mydbinit.CurrentUserdroit.userdroitid == 1)
                {
                    myFilterExpression = m => (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0);
                }
                else
                {
                    myFilterExpression = m => m.caissierid == mydbinit.mycaissier.employeeid && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0);
                }
               
               var mycult = CultureInfo.CurrentCulture;
                Datedebut = null;
                Datefin = null;
                                               
                switch (obj.ToString())
                {

                   
                    case "all":

                        FilterExpression = myFilterExpression;
                        break;
                    // "Today" records only Datedebut. Datefin stays null.
                    case "Today":
                        if (mydbinit.CurrentUserdroit.userdroitid == 1)
                        {
                            FilterExpression = m => m.cticketdate.Date == DateTime.Now.Date && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0);
                        }
                        else
                        {
                            FilterExpression = m => m.caissierid == mydbinit.mycaissier.employeeid && (m.cticketdate.Date == DateTime.Now.Date && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0));
                        }
                        Datedebut = DateTime.Now.Date;
                        break;
                    case "ThisWeek":
                        // The week runs from the culture's first weekday through six days later,
                        // with both ends inclusive.
                        var firstdayofweek = GetFirstDayOfWeek(DateTime.Now, mycult).Date;
                        var  lastDayofweek = firstdayofweek.AddDays(6);
                      
                        if (mydbinit.CurrentUserdroit.userdroitid == 1)
                        {
                            FilterExpression = m => (m.cticketdate.Date >= firstdayofweek && m.cticketdate.Date <= lastDayofweek && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0));
                        }
                        else
                        {
                            FilterExpression = m => (m.caissierid == mydbinit.mycaissier.employeeid && (m.cticketdate.Date >= firstdayofweek && m.cticketdate.Date <= lastDayofweek && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0)));
                        }
                        Datedebut = firstdayofweek;
                        Datefin = lastDayofweek;
                        break;
                    case "ThisMonth":
                        var firstDayofmonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        // One month after the first, minus one day, gives the month's last day,
                        // for example the 30th in a 30-day month.
                        var lastDayofmonth = firstDayofmonth.AddMonths(1).AddDays(-1);
                      
                        if (mydbinit.CurrentUserdroit.userdroitid == 1)
                        {
                           

                            FilterExpression = m => (m.cticketdate.Date >= firstDayofmonth && m.cticketdate.Date <= lastDayofmonth && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0));
                        }
                        else
                        {
                            FilterExpression = m => (m.caissierid == mydbinit.mycaissier.employeeid &&  m.cticketdate.Date >= firstDayofmonth && m.cticketdate.Date <= lastDayofmonth && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0));
                        }
                        Datedebut = firstDayofmonth;
                        Datefin = lastDayofmonth;
                        break;
                    case "ThisYear":
                        var firstDayofyear = new DateTime(DateTime.Now.Year, 1, 1);
                        // Covers 1 January through 31 December of the current year, inclusive.
                        var lastDayofyear = firstDayofyear.AddYears(1).AddDays(-1);
                        if (mydbinit.CurrentUserdroit.userdroitid == 1)
                        {
                            FilterExpression = m => (m.cticketdate.Date >= firstDayofyear && m.cticketdate.Date <= lastDayofyear && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0));
                        }
                        else
                        {
                            FilterExpression = m => (m.caissierid == mydbinit.mycaissier.employeeid && m.cticketdate.Date >= firstDayofyear && m.cticketdate.Date <= lastDayofyear && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0));
                        }
                        Datedebut = firstDayofyear;
                        Datefin = lastDayofyear;
                        break;
                    case "Custom":
                        // Opens the date dialog modally, seeded with the previous choice. Only an
                        // OK result (true) changes the filter; cancelling keeps the current one.
                        var customerViewModel = ViewModelSource.Create(() => new CustomFilterDateViewModel(StartDate, DueDate));
                        var dialog = new CustomFiltreDateWindow() { DataContext = customerViewModel }.ShowDialog();
                        if (dialog.HasValue && dialog.Value)
                        {
                            StartDate = customerViewModel.StartDate;
                            DueDate = customerViewModel.DueDate;
                            // With no due date only a lower bound applies. Convert.ToDateTime on a
                            // null boxed value gives DateTime.MinValue, so leaving both dates
                            // empty matches every date.
                            if (DueDate == null)
                            {
                                if (mydbinit.CurrentUserdroit.userdroitid == 1)
                                {
                                    // The lambda reads the StartDate and DueDate fields rather
                                    // than copies, so it uses whatever values those fields hold
                                    // when it is evaluated.
                                    FilterExpression = m => m.cticketdate.Date >= Convert.ToDateTime(StartDate).Date && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0);
                                }
                                else
                                {
                                    FilterExpression = m => (m.caissierid == mydbinit.mycaissier.employeeid && m.cticketdate.Date >= Convert.ToDateTime(StartDate).Date && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0));
                                }

                            }
                            else
                            {
                                // With only a due date, tickets up to and including that day are
                                // kept.
                                if (StartDate == null)
                                {
                                    if (mydbinit.CurrentUserdroit.userdroitid == 1)
                                    {
                                        FilterExpression = m => m.cticketdate.Date <= Convert.ToDateTime(DueDate).Date && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0);
                                    }
                                    else
                                    {
                                        FilterExpression = m => (m.caissierid == mydbinit.mycaissier.employeeid && m.cticketdate.Date <= Convert.ToDateTime(DueDate).Date && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0));
                                    }
                                }
                                else
                                {
                                    if (mydbinit.CurrentUserdroit.userdroitid == 1)
                                    {
                                        FilterExpression = m => m.cticketdate.Date >= Convert.ToDateTime(StartDate).Date && m.cticketdate.Date <= Convert.ToDateTime(DueDate).Date && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0);
                                    }
                                    else
                                    {
                                        FilterExpression = m => (m.caissierid == mydbinit.mycaissier.employeeid && m.cticketdate.Date >= Convert.ToDateTime(StartDate).Date && m.cticketdate.Date <= Convert.ToDateTime(DueDate).Date && (m.acompte == 0 && m.netapayer > 0 || m.client.bloquercredit == false || m.acompte > 0 && m.netapayer > 0 && m.totalttc > 0));
                                    }
                                }
                            }
                            Datedebut = StartDate;
                            Datefin = DueDate;
                        } break;

                    // Any other argument clears FilterExpression. A null argument throws at
                    // ToString, and the message box shows the error.
                    default:
                        FilterExpression = null;
                        break;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        #endregion


    }


  
}
