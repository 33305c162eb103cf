/*
 * Builds the configfichesuiveuseView control with a new view model as its DataContext. Any
 * construction error is shown in a DevExpress message box instead of propagating.
 */
using System.Windows;
using System.Windows.Controls;
using Galvalia.ViewModels;
using System;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour configfichesuiveuseview.xaml
    /// </summary>
    public partial class configfichesuiveuseView : UserControl
    {
        public configfichesuiveuseView()
        {
            try
            {
                // Setting DataContext first means the elements created by InitializeComponent
                // inherit it from the start.
                this.DataContext = new configfichesuiveuseViewModel();
                InitializeComponent();
            }
            catch (Exception ex) { DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message); }

        }
    }
}
