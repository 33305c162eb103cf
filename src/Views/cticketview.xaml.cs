/*
 * Code-behind for a WPF ticket screen. Once built, it sends each tab selection to the view model's
 * EditOrder, turns Enter into a move to the next control, and adds a product line through the "+"
 * button after permission and price checks. It also colours the save button while it has focus.
 * The view model is read from DataContext, which is set elsewhere. Every handler with a body wraps
 * it in a catch-all, so any failure is silently ignored.
 */
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cticketview.xaml
    /// </summary>
    public partial class cticketView : System.Windows.Controls.UserControl
    {
        public cticketView()
        {
            try
            {
                InitializeComponent();
                // tabControl exists only after InitializeComponent, so the subscription must come
                // second; if InitializeComponent throws, the handler is never attached.
                this.tabControl.SelectionChanged += TabControl_SelectionChanged;

            }
            catch (System.Exception)
            {
            }
        }
 
        private void TabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when no tab is selected, and returning here keeps EditOrder
                // from ever getting a negative index.
                if (tabControl.SelectedIndex < 0)
                {
                    return;
                }

                // A null DataContext, or one of any other type, skips the call.
                if (DataContext is cticketViewModel)
                {
                    (DataContext as cticketViewModel)?.EditOrder(tabControl.SelectedIndex);
                }

            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// These grid and lookup handlers have no body, so the controls keep their default
        /// behaviour for these events.
        /// </summary>
        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {

        }

        private void TableView_InitNewRow(object sender, DevExpress.Xpf.Grid.InitNewRowEventArgs e)
        {

        }

        private void TableView_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {
        }
 
        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Enter acts like Tab here. Since this is the preview event, setting Handled stops
                // the focused control from also processing Enter.
                if (e.Key == Key.Enter)
                {
                    var focusedElement = Keyboard.FocusedElement as UIElement;
                    // FocusedElement can be null or a non-UIElement; Enter is then still
                    // swallowed, but focus stays where it is.
                    if (focusedElement != null)
                    {
                        focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                    e.Handled = true;
                }
            }
            catch (System.Exception)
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

        /// <summary>
        /// "+" adds the product picked beside it as a line, as the ticket window's "+" does: the
        /// view model fills the line from the product, then saves it and reloads Listedets.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If DataContext is not a cticketViewModel, vm is null and the next line throws;
                // the catch swallows it, so the click does nothing.
                var vm = DataContext as cticketViewModel;
                // The ticket window's checks (verifaddindoc, addrow0) hold here too.
                if (vm.Isedit == false || vm.Entity.transfere == true || (mydbinit.CurrentUserdroit.notupdatedocregle == true && vm.Entity.acompte > 0 && vm.Entity.totalqte > 0))
                {
                    MessageBox.Show("Ajout non autorisé");
                    return;
                }
                var row = new Detailvente();
                // The new row is filled from the product whose id is held in Myproduitid.
                vm.getproduitbyid(vm.Myproduitid, row);
                // A zero or negative price is refused unless acceptprix0 allows it; for example,
                // prixht 0 with acceptprix0 false shows the error and adds no row.
                if (row.prixht <= 0 && mydbinit.acceptprix0 == false)
                {
                    MessageBox.Show("Erreur ,Prix 0");
                    return;
                }
                vm.addrowdet(row);
            }
            catch (System.Exception)
            {
            }
        }

        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        private void lookclient_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The client lookup gets focus on load, so typing starts there.
                this.lookclient.Focus();
            }
            catch (System.Exception)
            {
            }
        } 

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // LimeGreen marks the save button while it has keyboard focus.
                this.buttonsave.Background = System.Windows.Media.Brushes.LimeGreen;
            
            }
            catch (System.Exception)
            {
            }
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {

                // The hex string is parsed into a SolidColorBrush, putting back the button's blue
                // when focus leaves.
                this.buttonsave.Background = new BrushConverter().ConvertFrom("#2d89ef") as SolidColorBrush;
            
            }
            catch (System.Exception)
            {
            }
        }

        private void buttonnew_MouseMove(object sender, MouseEventArgs e)
        {

        }

        private void buttonnew_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void buttonnew_LostFocus(object sender, RoutedEventArgs e)
        {

        }
    }
}
