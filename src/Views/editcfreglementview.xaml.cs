/*
 * A WPF dialog that changes the due date or the description of client payments (creglements) or
 * supplier payments (freglements), and lets a status button set a client payment's status. The
 * first constructor ties the window to a parent grid view, whose selected rows (or, failing that,
 * its current row) supply the ids and the initial values. The second constructor takes an explicit
 * id list plus a description, and it sets isbalance. When isbalance is set, modecltfrs chooses the
 * client table (0) or the supplier table. modeedit chooses the field: 1 is the due date, 2 is the
 * description, and any other value writes nothing. Each save runs one UPDATE per id inside a
 * single transaction, copies the values onto the grid rows, refreshes the grid and closes the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using DevExpress.Xpf.Core;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using System.ComponentModel;
using DevExpress.Xpf.Editors;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;

namespace Galvalia.Views
{
    public partial class editcreglementView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the getter first runs.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Creates a departmentContext on first read and keeps it from then on. The save paths
        /// below do not use it; each one opens its own context in a using block.
        /// </summary>
        protected departmentContext mycontext { 
            get {  return this._context ?? (this._context = new departmentContext()); }
            set { 
                this._context = value;
                this.RaisePropertyChanged("mycontext");
            } 
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the bindings on this window, which is its own DataContext. It does nothing when
        /// no handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Parent client payment list. Being non-null is what sets Isclient, and the client save
        /// and the status buttons read its grid.
        /// </summary>
        private creglementCollectionView ww;
        /// <summary>
        /// Parent supplier payment list. Its grid is used when ww is null and isbalance is false.
        /// </summary>
        private freglementCollectionView wwff;
        /// <summary>
        /// 1 edits the due date and 2 edits the description. With any other value neither editor is
        /// shown and the save loops run no UPDATE.
        /// </summary>
        private int modeedit { get; set; }
        private bool Isclient { get; set; }
        /// <summary>
        /// Set only by the id-list constructor. It makes Window_Loaded and bvalider_Click use
        /// items, description and echeance instead of a parent grid.
        /// </summary>
        private bool isbalance;
        /// <summary>
        /// Ids of the payment rows to update. The grid-based saves rebuild this list before each
        /// save; in id-list mode it comes from the caller.
        /// </summary>
        private List<long> items = new List<long>();
        private DateTime echeancedate = DateTime.Now;
        /// <summary>
        /// Grid-based constructor. For example, new editcreglementView(clientView, 1) gives
        /// Isclient = true, shows only the due-date editor and uses the client title.
        /// </summary>
        public editcreglementView( creglementCollectionView _ww = null, int _modeedit = 0, freglementCollectionView _wwff = null)
        {
            try
            {
                InitializeComponent();
                ww = _ww;
                wwff = _wwff;
                Isclient = ww != null ? true : false;
                // Binding against the window itself lets the XAML reach Myecheance0, Mystatusid
                // and Lookupstatus directly.
                this.DataContext = this;
                modeedit = _modeedit;
                // Mode 1 is the only mode that shows the due-date row (lbecheance).
                switch (modeedit)
                {
                    case 1:
                        lbecheance.Visibility = Visibility.Visible;
                        break;
                    default:
                        lbecheance.Visibility = Visibility.Collapsed;
                        break;
                }
                // Both constructors keep the status row hidden.
                lbstatus.Visibility = Visibility.Collapsed;
                // Mode 2 is the only mode that shows the description row.
                switch (modeedit)
                {
                    case 2:
                        lbdescription.Visibility = Visibility.Visible;
                        break;
                    default:
                        lbdescription.Visibility = Visibility.Collapsed;
                        break;
                }
                this.Title = Isclient ? "Modification Reglement Client" : "Modification Reglement Fournisseur";
            }
            catch (System.Exception)
            {
            }
        }
        private string description { get; set; }
        public DateTime echeance { get; set; }
        private int modecltfrs { get; set; }
        /// <summary>
        /// Id-list constructor for batch edits. _items holds the payment ids, _description is the
        /// initial text, and _modecltfrs is 0 for the creglements table or any other value for
        /// freglements.
        /// </summary>
        public editcreglementView( int _modeedit = 0, List<long> _items = null , string _description ="" , int _modecltfrs =0 )
        {
            try
            {
                InitializeComponent();
                // Switches Window_Loaded and bvalider_Click to the id-list branches, so ww and
                // wwff are never read in this mode.
                isbalance = true;
                this.description = _description;
                    // The caller's list replaces the empty default list and is the list the save
                    // loops iterate.
                    this.items = _items;
                this.DataContext = this;
                modeedit = _modeedit;
                 modecltfrs = _modecltfrs;
                switch (modeedit)
                        {
                            case 1:
                                lbecheance.Visibility = Visibility.Visible;
                                break;
                            default:
                                lbecheance.Visibility = Visibility.Collapsed;
                                break;
                        }
                lbstatus.Visibility = Visibility.Collapsed;
                switch (modeedit)
                {
                    case 2:
                        lbdescription.Visibility = Visibility.Visible;
                        break;
                    default:
                        lbdescription.Visibility = Visibility.Collapsed;
                        break;
                }
                this.Title = Isclient ? "Modification Reglement Client" : "Modification Reglement Fournisseur";
            }
            catch (System.Exception)
            {
            }
        }
        DateTime _Myecheance0;
        /// <summary>
        /// Due date bound to the editor dtecheance0. The setter raises PropertyChanged only when
        /// the value actually changes.
        /// </summary>
        public DateTime Myecheance0
        {
            get { return _Myecheance0; }
            set        {                if (_Myecheance0 == value)                {                    return;                }                _Myecheance0 = value;                RaisePropertyChanged("Myecheance0");            }        }
        int _Mystatusid;
        /// <summary>
        /// Status id. Unlike Myecheance0, it raises PropertyChanged on every assignment, even when
        /// the value is the same.
        /// </summary>
        public int Mystatusid
        {
            get { return _Mystatusid; }

            set
            {
                _Mystatusid = value;
                RaisePropertyChanged("Mystatusid");
            }        }
        ObservableCollection<statusreglement> _Lookupstatus;
        /// <summary>
        /// Status choices. mybtn_Click searches this list by id to find the status object it
        /// attaches to the grid rows.
        /// </summary>
        public ObservableCollection<statusreglement> Lookupstatus
        {
            get { return _Lookupstatus; }
            set
            {
                if (this._Lookupstatus == value) { return; }
                this._Lookupstatus = value;
                RaisePropertyChanged("Lookupstatus");
            }
        }         
        /// <summary>
        /// Prefills the editors before the user types. In id-list mode the values come from
        /// description and echeance; echeance is the default DateTime unless the caller set it
        /// after construction.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isbalance == true)
                {
                    this.txtdescription.Text = description;
                    Myecheance0 = echeance;
                }
                else if (Isclient == true)
                {
                    // The loop breaks after one pass, so the first selected row supplies the
                    // initial text and date. With nothing selected, the focused row supplies them.
                    if (ww.gridControl.SelectedItems != null && ww.gridControl.SelectedItems.Count > 0)
                    {
                        foreach (var item in ww.gridControl.SelectedItems)
                        {
                            this.txtdescription.Text = (item as Galvalia.Model.creglement).description;
                            Myecheance0 = (item as Galvalia.Model.creglement).echeance;
                            break;
                        }
                    }
                    else if (ww.gridControl.CurrentItem != null)
                    {
                        this.txtdescription.Text = (ww.gridControl.CurrentItem as Galvalia.Model.creglement).description;
                        Myecheance0 = (ww.gridControl.CurrentItem as Galvalia.Model.creglement).echeance;
                    }
                }
                else
                {
                    // Supplier counterpart of the branch above, reading freglement rows from wwff.
                    if (wwff.gridControl.SelectedItems != null && wwff.gridControl.SelectedItems.Count > 0)
                    {
                        foreach (var item in wwff.gridControl.SelectedItems)
                        {
                            this.txtdescription.Text = (item as Galvalia.Model.freglement).description;
                            Myecheance0 = (item as Galvalia.Model.freglement).echeance;
                            break;
                        }
                    }
                    else if (wwff.gridControl.CurrentItem != null)
                    {
                        this.txtdescription.Text = (wwff.gridControl.CurrentItem as Galvalia.Model.freglement).description;
                        Myecheance0 = (wwff.gridControl.CurrentItem as Galvalia.Model.freglement).echeance;
                    }
                }
                // Puts the caret in the editor that the current mode edits. Other modes leave
                // focus where WPF put it.
                switch (modeedit)
                {
                    case 1:
                        this.dtecheance0.Focus();
                        break;
                    case 2:
                        this.txtdescription.Focus();
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// Supplier save for id-list mode. It updates every id in items in one transaction. The
        /// {0}/{1} placeholders make ExecuteSqlRaw send the values as parameters.
        /// </summary>
        void validerreglementfrs()
        {
            try
            {
                using (var context = new departmentContext())
                {
                    try
                    {
                        // Opens the transaction on the context's connection, so all per-id UPDATEs
                        // commit or roll back together.
                        context.Database.BeginTransaction();
                        foreach (var item in items)
                        {
                            switch (modeedit)
                            {
                                case 1:
                                    // Mode 1 writes the date held in Myecheance0, which is bound
                                    // to the due-date editor.
                                    context.Database.ExecuteSqlRaw("update freglements set echeance={0} where freglementid={1}", Myecheance0, item);
                                    break;
                                case 2:
                                    // Mode 2 writes the description text box as it stands.
                                    context.Database.ExecuteSqlRaw("update freglements set description={0} where freglementid={1}", txtdescription.Text, item);
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Reached only after every UPDATE has succeeded.
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Undoes the whole batch. For example, if the second of three ids fails,
                        // the first update is undone as well. The message is shown and the window
                        // stays open.
                        context.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                        return;
                    }

                }
                // The window closes only once the batch has been committed.
                this.Close();
            }
            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// Client version of validerreglementfrs, identical except that it targets creglements and
        /// creglementid.
        /// </summary>
        void validerreglementclt()
        {
            try
            {
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        foreach (var item in items)
                        {
                            switch (modeedit)
                            {
                                case 1:
                                    context.Database.ExecuteSqlRaw("update creglements set echeance={0} where creglementid={1}", Myecheance0, item);
                                    break;
                                case 2:
                                    context.Database.ExecuteSqlRaw("update creglements set description={0} where creglementid={1}", txtdescription.Text, item);
                                    break;
                                default:
                                    break;
                            }
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                        return;
                    }

                }
                // Closes the window only after the commit; the rollback path returns earlier.
                this.Close();
            }
            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// Supplier save in grid mode. It collects the ids, runs the UPDATEs in one transaction,
        /// then copies the saved values onto the bound rows.
        /// </summary>
        void validerfrs()
        {
            try
            {
                // With any row selected every selected id is used; with none the current row
                // alone is used.
                if (wwff.gridControl.SelectedItems != null && wwff.gridControl.SelectedItems.Count > 0)
                {
                    var selectedItems = wwff.gridControl.SelectedItems as ObservableCollection<object>;
                    // Maps each selected row to its id. For example, selecting rows with ids 5 and
                    // 9 gives items = [5, 9].
                    items =selectedItems.Select(x => x as freglement).Select(x => x.freglementid).ToList();
                }
                else if (wwff.gridControl.CurrentItem != null)
                { items.Add((wwff.gridControl.CurrentItem as freglement).freglementid); }
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        // A single UPDATE statement is issued per id, so n ids run n statements
                        // inside the transaction.
                        foreach (var item in items)
                        {
                            switch (modeedit)
                            {
                                case 1:
                                    context.Database.ExecuteSqlRaw("update freglements set echeance={0} where freglementid={1}", Myecheance0, item);
                                    break;
                                case 2:
                                    context.Database.ExecuteSqlRaw("update freglements set description={0} where freglementid={1}", txtdescription.Text, item);
                                    break;
                                default:
                                    break;
                            }
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Rolls back all the ids in the batch, shows the error and returns before
                        // the grid rows are touched.
                        context.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                        return;
                    }

                }
                // Mirrors the saved values onto the bound row objects so the grid shows them
                // without reloading from the database.
                if (wwff.gridControl.SelectedItems != null && wwff.gridControl.SelectedItems.Count > 0)
                {
                    // Walks the same rows whose ids were saved, so the in-memory objects match the
                    // database.
                    foreach (var item in wwff.gridControl.SelectedItems)
                    {
                        // Each of the two switches handles one mode. Mode 2 copies the description
                        // here, and mode 1 copies the date in the next switch.
                        switch (modeedit)
                        {
                            case 2:
                                (item as Galvalia.Model.freglement).description = this.txtdescription.Text;
                                break;
                            default:
                                break;
                        }

                        switch (modeedit)
                        {

                            case 1:
                                (item as Galvalia.Model.freglement).echeance = Myecheance0;
                                break;
                            default:
                                break;
                        }
                    }
                }
                else if (wwff.gridControl.CurrentItem != null)
                {
                    switch (modeedit)
                    {
                        case 2:
                            (wwff.gridControl.CurrentItem as Galvalia.Model.freglement).description = this.txtdescription.Text;
                            break;
                        default:
                            break;
                    }

                    switch (modeedit)
                    {

                        case 1:
                            (wwff.gridControl.CurrentItem as Galvalia.Model.freglement).echeance = Myecheance0;
                            break;
                        default:
                            break;
                    }
                }
                // Makes the grid redraw from the updated row objects.
                wwff.gridControl.RefreshData();
                this.Close();
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Routes Save. Id-list mode picks the client or supplier batch method by modecltfrs. A
        /// supplier window goes to validerfrs, and a client window continues into the code below.
        /// </summary>
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isbalance == true)
                {
                    if (this.modecltfrs == 0)
                    validerreglementclt();
                    else
                    validerreglementfrs();    
                    return;
                }
                // Starts from an empty list so that ids from an earlier attempt are not saved
                // again.
                items = new List<long>();
                try
                {
                    // validerfrs closes the window or reports its own errors, so the return keeps
                    // the client code below from running for a supplier window.
                    if (Isclient != true)
                    {
                        validerfrs();
                        return;
                    }
                }
                catch (System.Exception)
                {
                }
                // Second guard that stops a supplier window from reaching the client save if the
                // call above threw.
                if (Isclient != true)
                {
                    return;
                }
                // Same rule as validerfrs: selected rows take all of them, otherwise only the
                // current row.
                if (ww.gridControl.SelectedItems != null && ww.gridControl.SelectedItems.Count > 0)
                {
                    var selectedItems = ww.gridControl.SelectedItems as ObservableCollection<object>;
                    items =selectedItems.Select(x => x as creglement).Select(x => x.creglementid).ToList();
                }
                else if (ww.gridControl.CurrentItem != null)
                { items.Add((ww.gridControl.CurrentItem as creglement).creglementid); }
                // Same transaction pattern as validerreglementclt, using the ids just collected
                // from the client grid.
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        foreach (var item in items)
                        {
                            switch (modeedit)
                            {
                                case 1:
                                    context.Database.ExecuteSqlRaw("update creglements set echeance={0} where creglementid={1}", Myecheance0, item);
                                    break;
                                case 2:
                                    context.Database.ExecuteSqlRaw("update creglements set description={0} where creglementid={1}", txtdescription.Text, item);
                                    break;
                                default:
                                    break;
                            }
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Rolls back every UPDATE in the batch, shows the message and returns with
                        // the window open.
                        context.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                        return;
                    }

                }
                // Copies the saved values onto the bound creglement rows so the grid shows them
                // without a reload.
                if (ww.gridControl.SelectedItems != null && ww.gridControl.SelectedItems.Count > 0)
                {
                    foreach (var item in ww.gridControl.SelectedItems)
                    {
                        switch (modeedit)
                        {
                            case 2:
                                (item as Galvalia.Model.creglement).description = this.txtdescription.Text;
                                break;
                            default:
                                break;
                        }

                        switch (modeedit)
                        {

                            case 1:
                                (item as Galvalia.Model.creglement).echeance = Myecheance0;
                                break;
                            default:
                                break;
                        }
                    }
                }
                else if (ww.gridControl.CurrentItem != null)
                {
                    switch (modeedit)
                    {
                        case 2:
                            (ww.gridControl.CurrentItem as Galvalia.Model.creglement).description = this.txtdescription.Text;
                            break;
                        default:
                            break;
                    }

                    switch (modeedit)
                    {

                        case 1:
                            (ww.gridControl.CurrentItem as Galvalia.Model.creglement).echeance = Myecheance0;
                            break;
                        default:
                            break;
                    }
                }
                // Redraws the client grid from the modified rows before closing.
                ww.gridControl.RefreshData();
                this.Close();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Left empty; status changes go through mybtn_Click instead.
        /// </summary>
        private void combostatus0_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Closes without writing anything.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Status button handler for client payments. The clicked button's Tag holds the status id
        /// as text, which int.Parse reads; for example, Tag "3" sets statusreglementid = 3 on each
        /// chosen row.
        /// </summary>
        private void mybtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                var btn = sender as SimpleButton;
                var xx = btn.Tag;
                if (xx != null)
                {
                    // A Tag that is not a number makes int.Parse throw, and the outer catch ends
                    // the handler before any update.
                    var currentstatusid = int.Parse(xx.ToString());
                    try
                    {
                        items = new List<long>();
                        // This test needs more than one selected row, so with exactly one row
                        // selected the current row's id is used instead.
                        if (ww.gridControl.SelectedItems != null && ww.gridControl.SelectedItems.Count > 1)
                        {
                            var selectedItems = ww.gridControl.SelectedItems as ObservableCollection<object>;
                            items = selectedItems.Select(x => x as creglement).Select(x => x.creglementid).ToList();
                        }
                        else if (ww.gridControl.CurrentItem != null)
                        { items.Add((ww.gridControl.CurrentItem as creglement).creglementid); }
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                foreach (var item in items)
                                {
                                    // The status id and the payment id are concatenated into the
                                    // SQL text as numbers, without placeholders.
                                    context.Database.ExecuteSqlRaw("update creglements set statusreglementid=" + currentstatusid.ToString() + " where creglementid=" + item.ToString());
                                }

                                context.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                // On failure the batch is rolled back with no message. The code
                                // below still sets the status on the grid rows and closes the
                                // window.
                                context.Database.RollbackTransaction();
                            }
                        }
                        if (ww.gridControl.SelectedItems != null && ww.gridControl.SelectedItems.Count > 0)
                        {
                            // FirstOrDefault returns null when the id is not in Lookupstatus,
                            // which leaves the row's statusreglement navigation null.
                            var selectstatus =Lookupstatus.Where(x => x.statusreglementid == currentstatusid).FirstOrDefault();
                                    
                            foreach (var item in ww.gridControl.SelectedItems)
                            {
                                (item as creglement).statusreglementid = currentstatusid;
                                (item as creglement).statusreglement = selectstatus;
                            }
                        }
                        else if (ww.gridControl.CurrentItem != null)
                        {
                            var selectstatus = Lookupstatus.Where(x => x.statusreglementid == currentstatusid).FirstOrDefault();
                            (ww.gridControl.CurrentItem as creglement).statusreglementid = currentstatusid;
                            (ww.gridControl.CurrentItem as creglement).statusreglement = selectstatus;
                        }
                        // Redraws the grid so the new status shows on the changed rows.
                        ww.gridControl.RefreshData();
                        this.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
                         
        /// <summary>
        /// Makes Enter act like Tab across the dialog's fields.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Enter:
                        //When the enter key is pressed, move the focus to the next control.
                        TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                        // The focused element may not be a UIElement; then the as cast gives null
                        // and focus stays where it is.
                        UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                        if (keyboardFocus != null)
                        {
                            keyboardFocus.MoveFocus(tRequest);
                        }
                        // Marks Enter as handled so that no later handler on the route processes
                        // it.
                        e.Handled = true;
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception)
            {
            }
        }

    }
    
}
