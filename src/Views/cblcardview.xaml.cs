/*
 * Code-behind for a card-style editing window whose DataContext is expected to be a
 * cblcardViewModel. Keyboard shortcuts route to the view model: F5 saves, F2 creates a document,
 * and F3 and F4 print under two different names, while Tab is turned into forward focus movement.
 * A mouse press on a card row hands the hit-test result to the view model's Addrow, and a button
 * opens a quick client window as a modal dialog. The handlers wrap their work in try blocks with
 * empty catches, so a failure leaves the window as it was and shows no message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.ViewModels;
using System.Windows.Media;
using DevExpress.Xpf.Grid.LookUp;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cblcardview.xaml
    /// </summary>    
    public partial class cblcardView : Window
    {
        public cblcardView()
        {
            InitializeComponent();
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

        /// <summary>
        /// Tab is consumed here after focus moves to the next element, so the default Tab
        /// navigation does not move it a second time; modifiers are not checked, so Shift+Tab also
        /// moves forward.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Tab)
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.Next);

                    var focusedElement = Keyboard.FocusedElement as UIElement;

                    
                        if (focusedElement != null)
                        {
                            focusedElement.MoveFocus(tRequest);
                        }
                     

                    e.Handled = true;
                }

                if (e.Key == System.Windows.Input.Key.F5)
                {
                    // A null DataContext returns before the call; each shortcut branch repeats
                    // this check on its own.
                    if (DataContext == null) return;
                    (this.DataContext as cblcardViewModel).Save();
                }

                if (e.Key == System.Windows.Input.Key.F2)
                {
                    if (DataContext == null) return;
                    (this.DataContext as cblcardViewModel).CreateDocument("cbl");
                }

                if (e.Key == System.Windows.Input.Key.F3)
                {
                    // F3 and F4 call the same MyPrint method and differ only in the name passed,
                    // "etat_bl" versus "etat_ticket".
                    if (DataContext == null) return;
                    (this.DataContext as cblcardViewModel).MyPrint("etat_bl");
                }

                if (e.Key == System.Windows.Input.Key.F4)
                {
                    if (DataContext == null) return;
                    (this.DataContext as cblcardViewModel).MyPrint("etat_ticket");
                }
            }
            catch(Exception) { }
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
                // Puts keyboard focus on the client lookup when the window loads, so typing starts
                // there.
                lookclient.Focus();
            }
            catch(Exception) { }
        }

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            // Highlights the save button while it has focus; on losing focus it takes the new
            // button's current background rather than a stored original.
            buttonsave.Background = Brushes.LimeGreen;
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            buttonsave.Background = buttonnew.Background;
        }

        private void sfMultiColumn_PopupOpening(object sender, Syncfusion.UI.Xaml.Grid.PopupOpeningEventArgs e)
        {

        }

        private void sfMultiColumn_PopupOpened(object sender, Syncfusion.UI.Xaml.Grid.PopupOpenedEventArgs e)
        {

        }

        private void mycbl_Closed(object sender, EventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonnew_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void buttonnew_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void buttonnew_LostMouseCapture(object sender, MouseEventArgs e)
        {
            
        }

        private void buttonnew_GotMouseCapture(object sender, MouseEventArgs e)
        {
         
        }

        private void buttonnew_MouseDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void buttonnew_MouseMove(object sender, MouseEventArgs e)
        {
            // Every mouse move over the new button copies the print button's background onto it.
            buttonnew.Background = buttonprint.Background;
        }

        private void gc_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Hit-tests the element under the pointer in the card view; only presses that land
                // inside a row reach Addrow, and the view model receives the whole hit info.
                DevExpress.Xpf.Grid.CardViewHitInfo mr = mycardview.CalcHitInfo(e.OriginalSource as DependencyObject);

                if (mr.InRow == true)
                {
                    var openingViewModel = DataContext as cblcardViewModel;
                    if (openingViewModel == null) return;
                    openingViewModel.Addrow(mr);
                }
            }
            catch (Exception) { }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The client view model gets a shared unit-of-work policy with no factory and no
                // primary key, and its document name appends today's long date string, so windows
                // opened on the same day get the same name.
                DevExpress.Mvvm.ViewModel.ViewModelInitInfo modelInitInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
                {
                    UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseSharedUnitOfWork,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };
                string docmentname = "clientrapideViewNew" + DateTime.Now.ToLongDateString();
                clientViewModel ViewModel = clientViewModel.Create(null, modelInitInfo, docmentname);
                // ParentViewModel is set to this window, not to its view model; ShowDialog blocks
                // until the client window closes.
                ViewModel.ParentViewModel = this;
                clientrapideView mydepartment = new clientrapideView();
                mydepartment.DataContext = ViewModel;
                mydepartment.ShowDialog();
            }
            catch (Exception) { }
        }

    }
}
