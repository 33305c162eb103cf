using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// List of the phaseproductions table, edited in place: the grid shows the context's tracked rows, so
    /// rows added, changed or removed in it are written by Enregistrer.
    /// </summary>
    public partial class phaseproductionCollectionView : UserControl
    {
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get { return this._context ?? (this._context = new departmentContext()); }
        }

        private ObservableCollection<phaseproduction> _Listephaseproductions;

        public phaseproductionCollectionView()
        {
            try
            {
                InitializeComponent();
                remplir_det();
            }
            catch (Exception ex)
            {

            }
        }

        private void remplir_det()
        {
            mycontext.phaseproductions.Load();
            _Listephaseproductions = mycontext.phaseproductions.Local.ToObservableCollection();
            gridControl.ItemsSource = _Listephaseproductions;
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycontext.SaveChanges();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException?.Message ?? ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem is phaseproduction row && MessageBox.Show("Voulez vous supprimer cette ligne ?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    _Listephaseproductions.Remove(row);
                    mycontext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException?.Message ?? ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("phaseproductionCollectionView");
                mycontext.Dispose();
            }
            catch (Exception)
            {

            }
        }
    }
}
