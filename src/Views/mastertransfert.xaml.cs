/*
 * Code-behind for a window that closes on a button click, can be dragged with the left mouse
 * button, and validates edits to the qtereste column in two grid views. TableView_ValidateCell
 * handles Model.detcc rows and TableView2_ValidateCell handles Model.detcdevis rows. Both apply
 * the same rule: the entered text must parse as a decimal from zero up to qte minus qtetrans, and
 * that remainder must itself be non-negative. Any exception raised while validating is caught,
 * which leaves e.IsValid unchanged.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour mastertransfert.xaml
    /// </summary>
    public partial class mastertransfert : Window
    {
        public mastertransfert()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                // Edits to any other column return here without touching e.IsValid.
                if (e.Column.FieldName != "qtereste")
                    return;
                bool result = false;
                try
                {
                    // A row of another type throws here, and the catch leaves e.IsValid unchanged.
                    var model = (Galvalia.Model.detcc)e.Row;
                    if (e.Column.FieldName == "qtereste")
                    {
                        if (e.Value != null)
                        {
                            decimal qts;
                            // The value's text is parsed with the current culture, so text such as
                            // "abc" makes result false and the cell invalid.
                            result = decimal.TryParse(e.Value.ToString(), out qts);
                            decimal qte = model.qte;                                            
                            decimal tr = model.qtetrans;
                            // The limit comes from the row's stored qte and qtetrans, not from the
                            // value being entered.
                            decimal qtereste = qte - tr;                           
                            // Example: qte 10 and qtetrans 4 give a limit of 6, so 5 is accepted
                            // while 7 or -1 is rejected. With qtetrans 12 the limit is -2, so
                            // every value fails.
                            e.IsValid = result && qts >= 0 && qts <= qtereste && qtereste >= 0;
                        }
                        else
                        {
                            // A null value, such as a cleared cell, is always rejected.
                            e.IsValid = false;
                        }
                    }




                }
                catch (Exception ex)
                {

                }

            }
            catch (Exception ex)
            {

            }
        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
          

        }

        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void TableView2_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName != "qtereste")
                    return;
                bool result = false;
                try
                {
                    // This applies the same rule as TableView_ValidateCell, here to
                    // Model.detcdevis rows.
                    var model = (Galvalia.Model.detcdevis)e.Row;
                    if (e.Column.FieldName == "qtereste")
                    {
                        if (e.Value != null)
                        {
                            decimal qts;
                            result = decimal.TryParse(e.Value.ToString(), out qts);
                            decimal qte = model.qte;
                            decimal tr =model.qtetrans;
                            decimal qtereste = qte-tr;
                            e.IsValid = result && qts >= 0 && qts <=qtereste && qtereste >= 0;
                        
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }




                }
                catch (Exception ex)
                {

                }

            }
            catch (Exception ex)
            {

            }
        }

        private void TableView3_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
           
               


        }
    }
}
