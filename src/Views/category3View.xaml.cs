/*
 * A WPF user control that lists category3 records in a DevExpress grid and lets the user add,
 * delete and edit them in place in the departmentContext database. The control is its own
 * DataContext and exposes Listedets, Listesites and Mysiteid as bindable properties that raise
 * PropertyChanged. Reads go through one lazily created shared context using no-tracking queries.
 * Each write opens its own short-lived context: add checks for a duplicate label, delete checks
 * that no intervention or product uses the row, and both reload the list afterwards. Grid cell
 * edits are checked and saved one column at a time, each in its own transaction, and then copied
 * back onto the row object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Galvalia.Localization;
using Galvalia.Model;
using Galvalia.ViewModels;

namespace Galvalia.Views
	{
		/// <summary>
		/// Logique d'interaction pour category3View.xaml
		/// </summary>
	public partial class category3View : UserControl,INotifyPropertyChanged
    {

        #region "Notify Property changed"

        /// <summary>
        /// Raised through RaisePropertyChanged so that bindings on this control, which is its own
        /// DataContext, refresh.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property changed, and does nothing when no handler is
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

        #region "variables"
        /// <summary>
        /// Created on first use by mycontext and reused for the read queries that fill the category
        /// and site lists, while writes use separate contexts.
        /// </summary>
        private departmentContext? _context;     
        /// <summary>
        /// Starts from the static mydbinit.mysite when the control is built and is exposed through
        /// Mysiteid.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;
        private List<site>? _Listesites;
        private List<category3>? _Listedets;
        #endregion

        #region "fonctions primaires"
        /// <summary>
        /// context
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                // Creates the context on first access and caches it, so every later read shares
                // one instance.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        /// <summary>
        /// constructeur
        /// </summary>
        public category3View()
        {
            try
            {
                InitializeComponent();                
                // Binding to itself lets the XAML reach Listedets, Listesites and Mysiteid, and
                // the add and delete handlers test this to decide whether to act.
                base.DataContext = this;                             
                remplir_det();
                // The close button is shown only when the control sits directly in a Window, and
                // btn_Cancel_Click handles both hosting cases.
                btclose.Visibility = (Parent is Window) ? Visibility.Visible : Visibility.Collapsed;
                
            }
            catch (Exception)
            { 
            }
        }
        #endregion
        
        #region "Function & events"

        /// <summary>
        /// remplir details requis
        /// </summary>
        private void remplir_det()
        {
            try
            {                               
                // AsNoTracking returns detached entities, so grid rows are not tracked by
                // mycontext, and each write reloads its entity by id in a fresh context. Assigning
                // a new list through the setter always raises PropertyChanged.
                Listedets= mycontext.categories3.AsNoTracking().ToList(); 
            }
            catch (Exception)
            {
            }
        }
               
        /// <summary>
        /// Deletes the grid's current category after a Yes/No confirmation and refuses when any
        /// intervention or product still references its id.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            // Opened with its view model as DataContext (from a product or a sample): the button's command deletes.
            if (DataContext != this) return;
            try
            {                
                var MyCurrentItem = griddet.CurrentItem as category3;
                if (MyCurrentItem == null) { return; }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }
                using (var contextLoc= new departmentContext())
                {
                    // Checks interventions first and then produits. A match on either shows a
                    // message and returns, so nothing is deleted.
                    if (contextLoc.interventions.Where(x => x.category3id == MyCurrentItem.category3id).FirstOrDefault() != null) { DXMessageBox.Show("Ligne utilisée"); return; }
                    if (contextLoc.produits.Where(x => x.category3id == MyCurrentItem.category3id).FirstOrDefault() != null) { DXMessageBox.Show("Ligne utilisée"); return; }
                    // Reloads the entity by id in this context because the grid row is untracked.
                    // If the row no longer exists, nothing is removed or saved.
                    var currentEntity = contextLoc.categories3.Where(x=>x.category3id== MyCurrentItem.category3id).FirstOrDefault();
                    if(currentEntity != null) { contextLoc.categories3.Remove(currentEntity);contextLoc.SaveChanges() ; }
                   
                }
                // Refills the list so the deleted row leaves the grid.
                remplir_det();
            }
            catch (Exception x)
            {
                MessageBox.Show($"{x.Message}","", MessageBoxButton.OK,MessageBoxImage.Error);
            }
        }              
       
        /// <summary>
        /// Creates a category from the three text boxes, where only the label is required.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            // Opened with its view model as DataContext (from a product or a sample): the button's command saves.
            if (DataContext != this) return;
            try
            {
                
                    if (string.IsNullOrEmpty(txtlibelle.Text) ) { DXMessageBox.Show("Erreur,Libelle non valide"); return; }                    
                    using (departmentContext contextLoc = new departmentContext())
                    {
                        try
                        {
                            // The duplicate check compares labels case-insensitively through
                            // ToLower, so "Acier" is refused when "ACIER" exists. The return
                            // leaves the whole method, so the text boxes keep their input and the
                            // list is not reloaded.
                            if ( contextLoc.categories3.Where(x => x.category3libelle.ToLower() ==txtlibelle.Text.ToLower()).FirstOrDefault() != null) { DXMessageBox.Show("Libelle existe déja");return; }
                            var obj = contextLoc.categories3.Add(new category3
                            {                              
                                category3libelle = txtlibelle.Text,   
                                libellecourt = txtabrege.Text,
                                description = txtdescription.Text    
                                 
                            }); contextLoc.SaveChanges();

                            var tets = obj.Entity;
                        }
                        catch (Exception x)
                        {
                            // A save error is shown here and then execution goes on, so the list
                            // is still reloaded and the boxes cleared below.
                            DXMessageBox.Show($"{x.Message}");
                        }
                    }
                // Reloads the list and then empties the inputs, ready for the next entry.
                remplir_det();
                txtlibelle.Text = "";
                txtabrege.Text = "";
                txtdescription.Text = "";

            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message, "Error");
            }
        }        
                
        /// <summary>
        /// In a Window, closes that window. Otherwise it removes the menu entry with id
        /// "category3View" from DevAVDbViewModel.DefaultMenu.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Parent is Window)
                {
                    Window? window = this.Parent as Window;
                    window?.Close();
                }
                else
                {
                    DevAVDbViewModel.DefaultMenu.RemoveByid("category3View");
                }
            }
            catch (Exception)
            {
            }
        }

        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }
        #endregion

        #region "Variables custom fonction"               

        /// <summary>
        /// Setting an equal value returns early, so no notification is raised.
        /// </summary>
        public int Mysiteid { get => _Mysiteid; set { if (_Mysiteid == value) { return; } _Mysiteid = value; RaisePropertyChanged("Mysiteid"); } }
        /// <summary>
        /// Lists the sites whose bloque flag is false, loaded once on first read through the shared
        /// context.
        /// </summary>
        public List<site>? Listesites
        {
            get
            {
                try
                {
                    if (_Listesites == null)
                    {
                        // Assigning through the property raises PropertyChanged. If the query
                        // throws, null is returned and the next read tries again.
                        Listesites = mycontext.sites.AsNoTracking().Where(x=>x.bloque==false).ToList();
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

        /// <summary>
        /// If the list is still null, for example because the first load failed, the getter calls
        /// remplir_det, which assigns it through the setter.
        /// </summary>
        public List<category3>? Listedets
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
                catch (Exception)
                {

                }
                return _Listedets;
            }
            set
            {
                // Compares by reference, so any reload with a new list notifies bindings even when
                // its contents are the same.
                if (_Listedets != value)
                {
                    _Listedets = value;
                    RaisePropertyChanged("Listedets");

                }
            }
        }
        
        /// <summary>
        /// Saves each edited grid cell straight to the database, choosing the field by the column's
        /// FieldName. On success the row object is updated. On failure the cell is marked invalid
        /// and ErrorContent carries the exception message.
        /// </summary>
        private void TableViewdet_ValidateCell(object sender, GridCellValidationEventArgs e)
        { 
            try
            {   
                bool isValueChanged = false;                                                              
                try
                {
                    // The grid row is cast to category3. If the cast fails, the outer catch
                    // absorbs it and nothing is saved.
                    var rr= (category3)e.Row;                                        
                    if (e.Column.FieldName == "category3libelle")
                    {
                        if (e.Value != null)
                        {   
                            isValueChanged = !String.IsNullOrEmpty(e.Value.ToString());
                            // An empty label makes the cell invalid and returns before any
                            // database work.
                            e.IsValid = isValueChanged && e.Value.ToString().Length > 0 ;
                            if (!e.IsValid) { return; }
                            string reftext = e.Value.ToString();
                            using (departmentContext contextLoc = new departmentContext())
                            {
                                try
                                {
                                    // Excludes the edited row by id, so changing only the case of
                                    // a row's own label, such as "Acier" to "acier", passes. A
                                    // clash with another row marks the cell invalid and handled.
                                    if (contextLoc.categories3.Where(x => x.category3libelle.ToLower() == reftext.ToLower() && x.category3id != rr.category3id).FirstOrDefault() != null) { DXMessageBox.Show("Libelle existe déja"); e.IsValid = false; e.Handled = true; return; }


                                    // Reloaded in this fresh context because the grid's objects
                                    // come from an untracked query.
                                    var taskVar = contextLoc.categories3.Where(x => x.category3id == rr.category3id).FirstOrDefault();
                                    if (taskVar != null)
                                    {
                                        // The explicit transaction wraps the single save so the
                                        // catch below can roll it back.
                                        contextLoc.Database.BeginTransaction();
                                        taskVar.category3libelle = reftext;
                                        contextLoc.categories3.Attach(taskVar);
                                        // Marking the entry Modified flags every property for the
                                        // UPDATE, not just the label.
                                        contextLoc.Entry(taskVar).State = EntityState.Modified;
                                        contextLoc.SaveChanges();
                                        contextLoc.Database.CommitTransaction();
                                        // Copied onto the grid object only after the commit
                                        // succeeds.
                                        rr.category3libelle = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Rolls back the transaction opened above when the save fails,
                                    // and marks the cell invalid with the error message.
                                    if (contextLoc.Database.CurrentTransaction != null) { contextLoc.Database.RollbackTransaction(); }
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;
                                    
                                }
                            }
                        }
                        else
                        {
                            // A null value is rejected without touching the database.
                            e.IsValid = false;
                        }                        
                    }
                    else if (e.Column.FieldName == "libellecourt")
                    {   
                        // Follows the same steps as the label, with its own duplicate check on the
                        // short label.
                        if (e.Value != null)
                        {                            
                            isValueChanged = !String.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = isValueChanged && e.Value.ToString().Length > 0;
                            if (!e.IsValid) { return; }
                            
                            string reftext = e.Value.ToString();
                            using (departmentContext contextLoc = new departmentContext())
                            {
                                try
                                {
                                    // The short-label comparison is also case-insensitive and
                                    // excludes the row itself, so "ABC" clashes with another row's
                                    // "abc".
                                    if (contextLoc.categories3.Where(x => x.libellecourt.ToLower() == reftext.ToLower() && x.category3id != rr.category3id).FirstOrDefault() != null) { DXMessageBox.Show("Abrégé existe déja"); e.IsValid = false; e.Handled = true; return; }
                                    var taskVar = contextLoc.categories3.Where(x=>x.category3id == rr.category3id).FirstOrDefault();
                                    if (taskVar != null)
                                    {
                                        contextLoc.Database.BeginTransaction();
                                        taskVar.libellecourt = reftext;
                                        contextLoc.categories3.Attach(taskVar);
                                        contextLoc.Entry(taskVar).State = EntityState.Modified;
                                        contextLoc.SaveChanges();
                                        contextLoc.Database.CommitTransaction();
                                        // Updated on the grid object only after the commit.
                                        rr.libellecourt = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (contextLoc.Database.CurrentTransaction != null) { contextLoc.Database.RollbackTransaction(); }
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;

                                }
                            }
                        }
                        else
                        {
                            // A null short label is rejected.
                            e.IsValid = false;
                        }                        
                    }
                    else if (e.Column.FieldName == "description")
                    {
                        // The description has no required check, so an empty text is saved and
                        // only null is rejected.
                        if (e.Value != null)
                        {
                            isValueChanged = !String.IsNullOrEmpty(e.Value.ToString());
                            
                            // Empty input is stored as "", and any other text is stored as given.
                            string refinfo = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (departmentContext contextLoc = new departmentContext())
                            {
                                try
                                {
                                    var taskVar = contextLoc.categories3.Where(x=>x.category3id == rr.category3id).FirstOrDefault();
                                    if (taskVar != null)
                                    {
                                        contextLoc.Database.BeginTransaction();
                                        taskVar.description = refinfo;
                                        contextLoc.categories3.Attach(taskVar);
                                        contextLoc.Entry(taskVar).State = EntityState.Modified;
                                        contextLoc.SaveChanges();
                                        contextLoc.Database.CommitTransaction();
                                        rr.description = refinfo;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Rolls back only if a transaction was opened, since a failure
                                    // in the lookup happens before BeginTransaction.
                                    if (contextLoc.Database.CurrentTransaction != null) { contextLoc.Database.RollbackTransaction(); }
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;

                                }
                            }

                        }
                        else
                        {
                            // A null description marks the cell invalid without saving.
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
        #endregion

    }
}
