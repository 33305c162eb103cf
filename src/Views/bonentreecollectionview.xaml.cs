/*
 * Code-behind of a WPF user control whose constructor only loads the XAML layout, ignoring any
 * exception raised while doing so.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;


namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for bonentreeCollectionView.xaml
    /// </summary>
    public partial class bonentreeCollectionView : UserControl
    {
        public bonentreeCollectionView()
        {
            try
            {
                
                InitializeComponent();
               
            }
            catch (Exception ex) { }
             
        }

        /// <summary>
        /// Handles the grid view's cell-appearance event but changes nothing, so every cell keeps
        /// its default look.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            
        }
    }
}
