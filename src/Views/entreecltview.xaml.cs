/*
 * Code-behind for the entreeclt grid view. The constructor builds the XAML, then gives
 * prodprintGrid a SearchHelperExt bound to that grid, so searches in it go through that helper.
 * The remaining handlers are wired from the XAML and have empty bodies.
 */
using System;
using System.Windows.Forms;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System.Windows;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.XlsIO;
using System.Windows.Controls;
using Microsoft.Win32;
using WinForms = System.Windows.Forms;
using Galvalia.ViewModels;
using DevExpress.Data;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour entreecltview.xaml
    /// </summary>
    public partial class entreecltView : System.Windows.Controls.UserControl
    {

        public entreecltView()
        {
            try
            {
                InitializeComponent();
                // Set after InitializeComponent, because prodprintGrid exists only once the XAML
                // has been loaded.
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
            }
            catch (Exception ex)
            {

            }
        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
