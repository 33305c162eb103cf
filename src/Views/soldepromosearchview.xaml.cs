/*
 * A window whose view model receives the given codesoldepromoView and this window. Its grid
 * validation keeps each product's remise_vente2 percentage and ttc_vente2 price consistent with
 * ttc_vente. Editing one recomputes the other, and out-of-range or unconvertible input marks the
 * cell with a critical error.
 */
using System;
using DevExpress.Mvvm;
using System.Windows;
using DevExpress.Xpf.Grid.Printing;
using System.Windows.Controls;
using System.Net.Http.Json;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Xpf.Grid;
using System.Windows.Threading;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for soldepromosearchView.xaml
    /// </summary>
    public partial class soldepromosearchView : Window
    {
        public soldepromosearchView(codesoldepromoView vuecodesoldepromo)
        {
            try
            {
                InitializeComponent();
                DataContext = new soldepromosearchViewModel(vuecodesoldepromo,this);

            }
            catch (Exception ex)
            {
                // A construction failure is shown to the user, and the window remains without a
                // data context if the error came before the assignment.
                MessageBox.Show(ex.Message);

            }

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
                // StartsWith matches any column whose field name begins with this prefix, not just
                // the exact name.
                if (e.Column.FieldName.StartsWith("remise_vente2"))
                {

                    decimal p = Convert.ToDecimal(e.CellValue);
                    decimal vl = Convert.ToDecimal(e.Value);
                    // The accepted range is 0 up to, but not including, 100, so the derived price
                    // always stays above zero when ttc_vente is positive.
                    if (vl < 0 || vl >=100)
                    {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                        e.ErrorContent = "Remise non valide";
                    }
                    else
                    {
                        produit pp=e.Row as produit;
                        decimal pxrevient = pp.ttc_vente;
                        // The price is derived from ttc_vente and the new percentage, then rounded
                        // to three decimals: ttc_vente 50 with 20 gives 50 × 0.8 = 40.000.
                        decimal r2 = Math.Round(pp.ttc_vente * (1 - (vl / 100)),3);
                        pp.ttc_vente2= r2;
                    }

                }
                else if (e.Column.FieldName.StartsWith("ttc_vente2"))
                {
                    decimal p = Convert.ToDecimal(e.CellValue);
                    decimal vl = Convert.ToDecimal(e.Value);
                    produit pp = e.Row as produit;
                    decimal px = pp.ttc_vente;

                    // The new price must be positive and no higher than ttc_vente, so the derived
                    // discount lies between 0 and just under 100.
                    if (vl <= 0 || vl > px)
                    {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                        e.ErrorContent = "Prix non valide";
                    }
                    else if (px<=0)
                    {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                        e.ErrorContent = "Prix non valide";
                    }
                    else
                    {

                        decimal rem = 0;
                        // The discount is derived back from the price and left unrounded: px 50
                        // with vl 40 gives (1 − 0.8) × 100 = 20.
                        rem = (1 - (vl / px)) * 100;
                        (e.Row as produit).remise_vente2 = rem;
                    }
                }
            }
            catch(Exception ex) 
            { 
                // A failed Convert.ToDecimal on a non-numeric entry, or a row that is not a
                // produit (null after the cast), ends here and rejects the cell generically.
                e.IsValid = false;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = "Valeur non valide";
        }
        }
    }
}
