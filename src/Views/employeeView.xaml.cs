/*
 * Code-behind for an employee editing screen that binds its grid and site list to its own
 * properties, with DataContext set to itself. Reads go through one lazily created
 * departmentContext held in mycontext, with no change tracking. Each write opens its own
 * short-lived departmentContext: adding from the text boxes, in-cell edits validated in
 * TableViewdet_ValidateCell, and deletes through employeeViewModel. After an add or delete,
 * remrplir_det reloads Listedets so that the grid shows the database state. The close button
 * either closes the hosting Window or removes the "employeeView" entry from
 * DevAVDbViewModel.DefaultMenu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Galvalia.Views;
using System.Windows;
using System.Windows.Controls;

using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using System.Windows.Controls;
using Galvalia.Model;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour employeeView.xaml
    /// </summary>
    public partial class employeeView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read of mycontext creates a
        /// context.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Shared context for the read-only list queries (Listedets, Listesites). The getter
        /// creates it on first use and reuses it afterwards, while the setter replaces it and
        /// raises a notification.
        /// </summary>
        protected departmentContext mycontext
        {
            set
            {
                _context = value;
                this.RaisePropertyChanged("mycontext");

            }
            get
            {

                return this._context ?? (this._context = new departmentContext());
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

       
        /// <summary>
        /// Raises PropertyChanged for the given name so that XAML bindings on this control re-read
        /// the property. Nothing is raised when no handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            // take a copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Site used for new employees in btadd_Click. It is read once from mydbinit.mysite.siteid
        /// when the control is constructed, and later changes only through Mysiteid.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;

        /// <summary>
        /// Sets up the view, binds it to itself and loads the employee list. Any exception during
        /// setup is swallowed, so the control can appear with a partial state.
        /// </summary>
        public employeeView()
        {
            try
            {
                this.InitializeComponent();
                // Makes this control the binding source, so the XAML paths Listedets, Listesites
                // and Mysiteid resolve against the properties below.
                this.DataContext = this;
                remplir_det();

                // The close button appears only when the control is the direct content of a
                // Window; in any other host it is collapsed.
                this.btclose.Visibility = (this.Parent is System.Windows.Window ? Visibility.Visible : Visibility.Collapsed); 
            }
            catch (Exception ) { }
        }
        /// <summary>
        /// Loads all employees untracked through the shared context, passes the query to
        /// employee.GetclientInfo and materializes the result. It assigns through the Listedets
        /// setter, so each reload, which always produces a new list, notifies the grid. If the
        /// query fails, the previous list is kept.
        /// </summary>
        private void remplir_det()
        {
            try
            {
                Listedets = (employee.GetclientInfo(mycontext.employees.AsNoTracking())).ToList();

            }
            catch (Exception ) { }
        }



       

        /// <summary>
        /// Deletes the grid's current row, then reloads the list. A failure is shown in an error
        /// message box.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The view model's delete asks for confirmation and removes the grid's current row.
                new employeeViewModel() { MyCurrentItem = griddet.CurrentItem as employee }.Deleteemployee(null);
                // Reloads from the database so that the grid no longer shows the removed employee.
                remplir_det();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

      

        /// <summary>
        /// Adds an employee from txtlibelle (name) and txtfonction, using the current _Mysiteid.
        /// The name is rejected if it is null or empty, or if it matches an existing name ignoring
        /// case; for example, "Dupont" is refused when "dupont" exists.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                if (string.IsNullOrEmpty(txtlibelle.Text))
                {
                    DXMessageBox.Show("Erreur,Nom et Prénom non valide");
                    // Returns before any database work, so no context is opened and the list is
                    // not reloaded.
                    return;
                }

                using (var dt = new departmentContext())
                {
                    try
                    {
                        // The comparison lowercases both sides, so the duplicate check ignores
                        // case. It checks employees of every site, not only the current one.
                        if (dt.employees.Where(x => x.name.ToLower() == this.txtlibelle.Text.ToLower()).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Nom existe déja");
                            // Returning here disposes dt and skips the reload at the end of the
                            // method.
                            return;
                        }

                        var neww = dt.employees.Add(new Galvalia.Model.employee()
                        {
                            name = txtlibelle.Text
                          ,
                            fonction = this.txtfonction.Text
                          
                          ,
                            siteid = _Mysiteid
                        });


                        // Nothing reaches the database until this call; if it throws, the inner
                        // catch shows the message and the reload below still runs.
                        dt.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // Reloads even after a failed save, so the grid always shows what is actually
                // stored.
                remplir_det();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
            }

        }

        /// <summary>
        /// Closes the view: if it is hosted directly in a Window, that window is closed; otherwise
        /// its "employeeView" entry is removed from DevAVDbViewModel.DefaultMenu.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (this.Parent is System.Windows.Window)
                {
                   
                    Window w = this.Parent as System.Windows.Window;
                    if (w != null)
                       w.Close();
                }
                else
                {
                    DevAVDbViewModel.DefaultMenu.RemoveByid("employeeView");
                }
            }
            catch (Exception ) { }
        }





      

        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
            }
            catch (Exception ) { }
        }




        /// <summary>
        /// Site id used for new employees. The setter ignores an unchanged value, so no
        /// notification is raised for it.
        /// </summary>
        public int Mysiteid
        {
            get
            {
                return _Mysiteid;
            }
            set
            {
                if (_Mysiteid == value) return;
                _Mysiteid = value;
                this.RaisePropertyChanged("Mysiteid");

            }

        }
        private List<site> _Listesites;
        /// <summary>
        /// Sites that are not blocked (bloque == false), loaded untracked on the first read and
        /// cached afterwards. If the query throws, the field stays null, the getter returns null
        /// and the next read tries again.
        /// </summary>
        public List<site> Listesites
        {
            get
            {


                try
                {

                    if (_Listesites == null)
                    {
                        // Assigning through the setter rather than the field raises the
                        // notification for bindings.
                        Listesites = (mycontext.sites.AsNoTracking().Where(x=>x.bloque==false)).ToList();
                    }

                }
                catch (Exception ) { }
                return _Listesites;
            }
            set
            {
                if (this._Listesites != value)
                {
                    this._Listesites = value;

                    this.RaisePropertyChanged("Listesites");
                }
            }
        }
        private List<employee> _Listedets;
        /// <summary>
        /// Employee rows shown in the grid. The first read triggers remplir_det, which assigns the
        /// list through the setter.
        /// </summary>
        public List<employee> Listedets
        {
            get
            {
                try
                {
                    if (_Listedets == null)
                    {
                        remplir_det();
                    }
                }
                catch (Exception ) { }
                return _Listedets;
            }
            set
            {
                // The comparison is by reference, so a freshly loaded list always replaces the old
                // one and notifies.
                if (this._Listedets != value)
                {
                    this._Listedets = value;

                    this.RaisePropertyChanged("Listedets");
                }
            }
        }

        /// <summary>
        /// Validates an edited cell and saves it at once. Each column is written in its own context
        /// and transaction, and the row object is updated only after the commit. A null value marks
        /// the cell invalid for every handled column. If no employee with the row's id exists,
        /// nothing is written and the cell's validity is not changed here. Any failure rolls back
        /// and marks the cell invalid.
        /// </summary>
        private void TableViewdet_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                bool IsnotNull = false;
                try
                {

                    // If the row is not an employee, the cast throws and the outer catch ends the
                    // handler without touching e.IsValid.
                    employee rr = (employee)e.Row;
                    if (e.Column.FieldName == "name")
                    {
                        if (e.Value != null)
                        {
                            IsnotNull = !string.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = IsnotNull && e.Value.ToString().Length > 0;
                            // An empty name stays invalid without any database access.
                            if (!e.IsValid) return;

                            string reftext = e.Value.ToString();

                            using (var db = new departmentContext())
                            {
                                try
                                {
                                    // Rows with the edited employee's own id are excluded, so
                                    // changing only the case of that employee's name passes. For
                                    // example, renaming employee 5 to "MARTIN" is rejected only if
                                    // another id already has "martin".
                                    if (db.employees.Where(x => x.name.ToLower() == reftext.ToLower() && x.employeeid!=rr.employeeid).FirstOrDefault() != null)
                                    {
                                        DXMessageBox.Show("Nom existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }
                                    var existing = db.employees
                                                .FirstOrDefault(x => x.employeeid == rr.employeeid);
                                    if (existing != null)
                                    {
                                        // The transaction wraps a single SaveChanges, so the catch
                                        // below has something to roll back if the save fails.
                                        db.Database.BeginTransaction();
                                        existing.name = reftext;
                                        db.employees.Attach(existing);
                                        // Marking the whole entry Modified makes the update write
                                        // every column of the row, not only the one edited.
                                        db.Entry(existing).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                        db.SaveChanges();
                                        db.Database.CommitTransaction();

                                        // The in-memory row is updated only after the commit
                                        // succeeds, so the grid object never shows a value that
                                        // failed to save.
                                        rr.name = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure before BeginTransaction, such as in the lookup
                                    // query, leaves no transaction, so the rollback is guarded.
                                    if (db.Database.CurrentTransaction != null)
                                        db.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                            
                        }
                        else
                        {
                            e.IsValid = false;
                        }

                        
                    }
                    else if (e.Column.FieldName == "fonction")
                    {
                        if (e.Value != null)
                        {
                            IsnotNull = !string.IsNullOrEmpty(e.Value.ToString());
                            // An empty edit is stored as "", so clearing the cell blanks the
                            // fonction rather than rejecting it.
                            string reftext = string.IsNullOrEmpty(e.Value.ToString())?"":e.Value.ToString();
                            using (var db = new departmentContext())
                            {
                                try
                                {
                                    var existing = db.employees
                                                .FirstOrDefault(x => x.employeeid == rr.employeeid);
                                    if (existing != null)
                                    {
                                        db.Database.BeginTransaction();
                                        existing.fonction = reftext;
                                        db.employees.Attach(existing);
                                        db.Entry(existing).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                        db.SaveChanges();
                                        db.Database.CommitTransaction();

                                        rr.fonction = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (db.Database.CurrentTransaction != null)
                                        db.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                           
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                      

                    }
                    else if (e.Column.FieldName == "email")
                    {
                        if (e.Value != null)
                        {
                            IsnotNull = !string.IsNullOrEmpty(e.Value.ToString());
                            // As with fonction, an empty e-mail is saved as "" and is accepted.
                            string reftext = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var db = new departmentContext())
                            {
                                try
                                {
                                    var existing = db.employees
                                                .FirstOrDefault(x => x.employeeid == rr.employeeid);
                                    if (existing != null)
                                    {
                                        db.Database.BeginTransaction();
                                        existing.email = reftext;
                                        db.employees.Attach(existing);
                                        db.Entry(existing).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                        db.SaveChanges();
                                        db.Database.CommitTransaction();

                                        rr.email = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (db.Database.CurrentTransaction != null)
                                        db.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                           
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                      

                    }
                    else if (e.Column.FieldName == "siteid")
                    {
                        if (e.Value != null)
                        {

                            int refint;
                            IsnotNull = int.TryParse(e.Value.ToString(), out refint);
                            // Reading Listesites here can trigger its first load. A site that is
                            // blocked, and so absent from the list, gives F == null.
                            Galvalia.Model.site F = Listesites.Where(x => x.siteid == refint).FirstOrDefault();

                            // An invalid choice stops here, so the stored siteid is never 0 or
                            // a site missing from the list.
                            e.IsValid = IsnotNull && refint > 0 && F != null;
                            if (!e.IsValid) return;
                            using (var db = new departmentContext())
                            {
                                try
                                {
                                    var existing = db.employees
                                                .FirstOrDefault(x => x.employeeid == rr.employeeid);
                                    if (existing != null)
                                    {
                                        db.Database.BeginTransaction();
                                        existing.siteid = refint;
                                        db.employees.Attach(existing);
                                        db.Entry(existing).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                        db.SaveChanges();
                                        db.Database.CommitTransaction();

                                        rr.siteid = refint;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (db.Database.CurrentTransaction != null)
                                        db.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                          
                        }
                        else
                        {
                            e.IsValid = false;
                        }

                    }


                }
                catch (Exception )
                {

                }

            }
            catch (Exception ) { }
        }

        
      

    
    }
}
