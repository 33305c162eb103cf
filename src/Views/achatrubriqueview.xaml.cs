/*
 * Hosts a grid view whose data context is a venterubriqueViewModel built with argument 1, and
 * reports any failure during that setup in a DevExpress message box. It exposes settable Id and
 * Title strings alongside a fixed dock state.
 */
using System;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using Syncfusion.Windows.Tools.Controls;
using System.Windows.Controls;
using System.Windows;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for achatrubriqueView.xaml
    /// </summary>
    public partial class achatrubriqueView : UserControl
    {  
        public achatrubriqueView()
            
        {
            try
            {
                // The view model is assigned before InitializeComponent, so the XAML's bindings
                // already have a source when the markup loads.
                var vm = new venterubriqueViewModel(1);
                DataContext = vm;
                InitializeComponent();

            }
            catch (Exception ex)
            {
                // A failure in either step, including InitializeComponent, is shown here and the
                // control keeps whatever was built up to that point.
                DXMessageBox.Show(ex.Message);

            }
        }

        public string Id //property used for identify each control separately
        {
            get;
            set;
        }

        public string Title  //property used for identify each control separately
        {
            get;
            set;
        }
        /// <summary>
        /// Read-only, and always returns DockState.Document.
        /// </summary>
        public DockState State
        {
            get
            {
                return DockState.Document;
            }
        }

        private void sfgrid_CurrentCellRequestNavigate(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellRequestNavigateEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
