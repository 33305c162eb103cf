/*
 * Manages the category2 reference list in a grid: it shows the rows, adds a row from three text
 * boxes, deletes the selected row, and saves inline cell edits. Reads go through a context that is
 * created on first use and kept for the control's lifetime, with AsNoTracking queries. Each write
 * opens its own short-lived departmentContext, then the list is reloaded through remplir_det or
 * the edited grid item is updated in place. The Listedets, Listesites and Mysiteid properties
 * raise PropertyChanged, so bindings refresh when they are replaced. Closing either closes the
 * host Window or removes the "category2View" entry from DevAVDbViewModel.DefaultMenu.
 */
using DevExpress.Mvvm.UI.Interactivity;
using Galvalia.Localization;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for category2View.xaml
    /// </summary>
    public partial class category2View : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region dependance
        /// <summary>
        /// Backing field for the read context. It stays null until mycontext is first read.
        /// </summary>
        private Galvalia.Model.departmentContext _context;
        /// <summary>
        /// Objet mémoire à partir de la base de donnée. 
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            // The first read creates the context, and every later read returns that same instance.
            get { return _context = _context ?? new Galvalia.Model.departmentContext(); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies bindings that a property was replaced. Nothing happens when no handler is
        /// attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        /// <summary>
        /// The control is its own DataContext, so the XAML binds to Listedets, Listesites and
        /// Mysiteid on this class. The grid is filled before the control is shown.
        /// </summary>
        public category2View()
        {
            try
            {
                InitializeComponent();

                this.DataContext = this;

                remplir_det();

                // The close button is shown only when the control's direct parent is a Window at
                // this point, and is collapsed otherwise.
                btclose.Visibility = (this.Parent is Window) ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the whole list with a fresh untracked query. Assigning through the Listedets
        /// property raises PropertyChanged, so the grid rebinds. If the query throws, the previous
        /// list stays in place.
        /// </summary>
        void remplir_det()
        {
            try
            {
                Listedets = mycontext.categories2.AsNoTracking().ToList();
            }
            catch (Exception)
            {
            }
        }


        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            // Opened with its view model as DataContext (from a product or a sample): the button's command deletes.
            if (DataContext != this) return;
            try
            {

                // The grid's current row is used. Without one, the click does nothing.
                Galvalia.Model.category2 myselitem = griddet.CurrentItem as Galvalia.Model.category2;
                if (myselitem == null)
                {
                    return;
                }
                // Answering No cancels before any database access.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;

                // A separate context is used, so the delete does not touch the shared read
                // context.
                using (var db1 = new Galvalia.Model.departmentContext())
                {
                    {
                        // The row is refused while any intervention references it, and the next
                        // check does the same for products. Only the first match is fetched.
                        if (db1.interventions.Where(x => x.category2id == myselitem.category2id).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Ligne utilisée");
                            return;
                        }
                        if (db1.produits.Where(x => x.category2id == myselitem.category2id).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Ligne utilisée");
                            return;
                        }
                        // The row is fetched again in this context because the grid item came from
                        // an untracked query. If the row is already gone, nothing is removed and
                        // the list is simply reloaded.
                        var row = db1.categories2.Where(x => x.category2id == myselitem.category2id).FirstOrDefault();
                        if (row != null)
                        {
                            db1.categories2.Remove(row);
                            db1.SaveChanges();
                        }

                    }
                }
                remplir_det();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //Ajout
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            // Opened with its view model as DataContext (from a product or a sample): the button's command saves.
            if (DataContext != this) return;
            try
            {
                // An empty or null label is rejected before any database access.
                if (string.IsNullOrEmpty(txtlibelle.Text))
                {
                    DXMessageBox.Show("Erreur,Libelle non valide");
                    return;
                }

               using (var db1 = new Galvalia.Model.departmentContext())
               {
                    try
                    {
                        // The duplicate check compares labels in lower case, so "Moteur" and
                        // "moteur" count as the same label.
                        var rs = db1.categories2.Where(x => x.category2libelle.ToLower() == txtlibelle.Text.ToLower()).FirstOrDefault();
                        if (rs != null)
                        {
                            DXMessageBox.Show("Libelle existe déja");
                            return;
                        }
                        // The abbreviation and description are stored as typed and may be empty.
                        // Only the label is validated.
                        var tt = db1.categories2.Add(new category2
                        {
                            category2libelle = txtlibelle.Text,
                            libellecourt = txtabrege.Text,
                            description = txtdescription.Text,
                        });

                        db1.SaveChanges();
                        var addedEntity = tt.Entity;
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
               

                // This step is also reached after the inner catch has shown an error. Only an
                // empty or duplicate label returns early and keeps the typed text.
                remplir_det();
                txtlibelle.Text = "";
                txtabrege.Text = "";
                txtdescription.Text = "";
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");

            }
        }
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When hosted in a Window, the window is closed. Otherwise the control is treated
                // as a menu page and removed by its id.
                if (this.Parent is Window)
                {
                    Window window = this.Parent as Window;
                    if (window != null) window.Close();
                }
                else
                {
                    DevAVDbViewModel.DefaultMenu.RemoveByid("category2View");
                }
            }
            catch (Exception)
            {
            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }





        /// <summary>
        /// Starts from the current site in mydbinit when the control is constructed.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                // Assigning the same value raises no notification.
                if (_Mysiteid == value)
                    return;

                _Mysiteid = value;

                RaisePropertyChanged("Mysiteid");
            }
        }
        private List<Galvalia.Model.site> _Listesites;
        public List<Galvalia.Model.site> Listesites
        {
            get
            {
                try
                {

                    // Non-blocked sites are loaded once, on first read. The assignment goes
                    // through the setter, so bindings are notified.
                    if (_Listesites == null)
                    {
                        Listesites = mycontext.sites.AsNoTracking().Where(x => x.bloque == false).ToList();
                    }
                }
                catch (Exception)
                {
                }

                return _Listesites;
            }
            set
            {
                if (_Listesites != value)
                {
                    _Listesites = value;
                    RaisePropertyChanged("Listesites");
                }
            }
        }

     
        private List<Galvalia.Model.category2> _Listedets;
        public List<Galvalia.Model.category2> Listedets
        {
            get
            {
                try
                {

                    // The first read triggers remplir_det, which sets the list through the setter.
                    // If loading fails, this returns null.
                    if (_Listedets == null)
                    {
                        remplir_det();
                    }
                }
                catch (Exception)
                {
                }

                return _Listedets;
            }
            set
            {
                if (_Listedets != value)
                {
                    _Listedets = value;
                    RaisePropertyChanged("Listedets");
                }
            }
        }

        /// <summary>
        /// Saves each edited cell to the database as soon as it is validated, for the columns
        /// category2libelle, libellecourt and description. A cell is marked invalid when the value
        /// is null, when a required text is empty, when a duplicate exists, or when saving throws.
        /// Edits to any other column pass through unchanged.
        /// </summary>
        private void TableViewdet_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                bool estrempli = false;
                try
                {
                    // The edited grid item, whose category2id identifies the database row to
                    // update.
                    var rr = e.Row as category2;
                    if (e.Column.FieldName == "category2libelle")
                    {
                        if (e.Value != null)
                        {
                            // For example, an empty string gives estrempli false, so IsValid
                            // becomes false and the method returns before any database call.
                            estrempli = string.IsNullOrEmpty(e.Value.ToString()) ? false : true;
                            e.IsValid = (!estrempli || e.Value.ToString().Length == 0) ? false : true;
                            if (!e.IsValid) return;
                            var reftext=e.Value.ToString();
                            using (var db1 = new Galvalia.Model.departmentContext())
                            {
                                try
                                {
                                    // The row being edited is excluded from the comparison, so
                                    // saving its own label again, even in different case, is not
                                    // reported as a duplicate.
                                    var rs = db1.categories2.Where(x => x.category2libelle.ToLower() == reftext.ToLower() && x.category2id!= rr.category2id).FirstOrDefault();
                                    if (rs != null)
                                    {
                                        DXMessageBox.Show("Libelle existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }

                                    // The row is reloaded by id. Setting its state to Modified
                                    // makes SaveChanges write every column of the row, not only
                                    // the label.
                                    var myt = db1.categories2.Where(x => x.category2id == rr.category2id).FirstOrDefault();
                                    if (myt != null)
                                    {
                                        // The change is written inside a transaction. The grid
                                        // item is updated only after the commit succeeds.
                                        db1.Database.BeginTransaction();
                                        myt.category2libelle = reftext;
                                        db1.categories2.Attach(myt);
                                        db1.Entry(myt).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                        db1.SaveChanges();
                                        db1.Database.CommitTransaction();
                                        rr.category2libelle = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any open transaction is rolled back, and the exception
                                    // message becomes the cell's error text.
                                    if (db1.Database.CurrentTransaction != null) { db1.Database.RollbackTransaction(); }
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;
                                }

                            }
                           
                        }
                        else
                        {
                            // A null label is invalid.
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "libellecourt")
                    {
                        // The abbreviation follows the same rules as the label. It is required,
                        // must be unique case-insensitively among other rows, and is saved
                        // immediately.
                        if (e.Value != null)
                        {
                            estrempli = string.IsNullOrEmpty(e.Value.ToString()) ? false : true;
                            e.IsValid = (!estrempli || e.Value.ToString().Length == 0) ? false : true;
                            if (!e.IsValid) return;
                            var reftext = e.Value.ToString();
                            using (var db1 = new Galvalia.Model.departmentContext())
                                {
                                    try
                                    {
                                        // For example, "ABC" conflicts with another row's "abc"
                                        // but not with this row's own value.
                                        var rs = db1.categories2.Where(x => x.libellecourt.ToLower() == reftext.ToLower() && x.category2id != rr.category2id).FirstOrDefault();
                                        if (rs != null)
                                        {
                                            DXMessageBox.Show("Abrégé existe déja");
                                            e.IsValid = false;
                                            e.Handled = true;
                                            return;
                                        }

                                        var myt = db1.categories2.Where(x => x.category2id == rr.category2id).FirstOrDefault();
                                        if (myt != null)
                                        {
                                            db1.Database.BeginTransaction();
                                            myt.libellecourt = reftext;
                                            db1.categories2.Attach(myt);
                                            db1.Entry(myt).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                            db1.SaveChanges();
                                            db1.Database.CommitTransaction();
                                            rr.libellecourt = reftext;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        if (db1.Database.CurrentTransaction != null) { db1.Database.RollbackTransaction(); }
                                        e.IsValid = false;
                                        e.ErrorContent = ex.Message;
                                    }

                                }
                            
                            
                        }
                        else
                        {
                            // A null abbreviation is invalid.
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "description")
                    {
                        // The description is optional: no emptiness or uniqueness check is made
                        // before saving.
                        if (e.Value != null)
                        {
                            estrempli = string.IsNullOrEmpty(e.Value.ToString()) ? false : true;
                            // An empty value is stored as an empty string.
                            var reftext = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                          
                                using (var db1 = new Galvalia.Model.departmentContext())
                                {
                                    try
                                    {
                                        // The description is saved the same way as the other
                                        // columns, by reloading the row, marking it modified,
                                        // saving and committing, then updating the grid item.
                                        var myt = db1.categories2.Where(x => x.category2id == rr.category2id).FirstOrDefault();
                                        if (myt != null)
                                        {
                                            db1.Database.BeginTransaction();
                                            myt.description = reftext;
                                            db1.categories2.Attach(myt);
                                            db1.Entry(myt).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                            db1.SaveChanges();
                                            db1.Database.CommitTransaction();
                                            rr.description = reftext;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        if (db1.Database.CurrentTransaction != null) { db1.Database.RollbackTransaction(); }
                                        e.IsValid = false;
                                        e.ErrorContent = ex.Message;
                                    }

                                }
                          

                        }
                        else
                        {
                            // A null description is invalid, while an empty one is accepted.
                            e.IsValid = false;
                        }
                    }
                 
                    
                }
                catch (Exception)
                {

                }

              

               
            }
            catch (Exception)
            {
            }

        }
    }
}
