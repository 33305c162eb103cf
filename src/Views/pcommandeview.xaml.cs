/*
 * Code-behind for a window whose data context is a pcommandeViewModel. The constructor binds the
 * given view model, the key handler turns Enter into forward focus moves and F5 into a call to the
 * view model's Save, and the load handler puts initial focus on mydateliv.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour pcommandeview.xaml
    /// </summary>
    public partial class pcommandeView : Window
    {


        public pcommandeView(ViewModels.pcommandeViewModel ctxx)
        {
            try
            {
                InitializeComponent();
                this.DataContext = ctxx;
            }
            catch (Exception )
            {

            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {

                    // Enter acts like Tab: focus moves to the next element in tab order, starting
                    // from whichever element holds keyboard focus.
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }

                    // This is the preview (tunnelling) event, so marking the key handled stops the
                    // focused control from also receiving Enter.
                    e.Handled = true;
                }
                else if (e.Key == Key.F5 && DataContext != null)
                {
                    (this.DataContext as ViewModels.pcommandeViewModel).Save();
                }
            }
            catch (Exception )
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

        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Initial focus goes to mydateliv when the element loads; a failure here is caught
                // and ignored, which leaves the default focus in place.
                mydateliv.Focus();
            }

            catch (Exception )
            {

            }
        }

        private void lookproduct_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        private void lookproduct_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {

        }

        private void PART_GridControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
