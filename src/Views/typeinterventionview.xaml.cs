/*
 * Lists intervention types in a grid bound to the view itself and lets the user add, delete and
 * edit them in place. Listedets is read through a lazily created departmentContext without
 * tracking and raises change notification when replaced, so each reload refreshes the grid. Every
 * write opens its own short-lived context. Labels are kept unique without regard to case on add
 * and on edit. A type used by any intervention cannot be deleted. Cell edits to libelle and
 * description are saved to the database during validation, before the grid accepts them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;
using Dapper;
using Microsoft.EntityFrameworkCore;

using Microsoft.Win32;

using System.Net.Http.Headers;
using MailKit;
using DevExpress.Data;
using MailKit.Net.Smtp;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for typeinterventionView.xaml
    /// </summary>
    public partial class typeinterventionView : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Backing field for mycontext; it stays null until the first read.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // The ?? creates one departmentContext on first use and then reuses it for the life of
            // the view. Only remplir_det reads through it.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                
                _context = value;
                RaisePropertyChanged("mycontext");
            }


        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// DataContext is set to the view itself so XAML bindings to Listedets resolve against this
        /// instance and pick up its PropertyChanged events.
        /// </summary>
        public typeinterventionView()
        {
            try
            {
                InitializeComponent();
                DataContext = this;

                // Loads the list once at construction. Later reloads come from the add and delete
                // handlers.
                remplir_det();

                // Parent is still null inside the constructor, so the test is made once the view
                // is loaded, when a hosting Window is known.
                Loaded += (s, ev) => btclose.Visibility = Parent is Window ? Visibility.Visible : Visibility.Collapsed;

            }
            catch (Exception ex)
            { }
        }
        void remplir_det()
        {
            try
            {
               
                    // Each call builds a new list object, so the Listedets setter always sees a
                    // different reference and notifies the grid. AsNoTracking keeps the long-lived
                    // context from caching these rows. If the query throws, Listedets keeps its
                    // previous value.
                    Listedets = mycontext.typeinterventions.AsNoTracking().ToList();

            }
            catch (Exception ee)
            {
            }

        }

        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The grid's current row is the record to delete. Nothing is selected when it is
                // null.
                var MyCurrentItem = griddet.CurrentItem as typeintervention;

                if (MyCurrentItem == null) return;
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                using (var context = new departmentContext())
                {
                    // Finding one intervention that uses this type is enough to block deletion,
                    // and the method returns before removing anything.
                    var intervention1 = context.interventions.Where(x => x.typeinterventionid == MyCurrentItem.typeinterventionid).FirstOrDefault();
                    if (intervention1 != null)

                     {
                    DXMessageBox.Show("Erreur,Supression impossible Type Utilisé");
                    return;


                    }
                    // The type is fetched again in this fresh context because the grid's copy is
                    // untracked. If another user already removed it, nothing is deleted and no
                    // error is shown.
                    var typeintervention1 = context.typeinterventions.Where(x => x.typeinterventionid == MyCurrentItem.typeinterventionid).FirstOrDefault();
                    if (typeintervention1 != null)
                    {
                        context.typeinterventions.Remove(typeintervention1);
                        context.SaveChanges();
                    }
                }

                // Reloading replaces Listedets so the deleted row leaves the grid.
                remplir_det();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Inserts a new type from the text boxes after checking that the label is not empty and
        /// not already used.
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

                using (var context = new departmentContext())
                {
                    try
                        {
                        // Both sides are lowered, so "Pose" and "pose" count as the same label and
                        // the second is rejected.
                        var typeintervention1 = context.typeinterventions.Where(x => x.libelle.ToLower() == txtlibelle.Text.ToLower()  ).FirstOrDefault();
                        if (typeintervention1 != null)
                        {
                            DXMessageBox.Show("Libelle existe déja");
                            return;
                        }


                        var typeintervention2 = context.typeinterventions.Add(new typeintervention
                        {
                            libelle = txtlibelle.Text,
                            description = txtfonction.Text,
                        });
                        // SaveChanges inserts the row and fills in the generated key on the added
                        // entity.
                        context.SaveChanges();
                        var dsk = typeintervention2.Entity;

                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }


                }
                // This reload runs after a successful insert, and also after an error shown by the
                // inner catch. A duplicate or empty label returns earlier and skips it.
                remplir_det();

            }
            catch (Exception ex)
            {
                
                DXMessageBox.Show(ex.Message, "Error");
            }
        }

        /// <summary>
        /// Closes the hosting window only when the view sits directly inside a Window. Elsewhere it
        /// does nothing, which matches the close button being collapsed in that case.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Parent is Window)
                {

                    var fenetre = Parent as Window;
                    if (fenetre != null)
                    {
                        fenetre.Close();
                    }
                }
            }
            catch (Exception ex)
            { }
        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
        /// <summary>
        /// Backing list for Listedets; null until the first load succeeds.
        /// </summary>
        private List<typeintervention> _Listedets;

        public List<typeintervention> Listedets
        {
            get
            {

                try
                {
                   
                        // The first read triggers a load, so a binding evaluated before the
                        // constructor's call still gets data. If that load fails, the getter
                        // returns null.
                        if (_Listedets == null)
                        {
                            remplir_det();
                        }
                    
                }
                catch (Exception ex)
                { }
                return _Listedets;
            }
            set
            {
                // Notification fires only when a different list object is assigned. Assigning the
                // same reference again does not refresh the grid.
                if (_Listedets != value)
                {
                    _Listedets = value;


                    RaisePropertyChanged("Listedets");
                }
            }
        }


        /// <summary>
        /// Saves a libelle or description cell edit straight to the database while the grid
        /// validates it. The cell is accepted only if the save succeeds. Other columns pass without
        /// checks, and any unexpected exception is swallowed, leaving e.IsValid unchanged.
        /// </summary>
        private void TableViewdet_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                bool isvalid = false;
                try
                {

                    // The row is the grid's untracked typeintervention. It supplies the key and is
                    // updated only after the database write.
                    var p = (typeintervention)e.Row;
                    if (e.Column.FieldName == "libelle")
                    {

                        if (e.Value != null)
                        {
                            isvalid = (!string.IsNullOrEmpty(e.Value.ToString()));
                            // Sets validity before the duplicate check; an empty name is not
                            // saved, and a duplicate marks the cell invalid and returns.
                            e.IsValid = isvalid && (e.Value.ToString().Length > 0);
                            if (!e.IsValid) return;


                            var reftext = e.Value.ToString();

                            using (var bdcontext = new departmentContext())
                            {

                                try
                                {
                                    // The duplicate search leaves out this row's own id.
                                    // Re-entering the same label with a different case is allowed,
                                    // while a label owned by another type is rejected.
                                    var typeintervention2 = bdcontext.typeinterventions.Where(x => x.libelle.ToLower() == (reftext.ToLower()) && x.typeinterventionid != p.typeinterventionid).FirstOrDefault();
                                    if (typeintervention2 != null)
                                    {
                                        DXMessageBox.Show("Libelle existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }



                                    // The record is loaded fresh in this context. Marking it
                                    // Modified then writes all of its columns, with every column
                                    // other than the edited one taken from this freshly loaded
                                    // copy.
                                    var typeintervention1 = bdcontext.typeinterventions.Where(x => x.typeinterventionid == p.typeinterventionid).FirstOrDefault();
                                    if (typeintervention1 != null)
                                    {

                                        bdcontext.Database.BeginTransaction();
                                        typeintervention1.libelle = reftext;

                                        bdcontext.typeinterventions.Attach(typeintervention1);
                                        bdcontext.Entry(typeintervention1).State = EntityState.Modified;
                                        bdcontext.SaveChanges();


                                        bdcontext.Database.CommitTransaction();
                                        // The grid's row object is updated only after the commit
                                        // succeeds; if the save fails, the error is shown and the
                                        // cell marked invalid.
                                        p.libelle = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The rollback is needed only if the transaction was actually
                                    // begun before the failure. The error is shown and the cell is
                                    // refused.
                                    if (bdcontext.Database.CurrentTransaction != null) bdcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                    e.IsValid = false;
                                }

                            }
                        }
                        else
                        {
                            // A null libelle is refused outright.
                            e.IsValid = false;
                        }

                    }
                    else if (e.Column.FieldName == "description")
                    {

                        if (e.Value != null)
                        {
                            // For description, unlike libelle, an empty value is accepted and
                            // saved as an empty string.
                            isvalid = (!string.IsNullOrEmpty(e.Value.ToString()));


                            var reftext = (string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString());

                            using (var bdcontext = new departmentContext())
                            {

                                try
                                {



                                    // The same load-modify-save steps as for libelle, but with no
                                    // duplicate check, since descriptions may repeat.
                                    var typeintervention1 = bdcontext.typeinterventions.Where(x => x.typeinterventionid == p.typeinterventionid).FirstOrDefault();
                                    if (typeintervention1 != null)
                                    {

                                        bdcontext.Database.BeginTransaction();
                                        typeintervention1.description = reftext;

                                        bdcontext.typeinterventions.Attach(typeintervention1);
                                        bdcontext.Entry(typeintervention1).State = EntityState.Modified;
                                        bdcontext.SaveChanges();


                                        bdcontext.Database.CommitTransaction();
                                        // The row object changes only once the commit has
                                        // succeeded.
                                        p.description = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (bdcontext.Database.CurrentTransaction != null) bdcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                    e.IsValid = false;
                                }

                            }
                        }
                        else
                        {
                            // A null description is refused; to clear a description, the value
                            // must be an empty string.
                            e.IsValid = false;
                        }

                    }


                }
                catch (Exception ex)
                { }


               
            }
            catch (Exception ex)
            { }

        }
    }
}
