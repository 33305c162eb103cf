/*
 * Code-behind for the couleurCollectionView user control; the constructor loads the paired XAML
 * and catches any exception from that load, so creating the control never throws from it, whatever
 * the load's outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LorraFen.Views
{
    /// <summary>
    /// Logique d'interaction pour couleurCollectionView.xaml
    /// </summary>
    public partial class couleurCollectionView : UserControl
    {
        public couleurCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                
            }
        }

        private void ColorPickerPalette_ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        private void ColorPicker1_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
