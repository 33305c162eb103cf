/*
 * Code-behind for the due-date tracking view: the constructor loads the XAML and ignores any
 * exception, and the view exposes Id, Title and a fixed dock state.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour suivieecheance.xaml
    /// </summary>
    public partial class suivieecheanceView : UserControl
    {
        public suivieecheanceView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }
   
        /// <summary>
        /// Plain settable properties with no default, so both stay null until a caller assigns
        /// them.
        /// </summary>
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Read-only and fixed, so this view always reports the Document dock state.
        /// </summary>
        public Syncfusion.Windows.Tools.Controls.DockState State => Syncfusion.Windows.Tools.Controls.DockState.Document;
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SfDataGrid_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {

        }
    }
}
