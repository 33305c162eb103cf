/*
 * Shows the typeemballage rows in a grid where the user adds, deletes and edits them. remplir_det
 * reads the full list without tracking through a shared context that is created on first use, and
 * assigns it to Listedets, which the grid binds to. Every write opens its own departmentContext.
 * After an add or delete the list is reloaded, while a cell edit is saved row by row and copied
 * back onto the bound object. Libelle values must be non-empty and unique regardless of case,
 * whether added from the text box or edited in the grid.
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
    /// Logique d'interaction pour addtypeemballageview.xaml
    /// </summary>
    public partial class addtypeemballageView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until mycontext is first read; after that it keeps the same context for the
        /// window's lifetime.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// In the shown code only remplir_det reads through this context; inserts, deletes and
        /// updates each use a context of their own.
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
        /// Lets XAML bindings see a new value assigned through the mycontext or Listedets setters.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public typeemballage Entity
        {
            get; set;
        }

        public addtypeemballageView( )
        {

            // An exception thrown while building the window, including from InitializeComponent,
            // is caught and dropped without any message.
            try
            {


                InitializeComponent();
                // Binding paths in the XAML, such as Listedets, resolve against the window itself.
                DataContext = this;
                this.Title = "Liste Types Emballage ";

                remplir_det();
            }
            catch ( Exception )
            {

            }
        }

        public nomenclatureessai MyEssai { get; set; }

        /// <summary>
        /// AsNoTracking returns detached copies, so edits to grid rows are not tracked by the
        /// shared context. The list goes through the Listedets setter to notify the grid. If the
        /// query throws, the error is ignored and the old list, or null on first load, stays bound.
        /// </summary>
        private void remplir_det( )
        {
            try
            {
                Listedets = mycontext.typeemballages.AsNoTracking().ToList();


            }
            catch ( Exception )
            {

            }
        }


        /// <summary>
        /// Removes the current grid row once the user confirms. The grid item is an untracked copy,
        /// so the row is fetched again by typeemballageid in a fresh context. A row that no longer
        /// exists is skipped and the list is reloaded anyway.
        /// </summary>
        private void btdelete_Click( object sender, RoutedEventArgs e )
        {
            try
            {

                // Nothing happens when there is no current row or it is not a typeemballage.
                if ( !( griddet.CurrentItem is typeemballage MyCurrentItem ) )
                {
                    return;
                }

                var MyMessageBoxResult = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                // The handler stops only on No; any other answer carries on with the delete.
                if ( MyMessageBoxResult == MessageBoxResult.No )
                {
                    return;
                }

                using ( var context = new departmentContext() )
                {


                    typeemballage row = context.typeemballages.Where( x => x.typeemballageid == MyCurrentItem.typeemballageid ).FirstOrDefault();
                    if ( row != null )
                    {
                        context.typeemballages.Remove( row ); context.SaveChanges();
                    }
                }
                remplir_det();
            }
            catch ( Exception ex )
            {

                // Reached when the query or SaveChanges fails; the reload is then skipped and the
                // grid keeps its old list.
                MessageBox.Show( ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error );
            }


        }

        /// <summary>
        /// Adds a row from the text box. Empty text is refused before the database is touched,
        /// though text of only spaces is allowed through.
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
                        // Both sides are lowered before comparing, so typing "Carton" finds an
                        // existing "carton". Returning here keeps the text and skips the clear and
                        // reload below.
                        var rev1 = (from c in mycont.typeemballages where c.libelle.ToLower() == txtlibelle.Text.ToLower() select c).FirstOrDefault();
                        if ( rev1 != null )
                        {
                            DXMessageBox.Show("Libelle existe déja");
                            return;
                        }


                        // The new row gets only a libelle; its description is edited afterwards in
                        // the grid.
                        var MyInstance = mycont.typeemballages.Add( new typeemballage() { libelle = txtlibelle.Text } );

                        mycont.SaveChanges();

                        var MyNewId = MyInstance.Entity;
                    }
                    catch ( Exception ex )
                    {

                        // The error is shown and swallowed, so execution continues to clear the
                        // text box and reload the list.
                        DXMessageBox.Show(ex.Message);

                    }

                }

                txtlibelle.Text = "";



                // A full reload shows the added row as the database stored it.
                remplir_det();


            }
            catch ( Exception ex )
            {
                DXMessageBox.Show(ex.Message, "Error");

            }

        }


        #region "{---------------------------------EVENTS PART------------------------------------------------------------------------}"
        /// <summary>
        /// Passes false back to a ShowDialog caller as the window closes.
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
        /// Cached grid rows; null until the first load.
        /// </summary>
        private List<typeemballage> _Listedets;
        /// <summary>
        /// A read while the cache is null triggers remplir_det, so a binding that reads early still
        /// gets rows; a failed load returns null and retries on the next read. The setter raises
        /// Listedets whenever the reference changes, which every ToList reload causes.
        /// </summary>
        public List<typeemballage> Listedets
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
        /// Writes a grid edit to the database during cell validation. Only the libelle and
        /// description columns are handled; other columns keep the grid's default result. Libelle
        /// must be non-empty and must not match another row's label regardless of case; description
        /// can be empty but not null. A successful save is copied onto the bound row instead of
        /// reloading the list.
        /// </summary>
        private void TableViewdet_ValidateCell( object sender, GridCellValidationEventArgs e )
        {

            try
            {
                bool Ctrl_Is_Valid = false;
                try
                {
                    // A row of another type makes this cast throw; the outer catch discards the
                    // exception silently.
                    typeemballage rr = (typeemballage)e.Row ;


                    if( e.Column.FieldName=="libelle" )
                    {
                        if ( e.Value is not null )
                        {
                            // Validation ends here for empty text; text of only spaces is still
                            // allowed.
                            Ctrl_Is_Valid = !string.IsNullOrEmpty( e.Value.ToString() );
                            e.IsValid = Ctrl_Is_Valid && ( e.Value.ToString() ).Length > 0;
                            if ( !e.IsValid ) return;

                            string reftext = (e.Value.ToString());

                            using ( var mycont = new departmentContext() )
                            {

                                try
                                {

                                    // The current row's own id is excluded, so changing "carton"
                                    // to "Carton" on the same row is not a duplicate.
                                    var req = ( from c in mycont.typeemballages

                                                where ( c.libelle.ToLower() == reftext.ToLower() && c.typeemballageid != rr.typeemballageid )
                                                select c ).FirstOrDefault();
                                    if ( req != null )
                                    {
                                        DXMessageBox.Show("Libelle existe déja");
                                        // The cell is marked invalid, so after this message the
                                        // grid does not keep the value.
                                        e.IsValid = false;
                                        e.Handled = true;

                                        return;

                                    }



                                    // The row comes from the untracked list, so it is loaded again
                                    // here to be updated.
                                    var rs = ( from c in mycont.typeemballages where ( c.typeemballageid == rr.typeemballageid ) select c ).FirstOrDefault();

                                    if ( rs is not null )
                                    {
                                        // BeginTransaction wraps this save and is committed right
                                        // after SaveChanges succeeds.
                                        mycont.Database.BeginTransaction();


                                        rs.libelle = reftext;

                                        mycont.typeemballages.Attach( rs );
                                        // The Modified state makes SaveChanges update every column
                                        // of the row, not only libelle.
                                        mycont.Entry( rs ).State = EntityState.Modified;
                                        mycont.SaveChanges();
                                        mycont.Database.CommitTransaction();
                                        // Keeps the grid showing the saved label without
                                        // reloading. If the row was not found, nothing is saved or
                                        // copied, yet the cell stays valid.
                                        rr.libelle = reftext;
                                    }
                                }
                                catch ( Exception ex )
                                {

                                    // The error is shown and the cell is marked invalid.
                                    if ( mycont.Database.CurrentTransaction != null )
                                        mycont.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }


                            }


                        }
                        else
                        {

                            // A null libelle fails validation.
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



                                    // No duplicate check applies to description; the row is
                                    // reloaded and saved in the same way as for libelle.
                                    var rs = ( from c in mycont.typeemballages where ( c.typeemballageid == rr.typeemballageid ) select c ).FirstOrDefault();

                                    if ( rs is not null )
                                    {
                                        mycont.Database.BeginTransaction();


                                        rs.description = reftext2;

                                        mycont.typeemballages.Attach( rs );
                                        mycont.Entry( rs ).State = EntityState.Modified;
                                        mycont.SaveChanges();
                                        mycont.Database.CommitTransaction();
                                        // The bound grid row takes the saved description.
                                        rr.description = reftext2;
                                    }
                                }
                                catch ( Exception ex )
                                {

                                    if ( mycont.Database.CurrentTransaction != null )
                                        mycont.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }


                            }


                        }
                        else
                        {

                            // A null description fails validation.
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
