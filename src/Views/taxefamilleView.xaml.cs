/*
 * Hosts a grid named prodprintGrid and gives it a SearchHelperExt when the view is built. Its tab,
 * button and Windows Forms host handlers have no bodies, so those events do nothing.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;
using Dapper;
using Microsoft.EntityFrameworkCore;

using System.Net.Http.Headers;
using System.Windows.Forms.Integration;

using Microsoft.Win32;
namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for taxefamilleView.xaml
    /// </summary>
    public partial class taxefamilleView : UserControl
    {
        public taxefamilleView()
        {
            try
            {
                InitializeComponent();

                // Must follow InitializeComponent, because prodprintGrid exists only once the XAML
                // has been loaded. If either step throws, the exception is ignored and the view
                // stays as far as it got.
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
            }
            catch (Exception ee)  {}
        }

        private void WindowsFormsHost_ChildChanged(object sender, ChildChangedEventArgs e)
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
