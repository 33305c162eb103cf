/*
 * Lists the category4 records in a grid and lets the user add, delete and edit them in place. The
 * control sets itself as its DataContext and loads its lists through a lazily created shared
 * departmentContext. Adds, deletes and cell edits each open their own short-lived
 * departmentContext and write straight to the database. Adds and deletes then call remplir_det,
 * which replaces Listedets with a fresh untracked list and raises PropertyChanged. Cell edits are
 * saved one field at a time inside TableViewdet_ValidateCell, so a change reaches the database as
 * soon as the cell is accepted. btn_Cancel_Click either closes the hosting Window or removes the
 * view's menu entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Grid;

using DevExpress.Mvvm;
using DevExpress.Data;
using Syncfusion.Windows.Shared;

using Microsoft.EntityFrameworkCore;
using Galvalia.Localization;
using Galvalia.Model;
using Galvalia.ViewModels;
using System.Windows.Threading;

using System.Text.Json;

namespace Galvalia.Views
{
    public partial class category4View : UserControl, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler? PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private departmentContext? _context;
        /// <summary>
        /// Created on first read and kept for the control's lifetime. It serves only the read-only
        /// loads in remplir_det and Listesites; every write path uses its own context.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }

        /// <summary>
        /// Starts from mydbinit.mysite.siteid when the control is created; later changes go through
        /// the Mysiteid setter.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;
        public category4View()
        {
            try
            {
                InitializeComponent();
                // With the control as its own DataContext, Listedets, Listesites and Mysiteid are
                // the binding source. btdelete_Click and btadd_Click test this to decide whether
                // they act.
                this.DataContext = this;
                remplir_det();
                // The close button shows only if Parent is already a Window at this point in
                // construction; otherwise it stays collapsed.
                btclose.Visibility = (this.Parent is Window) ? Visibility.Visible : Visibility.Collapsed;

            }
            catch (Exception)
            {
            }
        }

        private void remplir_det()
        {
            try
            {
                // AsNoTracking gives detached objects, so the grid's rows are never tracked by
                // mycontext. This is why the delete and edit paths reload each row by category4id
                // in their own context. Each call assigns a new list, so the reference check in
                // the Listedets setter passes and PropertyChanged is raised. If the query fails,
                // the previous list stays in place.
                this.Listedets = mycontext.categories4.AsNoTracking().ToList();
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
                // CurrentItem is null when the grid is empty or no row is focused; the click then
                // does nothing.
                var MyCurrentItem = griddet.CurrentItem as category4;
                if (MyCurrentItem == null)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                using (var mycon = new departmentContext())
                {
                    // Deletion is refused while any produits row still refers to this category4id.
                    // For example, a product with category4id 7 blocks deleting category 7.
                    var detUsed = mycon.produits.Where(x => x.category4id == MyCurrentItem.category4id).FirstOrDefault();
                    if (detUsed != null)
                    {
                        DXMessageBox.Show("Ligne utilisée");
                        return;
                    }
                    // The row is looked up again by id in the new context. If it is already gone,
                    // nothing is removed, but the list is still refreshed.
                    var myitem = mycon.categories4.Where(x => x.category4id == MyCurrentItem.category4id).FirstOrDefault();
                    if (myitem != null)
                    {
                        mycon.categories4.Remove(myitem);
                        mycon.SaveChanges();
                    }
                }
                remplir_det();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            // Opened with its view model as DataContext (from a product or a sample): the button's command saves.
            if (DataContext != this) return;
            try
            {
                // Only an empty label is blocked; a label of spaces passes. The short name and the
                // description are not checked.
                if (string.IsNullOrEmpty(txtlibelle.Text))
                {
                    DXMessageBox.Show("Erreur,Libelle non valide");
                    return;
                }
                using (var mycon = new departmentContext())
                {
                    try
                    {
                        // Both sides are lowercased, so "Acier" and "ACIER" count as the same
                        // label. This return leaves the whole method before the refresh, so the
                        // text boxes keep the input for correction.
                        var existe = mycon.categories4.Where(x => x.category4libelle.ToLower() == txtlibelle.Text.ToLower()).FirstOrDefault();
                        if (existe != null)
                        {
                            DXMessageBox.Show("Libelle existe déja");
                            return;
                        }
                        // No category4id is given here; the new row gets its id when SaveChanges
                        // runs.
                        var myitem = mycon.categories4.Add(new category4
                        {
                            category4libelle = txtlibelle.Text,
                            libellecourt = txtabrege.Text,
                            description = txtdescription.Text
                        });
                        mycon.SaveChanges();
                    }
                    catch (Exception ce)
                    {
                        // A save error is shown here and execution then falls through to the
                        // refresh and the clearing below, so the typed values are lost.
                        DXMessageBox.Show(ce.Message);
                    }
                }
                // The list is reloaded from the database so the grid shows the new row.
                remplir_det();
                this.txtlibelle.Text = "";
                this.txtabrege.Text = "";
                this.txtdescription.Text = "";

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
            }
        }

        private void btn_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.Parent is System.Windows.Window)
                {
                    System.Windows.Window? ww = this.Parent as Window;
                    if (ww != null)
                        ww.Close();
                }
                else
                {
                    // When the control is not hosted in a Window, its entry with id
                    // "category4View" is removed from DevAVDbViewModel.DefaultMenu instead.
                    DevAVDbViewModel.DefaultMenu.RemoveByid("category4View");
                }
            }
            catch (Exception)
            {
            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        public int Mysiteid
        {
            get => _Mysiteid; set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (_Mysiteid == value) return;
                _Mysiteid = value;
                RaisePropertyChanged("Mysiteid");
            }
        }
        private List<site>? _Listesites;
        /// <summary>
        /// Loaded once on first read and limited to sites with bloque == false. A failed load
        /// leaves the field null, so the next read tries again.
        /// </summary>
        public List<site>? Listesites
        {
            get
            {
                try
                {
                    if (_Listesites == null)
                        this.Listesites = mycontext.sites.AsNoTracking().Where(x => x.bloque == false).ToList();
                }
                catch (Exception)
                {
                }
                return _Listesites;
            }
            set
            {
                if (_Listesites != value) { _Listesites = value; RaisePropertyChanged("Listesites"); }
            }
        }

        private List<category4>? _Listedets;
        public List<category4>? Listedets
        {
            get
            {
                try
                {
                    // The first read triggers remplir_det, which assigns through the setter, so
                    // the list is loaded and PropertyChanged is raised. If loading fails, null is
                    // returned and the next read retries.
                    if (_Listedets == null)
                        remplir_det();
                }
                catch (Exception)
                {
                }
                return _Listedets;
            }
            set
            {
                if (_Listedets != value) { _Listedets = value; RaisePropertyChanged("Listedets"); }
            }
        }

        /// <summary>
        /// Runs for each edited cell and branches on the column's FieldName. Each of the three
        /// handled columns is checked, then only that field is saved on a new context inside a
        /// transaction. The value is copied onto the grid row only after the commit. Cells in any
        /// other column are neither checked nor saved here.
        /// </summary>
        private void TableViewdet_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                bool valok = false;
                try
                {
                    // The row is the detached category4 shown in the grid; its category4id selects
                    // the database row to update.
                    var rr = (category4)((GridRowValidationEventArgs)e).Row;
                    if (e.Column.FieldName == "category4libelle")
                    {
                        if (e.Value != null)
                        {
                            valok = (!string.IsNullOrEmpty(e.Value.ToString()));
                            // An empty value fails and returns here before any database work; a
                            // value of spaces passes.
                            e.IsValid = (valok && e.Value.ToString().Length > 0);
                            if (!e.IsValid) return;
                            string reftext = e.Value.ToString();
                            using (var mycon = new departmentContext())
                            {
                                try
                                {
                                    // Leaving out the row's own id lets it keep or re-case its own
                                    // label. For example, row 3 changing "acier" to "Acier" does
                                    // not clash with itself.
                                    var existe = mycon.categories4.Where(x => x.category4libelle.ToLower() == reftext.ToLower() && x.category4id != rr.category4id).FirstOrDefault();
                                    if (existe != null)
                                    {
                                        DXMessageBox.Show("Libelle existe déja");
                                        // For a duplicate the cell is marked invalid, so the grid
                                        // does not keep the new value.
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }

                                    // Reloading the row in mycon makes the change tracked. If the
                                    // row no longer exists, nothing is saved and the cell stays
                                    // valid.
                                    var udet = mycon.categories4.Where(x => x.category4id == rr.category4id).FirstOrDefault();
                                    if (udet != null)
                                    {
                                        // The transaction wraps the single SaveChanges, so a
                                        // failure can be rolled back in the catch below.
                                        mycon.Database.BeginTransaction();
                                        udet.category4libelle = reftext;
                                        mycon.categories4.Attach(udet);
                                        mycon.Entry(udet).State = EntityState.Modified;
                                        mycon.SaveChanges();
                                        mycon.Database.CommitTransaction();
                                        // The grid row is updated only after the commit, so a
                                        // failed save leaves it holding the old label.
                                        rr.category4libelle = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure before BeginTransaction also lands here, so the
                                    // rollback is made only when a transaction is open, and the
                                    // cell is marked invalid with the error message.
                                    if (mycon.Database.CurrentTransaction != null) { mycon.Database.RollbackTransaction(); }
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;
                                }
                            }

                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "libellecourt")
                    {
                        if (e.Value != null)
                        {
                            valok = (!string.IsNullOrEmpty(e.Value.ToString()));
                            e.IsValid = (valok && e.Value.ToString().Length > 0);
                            if (!e.IsValid) return;
                            string reftext = e.Value.ToString();
                            using (var mycon = new departmentContext())
                            {
                                try
                                {
                                    // The short name follows the same rule as the label: it must
                                    // be unique regardless of case, the edited row itself is
                                    // excluded, and a clash marks the cell invalid.
                                    var existe = mycon.categories4.Where(x => x.libellecourt.ToLower() == reftext.ToLower() && x.category4id != rr.category4id).FirstOrDefault();
                                    if (existe != null)
                                    {
                                        DXMessageBox.Show("Abrégé existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }

                                    var udet = mycon.categories4.Where(x => x.category4id == rr.category4id).FirstOrDefault();
                                    if (udet != null)
                                    {
                                        mycon.Database.BeginTransaction();
                                        udet.libellecourt = reftext;
                                        mycon.categories4.Attach(udet);
                                        mycon.Entry(udet).State = EntityState.Modified;
                                        mycon.SaveChanges();
                                        mycon.Database.CommitTransaction();
                                        // As with the label, the grid row's short name changes
                                        // only once the database write has committed.
                                        rr.libellecourt = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycon.Database.CurrentTransaction != null) { mycon.Database.RollbackTransaction(); }
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;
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
                        // The description has no uniqueness check and goes straight to the save.
                        if (e.Value != null)
                        {
                            valok = (!string.IsNullOrEmpty(e.Value.ToString()));
                            // An empty description is stored as an empty string rather than
                            // refused; only a null value or a failed save marks the cell invalid.
                            string reftext = (string.IsNullOrEmpty(e.Value.ToString())) ? "" : e.Value.ToString();
                            using (var mycon = new departmentContext())
                            {
                                try
                                {
                                    var udet = mycon.categories4.Where(x => x.category4id == rr.category4id).FirstOrDefault();
                                    if (udet != null)
                                    {
                                        mycon.Database.BeginTransaction();
                                        udet.description = reftext;
                                        mycon.categories4.Attach(udet);
                                        mycon.Entry(udet).State = EntityState.Modified;
                                        mycon.SaveChanges();
                                        mycon.Database.CommitTransaction();
                                        // The grid row gets the stored text only after the commit,
                                        // so an empty entry appears there as an empty string.
                                        rr.description = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycon.Database.CurrentTransaction != null) { mycon.Database.RollbackTransaction(); }
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;
                                }
                            }

                        }
                        else
                        {
                            // A null description marks the cell invalid without touching the
                            // database.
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
