/*
 * Shows a stock list that puts keyboard focus in the search control on load and uses
 * SearchHelperExt for the grid's searching. The up and down buttons move the grid's visual
 * container by mydbinit.ScrollSpeed on each press.
 */
using DevExpress.Xpf.Core;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour ListStockView.xaml
    /// </summary>

    public partial class ListStockView : UserControl
    {
        public ListStockView()
        {
            try
            {

                InitializeComponent();

                // Gives the search control focus, so typing filters the list right away.
                searchControl.Focus();

                // Set after InitializeComponent, because sfgrid only exists once the XAML has
                // loaded.
                sfgrid.SearchHelper = new SearchHelperExt(sfgrid);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Scrolls up only while the offset is above zero. The step is not capped to the current
        /// offset, so with an offset of 30 and a speed of 50 the code asks for -20.
        /// </summary>
        private void buttonUP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    int value = mydbinit.ScrollSpeed;
                    if ((GridHelper.GetVisualContainer(sfgrid).VerticalOffset) > 0)
                    {
                        double offset = (GridHelper.GetVisualContainer(sfgrid).VerticalOffset);
                        GridHelper.GetVisualContainer(sfgrid).SetVerticalOffset(offset - value);
                    }
                }
                catch (Exception ex)
                {
                    var gg = (GridHelper.GetVisualContainer(sfgrid).VerticalOffset);
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adds ScrollSpeed to the current offset with no upper bound check here.
        /// </summary>
        private void buttondown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int value = mydbinit.ScrollSpeed;
                {
                    double offset = (GridHelper.GetVisualContainer(sfgrid).VerticalOffset);
                    GridHelper.GetVisualContainer(sfgrid).SetVerticalOffset(offset + value);
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
