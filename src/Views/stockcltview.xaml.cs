/*
 * Code-behind for a user control whose constructor loads its XAML, ignoring any exception, and
 * which exposes settable Id and Title strings plus a State property.
 */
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
    /// Logique d'interaction pour stockcltview.xaml
    /// </summary>
    public partial class stockcltView : UserControl
    {
        public stockcltView()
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
        /// <summary>
        /// Getter only, so every instance reports DockState.Dock.
        /// </summary>
        public DockState State
        {
            get { return DockState.Dock; }
        }

    }
}
