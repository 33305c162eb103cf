/*
 * Code-behind for a WPF user control that loads its XAML layout and exposes a settable Id and
 * Title plus a fixed Syncfusion dock state.
 */
using System;
using System.Windows.Controls;
using Syncfusion.Windows.Tools.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for stocktaillecouleurView.xaml
    /// </summary>
    public partial class stocktaillecouleurView : UserControl
    {
        /// <summary>
        /// Id and Title have no default value and stay null until a caller assigns them.
        /// </summary>
        public string Id { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Read-only and constant, so the view always reports the Document dock state.
        /// </summary>
        public Syncfusion.Windows.Tools.Controls.DockState State => DockState.Document;

        public stocktaillecouleurView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            { }
        }

    }
}
