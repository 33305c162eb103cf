using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// The payments tab of a supplier credit note (favoirView, favoirViewModel.EditOrder(4)).
    /// </summary>
    public partial class reglementfavoirdetView : UserControl
    {
        public reglementfavoirdetView()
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
