/*
 * Detail view of a cpointage, built from its XAML; an exception raised while building it is caught
 * and not shown, and grid selection changes are wired to a handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for cpointageview.xaml
    /// </summary>
    public partial class cpointageView : UserControl
    {
        public cpointageView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) { }

        }

        private void gridbord_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
        }
    }
}
