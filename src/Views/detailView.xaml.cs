/*
 * Code-behind for a WPF entry view whose DataContext is either a detailffactureViewModel or a
 * detailventeViewModel; each handler checks which one it has and forwards to the matching
 * Adddetail, Insertbarcode, loadgriddeclinaison or bonification call. Keyboard handling lets the
 * user work without the mouse: Enter moves to the next control, Right Ctrl adds a line and returns
 * focus to the entry control, and F6 calls bonification on the vente model. Flags on mydbinit
 * decide whether entry starts in the barcode box or in the product lookup, and whether its popup
 * opens. The isaddclick field links the add button to the popup-opening handler, which otherwise
 * refuses to open a read-only lookup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using System.ComponentModel;
using Galvalia.ViewModels;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Mvvm.DataAnnotations;
using Syncfusion.UI.Xaml.Grid.Helpers;
using DevExpress.Xpf.Editors;
using System.Windows.Controls.Primitives;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour detailView.xaml
    /// </summary>
    public partial class detailView : UserControl
    {
        private bool isload = false;
        private bool isvente = false;
        public detailView()
        {
            try
            {
                InitializeComponent();
                // The handler is attached in code rather than in XAML, so it only exists once
                // InitializeComponent has succeeded.
                IsVisibleChanged += DetailView_IsVisibleChanged;
            }
            catch (Exception)
            {
               
            }
        }

        private void DetailView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception)
            {

            }
        }

        private Galvalia.ViewModels.detailventeViewModel vvmodel;
        private Galvalia.ViewModels.detailffactureViewModel aamodel;
        /// <summary>
        /// Set only for the duration of mybuttonadd_Click, so a popup opening triggered from inside
        /// that click can bypass the read-only check in lookUpEditDatabase_PopupOpening.
        /// </summary>
        private bool isaddclick = false;
        private void Lookproduct_MouseDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {
          
        }

        private void TableView_InitNewRow(object sender, DevExpress.Xpf.Grid.InitNewRowEventArgs e)
        {
            
        }

        private void TableView_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {
          
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                // Enter is turned into a Tab-like move to the next focusable element, and marking
                // it handled keeps the grid or editor from also acting on the key.
                if (e.Key == Key.Enter)
                {
                    var nextElement = new TraversalRequest(FocusNavigationDirection.Next);



                    var focusedElement = Keyboard.FocusedElement as UIElement;

                    if (focusedElement != null)
                        focusedElement.MoveFocus(nextElement);




                    e.Handled = true;

                }
                // Because this is a separate if, an Enter press also falls through to here and to
                // the F6 branch, where neither key test matches.
                if (e.Key == Key.RightCtrl)
                {
                    // Both branches add a detail line the same way and differ only in where focus
                    // goes afterwards: the barcode box, or the product lookup with its popup
                    // opened.
                    if (mydbinit.selectbarcode)
                    {
                        if (DataContext == null)
                        {
                            return;
                        }
                        // Any DataContext that is not a detailffactureViewModel is treated as a
                        // detailventeViewModel here.
                        if (DataContext is detailffactureViewModel)
                        {
                            (DataContext as detailffactureViewModel).Adddetail();
                        }
                        else
                        {
                            (DataContext as detailventeViewModel).Adddetail();
                        }
                        txtbarcode.Focus();
                        
                    }
                    else
                    {
                        if (DataContext == null)
                        {
                            return;
                        }
                        if (DataContext is detailffactureViewModel)
                        {
                            (DataContext as detailffactureViewModel).Adddetail();
                        }
                        else
                        {
                            (DataContext as detailventeViewModel).Adddetail();
                        }
                        lookproduct.Focus();
                        lookproduct.IsPopupOpen = true;

                    }
                    
                }
                else
                if (e.Key == Key.F6)
                {
                    // F6 only has an effect for the vente model; with a detailffactureViewModel
                    // the key is ignored.
                    if (DataContext == null)
                    {
                        return;
                    }
                   if(DataContext is detailventeViewModel)
                    {
                        (DataContext as detailventeViewModel).bonification(null);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
            try
            {
                // While the add button is being handled the popup is always allowed, even if the
                // lookup is read-only; at any other time it opens only when the lookup is
                // editable.
                if (isaddclick)
                {
                    e.Cancel = false;
                }
                else
                e.Cancel = ((LookUpEdit)(sender)).IsReadOnly;
                
            }
            catch (Exception)
            {
            }
        }

        private void griddynamique_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext == null)
                {
                    return;
                }
                // The declinaison grid is built by the view model, which receives the control
                // itself, so this must run after the grid exists, which is why it hangs off
                // Loaded.
                if (DataContext is detailffactureViewModel)
                {
                    (DataContext as detailffactureViewModel).loadgriddeclinaison(griddynamique);
                }
                else
                {
                    (DataContext as detailventeViewModel).loadgriddeclinaison(griddynamique);
                }
                

            }
            catch (Exception)
            {
            }
        }

        private void lookproduct_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
         
           
        }

        private void UpDown_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
           
        }

        private void Button_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus colouring: green while the button holds focus, restored to the hex colour
            // below when focus leaves.
            mybutton.Background = System.Windows.Media.Brushes.LimeGreen;
        }

        private void Button_LostFocus(object sender, RoutedEventArgs e)
        {
            // BrushConverter parses the hex string into a brush each time focus is lost.
            mybutton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#2d89ef");

        }

        private void mybutton_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                isload = true;
            }
            catch (Exception)
            {
            }
        }

        private void mybuttonadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is raised before focus changes so that a popup opened by IsPopupOpen
                // below still sees it; the finally block clears it whether or not an exception
                // occurred.
                isaddclick=true;
                if (mydbinit.selectbarcode)
                {
                    txtbarcode.Focus();
                }
                else
                {
                    lookproduct.Focus();
                    lookproduct.IsPopupOpen = true;
                }
            }
            catch (Exception)
            {
                isaddclick = false;
            }
            finally{
                isaddclick = false;
            }
        }

        private void griddet_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {
            
        }

        private void lookproduct_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
           
        }

        private void mybuttonadd_GotFocus(object sender, RoutedEventArgs e)
        {
            
        }

       
        private void mybuttonadd_LostFocus(object sender, RoutedEventArgs e)
        {
          
        }

        private void mybutton_Click_1(object sender, RoutedEventArgs e)
        {
            try {
                // Same focus routing as the add button, except the popup opens only when
                // mydbinit.Showpopup is set and isaddclick is not raised, so a read-only lookup
                // may still refuse to open.
                if (mydbinit.selectbarcode)
                {
                    txtbarcode.Focus();
                }
                else
                {
                    lookproduct.Focus();
                    if (mydbinit.Showpopup)
                    {
                        lookproduct.IsPopupOpen = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void mybutton_MouseDown(object sender, MouseButtonEventArgs e)
        {
           

        }

        private void griddet_SelectionChanged_1(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {
            try
            {
                
                // With a row selected, focus goes to the quantity editor so the line can be
                // changed at once; with the selection cleared, it goes back to the product lookup
                // to start a new line.
                if((object)griddet.SelectedItem !=null)
                {
                    myqte.Focus();
                }
                else
                {
                    lookproduct.Focus();
                } 
            }
            catch (Exception)
            {
            }
        }

        private void view_AddingNewRow(object sender, AddingNewEventArgs e)
        {
           
        }

        private void TextEdit_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter submits the barcode; an empty box or a missing DataContext returns
                // early and leaves the box untouched.
                if(e.Key == Key.Enter)
                {
                    if (string.IsNullOrEmpty(txtbarcode.Text) || DataContext == null)
                    {
                        return;
                    }
                    if (DataContext is detailffactureViewModel)
                    {
                        (DataContext as detailffactureViewModel).Insertbarcode(txtbarcode.Text);


                    }
                    else
                    {
                        (DataContext as detailventeViewModel).Insertbarcode(txtbarcode.Text);
                    }
                    // The box is cleared after the view model has taken the text, ready for the
                    // next scan, and focus then moves to the product lookup.
                    txtbarcode.Text = "";
                    lookproduct.Focus();
                }
                
            }
            catch (Exception)
            {
            }
        }

        private void PART_GridControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                
                // An empty setting leaves the lookup grid's search columns as they are; otherwise
                // the configured string replaces them whenever the lookup's inner grid loads.
                if (!string.IsNullOrEmpty(mydbinit.lookprod_searchcolumns))
                {
                    lookproduct.GetGridControl().View.SearchColumns = mydbinit.lookprod_searchcolumns;
                }
            }
            catch (Exception)
            {
              
            }
        }
        /// <summary>
        /// Moves keyboard focus to the add-line button.
        /// </summary>
        void hjv()
        {
            mybuttonadd.Focus();
        }
        
    }
   
}
