/*
 * Lists categories in a grid and lets the user add, delete and edit them in place, writing each
 * change straight to the database. The control is its own DataContext and exposes Listedets and
 * Listesites as bindable lists, filled from untracked queries on a context it creates lazily and
 * keeps. Every write opens its own short-lived departmentContext instead, so after an add or a
 * delete the list is read again to show the new state. Cell edits are saved one field at a time
 * from the grid's ValidateCell handler, which rejects empty or duplicate names and short names
 * first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using Galvalia.Localization;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Printing;
using System.Data;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for categoryView.xaml
    /// </summary>
    public partial class categoryView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first read and kept for the control's lifetime unless replaced through the
        /// setter; only the read-only loads (remplir_det and Listesites) use it, while every write
        /// uses a context of its own.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                    _context = new departmentContext();
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        departmentContext _context;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; each setter passes its own property name so
        /// bound controls refresh.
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
        /// Starts from mydbinit.mysite when the control is built; the Mysiteid setter raises a
        /// change only when the value differs.
        /// </summary>
        int _Mysiteid = mydbinit.mysite.siteid;
        
        /// <summary>
        /// Null until Listesites is first read, which loads it.
        /// </summary>
        List<Galvalia.Model.site> _Listesites;
        
        /// <summary>
        /// Null until first read or until remplir_det assigns it through Listedets.
        /// </summary>
        List<category> _Listedets;
        
        /// <summary>
        /// Any exception during construction is discarded, so the control can appear with some of
        /// these steps not done.
        /// </summary>
        public categoryView()
        {
            try
            {
                this.InitializeComponent();
                // DataContext is set to the control itself before the first load, so bindings see
                // Listedets through its change notification.
                this.DataContext = this;
                remplir_det();
                // Parent is read here, during construction, so the close button shows only if the
                // control is already a Window's direct content at this point.
                btclose.Visibility = this.Parent is Window ? Visibility.Visible : Visibility.Collapsed;
            }
           catch (Exception Ex) { }
        }
       /// <summary>
       /// Reloads all categories with AsNoTracking, so grid rows are detached copies whose edits
       /// are saved by ValidateCell through separate contexts. Assigning through Listedets raises
       /// the change notification; a failed query leaves the previous list in place.
       /// </summary>
       private void remplir_det()
        {
            try
            { 
              Listedets = mycontext.categories.AsNoTracking().ToList();
 
            }
            catch (Exception Ex) { }
        }

        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            // Opened with its view model as DataContext (from a product or a sample): the button's command deletes.
            if (DataContext != this) return;
            try
            {
                // CurrentItem is the grid's focused row; nothing happens when no row is focused.
                category gridlgn = griddet.CurrentItem as category;
                if (gridlgn == null)
                    return;
                if (DXMessageBox.Show(ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                using (departmentContext cont = new departmentContext())
                {
                    // A category still referenced by any product's categoryid is kept, and a
                    // message is shown instead.
                    if(cont.produits.Where(x => x.categoryid == gridlgn.categoryid).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Ligne utilisée");
                        return;
                    }
                    // The row is read again by id in this context because the grid row came from
                    // an untracked query; if it is already gone, nothing is deleted and the list
                    // is still reloaded.
                    category rayonrep = cont.categories.Where(x => x.categoryid == gridlgn.categoryid).FirstOrDefault();
                    if (rayonrep != null)
                    {
                        cont.categories.Remove(rayonrep);
                        cont.SaveChanges();
                    }
                }
                remplir_det();

            }
            catch (Exception ex)
            {
                // Errors from the checks or the save are shown and the list is not reloaded.
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            // Opened with its view model as DataContext (from a product or a sample): the button's command saves.
            if (DataContext != this) return;
            try
            {
                // Only the name is required; the short name and description may be empty.
                if (string.IsNullOrEmpty(txtlibelle.Text))
                {
                    DXMessageBox.Show("Erreur,Libelle non valide");
                    return;
                }
                
                using (departmentContext cont = new departmentContext())
                {
                    try
                    {
                         
                        // Both sides are lowered, so the check ignores case: entering "Tools" is
                        // refused when "tools" exists.
                        if (cont.categories.Where(x => x.categorylibelle.ToLower() == txtlibelle.Text.ToLower()).FirstOrDefault() != null)
                        {
                            // Returning here skips the reload and the clearing below, so the
                            // user's text stays in the inputs to be corrected.
                            DXMessageBox.Show("Libelle existe déja");
                            return;
                        }
                        EntityEntry<category> nouveau;
                        // The new category is built from the three text boxes and saved in this
                        // context.
                        nouveau = cont.categories.Add(new category
                        {
                            
                            categorylibelle = txtlibelle.Text,
                            libellecourt = txtabrege.Text,
                            description = txtdescription.Text
                        }
                         );

                        cont.SaveChanges();
                        category classe = nouveau.Entity;
                    }
                    catch (Exception ex)
                    {
                        // A failed check or save is shown here, and the code below still reloads
                        // the list and clears the inputs.
                        DXMessageBox.Show(ex.Message);
                    }
                }
                remplir_det();
                txtlibelle.Text = ""; txtabrege.Text = ""; txtdescription.Text = "";
            }
            catch (Exception Ex)
            {
                DXMessageBox.Show(Ex.Message, "Error");
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hosted directly in a Window, the window closes; otherwise the view is removed
                // from the default menu by its id string.
                if (this.Parent is Window)
                {
                    Window win = this.Parent as Window;
                    if (win != null)
                        win.Close();
                }
                else
                {
                    DevAVDbViewModel.DefaultMenu.RemoveByid("categoryView");
                }

            }
            catch (Exception ex)
            { }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }












        /// <summary>
        /// Raises a change only when the value really differs, so bindings are not refreshed for a
        /// repeated value.
        /// </summary>
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                if (_Mysiteid == value)
                    return;

                _Mysiteid = value;
                RaisePropertyChanged("Mysiteid");
            }
        }
        /// <summary>
        /// Loaded on first read with the sites whose bloque flag is false. If the query fails the
        /// field stays null, null is returned, and the next read tries again.
        /// </summary>
        public List<Galvalia.Model.site> Listesites
        {
            get
            {
                try
                {
                    if (_Listesites == null)
                    {
                        Listesites = mycontext.sites.AsNoTracking().Where(x => x.bloque == false).ToList();
                    }
                }
                catch (Exception Ex) { }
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
        /// <summary>
        /// Loads on first read; remplir_det assigns through the setter, so the change notification
        /// fires from inside this getter. A failed load returns null and the next read retries.
        /// </summary>
        public List<category> Listedets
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
                catch (Exception Ex) { }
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
        /// Saves one cell edit at a time. For the name and short name, empty values and values
        /// already used by another category (case ignored) are rejected; the description takes any
        /// non-null value. Each write reads the row again by id in a fresh context, sets the one
        /// field, saves it inside an explicit transaction, then copies the value onto the grid row
        /// so it matches the database.
        /// </summary>
        private void TableViewdet_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                bool res = false;
                try
                {
                    // e.Row is cast to category; a row of another type throws, and the outer catch
                    // discards the exception without setting IsValid.
                    category rr = (category)e.Row;                     
                    if (e.Column.FieldName == "categorylibelle")
                    {
                        if (e.Value != null)
                        {
                            res = string.IsNullOrEmpty(e.Value.ToString()) ? false : true;
                            // Only null and empty are refused: an empty string sets IsValid false
                            // and stops here, while a value of only spaces passes.
                            e.IsValid = (res == true && e.Value.ToString().Length > 0);
                            if (!e.IsValid)
                                return;
                            string reftext = e.Value.ToString();
                            using (departmentContext cont = new departmentContext())
                            {
                                try
                                {
                                    // The x.categoryid != rr.categoryid test keeps the row from
                                    // matching itself, so re-entering its current name, or
                                    // changing only its case, is accepted.
                                    if (cont.categories.Where(x => x.categorylibelle.ToLower() == reftext.ToLower() && x.categoryid != rr.categoryid).FirstOrDefault() != null)
                                    {
                                        DXMessageBox.Show("Libelle existe déja");
                                        // After a duplicate is found, the edit is marked handled
                                        // and invalid, and nothing is written.
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }
                                    category rayonrep = cont.categories.Where(x => x.categoryid == rr.categoryid).FirstOrDefault();
                                    if (rayonrep != null)
                                    {
                                        cont.Database.BeginTransaction();
                                        rayonrep.categorylibelle = reftext;
                                        // Setting the state to Modified marks every column of the
                                        // entity for update, not only the field just changed.
                                        cont.categories.Attach(rayonrep);
                                        cont.Entry(rayonrep).State = EntityState.Modified;
                                        cont.SaveChanges();
                                        cont.Database.CommitTransaction();
                                        // The grid row is updated only after the commit, so a
                                        // failed save leaves the grid object's value unchanged.
                                        rr.categorylibelle = reftext;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // This also runs when the failure happened before
                                    // BeginTransaction, so a rollback is made only when a
                                    // transaction is open. The cell is marked invalid and the
                                    // error is shown.
                                    if (cont.Database.CurrentTransaction != null)
                                        cont.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else
                        {
                            // A null name is refused without touching the database.
                            e.IsValid = false;
                        }

                    }
                    else if (e.Column.FieldName == "libellecourt")
                    {
                        if (e.Value != null)
                        {
                            res = string.IsNullOrEmpty(e.Value.ToString()) ? false : true;
                            e.IsValid = (res == true && e.Value.ToString().Length > 0);
                            if (!e.IsValid)
                                return;
                            string reftext = e.Value.ToString();
                            using (departmentContext cont = new departmentContext())
                            {
                                try
                                {
                                    // Same rule as for the name, applied to the short name: case
                                    // is ignored and the row itself is excluded.
                                    if (cont.categories.Where(x => x.libellecourt.ToLower() == reftext.ToLower() && x.categoryid != rr.categoryid).FirstOrDefault() != null)
                                    {
                                        DXMessageBox.Show("Abrégé existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }
                                    category rayonrep = cont.categories.Where(x => x.categoryid == rr.categoryid).FirstOrDefault();
                                    if (rayonrep != null)
                                    {
                                        cont.Database.BeginTransaction();
                                        rayonrep.libellecourt = reftext;
                                        cont.categories.Attach(rayonrep);
                                        cont.Entry(rayonrep).State = EntityState.Modified;
                                        cont.SaveChanges();
                                        cont.Database.CommitTransaction();
                                        rr.libellecourt = reftext;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // A rollback is made only if the failure came after
                                    // BeginTransaction.
                                    if (cont.Database.CurrentTransaction != null)
                                        cont.Database.RollbackTransaction();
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
                    else if (e.Column.FieldName == "description")
                    {
                        if (e.Value != null)
                        {
                            res = string.IsNullOrEmpty(e.Value.ToString()) ? false : true;
                            // The description has no emptiness or duplicate check; a blank value
                            // is stored as an empty string.
                            string reftext = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (departmentContext cont = new departmentContext())
                            {
                                try
                                {
                                    category rayonrep = cont.categories.Where(x => x.categoryid == rr.categoryid).FirstOrDefault();
                                    if (rayonrep != null)
                                    {
                                        cont.Database.BeginTransaction();
                                        rayonrep.description = reftext;
                                        cont.categories.Attach(rayonrep);
                                        cont.Entry(rayonrep).State = EntityState.Modified;
                                        cont.SaveChanges();
                                        cont.Database.CommitTransaction();
                                        rr.description = reftext;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    if (cont.Database.CurrentTransaction != null)
                                        cont.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else
                        {
                            // A null description is refused, unlike an empty one, which is saved.
                            e.IsValid = false;
                        }
                    }

                }
                catch (Exception Ex) { }
            }
            catch (Exception Ex) { }
        }



    }
}
