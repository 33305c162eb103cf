/*
 * Lists the typeemballage rows of the database in a grid and lets the user add, delete and edit
 * them in place. The grid binds to Listedets, which remplir_det fills from a lazily created shared
 * context without change tracking. Each add, delete and cell edit instead opens its own
 * short-lived departmentContext and writes to the database. It then either reloads the whole list
 * through remplir_det or updates the bound row object in memory. Labels are kept unique without
 * regard to case, both when adding from the text box and when a libelle cell is edited.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Localization;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour addmodelivraisonview.xaml
    /// </summary>
    public partial class addmodelivraisonView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the getter first runs, then holds one
        /// context for as long as the window lives.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// In the shown code this shared context serves only the read in remplir_det; every write
        /// uses a separate context, so the listed entities are never attached here.
        /// </summary>
        protected departmentContext mycontext
        {
            get => _context ?? (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by the setters of mycontext and Listedets so XAML bindings pick up a replaced
        /// value.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public modelivraison Entity
        {
            get; set;
        }

        public addmodelivraisonView( )
        {

            // Any exception during construction, including one from InitializeComponent, is caught
            // and discarded with no message.
            try
            {


                InitializeComponent();
                // Using the window itself as DataContext lets the XAML bind directly to Listedets.
                DataContext = this;
                this.Title = "Liste modes D'envoi ";

                remplir_det();
            }
            catch ( Exception )
            {

            }
        }

        public nomenclatureessai MyEssai { get; set; }

        /// <summary>
        /// Loads all rows with AsNoTracking, so the grid holds copies that no context watches.
        /// Assigning through the Listedets setter raises the notification that refreshes the grid.
        /// A failed query is swallowed, leaving the previous list in place, or null on the first
        /// load.
        /// </summary>
        private void remplir_det( )
        {
            try
            {
                Listedets = mycontext.modelivraisons.AsNoTracking().ToList();


            }
            catch ( Exception )
            {

            }
        }
      

        /// <summary>
        /// Deletes the grid's current row after confirmation. The row is looked up again by
        /// modelivraisonid in a fresh context because the grid item is an untracked copy. If the
        /// row is already gone from the database, nothing is removed and the list is just reloaded.
        /// </summary>
        private void btdelete_Click( object sender, RoutedEventArgs e )
        {
            try
            {

                // With no current row, or a current item of another type, the handler ends without
                // prompting.
                if ( !( griddet.CurrentItem is modelivraison MyCurrentItem ) )
                {
                    return;
                }

                var MyMessageBoxResult = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                // Only an explicit No stops the deletion; any other result goes on to delete.
                if ( MyMessageBoxResult == MessageBoxResult.No )
                {
                    return;
                }

                using ( var context = new departmentContext() )
                {


                    modelivraison row = context.modelivraisons.Where( x => x.modelivraisonid == MyCurrentItem.modelivraisonid ).FirstOrDefault();
                    if ( row != null )
                    {
                        context.modelivraisons.Remove( row ); context.SaveChanges();
                    }
                }
                remplir_det();
            }
            catch ( Exception ex )
            {

                // An error from the query or SaveChanges lands here, so the reload above is
                // skipped and the grid keeps its old list.
                MessageBox.Show( ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error );
            }


        }

        /// <summary>
        /// Inserts a new row from the text box. Empty text is rejected before any database access,
        /// but text of only spaces passes this check.
        /// </summary>
        private void btadd_Click( object sender, RoutedEventArgs e )
        {

            try
            {


                if ( string.IsNullOrEmpty (txtlibelle.Text) )
                {
                    DXMessageBox.Show("Erreur,Libelle non valide");
                    return;
                }


                using ( var mycont = new departmentContext() )
                {


                    try
                    {
                        // Case-insensitive duplicate test: ToLower on both sides means an input of
                        // "Express" matches a stored "express". Returning here leaves the text box
                        // filled and skips the reload below.
                        var rev1 = (from c in mycont.modelivraisons where c.libelle.ToLower() == txtlibelle.Text.ToLower() select c).FirstOrDefault();
                        if ( rev1 != null )
                        {
                            DXMessageBox.Show("Libelle existe déja");
                            return;
                        }


                        // Only libelle is set; description is left to be filled later by editing
                        // the grid cell.
                        var MyInstance = mycont.modelivraisons.Add( new modelivraison() { libelle = txtlibelle.Text } );

                        mycont.SaveChanges();

                        var MyNewId = MyInstance.Entity;
                    }
                    catch ( Exception ex )
                    {

                        // An insert error is shown but not rethrown, so the text box is still
                        // cleared and the list still reloaded below.
                        DXMessageBox.Show(ex.Message);

                    }

                }

                txtlibelle.Text = "";



                // The whole list is replaced, so the new row appears with its values as stored.
                remplir_det();


            }
            catch ( Exception ex )
            {
                DXMessageBox.Show(ex.Message, "Error");
               
            }

        }


        #region "{---------------------------------EVENTS PART------------------------------------------------------------------------}"
        /// <summary>
        /// Setting DialogResult to false passes that result to a ShowDialog caller before the
        /// window closes.
        /// </summary>
        private void btn_Cancel_Click( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
            Close();
        }



        private void view_PreviewKeyDown( object sender, KeyEventArgs e )
        {


        }
        /// <summary>
        /// Rows bound to the grid; null means they have not been loaded yet.
        /// </summary>
        private List<modelivraison> _Listedets;
        /// <summary>
        /// The getter loads on first read, so a binding that reads before the constructor's load
        /// still gets data; if loading fails it returns null and retries on the next read. The
        /// setter compares references, and each ToList makes a new list, so every reload raises
        /// Listedets.
        /// </summary>
        public List<modelivraison> Listedets
        {
            get
            {
                try
                {
                    if ( _Listedets == null )
                        remplir_det();
                  
                }
                catch ( Exception )
                {
                }
                return _Listedets;
            }
            set
            {
                if ( _Listedets != value )
                {
                    _Listedets = value;
                    this.RaisePropertyChanged("Listedets");
                }
            }
        }

        #endregion
        /// <summary>
        /// Saves an in-grid edit straight to the database while the cell is validated. Only the
        /// libelle and description columns are handled; edits to other columns keep the grid's
        /// default result. A libelle must be non-empty and unique without regard to case among the
        /// other rows; a description may be empty but not null. On success the bound row object is
        /// updated in memory instead of reloading the list.
        /// </summary>
        private void TableViewdet_ValidateCell( object sender, GridCellValidationEventArgs e )
        {

            try
            {
                bool Ctrl_Is_Valid = false;
                try
                {
                  // If the row is not a modelivraison this cast throws, and the outer catch
                  // swallows it with no message.
                  modelivraison rr= (modelivraison)e.Row ;


                    if( e.Column.FieldName=="libelle" )
                    {
                        if ( e.Value is not null )
                        {
                            // Empty text is invalid and ends validation here; text of only spaces
                            // is accepted.
                            Ctrl_Is_Valid = !string.IsNullOrEmpty( e.Value.ToString() );
                            e.IsValid = Ctrl_Is_Valid && ( e.Value.ToString() ).Length > 0;
                            if ( !e.IsValid ) return;

                            string reftext = (e.Value.ToString());

                            using ( var mycont = new departmentContext() )
                            {

                                try
                                {

                                    // Excluding the row's own id lets a row keep its label or
                                    // change only its case, e.g. "express" to "Express", without
                                    // counting as a duplicate.
                                    var req = ( from c in mycont.modelivraisons

                                                where ( c.libelle.ToLower() == reftext.ToLower() && c.modelivraisonid != rr.modelivraisonid )
                                                select c ).FirstOrDefault();
                                    if ( req != null )
                                    {
                                        DXMessageBox.Show("Libelle existe déja");
                                        // The duplicate message is shown, the cell marked invalid
                                        // and the event handled, so the edited value is not kept.
                                        e.IsValid = false;
                                        e.Handled = true;

                                        return;

                                    }



                                    // The row is read again in this context because rr comes from
                                    // the untracked list and cannot be saved directly.
                                    var rs = ( from c in mycont.modelivraisons where ( c.modelivraisonid == rr.modelivraisonid ) select c ).FirstOrDefault();

                                    if ( rs is not null )
                                    {
                                        // The update runs in an explicit transaction on this
                                        // context, committed right after SaveChanges.
                                        mycont.Database.BeginTransaction();


                                        rs.libelle = reftext;

                                        mycont.modelivraisons.Attach( rs );
                                        // With the entry marked Modified, SaveChanges writes every
                                        // column of the row, not only libelle.
                                        mycont.Entry( rs ).State = EntityState.Modified;
                                        mycont.SaveChanges();
                                        mycont.Database.CommitTransaction();
                                        // Copying the value to the bound object keeps the grid in
                                        // step without a reload. If the row no longer exists in
                                        // the database, nothing is saved and this copy is skipped,
                                        // while the cell still counts as valid.
                                        rr.libelle = reftext;
                                    }
                                }
                                catch ( Exception ex )
                                {

                                    // Any failure, including one before BeginTransaction, ends
                                    // here; the cell is marked invalid and the error shown.
                                    if ( mycont.Database.CurrentTransaction != null )
                                        mycont.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show( ex.Message );
                                }


                            }


                        }
                        else
                        {

                            // A null libelle is rejected.
                            e.IsValid = false;
                        }


                    }

                   else if ( e.Column.FieldName == "description" )
                    {
                        if ( e.Value is not null )
                        {
                            Ctrl_Is_Valid = !string.IsNullOrEmpty( e.Value.ToString() );
                            string reftext2 = (string.IsNullOrEmpty( e.Value.ToString() ) ? ("") : e.Value.ToString());

                            using ( var mycont = new departmentContext() )
                            {

                                try
                                {



                                    // Unlike libelle, no uniqueness check is made here; the row is
                                    // read again and saved in the same way.
                                    var rs = ( from c in mycont.modelivraisons where ( c.modelivraisonid == rr.modelivraisonid ) select c ).FirstOrDefault();

                                    if ( rs is not null )
                                    {
                                        mycont.Database.BeginTransaction();


                                        rs.description = reftext2;

                                        mycont.modelivraisons.Attach( rs );
                                        mycont.Entry( rs ).State = EntityState.Modified;
                                        mycont.SaveChanges();
                                        mycont.Database.CommitTransaction();
                                        // Keeps the bound grid row in step with the stored
                                        // description.
                                        rr.description = reftext2;
                                    }
                                }
                                catch ( Exception ex )
                                {

                                    if ( mycont.Database.CurrentTransaction != null )
                                        mycont.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show( ex.Message );
                                }


                            }


                        }
                        else
                        {

                            // A null description marks the cell invalid.
                            e.IsValid = false;
                        }


                    }
                }
                catch ( Exception )
                {

                }
            }
            catch ( Exception )
            {


            }

        }
    }
}
