/*
 * ticketlistViewModel lists the tickets of the current cash journal and register. It can filter
 * them by selected document statuses and switch between card and table layouts. On construction it
 * seeds the six default document statuses when the table is empty, then loads tickets and runs
 * Filter("all"). Both the load and Filter limit non-admin users (userdroitid other than 1) to
 * their own tickets and sort by date descending, then by number descending. A single lazily
 * created departmentContext serves every query. Valider and Cancel hand control back to the static
 * caisseViewModel.DefaultCaisse.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using Syncfusion.Windows.Shared;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using System.Windows;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
using System.Windows.Media.Animation;
using DevExpress.Mvvm.Native;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Editors;

namespace Galvalia.ViewModels
{
    public class ticketlistViewModel : ViewModelBase
    {

        departmentContext _context;
        /// <summary>
        /// Created on first access and then reused for every query in this view model, so all reads
        /// share one context.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// Holds the raw selection from the status picker. Filter casts each item to int, so it
        /// must contain status ids.
        /// </summary>
        List<object> _Selectedstatuts;
        public List<object> Selectedstatuts
        {
            get { return _Selectedstatuts; }
            set
            {
                if (_Selectedstatuts != value)
                {
                    _Selectedstatuts = value;
                    RaisePropertyChanged("Selectedstatuts");
                }
            }
        }
        private ObservableCollection<statutdocument> _statuts;
        /// <summary>
        /// Each read runs a fresh no-tracking query and replaces the field, so every access costs a
        /// database round trip. On a query failure it returns null.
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
                { }
                return null;
            }
            set
            {
                _statuts = value;
                RaisePropertyChanged("statuts");
            }
        }
        public ticketlistViewModel()
        {
            try
            {
                // The seed runs only when no status exists at all, so a table that has even one
                // row is left as it is.
                if (!statuts.Any())
                {

                    // A separate short-lived context is used, so the seed inserts do not pass
                    // through the shared context.
                    using (departmentContext db = new departmentContext())
                    {
                        try
                        {

                            // Each insert is saved on its own. If one fails, the rows saved before
                            // it stay in the table and the rest are skipped, because the catch
                            // below ends the block.
                            db.statutdocuments.Add(new statutdocument() { statutdocumentid = 1, libelle = "Non Payé", couleurcode = "#FFFFFF00", priorite = 1 });
                            db.SaveChanges();
                            db.statutdocuments.Add(new statutdocument() { statutdocumentid = 2, libelle = "Payé", couleurcode = "#FF008000", priorite = 2 });
                            db.SaveChanges();
                            db.statutdocuments.Add(new statutdocument() { statutdocumentid = 3, libelle = "Acompte", couleurcode = "#FFFFA500", priorite = 3 });
                            db.SaveChanges();
                            db.statutdocuments.Add(new statutdocument() { statutdocumentid = 4, libelle = "Retour", couleurcode = "#FF9BBB59", priorite = 4 });
                            db.SaveChanges();
                            db.statutdocuments.Add(new statutdocument() { statutdocumentid = 5, libelle = "Annulé", couleurcode = "#FFC0504D", priorite = 5 });
                            db.SaveChanges();
                            db.statutdocuments.Add(new statutdocument() { statutdocumentid = 6, libelle = "Vide", couleurcode = "#FF00B0F0", priorite = 6 });
                            db.SaveChanges();



                        }
                        catch (Exception)
                        { }
                    }
                }
                // Statuses are read once and handed to cticket.GetblInfo, which receives them
                // together with the ticket query.
                List<statutdocument> _mystatus = new List<statutdocument>(mycontext.statutdocuments.AsNoTracking().ToList());
                // Userdroitid 1 sees every ticket of the current journal and register; any other
                // level also needs a matching userid.
                if (mydbinit.CurrentUserdroit.userdroitid == 1)
                {
                    _LookupCtickets = new ObservableCollection<cticket>(
                                                cticket.GetblInfo
                                                (mycontext.ctickets.AsNoTracking()
                                                 .Where(x => x.journalcaisseid == mydbinit.CurrentJournalCaisse.journalcaisseid
                                                 && x.caisseid == mydbinit.mycaisse.caisseid), _mystatus)
                                                .OrderByDescending(x => x.cticketdate.Date) 
                                                .ThenByDescending(x => x.cticketnumero)
                                                .ToList());
 
                }
                else
                {
                    _LookupCtickets = new ObservableCollection<cticket>(
                                            cticket.GetblInfo
                                            (mycontext.ctickets.AsNoTracking()
                                             .Where(x => x.journalcaisseid == mydbinit.CurrentJournalCaisse.journalcaisseid
                                                      && x.caisseid == mydbinit.mycaisse.caisseid
                                                      && x.userid == mydbinit.CurrentUser.userid)
                                                  , _mystatus)
                                                .OrderByDescending(x => x.cticketdate.Date)
                                                .ThenByDescending(x => x.cticketnumero)
                                                .ToList());
                }

                // Nothing in this class assigns IsEnableAnnuler, so bindings read its default
                // false.
                this.RaisePropertyChanged(x => x.IsEnableAnnuler);
                // Filter rebuilds the list it has just loaded. With no statuses selected it
                // applies no status condition, so the user sees the same tickets.
                Filter("all");
            }
            catch (Exception ex)
            {
                // Any failure, including a failed seed check, shows the full exception text.
                DXMessageBox.Show(ex.ToString());
            }
        }

        public bool IsEnableAnnuler { get; set; }


        ObservableCollection<cticket> _LookupCtickets;
        /// <summary>
        /// Filter writes the field directly and raises this name itself, so the list must not rely
        /// on this setter running.
        /// </summary>
        public ObservableCollection<cticket> LookupCtickets
        {
            get { return _LookupCtickets; }
            set
            {
                if (value != _LookupCtickets)
                {
                    _LookupCtickets = value;
                    RaisePropertyChanged("LookupCtickets");
                }
            }
        }


        /// <summary>
        /// Returns false for any id; the argument is not read.
        /// </summary>
        public static Boolean getetat(Int64 ticketid)
        {
            return false;
        }

        [Command]

        public void Filter(string obj)
        {
            try
            {
                Boolean isadmin = mydbinit.CurrentUserdroit.userdroitid == 1;
                Boolean isstatut = true;
                var diststatuts = new List<int>();
                if (Selectedstatuts != null)
                {
                    // The foreach casts each selected item to int. A non-integer item throws, and
                    // the outer catch shows its message.
                    foreach (int mystat in Selectedstatuts)
                    {

                        diststatuts.Add(mystat);
                    }
                }

                // Selecting nothing and selecting every status both disable the status condition.
                // With six statuses, picking all six returns the same rows as picking none.
                // statuts is re-queried here to get the count.
                if (diststatuts.Count == 0 || diststatuts.Count == statuts.Count)
                {
                    isstatut = false;

                }


                _LookupCtickets = new ObservableCollection<cticket>(cticket.GetblInfo(mycontext.ctickets.AsNoTracking()
                                                  .Where(x => x.journalcaisseid == mydbinit.CurrentJournalCaisse.journalcaisseid
                                                          && x.caisseid == mydbinit.mycaisse.caisseid
                                                         && (isadmin ? true : x.userid == mydbinit.CurrentUser.userid))
                                                         , mycontext.statutdocuments.ToList()

                                                    ).ToList().Where(x =>
                                                      {

                                                          if (!isstatut)
                                                              return true;

                                                          // When status filtering is active, tickets with no
                                                          // status id are left out. For example, with statuses
                                                          // {1, 3} selected, tickets with status 2 or none are
                                                          // dropped.
                                                          return x.statutdocumentid != null && diststatuts.Contains(x.statutdocumentid.Value);




                                                      }
                                            )
                                                     .OrderByDescending(x =>
                                                     {
                                                         return x.cticketdate.Date;
                                                     }

                                                     )
                    .ThenByDescending(x =>
                    {
                        return x.cticketnumero;
                    }
                    )
                                                .ToList());

                // Needed because the field was assigned directly and the setter, which raises this
                // name, was bypassed.
                RaisePropertyChanged("LookupCtickets");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }






        }

        /// <summary>
        /// Set to false by loadgrid; nothing in this class reads it.
        /// </summary>
        bool _is_first = true;
        bool _iscardview = true;
        /// <summary>
        /// Setting this true forces IsTableView false, whose setter stops there because it only
        /// reacts to true. Setting it false leaves IsTableView as it is, so both flags can be false
        /// at once.
        /// </summary>
        public bool IsCardView
        {
            get
            {
                return _iscardview;
            }
            set
            {
                _iscardview = value;
                this.RaisePropertyChanged(x => x.IsCardView);
                if (IsCardView == true)
                {
                    IsTableView = false;
                }
            }
        }
        bool _isTableView;
        /// <summary>
        /// This mirrors IsCardView: a true value clears the card flag, and the two setters cannot
        /// loop because each only reacts to true.
        /// </summary>
        public bool IsTableView
        {
            get
            {
                return _isTableView;
            }
            set
            {
                _isTableView = value;
                this.RaisePropertyChanged(x => x.IsTableView);
                if (IsTableView == true)
                {
                    IsCardView = false;
                }
            }
        }



        /// <summary>
        /// The explicit raises repeat what the setters already raise, so bindings are notified
        /// twice.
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
            catch (Exception ex)
            { }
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
            catch (Exception ex)
            { }
        }
        GridControl griddet;



        [Command]
        public void Getgriddet(Object obj)
        {


            try
            {
                if (obj != null)
                {
                    griddet = obj as GridControl;




                }
            }
            catch (Exception ex)
            {


            }
        }


        [Command]
        public void Cancel()
        {


            try
            {


                ParentViewModel1 = ParentViewModel1;

                // Control returns to the register screen through the static default instance; any
                // failure is silently ignored.
                caisseViewModel.DefaultCaisse.ShowCaisse();
            }
            catch (Exception ex)
            {
            }




        }
        caisseViewModel ParentViewModel1;

        [Command]
        public void Valider()
        {


            try
            {


                ParentViewModel1 = ParentViewModel1;

                // Sends the selected ticket, which may be null, to the register with the
                // "standard" mode string. Exceptions are swallowed.
                caisseViewModel.DefaultCaisse.myrefreshTicket(MyCurrentItem,"standard");
            }
            catch (Exception ex)
            {
            }



        }

        cticket myCurrentItem;
        /// <summary>
        /// The new value is stored and notified only when it differs, so re-selecting the same
        /// ticket raises nothing.
        /// </summary>
        public cticket MyCurrentItem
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




        public GridControl grid_detail { get; set; }

        [Command]
        public void loadgrid(Object obj)
        {

            try
            {
                if (obj != null)
                {
                    grid_detail = (GridControl)obj;


                }

                _is_first = false;
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }


        }
        /// <summary>
        /// The criteria are first lowercased into a copy to allow case-insensitive comparison. In
        /// design mode they are turned into a LINQ-to-objects predicate, otherwise into a generic
        /// expression a query provider can translate.
        /// </summary>
        System.Linq.Expressions.Expression<Func<cticket, Boolean>> GetWhereExpression(DevExpress.Data.Filtering.CriteriaOperator criteria)
        {
            var nocase = DevExpress.Data.Helpers.StringsTolowerCloningHelper.Process(criteria);
            return POCOViewModelExtensions.IsInDesignMode(this) ? DevExpress.Data.Utils.CriteriaOperatorToExpressionConverter.GetLinqToObjectsWhere<cticket>(nocase)
                : DevExpress.Data.Utils.CriteriaOperatorToExpressionConverter.GetGenericWhere<cticket>(nocase);
        }
        [Command]
        public void Print(string obj)
        {

        }

    }
}
