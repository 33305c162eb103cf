/*
 * Edits the delivery label, print label and description of one or more transfer vouchers,
 * identified by the ids given to the constructor. On load, the fields are pre-filled from the
 * first selected row of the transfer grid, or from its current row when nothing is selected.
 * Validate updates each id with a raw SQL statement inside one transaction. On success it copies
 * the same text into the selected or current grid rows, so the list shows the new values without
 * reloading, and then closes the window.
 */
#pragma warning disable CS8981
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using Galvalia.Model;
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views.Stock
{
    /// <summary>
    /// Interaction logic for livraisonprintbtview.xaml
    /// </summary>
    public partial class livraisonprintbtView : Window, INotifyPropertyChanged
    {
        private departmentContext _context;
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

        public event PropertyChangedEventHandler? PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// The ids of the transfers to update. The constructor replaces this list with the caller's
        /// list.
        /// </summary>
        private List<long> items = new List<long>();
        private object  Windowparent;
        /// <summary>
        /// The transfer list view whose grid supplies the initial values and receives the edited
        /// ones.
        /// </summary>
        private bontransfertCollectionView vuebontransferts;
        public livraisonprintbtView(List<long> lsdata, bontransfertCollectionView _vuebontransferts)
        {
            try
            {
                InitializeComponent();

               
               
                items = lsdata;
                vuebontransferts = _vuebontransferts;

                

            }
            catch (Exception ex)
            { }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (vuebontransferts.gridControl.SelectedItems != null && vuebontransferts.gridControl.SelectedItems.Count > 0)
                {
                    foreach (var item in vuebontransferts.gridControl.SelectedItems)
                    {
                        // Only the first selected row is used to pre-fill the fields, because of
                        // the break below.
                        txtdescription.Text = (item as vcollbontransfertsview).description;
                        looklivraison.Text = (item as vcollbontransfertsview).libellelivraison;
                        lookprint.Text = (item as vcollbontransfertsview).libelleprint;
                        break;
                    }
                }
                else if (vuebontransferts.gridControl.CurrentItem != null)
                {
                    // With no multi-selection, the focused row gives the initial values.
                    txtdescription.Text = (vuebontransferts.gridControl.CurrentItem as vcollbontransfertsview).description ;
                    looklivraison.Text = (vuebontransferts.gridControl.CurrentItem as vcollbontransfertsview).libellelivraison;
                    lookprint.Text = (vuebontransferts.gridControl.CurrentItem as vcollbontransfertsview).libelleprint;

                }
            }
            catch (Exception ex)
            {


            }
        }

        private void bvalider_Click(object sender, RoutedEventArgs e)
        {

            try
            {

                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        // All the updates run in one transaction, so either every listed transfer
                        // gets the new values or none does.
                        context.Database.BeginTransaction();
                        foreach (var item in items)
                        {
                            // EF Core turns the {0} to {3} placeholders into database parameters.
                            // Null text is stored as an empty string.
                            var result2 = context.Database.ExecuteSqlRaw("update bontransferts set libellelivraison={0},libelleprint={1},description={2} where bontransfertid={3}",
                                looklivraison.Text ?? "", lookprint.Text ?? "", txtdescription.Text ?? "", item);
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {

                        // The error is shown and the save stops here, so the grid rows are not
                        // updated and the window stays open.
                        DXMessageBox.Show(ex.Message);
                        context.Database.RollbackTransaction();
                        return;
                    }
                }




                // The in-memory grid rows get the same text that was saved, so the list shows the
                // change without a new query.
                if (vuebontransferts.gridControl.SelectedItems != null && vuebontransferts.gridControl.SelectedItems.Count > 0)
                {
                    foreach(var item in vuebontransferts.gridControl.SelectedItems)
                    {
                        (item as vcollbontransfertsview).description = txtdescription.Text;
                        (item as vcollbontransfertsview).libellelivraison = looklivraison.Text;
                        (item as vcollbontransfertsview).libelleprint = lookprint.Text;
                    }
                }
                else if (vuebontransferts.gridControl.CurrentItem != null)
                {
                    (vuebontransferts.gridControl.CurrentItem as vcollbontransfertsview).description = txtdescription.Text;
                    (vuebontransferts.gridControl.CurrentItem as vcollbontransfertsview).libellelivraison = looklivraison.Text;
                    (vuebontransferts.gridControl.CurrentItem as vcollbontransfertsview).libelleprint= lookprint.Text;
                }



                // Reached only after a successful commit, because the failure path returns before
                // this point.
                Close();
            }
            catch (Exception ex)
            {}
        }


        
    }
}
