/*
 * Shows client categories in a grid and lets the user add, delete and edit them in place, writing
 * each change straight to the database. The grid binds to Listedets because the control is its own
 * DataContext. That list is loaded without tracking through a context created on first use. Each
 * add, delete or cell edit opens its own short-lived context, writes, and then reloads the list
 * through remplir_det. Names are kept unique without regard to case, both when adding and when
 * editing a name, and a category cannot be deleted while any client still refers to it.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour clientcategorieView.xaml
    /// </summary>
    public partial class clientcategorieView : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first read and kept for the control's life, but only the list load reads
        /// through it; every write opens its own context.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises only when a handler is attached, and the bindings on Listedets depend on it.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        private departmentContext _context;
		/// <summary>
		/// Stays null until a load succeeds, so the Listedets getter retries the load on every read
		/// while it is null.
		/// </summary>
		private List<Galvalia.Model.clientcategorie> _Listedets;

        public clientcategorieView()
        {
            try
            {
                InitializeComponent();
                // Pointing DataContext at the control itself makes the XAML bindings resolve
                // against Listedets.
                base.DataContext = this;
                remplir_det();

                // The close button is shown only when the control's direct parent is a Window.
                btclose.Visibility = Parent is System.Windows.Window ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            catch (Exception )
            {

            }
        }

        /// <summary>
        /// AsNoTracking leaves the loaded rows detached from mycontext, so writes re-read each row
        /// by id in a new context. ToList always builds a new list, so the setter always sees a new
        /// reference and raises the change. On failure the exception is swallowed and the previous
        /// list stays.
        /// </summary>
        private void remplir_det()
        {
            try
            {
                Listedets = mycontext.clientcategories.AsNoTracking().ToList();
            }
            catch (Exception )
            {
            }
        }

        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The grid's focused row is the target; with no focused row there is nothing to
                // delete.
                Galvalia.Model.clientcategorie MyCurrentItem = griddet.CurrentItem as Galvalia.Model.clientcategorie;

                if (MyCurrentItem == null)
                    return;

                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    return;

                using (var ctx = new departmentContext())
                {
                    // Re-read by id because the grid row came from a no-tracking query and is not
                    // known to this context.
                    Galvalia.Model.clientcategorie obj = ctx.clientcategories.Where(x => x.clientcategorieid == MyCurrentItem.clientcategorieid).FirstOrDefault();

                    if (obj != null)
                    {


                        // If any client still points at this category, the delete is refused, and
                        // the early return also skips the reload.
                        if (ctx.clients.Where(x => x.clientcategorieid == MyCurrentItem.clientcategorieid).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Suppression impossible, Ligne utilisée ");
                            return;
                        }

                        ctx.clientcategories.Remove(obj);
                        ctx.SaveChanges();


                    }

                }
                // Reloads even when the row was already gone from the database, so the grid drops
                // it.
                remplir_det();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }



        }

        private void btadd_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Only a null or empty name is rejected; a name of spaces is accepted.
                if (string.IsNullOrEmpty(txtlibelle.Text))
                {
                    DXMessageBox.Show("Erreur,Nom et Prénom non valide");
                    return;
                }



                using (var ctx = new departmentContext())
                {
                    try
                    {
                        // Both sides are lowercased, so "Gros" and "gros" count as the same name;
                        // the return leaves the whole method and skips the reload.
                        if (ctx.clientcategories.Where(x => x.libelle.ToLower() == txtlibelle.Text.ToLower()).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Nom existe déja");
                            return;
                        }
                        // The description comes from the second text box and may be empty.
                        var Myitem = ctx.clientcategories.Add(new Galvalia.Model.clientcategorie
                        { libelle = txtlibelle.Text, description = txtfonction.Text });
                        ctx.SaveChanges();

                        var BL1 = Myitem.Entity;


                    }
                    catch (Exception ex)
                    {
                        // This catch does not return, so the reload on the next outer step still
                        // runs after a failed save.
                        DXMessageBox.Show(ex.Message);
                    }

                }
                remplir_det();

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
                    Window window = this.Parent as Window;
                    if (window != null)
                    {
                        window.Close();
                    }

                }
            }
            catch (Exception )
            {

            }
        }







        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }



        /// <summary>
        /// Reading this while the backing list is null runs the load first, which lets the first
        /// binding fill the grid even if the constructor's load failed.
        /// </summary>
        public List<Galvalia.Model.clientcategorie> Listedets
        {
            get
            {
                try
                {
                    if (_Listedets == null)
                        remplir_det();

                }
                catch (Exception )
                {

                }
                return _Listedets;
            }

            set
            {
                // Compares references, so assigning the same list again raises no change.
                if (_Listedets != value)
                {
                    _Listedets = value;
                    this.RaisePropertyChanged("Listedets");
                }
            }
        }


        /// <summary>
        /// Validation here is also the save step: an accepted edit is written at once in its own
        /// transaction, and an edit to any column other than libelle and description is marked
        /// invalid. Exceptions from the cast or elsewhere are swallowed and leave IsValid as it
        /// was.
        /// </summary>
        private void TableViewdet_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                bool isvalide = false;

                try
                {
                    Galvalia.Model.clientcategorie rr = (Model.clientcategorie)e.Row;


                    // A name cell is invalid when null or empty, and an empty value is rejected
                    // before the duplicate check below.
                    if (e.Column.FieldName == "libelle")
                    {
                        if (e.Value != null)
                        {
                            isvalide = !String.IsNullOrEmpty(e.Value.ToString());

                            e.IsValid = isvalide && ((e.Value.ToString()).Length > 0);
                            if (!e.IsValid)
                                return;
                            string reftext = e.Value.ToString();
                            using (var ctx = new departmentContext())
                            {
                                try
                                {
                                    // The row's own id is excluded, so changing only the case of a
                                    // name, such as "vip" to "VIP", is not treated as a duplicate.
                                    if (ctx.clientcategories.Where(x => x.libelle.ToLower() == reftext.ToLower() && x.clientcategorieid != rr.clientcategorieid).FirstOrDefault() != null)
                                    {
                                        DXMessageBox.Show("LIbelle existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }

                                    Galvalia.Model.clientcategorie obj = ctx.clientcategories.Where(x => x.clientcategorieid == rr.clientcategorieid).FirstOrDefault();
                                    if (obj != null)
                                    {
                                        // The single save runs inside an explicit transaction, and
                                        // the catch rolls it back only if it is still open.
                                        ctx.Database.BeginTransaction();
                                        obj.libelle = reftext;
                                        ctx.clientcategories.Attach(obj);
                                        // Marking the whole entity Modified makes SaveChanges
                                        // update every column, not only libelle.
                                        ctx.Entry(obj).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                        ctx.SaveChanges();
                                        ctx.Database.CommitTransaction();
                                        // The grid's row object is updated only after the commit,
                                        // so a failed save leaves the old name on that object.
                                        rr.libelle = reftext;

                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (ctx.Database.CurrentTransaction != null)
                                        ctx.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);

                                }
                            }



                        }
                        else
                            e.IsValid = false;
                    }
                    else if (e.Column.FieldName == "description")
                    {
                        if (e.Value != null)
                        {
                            isvalide = !String.IsNullOrEmpty(e.Value.ToString());

                            // An empty value is stored as an empty string, so a description can be
                            // cleared; a null value is rejected in the else branch below.
                            string reftext = (String.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString());
                            using (var ctx = new departmentContext())
                            {
                                try
                                {


                                    // No duplicate check here, because descriptions need not be
                                    // unique.
                                    Galvalia.Model.clientcategorie obj = ctx.clientcategories.Where(x => x.clientcategorieid == rr.clientcategorieid).FirstOrDefault();
                                    if (obj != null)
                                    {
                                        ctx.Database.BeginTransaction();
                                        obj.description = reftext;
                                        ctx.clientcategories.Attach(obj);
                                        ctx.Entry(obj).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                        ctx.SaveChanges();
                                        ctx.Database.CommitTransaction();
                                        // As with the name, the row object changes only after a
                                        // successful commit.
                                        rr.description = reftext;

                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (ctx.Database.CurrentTransaction != null)
                                        ctx.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);

                                }
                            }



                        }
                        else
                            e.IsValid = false;
                    }

                    else
                        e.IsValid = false;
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
