/*
 * Hosts a window whose grid checks each edit of a transfer quantity cell, so that the four
 * transfer columns qtetrans2 to qtetrans5 of a journalproduit row together stay within that row's
 * qtestock; the button just closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.XtraEditors.DXErrorProvider;
using Syncfusion.UI.Xaml.Grid;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour recalculstockView.xaml
    /// </summary>
    public partial class recalculstockView : Window
    {

        public recalculstockView()
        {
            // Any exception from loading the XAML is shown in a message box instead of propagating
            // out of the constructor.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

 
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
 
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {

        }

        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                // Only suffixed columns such as qtetrans2 are checked; the plain qtetrans column
                // and every other field leave the cell valid.
                if (!e.Column.FieldName.StartsWith("qtetrans") || e.Column.FieldName == "qtetrans")
                { return; }
                decimal value = ((decimal)e.CellValue);
                Galvalia.Model.journalproduit row= (Model.journalproduit)e.Row;
                decimal qtestock = row.qtestock;
                decimal qtetrans = 0;
                #region Controle
                // The edited column takes its new value from e.Value, while the other three come
                // from the row; e.g. qtetrans3 set to 4 with 3, 2 and 0 in the others totals 9.
                switch (e.Column.FieldName)
                {
                    case "qtetrans2":
                        qtetrans = System.Convert.ToDecimal(e.Value) + row.qtetrans3 + row.qtetrans4 + row.qtetrans5;
                        break;
                    case "qtetrans3":
                        qtetrans = System.Convert.ToDecimal(e.Value) + row.qtetrans2 + row.qtetrans4 + row.qtetrans5;
                        break;
                    case "qtetrans4":
                        qtetrans = System.Convert.ToDecimal(e.Value) + row.qtetrans3 + row.qtetrans2 + row.qtetrans5;
                        break;
                    case "qtetrans5":
                        qtetrans = System.Convert.ToDecimal(e.Value) + row.qtetrans3 + row.qtetrans4 + row.qtetrans2;
                        break;

                }
                // A total equal to the stock is accepted: with a total of 9, a stock of 10 passes
                // and a stock of 8 is rejected.
                if (qtetrans <= qtestock)
                { return; }

                e.IsValid = false;
                e.ErrorType = ErrorType.Critical;
                e.ErrorContent = "Qte non valide";
  
                #endregion
            }
            catch (Exception ex) { }
        }
 

    
    }
}
