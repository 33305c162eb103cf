/*
 * A WPF user control whose constructor loads its XAML layout, carrying settable Id and Title
 * strings and a read-only State reporting the Syncfusion docking state.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Tools.Controls;

namespace Galvalia
{
    public partial class releveclientView : UserControl
    {
        public string? Id { get; set; }

        public string? Title { get; set; }

        public Syncfusion.Windows.Tools.Controls.DockState State
        {
            get
            {
                // With no setter or stored field, every instance reports Document, whatever Id or
                // Title hold.
                return DockState.Document;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        public releveclientView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }
    }
}
