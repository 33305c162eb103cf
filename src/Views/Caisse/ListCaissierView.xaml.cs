/*
 * Code-behind for a cashier list control that replaces the default search behaviour of sfgrid with
 * SearchHelperExt, built around that same grid. An exception from loading the XAML or setting the
 * helper is shown in a MessageBox.
 */
using System;


using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.ViewModels;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid.HitTest;
using Syncfusion.UI.Xaml.Controls.DataPager;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views.Caisse
{
    /// <summary>
    /// Interaction logic for ListCaissierView.xaml
    /// </summary>
    public partial class ListCaissierView : UserControl
    {

        public ListCaissierView()
        {
            try {
                    InitializeComponent();
                    // This must follow InitializeComponent, because sfgrid is only created when
                    // the XAML is loaded.
                    sfgrid.SearchHelper = new SearchHelperExt(sfgrid);
                }
            catch(Exception ex) { MessageBox.Show(ex.Message); }
        }
       

    }
}
