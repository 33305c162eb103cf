/*
 * Code-behind for a stock check window whose grid lets transfer quantities be entered per row. The
 * constructor builds the UI and clears any wait cursor, and shows startup errors in a message box.
 * The button closes the window. ValidateCell stops the four transfer quantity columns of a
 * journalproduit row from adding up to more than that row's stock. Loaded calls a rights check by
 * name and ignores any exception it raises.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour verifstockView.xaml
    /// </summary>
    public partial class verifstockView : Window
    {

        public verifstockView()
        {
            try
            {
                InitializeComponent();

                // Clearing the override puts the default cursor back for the whole application
                // once the window is built.
                System.Windows.Input.Mouse.OverrideCursor = null;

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
                // Only qtetrans2 to qtetrans5 are checked here; the base qtetrans column and every
                // other column pass without validation.
                if(!e.Column.FieldName.StartsWith("qtetrans") || e.Column.FieldName=="qtetrans")
                {
                    return;
                }
                decimal qte = (decimal)e.CellValue;
                var row = (journalproduit)e.Row;
                var qtestock = row.qtestock;
                var totalqtetrans = 0m;
                switch (e.Column.FieldName)
                {
                    case "qtetrans2":
                        // The edited column's new value comes from e.Value because the row still
                        // holds its old value; the other three come from the row. Example: with
                        // stock 10, qtetrans3 2, qtetrans4 3 and qtetrans5 1, typing 5 in
                        // qtetrans2 gives a total of 11, which is rejected.
                        totalqtetrans = Convert.ToDecimal(e.Value) 
                            + row.qtetrans3 + row.qtetrans4 + row.qtetrans5;
                        break;
                    case "qtetrans3":
                        totalqtetrans = Convert.ToDecimal(e.Value)
                            + row.qtetrans2 + row.qtetrans4 + row.qtetrans5;
                        break;
                    case "qtetrans4":
                        totalqtetrans = Convert.ToDecimal(e.Value)
                            + row.qtetrans3 + row.qtetrans2 + row.qtetrans5;
                        break;
                    case "qtetrans5":
                        totalqtetrans = Convert.ToDecimal(e.Value)
                            + row.qtetrans3 + row.qtetrans4 + row.qtetrans2;
                        break;
                    default:
                        break;
                }
                if(totalqtetrans <= qtestock)
                {
                    return;
                }
                // A total equal to the stock is still accepted; only a total above the stock
                // reaches this point.
                e.IsValid = false;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = "Qte non valide";
            }
            catch (Exception)
            {
                
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                mydbinit.verifdroitbyname("showinfoachat");
            }
            catch (Exception)
            {


            }
        }
    }
}
