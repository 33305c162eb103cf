/*
 * Code-behind for a grid window with two print buttons. Each button hands the print request to the
 * bontransformationCollectionViewModel held in DataContext, passing "0" or "1" to Print.
 */
using Galvalia.ViewModels;
using System;
using System.Windows;
using DevExpress.Data;
using Galvalia;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
using Dapper;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for bontransformationCollectionView.xaml
    /// </summary>
    public partial class bontransformationCollectionView 
    {

        public bontransformationCollectionView()
        {
            InitializeComponent();
        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bontransformationCollectionViewModel mydata = this.DataContext as bontransformationCollectionViewModel;

                // Printing runs only when the DataContext is that view model and the grid has a
                // selected row. The selected row is only checked here; it is not passed to Print.
                if (mydata != null && gridControl.SelectedItem != null)
                {
                    mydata.Print("0");
                }
            }
            catch (Exception exx)
            {

            }
        }
        /// <summary>
        /// Works the same as btprint_Click, except that it passes "1" instead of "0".
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bontransformationCollectionViewModel mydata = this.DataContext as bontransformationCollectionViewModel;

                if (mydata != null && gridControl.SelectedItem != null)
                {
                    mydata.Print("1");
                }
            }
            catch (Exception exx)
            {

            }
        }

       
    }
}
