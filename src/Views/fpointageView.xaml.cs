/*
 * Code-behind for the fpointageView user control. The constructor only loads the markup and drops
 * any exception raised while doing so, and gridbord_SelectionChanged receives Syncfusion grid
 * selection changes without acting on them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia;
using Galvalia.Model;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using System.Media;
using DevExpress.Xpf.Grid;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fpointageView.xaml
    /// </summary>
    public partial class fpointageView : UserControl
    {
        public fpointageView()
        {
            try
            {
            InitializeComponent();
            }
            catch (Exception ex)
            {


            }


        }
        private void gridbord_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {

        }
    }
}
