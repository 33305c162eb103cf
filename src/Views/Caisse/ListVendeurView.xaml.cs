/*
 * Code-behind for a seller list control that only loads its XAML.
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
using DevExpress.Xpf.Core;

namespace Galvalia.Views.Caisse
{
    /// <summary>
    /// Interaction logic for ListVendeurView.xaml
    /// </summary>
    public partial class ListVendeurView : UserControl
    {

        public ListVendeurView()
        {
            // An exception from InitializeComponent is shown in a MessageBox rather than thrown.
            // The control is therefore still created, possibly missing part of its content, and
            // the parent view keeps building.
            try { InitializeComponent(); }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
    }
}
