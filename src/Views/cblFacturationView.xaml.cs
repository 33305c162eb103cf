/*
 * Code-behind for a billing view whose grids and list are bound to a cfacturationblViewModel
 * through DataContext. Selecting entries in mylistview copies them into the view model's Selected
 * list and then asks the view model to refresh its details, and the select-all and unselect-all
 * handlers drive that same list. Enter in a grid moves to the next cell, and edits to the qtereste
 * column are checked against the quantity still open on the line.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cblFacturationView.xaml
    /// </summary>
    public partial class cblFacturationView : UserControl
    {
        public cblFacturationView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            { 
            }
            }
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
           
        }
        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
         
        }

        private void TableView_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
          
        }
        /// <summary>
        /// The cast means this handler must be attached to a DevExpress TableView; marking the key
        /// handled after MoveNextCell keeps the grid from also acting on the same Enter press.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    ((DevExpress.Xpf.Grid.TableView)sender).MoveNextCell();

                    e.Handled = true;
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {

            }
        }

        private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)
        {

        }

        private void selectAll(object sender, RoutedEventArgs e)
        {
            try
            {
                mylistview.SelectAll();
            }
            catch (Exception ex)
            {
            }
        }
        private void unSelectAll(object sender, RoutedEventArgs e)
        {
            try
            {
                mylistview.UnselectAll();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds a fresh list of the selected cbl items on every change, so the view model
        /// receives a new list rather than the live SelectedItems collection. If an item is not a
        /// cbl, or DataContext is not a cfacturationblViewModel, the cast throws and the catch
        /// leaves the view model unchanged.
        /// </summary>
        private void mylistview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                List<Model.cbl> myselect = new List<Model.cbl>();
                foreach (Model.cbl item in mylistview.SelectedItems)
                {
                    myselect.Add(item);
                }
                ((ViewModels.cfacturationblViewModel)this.DataContext).Selected = myselect;
                ((ViewModels.cfacturationblViewModel)this.DataContext).AfficherDetails();
            }
            catch(Exception ex)
            {

            }
        }

        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

        }

        private void gridControl_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
           
        }
        /// <summary>
        /// Only qtereste is checked. The value must parse as a decimal in the current culture and
        /// lie between 0 and qte minus qtetrans. For example, qte 10 and qtetrans 4 accept 0
        /// through 6 and reject 7 or -1; a null or non-numeric value is rejected.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName != "qtereste")
                    return;

                bool isValid = false;

                try
                {

                    var row = (detcbl)e.Row;
                    if (e.Column.FieldName == "qtereste")
                    {
                        if (e.Value != null)
                        {
                            decimal val;
                            isValid = decimal.TryParse(e.Value.ToString(), out val);
                            e.IsValid = isValid && val >= 0 && val <= (row.qte - row.qtetrans);
                        }
                        else
                            e.IsValid = false;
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
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            }

        private void gridControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
