/*
 * Code-behind for the cdevisView control, which turns keyboard shortcuts and button clicks into
 * calls on the cdevisViewModel held in DataContext. Enter moves focus to the next control and F5
 * calls Save. The buttons call MyPrint, Cloner, SendEmail or Transfert with a fixed argument, and
 * the revision link opens a modal revisionshowView. Each handler with a body runs inside a
 * try/catch that discards any exception, so a failed call leaves the view as it was.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cdevisView.xaml
    /// </summary>
    public partial class cdevisView : UserControl
    {
        public cdevisView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception)
            {
            }
        }     
       
        /// <summary>
        /// PreviewKeyDown tunnels from the control down to its children, so these keys are seen
        /// before the focused editor or grid handles them.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Next follows the tab order, so Enter behaves like Tab through the form's
                    // fields.
                    TraversalRequest tReq = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement focusedElement = Keyboard.FocusedElement as UIElement;

                    // The focused element may be null or may not be a UIElement, and in that case
                    // focus stays where it is.
                    if (focusedElement != null)
                        focusedElement.MoveFocus(tReq);
                    // Set even when no focus move happened, so the focused editor never receives
                    // the Enter key itself.
                    e.Handled = true;
                }
                else if (e.Key == Key.F5)
                {
                    // F5 does not set Handled, so the key keeps routing after Save is called.
                    if (DataContext == null) return;
                    (DataContext as cdevisViewModel).Save();
                }

            }
            catch (Exception)
            {
            }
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

        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (DataContext as cdevisViewModel).MyPrint("1");
            }
            catch (Exception)
            {
            }
        }

        private void btfonction1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (DataContext as cdevisViewModel).Cloner(null);
            }
            catch (Exception)
            {
            }
        }

        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (DataContext as cdevisViewModel).SendEmail();
            }
            catch (Exception)
            {
            }
        }

        private void bttransfert1_Click(object sender, RoutedEventArgs e)
        {
            // The string argument tells Transfert which target to use. The two handlers below pass
            // "bl" and "facture" in the same way.
            try
            {
                (DataContext as cdevisViewModel).Transfert("commande");
            }
            catch (Exception)
            {
            }
        }

        private void bttransfert2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (DataContext as cdevisViewModel).Transfert("bl");
            }
            catch (Exception)
            {
            }
        }

        private void bttransfert3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (DataContext as cdevisViewModel).Transfert("facture");
            }
            catch (Exception)
            {
            }
        }

        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
        }

        private void linkrevision_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog gets both the view model and its current Entity.
                var dataContext = this.DataContext as cdevisViewModel;
                revisionshowView detail = new revisionshowView(dataContext, dataContext.Entity);
                // ShowDialog blocks this handler until the revision window closes.
                detail.ShowDialog();
            }
            catch (Exception)
            {
            }
        }
    }
}
