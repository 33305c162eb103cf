/*
 * Code-behind for a user control whose grid checks edits to the transfer quantities of
 * journalproduit rows. While comboBox0's selected index is 0 or -1, an edit to qtetrans2,
 * qtetrans3, qtetrans4 or qtetrans5 is marked invalid if those four columns, with the new value in
 * place of the edited one, add up to more than the row's qtestock. Errors are shown in a message
 * box or ignored, never thrown.
 */
using Galvalia.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour reassortView.xaml
    /// </summary>
    public partial class reassortView : UserControl
    {
        public reassortView()
        {
            // A failure while loading the XAML is shown in a message box, and the control is still
            // constructed.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
        }

        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                // Any index above 0 accepts every value without checking.
                if (comboBox0.SelectedIndex > 0)
                {
                    return;
                }
                // The plain qtetrans column and unrelated columns are not checked.
                if (!e.Column.FieldName.StartsWith("qtetrans") || e.Column.FieldName == "qtetrans")
                {
                    return;
                }
                decimal cellval = (decimal)e.CellValue;

                var item = (journalproduit)e.Row;
                decimal st = item.qtestock;
                decimal val = 0;
                // Example: typing 4 into qtetrans2 with qtetrans3, qtetrans4 and qtetrans5 at 2, 1
                // and 0 gives 7, which fails against a qtestock of 6.
                switch (e.Column.FieldName)
                {
                    case "qtetrans2":
                        val = Convert.ToDecimal(e.Value) + item.qtetrans3 + item.qtetrans4 + item.qtetrans5;
                        break;

                    case "qtetrans3":
                        val = Convert.ToDecimal(e.Value) + item.qtetrans2 + item.qtetrans4 + item.qtetrans5;
                        break;
                    case "qtetrans4":
                        val = Convert.ToDecimal(e.Value) + item.qtetrans3 + item.qtetrans2 + item.qtetrans5;
                        break;
                    case "qtetrans5":
                        val = Convert.ToDecimal(e.Value) + item.qtetrans3 + item.qtetrans4 + item.qtetrans2;
                        break;
                }
                // A total equal to the stock is accepted.
                if (val <= st)
                {
                    return;
                }
                e.IsValid = false;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = "Qte non valide";
            }
            catch (Exception ex) { }
        }
    }

}
