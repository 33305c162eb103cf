/*
 * Code-behind for a user control that only loads its XAML layout and shows any error from that
 * load in a message box.
 */
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class reglementfbldetView : UserControl
    {
        public reglementfbldetView()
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
