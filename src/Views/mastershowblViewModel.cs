/*
 * A view model for a window that lists detail rows (Listedets), shows lookup records for the keys
 * those rows reference, and deletes every row that shares the key of a selected item. getparams
 * takes a parameter dictionary, stores the type, title, document id and rows, then loads lookup
 * lists through GetblInfo queries on a lazily created, non-tracking departmentContext. Type 16
 * works on fblid and fbls. Every other type works on cblid, cbls and cticketid. The delete
 * commands read the selected item's key by reflection, remove the matching Listedets rows in a
 * fresh context inside a transaction, and then close the window given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm;
using Galvalia.Model;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public class mastershowblViewModel: ViewModelBase 
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the getter first runs.
        /// </summary>
        departmentContext _context;
        protected IDocumentManagerService DocumentManagerService { get { return this.GetService<IDocumentManagerService>(); } }
        protected departmentContext mycontext
        {
            // Creates the context on first use. Only the lookup queries in getparams use it; the
            // delete commands open their own context.
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }
        /// <summary>
        /// Set by the constructor and closed by CloseWindow; it stays null if no window was passed.
        /// </summary>
        System.Windows.Window window = null;
       
        /// <summary>
        /// Starts as an empty collection, so Listedets is not null before getparams assigns it.
        /// </summary>
        ObservableCollection<dynamic> _Listedets = new ObservableCollection<dynamic>();
        /// <summary>
        /// Only stores the window; the data is loaded later by getparams.
        /// </summary>
        public mastershowblViewModel(Window mywindows )
        {
            try
            {
               
                this.window = mywindows;
            }
            catch (Exception ex)
            {
 
            }
        }
        /// <summary>
        /// Does nothing when no window was given, and exceptions thrown by Close are caught and
        /// ignored.
        /// </summary>
        public void CloseWindow()
        {
            try
            {
                if (window != null)
                {
                    window.Close();
                }
            }
            catch (Exception ex)
            {
              
            }
        }
        /// <summary>
        /// cticket lookup rows for the cticketid values found in Listedets; getparams fills this
        /// only for types other than 16.
        /// </summary>
        ObservableCollection<object> _lookupctickets;
        public ObservableCollection<object> LookUpctickets
        {
            get { return _lookupctickets; }
            set
            {
                if (_lookupctickets != value)
                {
                    _lookupctickets = value;
                }
                // The change notification is raised even when the same reference is assigned
                // again.
                RaisePropertyChanged("LookUpctickets");
            }
        }

        /// <summary>
        /// Holds fbl rows when Mytypeid is 16 and cbl rows otherwise.
        /// </summary>
        ObservableCollection<object> _lookupcbls;
        public ObservableCollection<object> LookUpcbls
        {
            get { return _lookupcbls; }
            set
            {
                if (_lookupcbls != value)
                {
                    _lookupcbls = value;
                }
                RaisePropertyChanged("LookUpcbls");
            }
        }
        /// <summary>
        /// Reads the named property by reflection and converts it to Int64, so a boxed int 42
        /// becomes 42L. A null object or a missing property throws inside the try, and a
        /// non-numeric value fails the conversion; in each case the method returns 0.
        /// </summary>
        public long getmyvaluelong(Object myObject, string nameproperty)
        {
            try
            {
                return Convert.ToInt64(myObject.GetType().GetProperty(nameproperty).GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Mytypeid is read at the point the Listedets entry is handled, so the choice between the
        /// fbl and cbl paths depends on "typeid" being enumerated before "Listedets". Any exception
        /// stops the loop and skips the remaining entries.
        /// </summary>
        public void getparams(Dictionary<string, object> parameter)
        {
            try
            {
                if (parameter != null)
                {
                    foreach (var item in parameter)
                    {
                        if (item.Key == "typeid")
                        {
                            // This is an unboxing cast, so a value boxed as long instead of int
                            // throws and ends the loop.
                            this.Mytypeid = (int)item.Value;
                        }
                        if (item.Key == "Mytitle")
                        {
                            this.Mytitle = item.Value.ToString();
                        }
                        if (item.Key == "documentid")
                        {
                            this.Mydocumentid = (long)item.Value;
                        }
                        if (item.Key == "Listedets")
                        {
                            // Only List<object> and ObservableCollection<object> are accepted, and
                            // each is copied into a new collection. Any other type leaves the
                            // previous Listedets in place.
                            if (item.Value is List<object>)
                            {
                                this.Listedets = new ObservableCollection<object>((item.Value as List<object>).ToList());
                            }
                            else if (item.Value is ObservableCollection<object>)
                            {
                                this.Listedets = new ObservableCollection<object>((item.Value as ObservableCollection<object>).ToList());
                            }
                            if (Listedets!=null && Listedets.Any())
                            {
                                if (Mytypeid == 16)
                                {
                                    // The rows are dynamic, so fblid is resolved at runtime. For
                                    // example, rows with fblid 5, 5, 7 and null give the keys {5,
                                    // 7}.
                                    var detid = Listedets.Where(x => x.fblid != null).Select(x => x.fblid).Distinct();
                                    if (detid != null && (detid.Any()))
                                    {
                                       // Assigns the backing field directly and raises the
                                       // notification by hand, filtering the GetblInfo rows down
                                       // to the collected keys.
                                       _lookupcbls = new ObservableCollection<object>(fbl.GetblInfo(mycontext.fbls.AsNoTracking(), 0).Where(x => (detid.Contains(x.fblid))).ToList());
                                        RaisePropertyChanged("LookUpcbls");
                                    }
                                    
                                    
                                }
                                else
                                {
                                    var detid = Listedets.Where(x => x.cblid != null).Select(x => x.cblid).Distinct();
                                    if (detid != null && (detid.Any()))
                                    {
                                         _lookupcbls = new ObservableCollection<object>(cbl.GetblInfo(mycontext.cbls.AsNoTracking()).Where(x => (detid.Contains(x.cblid))).ToList());
                                        RaisePropertyChanged("LookUpcbls");
                                    }
                                    // Ticket keys are collected separately from cbl keys, so
                                    // either lookup can load even when the other has no keys.
                                    var detid2 = Listedets.Where(x => x.cticketid != null).Select(x => x.cticketid).Distinct();
                                    if (detid2 != null && (detid2.Any()))
                                    {
                                        _lookupctickets = new ObservableCollection<object>(cticket.GetblInfo(mycontext.ctickets.AsNoTracking()).Where(x => (detid2.Contains(x.cticketid))).ToList());
                                        RaisePropertyChanged("LookUpctickets");
                                    }

                                }
                                // This is set only when Listedets has rows, and it marks the
                                // type-16 mode for bindings.
                                Isblachat = (Mytypeid == 16);
                                RaisePropertyChanged("Isblachat");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
     
      public   int Mytypeid { get; set; }
      public long Mydocumentid { get; set; }
        public string Mytitle { get; set; }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);

        }
        /// <summary>
        /// Assigning this raises the notification, and the getter returns the current collection.
        /// </summary>
        public ObservableCollection<dynamic> Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _Listedets = value;

                RaisePropertyChanged("Listedets");

            }
        }
        /// <summary>
        /// MyCurrentItem is the selected row read by Deletebl, and MyCurrentItem2 is the selected
        /// row read by Deleteticket.
        /// </summary>
        public virtual Object MyCurrentItem { get; set; }
        public virtual Object MyCurrentItem2 { get; set; }
        public virtual bool Isblachat { get; set; }
        /// <summary>
        /// Returns without action when nothing is selected or the user answers No to the
        /// confirmation.
        /// </summary>
        [Command]
        public void Deleteticket(object objj)
        {
            try
            {
                if (MyCurrentItem2 == null)
                { return; }
                var res = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                if (res == MessageBoxResult.No)
                { return; }
               long mykeyid = 0;
               // If the key cannot be read it becomes 0, and the filter below then compares rows
               // against 0.
               mykeyid = getmyvaluelong(MyCurrentItem2, "cticketid");
              
                using (var dbcontext = new departmentContext())
                {
                    try
                    {
                        // All matching rows are removed and saved in one transaction. On failure
                        // the transaction is rolled back and the exception message is shown.
                        dbcontext.Database.BeginTransaction();
                        // Removal uses the row objects held in Listedets; the collection itself is
                        // not modified here.
                        foreach (var item in Listedets.Where(x => (x.cticketid == mykeyid)))
                        {
                            dbcontext.Remove(item);
                        }
                        dbcontext.SaveChanges();
                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        dbcontext.Database.RollbackTransaction();
                        System.Windows.MessageBox.Show(ex.Message);
                    }

                }
                // Runs after both the commit and the rollback path, so the window closes either
                // way.
                CloseWindow();
            }
            catch (Exception ex)
            {
              
            }
            
        }
        [Command]
        public void Deletebl(object objj)
        {
            try
            {
                if (MyCurrentItem == null)
                { return; }
                var res = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                if (res == MessageBoxResult.No)
                { return; }
                long mykeyid = 0;
                // The key property follows the same type split as getparams: fblid for type 16,
                // cblid otherwise.
                if (Mytypeid==16)
                {
                    mykeyid = getmyvaluelong(MyCurrentItem, "fblid");
                }
                else
                {
                    mykeyid = getmyvaluelong(MyCurrentItem, "cblid");
                }
               
                using (var dbcontext = new departmentContext())
                {
                    try
                    {
                        dbcontext.Database.BeginTransaction();
                        if (Mytypeid == 16)
                        {
                            // Every row whose fblid equals the selected key is removed, not only
                            // the selected row.
                            foreach (var item in Listedets.Where(x => (x.fblid == mykeyid)))
                            {
                                dbcontext.Remove(item);
                            }
                        }
                        else
                        {
                            foreach (var item in Listedets.Where(x => (x.cblid == mykeyid)))
                            {
                                dbcontext.Remove(item);
                            }
                        }
                        dbcontext.SaveChanges();
                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        dbcontext.Database.RollbackTransaction();
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                   
                }
                // Closes the window after the delete attempt, whether it committed or rolled back.
                CloseWindow();
            }
            catch (Exception ex)
            {
              
            }
        }
        [Command]
        public void MyClose(object obj)
        {
          
        }
        void CustomMethod(string Data)
        {
            try
            {
                if (Data == null)
                { return; }
               
                if (Data == "MyTitle")
                {
                   
                }
            }
            catch (Exception ex)
            {
              
            }
        }
    }
}
