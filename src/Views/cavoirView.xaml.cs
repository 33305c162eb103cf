/*
 * Code-behind for a user control bound to a cavoirViewModel: its tab control drives the view
 * model's edit order, and its Enter key moves focus forward. The tab handler is attached in code
 * in the constructor. On load, focus starts at the date field, and the save button is highlighted
 * while it has keyboard focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Editors;
using System.Drawing;
using DevExpress.Xpf.Core;
using System.Diagnostics.Contracts;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for cavoirView.xaml
    /// </summary>
    public partial class cavoirView : UserControl
    {
        

        public cavoirView()
        {
            try
            {
                this.InitializeComponent();
              
                // Attached after InitializeComponent because tabControl exists only once the XAML
                // has loaded; if initialization throws, the handler is never attached.
                this.tabControl.SelectionChanged += TabControl_SelectionChanged;
            }
            catch (Exception ex)
            {
                
            }
        }


        private void TabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // A negative index means no tab is selected, so EditOrder is not called; the index
                // is forwarded only when DataContext is a cavoirViewModel, so selecting the second
                // tab calls EditOrder(1).
                if (this.tabControl.SelectedIndex < 0) return;
                var mymodel = this.DataContext as Galvalia.ViewModels.cavoirViewModel;
                if (mymodel != null)
                    mymodel.EditOrder(this.tabControl.SelectedIndex) ;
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

        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {

                // Enter behaves like Tab: it moves focus to the next element and marks the key
                // handled; other keys pass through.
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    System.Windows.Input.TraversalRequest tRequest = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
                    var keyboardFocus = System.Windows.Input.Keyboard.FocusedElement as System.Windows.UIElement;

                    if (keyboardFocus != null) keyboardFocus.MoveFocus(tRequest);
                    e.Handled = true;
                }
                
            }
            catch (Exception ex)
            {

            }
        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {
          

        }

        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
            
        }

      

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {
         
        }

        private void lookclient_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Data entry starts at the date field.
                mydate.Focus();
            }
            catch (Exception ex)
            {

            }
        }

   
        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            this.buttonsave.Background = System.Windows.Media.Brushes.LimeGreen;
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            // Restores the normal look by copying buttonnew's background rather than a stored
            // value, so the save button takes whatever background buttonnew has at that moment.
            this.buttonsave.Background = this.buttonnew.Background;
        }

    }
}
