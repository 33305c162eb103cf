/*
 * Sets up a view defined in XAML and does nothing else in code-behind. The constructor only runs
 * InitializeComponent and drops any exception it throws. The handlers for hosted child changes,
 * tab selection changes, button clicks and preview key presses have empty bodies, so those events
 * run no code here.
 */
#pragma warning disable 1591

namespace Galvalia.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms.Integration;
    using System.Windows.Input;
    using DevExpress.Xpf.Grid;
    using Galvalia.Model;
    using Syncfusion.UI.Xaml.Grid;


    public partial class uniteventeView : UserControl
    {
       

       
        public uniteventeView()
        {
            try
            {
                InitializeComponent();
                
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

      
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            
        }


    }
}
