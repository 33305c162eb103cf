/*
 * Code-behind for an order editing view that drives the view model found in DataContext. Choosing
 * a tab asks that view model to edit the order at the tab's index. Enter moves keyboard focus to
 * the next control, as Tab does in a form, and F5 saves through the view model. When the view
 * loads, focus goes to the mydateliv editor. The tab handler is attached in code after
 * InitializeComponent, because tabControl exists only once the XAML has loaded.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Services;
using Galvalia.ViewModels;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

using UserControl = System.Windows.Controls.UserControl;




namespace Galvalia.Views
{
    public partial class ccommandeView : UserControl
    {
        public ccommandeView()
        {
            try
            {
                InitializeComponent();
                tabControl.SelectionChanged += TabControl_SelectionChanged;

            }
            catch (Exception) { }
        }
        private void TabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            try
            {

                // A negative index means no tab is selected, so EditOrder is not called.
                if (tabControl.SelectedIndex < 0) return;
                ccommandeViewModel vm = DataContext as ccommandeViewModel;
                if (vm != null) vm.EditOrder(tabControl.SelectedIndex);
            }
            catch (Exception) { }
        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {


                // Focus moves to the next element in tab order from whatever element currently has
                // keyboard focus.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new(FocusNavigationDirection.Next);
                    if ((Keyboard.FocusedElement as UIElement) != null)
                        (Keyboard.FocusedElement as UIElement).MoveFocus(request);

                    // Marking the key handled in the preview stage keeps Enter from also reaching
                    // the focused control.
                    e.Handled = true;
                }
                else if (e.Key == Key.F5)
                {
                    // F5 saves only when a DataContext is set.
                    if (DataContext == null) return;
                    (DataContext as ccommandeViewModel).Save();
                }


            }
            catch (Exception) { }

        }
        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {


        }
        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
          
        }

        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
           
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
               
                // Focus starts on the mydateliv editor so the user can begin typing there as soon
                // as the view appears.
                mydateliv.Focus() ;
            }
            catch (Exception) { }
        }
    }
}
