/*
 * Code-behind for a user control that only loads its XAML layout. If InitializeComponent throws,
 * the exception message is shown in a message box.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for nomenclatureessaicloneView.xaml
    /// </summary>
    public partial class nomenclatureessaicloneView : UserControl
    {
        public nomenclatureessaicloneView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
