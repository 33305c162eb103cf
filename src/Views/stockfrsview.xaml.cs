/*
 * Code-behind for a user control whose constructor loads its XAML, ignoring any exception, and
 * which exposes settable Id and Title strings.
 */
using DevExpress.Mvvm;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour stockfrsview.xaml
    /// </summary>
    public partial class stockfrsView : UserControl
    {
        public stockfrsView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }

        }
        public string Id { get; set; }
        public string Title { get; set; }
        public DockState State
        {
            // Getter only, so every instance reports DockState.Dock.
            get { return DockState.Dock; }
        }
    }
}
