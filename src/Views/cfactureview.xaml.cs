/*
 * Edits a single sales invoice, forwarding user actions from the view to its cfactureViewModel.
 * The view model is cached in MyDataContext, which is filled from the DataContext the first time a
 * handler needs it. Changing tabs calls EditOrder with the tab index, Enter moves focus to the
 * next field and F5 saves. The settlement, complement and export-info links open their windows
 * only while Isedit is true, and closing any of them calls myrefresh.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia.ViewModels;
using System.Windows.Input;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Drawing.Imaging;
using Galvalia.Model;
using System.Data.Common;

namespace Galvalia.Views
{
    public partial class cfactureView : UserControl
    {
        /// <summary>
        /// This field is filled lazily because the DataContext may not be a cfactureViewModel when
        /// the constructor runs. Once set, it is not updated if the DataContext changes later.
        /// </summary>
        private cfactureViewModel MyDataContext;

        public cfactureView()
        {
            try
            {
                this.InitializeComponent();

                // The handler is attached in code after InitializeComponent has created
                // tabControl.
                this.tabControl.SelectionChanged += new DevExpress.Xpf.Core.TabControlSelectionChangedEventHandler(this.TabControl_SelectionChanged);
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as cfactureViewModel;
                }
            }
            catch (Exception ex)
            { }
        }
        private void TabControl_SelectionChanged(object? sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // A SelectedIndex of -1 means no tab is selected, so EditOrder is not called.
                if (this.tabControl.SelectedIndex < 0) return;
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as cfactureViewModel;
                }
                if (MyDataContext != null)
                {
                    // The view model receives the zero-based index of the selected tab.
                    MyDataContext.EditOrder(this.tabControl.SelectedIndex);
                }
            }
            catch (Exception ex)
            { }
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
                // Enter moves focus to the next element, as Tab would. Marking the event handled
                // in the preview stage keeps the focused control from also acting on Enter.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(request);
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.F5)
                {
                    // F5 saves through the current DataContext directly, not through the cached
                    // field.
                    if (this.DataContext == null) return;
                    (this.DataContext as cfactureViewModel).Save();
                }
            }
            catch (Exception ex)
            { }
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

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
        }

        private void lookclient_AccessKeyPressed(object sender, System.Windows.Input.AccessKeyPressedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focus starts on the date field when the view loads.
                this.mydate.Focus();
            }catch(Exception ex)
            {
            }
        }

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The save button turns green while it has focus and goes back to the blue #2d89ef
                // when it loses focus.
                this.buttonsave.Background = System.Windows.Media.Brushes.LimeGreen;
            }catch(Exception ex)
            {
            }
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.buttonsave.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#2d89ef");
            }
            catch (Exception ex)
            {
            }
        }

        private void linkreglement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as cfactureViewModel;
                }
                // The settlement window opens only while the view model is in edit mode.
                if (MyDataContext.Isedit == false) return;
                // The window receives the invoice's amount to pay, id, client id, total with tax,
                // tauxrs and the entity itself, along with a leading 0.
                var complementc = new Galvalia.Views.reglementwindow(0, MyDataContext.Entity.netapayer, MyDataContext.Entity.cfactureid,
                   MyDataContext.Entity.clientid, MyDataContext.Entity.totalttc, MyDataContext.Entity.tauxrs, MyDataContext.Entity)
                { };
                // The Closed handler refreshes the invoice so that changes made in the window show
                // up in this view.
                complementc.Closed += Creg_Closed;
                mydbinit.Showwindow(complementc);
            }
            catch (Exception ex)
            {

            }
        }
        private void linkcomplement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as cfactureViewModel;
                }
                if (MyDataContext.Isedit == false) return;
                var complementc = new complementcfacture(MyDataContext, 3, MyDataContext.Entity.cfactureid);
                complementc.Closed += Creg_Closed;
                mydbinit.Showwindow(complementc);
            }
            catch (Exception ex)
            { }
        }

        private void linkinfoexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as cfactureViewModel;
                }
                if (MyDataContext.Isedit == false) return;
                var complementc = new infosexport(MyDataContext.Entity);
                complementc.Closed += Creg_Closed;
                mydbinit.Showwindow(complementc);
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// The settlement, complement and export-info windows all share this handler. Each time one
        /// closes, myrefresh reloads the view model.
        /// </summary>
        private void Creg_Closed(object? sender, EventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as cfactureViewModel;
                }
                if (MyDataContext != null)
                {
                    MyDataContext.myrefresh();
                }
            }
            catch (Exception ex)
            { }
        }

    }
}
