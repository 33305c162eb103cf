/*
 * Holds the state behind a cash-ticket journal screen: it loads tickets from a shared
 * departmentContext, narrows them by date range and document status, and shows the detail lines of
 * the chosen ticket. When the view hands over its grid, loadgrid picks a saved column layout, sets
 * the start date to now and runs a first Filter. FilterStatus and MyReset change the filter
 * inputs, then call Valider, which runs Filter and rebuilds the caption. Setting MyCurrentItem
 * raises a change for LookUpdetctickets so the detail list is queried again. Print sends either
 * the selected ticket or the rows visible in the grid to mycalcul.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Utils;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Services;
using Galvalia.Views;
using MailKit;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Shared;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galvalia.ViewModels
{
    public class journalticketCollectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared by every query in the class; if building it throws, the message is shown and the
        /// field stays null.
        /// </summary>
        departmentContext mycontext;
        public journalticketCollectionViewModel()
        {
            try
            {
                mycontext = new departmentContext();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        public virtual string TileEdit { get; set; }

        /// <summary>
        /// Holds the last built detail list; the getter returns it unchanged when no ticket is
        /// selected or when the query throws.
        /// </summary>
        ObservableCollection<detcticket> _LookUpdetctickets;
        /// <summary>
        /// Queried again on every read while a ticket is selected, giving that ticket's detail
        /// lines with the highest detcticketid first.
        /// </summary>
        public ObservableCollection<detcticket> LookUpdetctickets
        {
            get
            {
                try
                {
                    if (MyCurrentItem != null)
                    {
                        _LookUpdetctickets = new ObservableCollection<detcticket>(detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.cticketid == MyCurrentItem.cticketid)).OrderByDescending(x => x.detcticketid)); ;

                    }
                }
                catch (Exception)
                {


                }
                return _LookUpdetctickets;
            }
        }

        [Command]
        public void Refresh()
        {

        }
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        cticket myCurrentItem;
        /// <summary>
        /// The setter raises LookUpdetctickets so a bound detail grid re-reads the lines of the new
        /// ticket; setting null leaves TileEdit showing the previous number.
        /// </summary>
        public cticket MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                RaisePropertyChanged("LookUpdetctickets");

                if (MyCurrentItem != null)
                {
                    TileEdit = "Ticket N° : " + MyCurrentItem.cticketnumero.ToString();

                }

            }
        }
        public bool _is_Refresh = false;
        int _Myviewid;
        /// <summary>
        /// Both _is_first and refrechcolumns start true and nothing here clears them, so each
        /// assignment sends the "Myviewrefrech" message.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                if (_is_first == true && refrechcolumns == true)
                {

                    Messenger.Default.Send("Myviewrefrech");
                }

            }
        }

        masterview _Selectedview;
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set { _Selectedview = value; RaisePropertyChanged("Selectedview"); }

        }

        List<masterview> _view;

        /// <summary>
        /// Read from the database on each get for the "journalticketCollectionView" name; null
        /// comes back on failure, which loadgrid tolerates through its ?. calls.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    return mydbinit.GetListMasterview("journalticketCollectionView", mycontext);

                }
                catch (Exception)
                {


                }
                return null;

            }
            set { _view = value; RaisePropertyChanged("Lookupviews"); }

        }

        DevExpress.Xpf.Bars.GalleryItemGroup _gallery_filter;


        bool _is_first = true;
        bool refrechcolumns = true;
        /// <summary>
        /// Does its work only once, on the first call that arrives with a non-null argument while
        /// grid_detail is still unset; later calls do nothing.
        /// </summary>
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null && grid_detail == null)
                {
                    // If obj is not a GridControl, grid_detail stays null, so a later call can try
                    // again.
                    grid_detail = obj as DevExpress.Xpf.Grid.GridControl;
                    // A layout flagged isdefault is preferred; the standard one is used only when
                    // no default exists.
                    var m = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
                    if (m != null)
                    {
                        Myviewid = m.masterviewid;
                    }
                    else
                    {
                        var c = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                        if (c != null)
                        {
                            Myviewid = c.masterviewid;
                            RaisePropertyChanged("Myviewid");
                        }
                    }
                    // Starting from now means the first Filter keeps tickets from today's midnight
                    // onward, with no end bound.
                    datedebut = DateTime.Now;
                    RaisePropertyChanged("datedebut");
                    Filter(null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        public ObservableCollection<etatfacture> LookUpetatfactures
        {
            get
            {
                return new ObservableCollection<etatfacture>(mycontext.etatfactures);
            }

        }



        /// <summary>
        /// Walks back one day at a time from the date until it reaches the culture's first weekday,
        /// so at most six steps; for example, a Thursday in a Monday-first culture gives the Monday
        /// three days earlier, with the time dropped.
        /// </summary>
        public static DateTime GetFirstDayOfWeek(DateTime dayInWeek, System.Globalization.CultureInfo cultureInfo)
        {
            DayOfWeek firstDay = cultureInfo.DateTimeFormat.FirstDayOfWeek;
            DateTime firstDayInWeek = dayInWeek.Date;
            while (firstDayInWeek.DayOfWeek != firstDay)
                firstDayInWeek = firstDayInWeek.AddDays(-1);

            return firstDayInWeek;
        }
        /// <summary>
        /// A new command is built on every read, and FuncToEvaluate returns true, so it can always
        /// run.
        /// </summary>
        public ICommand MyCloseCommand
        {
            get
            {
                return new Syncfusion.Windows.Shared.DelegateCommand<object>(this.MyClose, this.FuncToEvaluate);
            }
        }
        private bool FuncToEvaluate(object context)
        {
            return true;
        }

        /// <summary>
        /// Closes this screen's tab by its id; errors during removal are ignored.
        /// </summary>
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("journalticketCollectionView");
            }
            catch (Exception)
            {
            }
        }
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }




        public string MycurrentFilterDate { get; set; }
        public string Tilestatus { get; set; }
        public string Tileetat { get; set; }
        public string Tilefiltre { get; set; }
        public int indexstatus { get; set; }
        /// <summary>
        /// Expects "0" to "3"; a value that Convert.ToInt32 rejects throws, is swallowed, and
        /// leaves the caption and the list unchanged.
        /// </summary>
        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                if (obj == null)
                    return;
                indexstatus = Convert.ToInt32(obj);
                // Any other number keeps the previous Tilestatus text but still runs Valider.
                switch (obj.ToString())
                {
                    case "0":
                        Tilestatus = "Status : Tous";
                        break;
                    case "1":
                        Tilestatus = "Status : Soldée";
                        break;
                    case "2":
                        Tilestatus = "Status : Acompte";
                        break;
                    case "3":
                        Tilestatus = "Status : Non Soldée";
                        break;
                    default:
                        break;
                }
                this.RaisePropertyChanged(x => x.Tilestatus);
                Valider();


            }
            catch (Exception)
            {
            }


        }
        #region "FilterCommands"
        /// <summary>
        /// Clearing both dates means Filter applies no date bound; Selectedstatuts is left as is,
        /// so its status restriction still holds.
        /// </summary>
        [Command]
        public virtual void MyReset()
        {
            try
            {


                datedebut = null;
                datefin = null;

                Tilestatus = "";
                if (Selectedetats != null)
                    Selectedetats.Clear();
                Tileetat = "";

                RaisePropertyChanged("Tilestatus");
                RaisePropertyChanged("Tileetat");
                RaisePropertyChanged("datedebut");
                RaisePropertyChanged("datefin");
                Valider();


            }
            catch (Exception)
            {
            }


        }
        ObservableCollection<object> selectedetats;


        /// <summary>
        /// A value for which mycalcul.Count reports zero is ignored, so the previous selection and
        /// no change event remain.
        /// </summary>
        public ObservableCollection<object> Selectedetats
        {
            get
            {
                return selectedetats;
            }
            set
            {

                if (mycalcul.Count(value) == 0)
                    return;
                selectedetats = value;
                RaisePropertyChanged("Selectedetats");


            }
        }



        /// <summary>
        /// Filter runs before the caption is rebuilt, so an exception thrown from inside Filter is
        /// shown there and the caption is still refreshed.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {

                Filter(null);



                Tilefiltre = "Filtre     " + MycurrentFilterDate + "    " + Tileetat + "         " + Tilestatus;


                RaisePropertyChanged("Tilefiltre");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }
        #endregion

        ObservableCollection<etatbl> _etats;
        /// <summary>
        /// Read from the database once and then cached; after a failed read it stays null, so the
        /// next get tries again.
        /// </summary>
        public ObservableCollection<etatbl> etats
        {

            get
            {
                try
                {
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls);


                    }
                    return _etats;
                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _etats = value;
                RaisePropertyChanged("etats");
            }


        }



        List<object> _Selectedstatuts;
        /// <summary>
        /// Filter casts each item to int, so the items must be boxed integers; any other type
        /// throws inside Filter and is shown as a message.
        /// </summary>
        public List<object> Selectedstatuts
        {
            get
            {
                return _Selectedstatuts;
            }
            set
            {
                if (_Selectedstatuts != value)
                {
                    _Selectedstatuts = value;
                    RaisePropertyChanged("Selectedstatuts");


                }
            }
        }
        ObservableCollection<statutdocument> _statuts;


        /// <summary>
        /// Queried without change tracking on every get, so each Filter run reads the status table
        /// again to count it.
        /// </summary>
        public ObservableCollection<statutdocument> statuts
        {

            get
            {
                try
                {

                    _statuts = new ObservableCollection<statutdocument>(mycontext.statutdocuments.AsNoTracking());


                    return _statuts;
                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _statuts = value;
                RaisePropertyChanged("statuts");
            }


        }
        /// <summary>
        /// Users with userdroitid 1 see all tickets; others see only those of the current cash
        /// journal, register and cashier.
        /// </summary>
        [Command]
        public void Filter(string obj)
        {
            try
            {
                bool isadmin = (mydbinit.CurrentUser.userdroitid == 1);

                bool isstatut = true;
                List<int> diststatuts = new List<int>();
                if (Selectedstatuts != null)
                {
                    foreach (object item in Selectedstatuts)
                    {
                        diststatuts.Add((int)item);
                    }
                }
                // Selecting none or every status turns the status test off; for example, with four
                // statuses and four chosen, no ticket is dropped for its status.
                if (diststatuts.Count == 0 || diststatuts.Count == statuts.Count)
                    isstatut = false;
                // The chosen dates are cut to midnight, and the end bound is the midnight after
                // the end day, so the whole end day is kept. For example, with datefin at 15/03
                // 14:30, the bound is 16/03 00:00, and a receipt at 15/03 09:00 is kept.
                var datedepart = datedebut;
                if (datedebut != null)
                    datedepart = datedebut.Value.Date;
                var mydatefin = datefin;
                if (datefin != null)
                    mydatefin = datefin.Value.Date.AddDays(1);
                // The journal, register, cashier and date tests run in the database query; the
                // status test runs afterward on the list from GetblInfo, and while it is on,
                // tickets with a null statutdocumentid are dropped.
                this.Listedets = new ObservableCollection<cticket>(cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(x => (isadmin == false ? x.journalcaisseid == mydbinit.CurrentJournalCaisse.journalcaisseid : true) && (isadmin == false ? x.caisseid == mydbinit.mycaisse.caisseid : true) && (isadmin == false ? x.caissierid == mydbinit.mycaissier.employeeid : true) && (datedepart != null ? x.cticketdate >= datedepart : true) && (mydatefin != null ? x.cticketdate < mydatefin : true)), mycontext.statutdocuments.ToList()).Where(x => isstatut == true ? x.statutdocumentid != null && diststatuts.Contains((int)x.statutdocumentid) : true));
                RaisePropertyChanged("Listedets");




            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// The setter compares by reference, so assigning the same collection raises nothing;
        /// Filter raises the change itself as well.
        /// </summary>
        ObservableCollection<cticket> _Listedets;
        public ObservableCollection<cticket> Listedets
        {

            get { return _Listedets; }
            set
            {
                if (value != _Listedets)
                {
                    _Listedets = value;
                    RaisePropertyChanged("Listedets");

                }
            }
        }







        /// <summary>
        /// Opens the layout editor for the given class name as a tab with id "EditMasterView" plus
        /// the name, and gives it this view model as its parent.
        /// </summary>
        [Command]
        public void ConfigMasterView(string classename)
        {
            try
            {

                var ID = "EditMasterView" + classename;
                detailMasterViewModel detailDataContext = detailMasterViewModel.Create(null, classename, ID);
                detailDataContext.ParentViewModel = this;
                EditMasterView editform = new EditMasterView(null)
                {
                    DataContext = detailDataContext
                };
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(editform, ("MasterView" + classename), ID, null));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        System.Random randomGen = new System.Random();

        /// <summary>
        /// Rewrites the second lambda as an invocation on the first lambda's parameters, so both
        /// share one parameter; for example, x =&gt; x.a &gt; 0 and y =&gt; y.b &lt; 5 become x
        /// =&gt; (x.a &gt; 0) &amp; invoke(y =&gt; y.b &lt; 5, x), with both sides always
        /// evaluated.
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(
            Expression<Func<T, bool>> expressionOne,
            Expression<Func<T, bool>> expressionTwo)
        {
            var invokedExpressionTwo = System.Linq.Expressions.Expression.Invoke(expressionTwo, expressionOne.Parameters.Cast<System.Linq.Expressions.Expression>());
            return System.Linq.Expressions.Expression.Lambda<Func<T, bool>>
                  (System.Linq.Expressions.Expression.And(expressionOne.Body, invokedExpressionTwo), expressionOne.Parameters);
        }

        /// <summary>
        /// Built the same way as And, joined with a non-short-circuit Or, so both sides are always
        /// evaluated.
        /// </summary>
        public static Expression<Func<T, bool>> Or<T>(
            Expression<Func<T, bool>> expressionOne,
            Expression<Func<T, bool>> expressionTwo)
        {
            var invokedExpressionTwo = System.Linq.Expressions.Expression.Invoke(expressionTwo, expressionOne.Parameters.Cast<System.Linq.Expressions.Expression>());
            return System.Linq.Expressions.Expression.Lambda<Func<T, bool>>
                  (System.Linq.Expressions.Expression.Or(expressionOne.Body, invokedExpressionTwo), expressionOne.Parameters);
        }

        /// <summary>
        /// "0" with a selected ticket prints that ticket alone; "0" with no selection, or any other
        /// value, prints the list.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                if (obj != null)
                {
                    if (obj.ToString() == "0" && MyCurrentItem != null)
                    {
                        mycalcul.PrintMyTicketCaisse(MyCurrentItem, false, true, 1);
                    }
                    else
                    {
                        // The description holds only the bounds that are set, so with only an end
                        // date it begins with " AU : ".
                        string filteredescription = "";

                        if (datedebut != null)
                            filteredescription = filteredescription + "Periode DU : " + datedebut.Value.ToShortDateString();
                        if (datefin != null)
                            filteredescription = filteredescription + " AU : " + datefin.Value.ToShortDateString();

                        // Prints what the grid currently shows after its own filtering and
                        // sorting; if VisibleItems is not an ObservableCollection<object>, the
                        // cast gives null and the resulting exception is shown as a message.
                        var myselectedlist = grid_detail.VisibleItems;
                        mycalcul.PrintMycticketliste(new ObservableCollection<cticket>((myselectedlist as ObservableCollection<object>).Select(x => x as cticket).ToList()), filteredescription);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



    }
}
