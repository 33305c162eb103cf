/*
 * A user control whose constructor builds its XAML-defined content. If that throws, the
 * constructor shows the exception message in a DevExpress message box instead of letting it
 * propagate.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.Services;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour DefaultConfigView.xaml
    /// </summary>
    public partial class defaultConfigView : System.Windows.Controls.UserControl
    {
        public defaultConfigView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception es)
            {
                DXMessageBox.Show(es.Message);
            }
        }
        /// <summary>
        /// Has no body, so invoking it has no effect.
        /// </summary>
        private void CloseCommand(object sender, RoutedEventArgs e)
        {
        }
    }
}
