/*
 * Hosts a sales-by-category user control: the constructor builds its view model with the argument
 * 0 and binds it as the data context, and any startup error is shown in a message box rather than
 * thrown. Id, Title and a fixed dock state describe the view to its host.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.XlsIO;
using System;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using GridColumn = Syncfusion.UI.Xaml.Grid.GridColumn;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour venterubriqueview.xaml
    /// </summary>
    public partial class venterubriqueView : UserControl
    {
        public venterubriqueView()
        {
            try
            {
                venterubriqueViewModel venterubriqueview = new venterubriqueViewModel(
                    0
                    );
                // Setting the data context before InitializeComponent lets the bindings created
                // while loading the XAML resolve against the view model at once.
                DataContext = venterubriqueview;
                InitializeComponent();
            }
            catch (Exception exp)
            {
                // Construction continues after the message: if the view model failed, the data
                // context stays unset.
                DXMessageBox.Show(exp.Message);
            }

        }
        private void sfgrid_CurrentCellRequestNavigate(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellRequestNavigateEventArgs e)
        {

        }

        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Read-only, so this view always reports the Document dock state.
        /// </summary>
        public DockState State => DockState.Document;
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
