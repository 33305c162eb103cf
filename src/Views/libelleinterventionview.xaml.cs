/*
 * Shows the intervention labels in a grid bound to this control and lets the user add, delete and
 * edit them in place, with each write going straight to the database. The control is its own
 * DataContext. Listedets holds a no-tracking snapshot read through the lazily created shared
 * context. Each add, delete or cell edit opens its own short-lived departmentContext, then reloads
 * or patches that snapshot. Labels are kept unique ignoring case, both when adding and when a
 * label cell is edited.
 */
using Galvalia.Model;
using Galvalia.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using DevExpress.Xpf.Grid;

using System.ComponentModel;
using Microsoft.EntityFrameworkCore;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour libelleinterventionView.xaml
    /// </summary>
    public partial class libelleinterventionView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first use by mycontext and kept for the life of the control; in this code it
        /// serves only the list reads, while writes use their own contexts.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                // The first read builds the context, and later reads return that same instance
                // until the setter replaces it.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Lets the bindings on Listedets and mycontext see a new value; with no subscriber the
        /// event is null and nothing is raised.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public libelleinterventionView()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                remplir_det();
                // The close button shows only when this control is the direct content of a Window;
                // hosted inside another container it stays hidden. Parent is still null in the
                // constructor, so the test is made once the view is loaded.
                Loaded += (s, ev) => btclose.Visibility = this.Parent is Window ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Replaces Listedets with a fresh copy of every label row. AsNoTracking leaves the rows
        /// detached, so editing them in the grid never writes through mycontext; saves go through
        /// the handlers below. If the query throws, the old list stays and the error is swallowed.
        /// </summary>
        private void remplir_det()
        {
            try
            {
                Listedets = mycontext.libelleinterventions.AsNoTracking().ToList();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Deletes the grid's current row after a yes/no confirmation. The row is looked up again
        /// by id in a new context, so a row already removed elsewhere is skipped. The list is
        /// reloaded either way, and any error is shown in a message box.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // No current row, for example on an empty grid, means there is nothing to delete.
                libelleintervention MyCurrentItem = griddet.CurrentItem as libelleintervention;
                if (MyCurrentItem == null) return;

                MessageBoxResult result = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);

                if (result == MessageBoxResult.No)
                {
                    return;
                }
                using (var db = new departmentContext())
                {
                    var chidren = db.libelleinterventions.Where(x => x.libelleinterventionid == MyCurrentItem.libelleinterventionid).FirstOrDefault();
                    if (chidren != null)
                    {

                        db.libelleinterventions.Remove(chidren);
                        db.SaveChanges();

                    }
                }
                remplir_det();
            }

            catch (Exception eh)
            {
                MessageBox.Show(eh.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }


        }

        /// <summary>
        /// Adds a label from the two text boxes. An empty label is refused. Otherwise it is
        /// compared in lower case with every stored label, so with 'soudure' stored, 'Soudure' is
        /// rejected; the boxes keep their text because the method returns before clearing them.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtlibelle.Text))
                {
                    DXMessageBox.Show("Erreur,Nom et Prénom non valide");
                    return;
                }
                using (var db = new departmentContext())
                {
                    try
                    {
                        if (db.libelleinterventions.Where(x => x.libelle.ToLower() == txtlibelle.Text.ToLower()).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Libelle existe déja");
                            return;
                        }
                        // The description comes from txtfonction and may be empty; no id is set
                        // here, and it is read back through toAdd.Entity after saving.
                        var toAdd = db.libelleinterventions.Add(new libelleintervention { libelle = txtlibelle.Text, description = txtfonction.Text });
                        db.SaveChanges();
                        var newan = toAdd.Entity;
                    }
                    catch (Exception exx)
                    {
                        // A failed check or save is shown here and not rethrown, so execution
                        // still reaches the reload and clears both boxes.
                        DXMessageBox.Show(exx.Message);
                    }


                }
                remplir_det();
                txtlibelle.Text = "";
                txtfonction.Text = "";
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");

            }
        }
        /// <summary>
        /// Closes the host window only when this control is its direct content; inside any other
        /// container the click does nothing.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Parent is Window)
                {
                    Window parentWindow = this.Parent as Window;
                    if (parentWindow != null)
                    {
                        parentWindow.Close();
                    }

                }

            }
            catch (Exception ex)
            {

            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Grid source. Reading it while the backing field is null triggers a load, so each read
        /// retries until a load succeeds, and a failed load leaves it returning null. The setter
        /// notifies only when a different list instance is assigned, and each reload builds a new
        /// one.
        /// </summary>
        public List<libelleintervention> Listedets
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
                catch (Exception ex)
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

        private List<libelleintervention> _Listedets;

        /// <summary>
        /// Saves a grid cell edit while the grid validates it, for the libelle and description
        /// columns only; other columns pass untouched. Each save uses a new context and its own
        /// transaction, then copies the value onto the detached grid row rr, so grid and database
        /// agree without a reload. A null value marks either cell invalid.
        /// </summary>
        private void TableViewdet_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                bool refrence;
                refrence = false;
                try
                {
                    // e.Row is the detached object shown in the grid; its id picks the stored
                    // record to update.
                    var rr = (libelleintervention)e.Row;
                    if (e.Column.FieldName == "libelle")
                    {
                        if (e.Value != null)
                        {
                            refrence = string.IsNullOrEmpty((e.Value).ToString()) ? true : false;
                            // Marks the cell invalid for an empty label, and nothing is saved.
                            e.IsValid = !refrence && ((e.Value).ToString()).Length > 0 ? true : false;
                            if (!e.IsValid) return;
                            string reftext = (e.Value).ToString();

                            using (var dbnew = new departmentContext())
                            {
                                try
                                {
                                    // Excludes the edited row's own id, so retyping the same label
                                    // on that row, or changing only its case, is accepted; a
                                    // lower-case match with any other row rejects the edit.
                                    if (dbnew.libelleinterventions.Where(x => x.libelle.ToLower() == reftext.ToLower() && x.libelleinterventionid != rr.libelleinterventionid).FirstOrDefault() != null)
                                    {
                                        DXMessageBox.Show("Libelle existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }

                                    // Reloaded so that only the changed column comes from the
                                    // grid; if the row is gone from the database, nothing is saved
                                    // and the cell stays valid.
                                    libelleintervention myupdate = dbnew.libelleinterventions.Where(x => x.libelleinterventionid == rr.libelleinterventionid).FirstOrDefault();
                                    if (myupdate != null)
                                    {
                                        dbnew.Database.BeginTransaction();
                                        myupdate.libelle = reftext;
                                        dbnew.libelleinterventions.Attach(myupdate);
                                        // Marks every column modified, so the update writes the
                                        // whole row as just read plus the new label.
                                        dbnew.Entry(myupdate).State = EntityState.Modified;
                                        dbnew.SaveChanges();
                                        dbnew.Database.CommitTransaction();
                                        rr.libelle = reftext;
                                    }


                                }
                                catch (Exception fe)
                                {
                                    // Errors roll back any open transaction, are shown to the
                                    // user and mark the cell invalid.
                                    if (dbnew.Database.CurrentTransaction != null) dbnew.Database.RollbackTransaction();
                                    DXMessageBox.Show(fe.Message);
                                    e.IsValid = false;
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
                            refrence = string.IsNullOrEmpty((e.Value).ToString()) ? true : false;

                            // Descriptions need not be unique and may be empty; only a null value
                            // is refused.
                            string refabrege = string.IsNullOrEmpty((e.Value).ToString()) ? "" : (e.Value).ToString();
                            using (var dbnew = new departmentContext())
                            {
                                try
                                {

                                    libelleintervention myupdate = dbnew.libelleinterventions.Where(x => x.libelleinterventionid == rr.libelleinterventionid).FirstOrDefault();
                                    if (myupdate != null)
                                    {
                                        // Same sequence as the label branch: reload by id, write
                                        // the row inside a transaction, then patch the grid row.
                                        dbnew.Database.BeginTransaction();
                                        myupdate.description = refabrege;
                                        dbnew.libelleinterventions.Attach(myupdate);
                                        dbnew.Entry(myupdate).State = EntityState.Modified;
                                        dbnew.SaveChanges();
                                        dbnew.Database.CommitTransaction();
                                        rr.description = refabrege;
                                    }


                                }
                                catch (Exception fe)
                                {
                                    if (dbnew.Database.CurrentTransaction != null) dbnew.Database.RollbackTransaction();
                                    DXMessageBox.Show(fe.Message);
                                    e.IsValid = false;
                                }
                            }

                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                }
                catch (Exception eg)
                {

                }
            }
            catch (Exception eg)
            {

            }
        }

    }
}
