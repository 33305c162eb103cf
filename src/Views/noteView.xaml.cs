/*
 * Code-behind for a WPF user control: its constructor loads the XAML-defined content, then
 * attaches a SearchHelperExt to the prodprintGrid element declared in that markup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for noteView.xaml
    /// </summary>
    public partial class noteView : UserControl
    {
        public noteView()
        {
            try
            {
                InitializeComponent();
                // This must run after InitializeComponent, because prodprintGrid is only assigned
                // once the markup is loaded. If either step throws, the catch discards the
                // exception and the control is built without the helper.
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
            }
            catch (System.Exception ev)
            { }
        }
        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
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
