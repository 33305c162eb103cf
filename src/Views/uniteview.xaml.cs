/*
 * Sets up a view defined in XAML whose code-behind attaches a SearchHelperExt to prodprintGrid and
 * exposes Id, Title and a fixed Float dock state. Its tab, button and hosted-child handlers have
 * empty bodies.
 */
#pragma warning disable 1591

namespace Galvalia.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms.Integration;
    using DevExpress.Xpf.Grid;
    using Galvalia.Model;
    using Syncfusion.UI.Xaml.Grid;
    using Syncfusion.Windows.Tools.Controls;


    public partial class uniteView : UserControl
    {
       

        public string Id { get; set; }

        public string Title { get; set; }

        public DockState State
        {
            get
            {
                // Get-only and constant, so the view always reports Float.
                return DockState.Float;
            }

           
        }

        public uniteView()
        {
            try
            {
                InitializeComponent();
                // Runs only if InitializeComponent succeeds. An exception from either call is
                // dropped, leaving SearchHelper unset.
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
            }
            catch (Exception ex)
            {
            }
        }

        private void WindowsFormsHost_ChildChanged(object sender, ChildChangedEventArgs e)
        {
           
        }

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
         
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
      
        }

      
    }
}
