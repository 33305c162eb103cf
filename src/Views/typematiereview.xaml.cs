/*
 * Manages the list of material types. A grid shows every typematiere row, a form adds new ones,
 * the grid's cell validation writes edits straight to the database, and a delete button removes
 * the focused row unless stock references it. Listedets loads lazily through remplir_det using the
 * lazily created mycontext, and assigning it raises PropertyChanged so the grid picks up the new
 * list. Adds, deletes and cell edits each use their own short-lived context; afterwards they call
 * remplir_det or, for cell edits, update the row object in place. Codes are kept unique regardless
 * of letter case.
 */
#pragma warning disable 1591

namespace Galvalia.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using DevExpress.Xpf.Grid;
    using Galvalia.Model;
    using Microsoft.EntityFrameworkCore;
    using System.ComponentModel;

    public partial class typematiereView : UserControl, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Created on first read and reused for every list reload. The write paths never use it, so
        /// they share no entities with it.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }
        private Model.departmentContext _context;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #region Entity
        public typematiere Entity { get; set; }

        #endregion

        #endregion

        public typematiereView()
        {
            try
            {
                InitializeComponent();
            
                this.DataContext = this;

               
                // Loads the rows after DataContext is set, so the Listedets change notification
                // reaches the bindings.
                remplir_det();
              
            }
            catch (Exception ex)
            {
            }
        }

       
        void remplir_det()
        {

            try
            {
                // AsNoTracking keeps mycontext from holding the rows, so each reload reflects the
                // database rather than cached entities. On failure the exception is dropped and
                // Listedets keeps its previous value.
                Listedets = mycontext.typematieres.AsNoTracking().ToList();

                

                
            }
            catch (Exception ex)
            {

            }

        }
     
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Works on the grid's focused row. Nothing happens when no row is focused or the
                // user answers No.
                var MyCurrentItem = griddet.CurrentItem as Model.typematiere;

                if (MyCurrentItem == null) return;
                {
                    if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                        return;
                }
                using (Model.departmentContext ctx = new Model.departmentContext())
                {
                    // Refuses the delete when any stockbybobines row uses this type, so stock
                    // never points at a missing type.
                    if(ctx.stockbybobines.Where(x=>x.typematiereid==MyCurrentItem.typematiereid).FirstOrDefault()!=null)
                    {
                        DXMessageBox.Show("Suppression impossible,type utilisé");
                        return;
                    }
                    // Reloaded by id in the fresh context because the grid rows are untracked. If
                    // the row is already gone, nothing is removed.
                    var item =ctx.typematieres.Where(x=>x.typematiereid==MyCurrentItem.typematiereid).FirstOrDefault();
                    if (item != null)
                    {
                        ctx.typematieres.Remove(item);

                        ctx.SaveChanges();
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
            try
            {
                
                // Both libelle and code must be non-empty; description may be empty.
                if(string.IsNullOrEmpty(txtlibelle.Text))
                {
                    DXMessageBox.Show("Erreur,Libelle non valide");
                    return;
                }
                if (string.IsNullOrEmpty(txtcode.Text))
                {
                    DXMessageBox.Show("Erreur,Code non valide");
                    return;
                }
              
                 using (Model.departmentContext ctx = new departmentContext())
                {

                    try
                    {
                        // The comparison ignores case: with "ABC" stored, entering "abc" is
                        // refused. The return inside the using leaves the method, so the form
                        // keeps its text.
                        if(ctx.typematieres.Where(x=>x.code.ToLower()==txtcode.Text.ToLower()).FirstOrDefault()!=null)
                        {
                            DXMessageBox.Show("Code existe déja");
                            return;
                        }
                        // Only the three form fields are set; the key is left to the database.
                        var d = ctx.typematieres.Add(new typematiere() { libelle = txtlibelle.Text, code = txtcode.Text,description=txtdescription.Text });
                        ctx.SaveChanges();


                    }
                    catch (Exception exs)
                    {
                        // A save error is shown here and execution then continues, so the form is
                        // still cleared and the list reloaded.
                        DXMessageBox.Show(exs.Message);
                    }

                }
                // Reached after a successful add or a reported save error. It empties the form and
                // reloads the grid.
                txtlibelle.Text = "";
                txtcode.Text = "";
                txtdescription.Text = "";
                remplir_det();
            }
            catch (Exception ex) 
            {
                DXMessageBox.Show(ex.Message,("Error"));
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the control is the direct content of a Window, that window is closed.
                // Otherwise the control is removed from the default menu under the id
                // "typematiereView".
                if (this.Parent is Window)
                {
                    (this.Parent as Window)?.Close();
                }
                else
                    ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid($"typematiereView");
            }
            catch (Exception ex)
            {
            }
        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// Null until the first load, and a null value makes the getter try loading again.
        /// </summary>
        List<Model.typematiere> _Listedets;
        #region ListeOFSS
        public List<Model.typematiere> Listedets
        {
            get
            {
                // Reading the list while it is null runs remplir_det, which assigns through the
                // setter below, so the first read both loads and notifies. If loading fails, the
                // getter returns null and the next read tries again.
                try
                {
                    //Remplir le liste
                    if (_Listedets == null)
                        remplir_det();
                }
                catch (Exception ex)
                {
                }
                return _Listedets;
            }
            set
            {
                // Notifies only when a different list instance is assigned.
                if (_Listedets != value)
                {
                    _Listedets = value;
                    this.RaisePropertyChanged("Listedets");
                }
            }
        }
        #endregion

        /// <summary>
        /// Each accepted cell edit is written to the database at once, not on a separate save. A
        /// value marked invalid is not written.
        /// </summary>
        private void TableViewdet_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {

               

                bool result = false;
                try
                {
                  

                    // The grid row is the untracked object from Listedets. Its field is updated
                    // only after the database write commits.
                    var item = (Model.typematiere)e.Row;

                  
                  
                    // Each of the three editable columns follows the same steps: check the value,
                    // load the row by id in a new context, write that one field inside a
                    // transaction, then copy the value onto the grid row.
                    if (e.Column.FieldName == "libelle")
                    {
                        if (e.Value != null)
                        {
                            // A null or empty libelle is rejected and nothing is written.
                            result = (!string.IsNullOrEmpty(e.Value.ToString()));
                            e.IsValid = result && e.Value.ToString().Length > 0 ? true : false;
                            if (!e.IsValid) return;


                            var reftext = e.Value.ToString();
                            using (departmentContext ctx = new departmentContext())
                            {
                                try
                                {
                                    // If the row no longer exists, nothing is written, yet the
                                    // edit stays valid.
                                    var p = ctx.typematieres.Where(x => x.typematiereid== item.typematiereid).FirstOrDefault();
                                    if (p != null)
                                    {


                                        ctx.Database.BeginTransaction();

                                        p.libelle = reftext;
                                        // The entity is already tracked from the query, and
                                        // setting its state to Modified makes SaveChanges update
                                        // every column of the row, not only libelle.
                                        ctx.typematieres.Attach(p);
                                        ctx.Entry(p).State = EntityState.Modified;
                                        ctx.SaveChanges();
                                        ctx.Database.CommitTransaction();
                                        item.libelle = reftext;
                                    }

                                }
                                catch (Exception SQLex)
                                {
                                    // Any error, including a failure before BeginTransaction
                                    // completes, ends up here and is reported to the user.
                                    if (ctx.Database.CurrentTransaction != null)
                                        ctx.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(SQLex.Message);
                                }


                            }
                        }
                        else
                            e.IsValid = false;
                    }
                    else
                    
                            if (e.Column.FieldName == "code")
                        {
                            // Code follows the same null and empty rules as libelle, plus a
                            // uniqueness check.
                            if (e.Value != null)
                            {
                                result = (!string.IsNullOrEmpty(e.Value.ToString()));
                                e.IsValid = result && e.Value.ToString().Length > 0 ? true : false;
                                if (!e.IsValid) return;


                                var reftext = e.Value.ToString();
                                using (departmentContext ctx = new departmentContext())
                                {
                                    try
                            {
                                // The row's own id is excluded, so changing "ab" to "AB" on the
                                // same row passes. Typing "AB" when another row holds "ab" is
                                // refused, and e.Handled stops further handling.
                                if (ctx.typematieres.Where(x => x.code.ToLower()==reftext.ToLower()&& x.typematiereid!=item.typematiereid).FirstOrDefault()!=null)
                                {
                                    DXMessageBox.Show("Code existe déja");
                                    e.IsValid = false;
                                    e.Handled = true;
                                    return;
                                }
                                var p = ctx.typematieres.Where(x => x.typematiereid == item.typematiereid).FirstOrDefault();
                                        if (p != null)
                                        {


                                            ctx.Database.BeginTransaction();

                                            p.code = reftext;
                                            ctx.typematieres.Attach(p);
                                            ctx.Entry(p).State = EntityState.Modified;
                                            ctx.SaveChanges();
                                            ctx.Database.CommitTransaction();
                                            item.code = reftext;
                                        }

                                    }
                                    catch (Exception SQLex)
                                    {
                                        if (ctx.Database.CurrentTransaction != null)
                                            ctx.Database.RollbackTransaction();
                                        e.IsValid = false;
                                        DXMessageBox.Show(SQLex.Message);
                                    }


                                }
                            }
                            else
                                e.IsValid = false;
                        }
                        else
                        
                        
                            if (e.Column.FieldName == "description")
                        {
                            // A null description marks the edit invalid, but an empty one is
                            // accepted and stored as an empty string.
                            if (e.Value != null)
                            {
                                result = (!string.IsNullOrEmpty(e.Value.ToString()));
                                var reftext = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                                using (departmentContext ctx = new departmentContext())
                                {
                                    try
                                    {
                                        var p = ctx.typematieres.Where(x => x.typematiereid == item.typematiereid).FirstOrDefault();
                                        if (p != null)
                                        {


                                            ctx.Database.BeginTransaction();

                                            p.description = reftext;
                                            ctx.typematieres.Attach(p);
                                            ctx.Entry(p).State = EntityState.Modified;
                                            ctx.SaveChanges();
                                            ctx.Database.CommitTransaction();
                                            item.description = reftext;
                                        }

                                    }
                                    catch (Exception SQLex)
                                    {
                                        if (ctx.Database.CurrentTransaction != null)
                                            ctx.Database.RollbackTransaction();
                                        e.IsValid = false;
                                        DXMessageBox.Show(SQLex.Message);
                                    }


                                }
                            }
                        else
                            e.IsValid = false;
                    }
                   
        

                  
                  
                }
                catch (Exception exs)
                {

                }

            }
            catch (Exception ex) { }
        }

       
    }
}
