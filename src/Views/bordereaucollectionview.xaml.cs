/*
 * User control for the list of bordereaux, with export and print actions. The export button first
 * checks the "exportbordereau" right through mydbinit, then writes gridControl to a spreadsheet
 * named "bordereaux". The two print buttons pass "0" or "1" to the Print method of the
 * bordereauCollectionViewModel set as DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Printing;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour bordereaucollectionview.xaml
    /// </summary>
    public partial class bordereauCollectionView : UserControl
    {
        //method to initialize form
        public bordereauCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) { }
        }
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the right the method returns quietly, and no export is made.
                if (!mydbinit.verifdroitbyname("exportbordereau")) return;
                mydbinit.exportgridtoxls(gridControl, "bordereaux");
            }
            catch (Exception ex) { }
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The as-cast gives null when DataContext is any other type, and then nothing is
                // printed.
                Galvalia.ViewModels.bordereauCollectionViewModel gg = DataContext as Galvalia.ViewModels.bordereauCollectionViewModel;
                if (gg != null) gg.Print("0");
            }
            catch (Exception ex) { }
        }

       

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Galvalia.ViewModels.bordereauCollectionViewModel gg = DataContext as Galvalia.ViewModels.bordereauCollectionViewModel;
                if (gg != null) gg.Print("1");
            }
            catch (Exception ex) { }
        }

        
    }
}
