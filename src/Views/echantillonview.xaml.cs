/*
 * Hosts the sample editing view and its small code-behind: any exception from building the XAML is
 * shown in a message box instead of escaping the constructor. Tab is intercepted so focus moves
 * forward through the layout, and a lookup's popup is closed when it processes a new value. A
 * button opens a manufacturer window in its own window. When that window closes, the manufacturer
 * lookup list on the bound view model is reloaded, so entries added there become selectable.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
       public partial class echantillonView : UserControl
       {
              public echantillonView()
              {
                     try
                     {
                            InitializeComponent();
                     }
                     catch (Exception ex)
                     {
                            // A failed InitializeComponent leaves the control partly built but
                            // still constructed; the message box is the only signal.
                            DXMessageBox.Show(ex.Message);
                     }
              }

              private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
              {
              }

              /// <summary>
              /// Closing the popup here returns the lookup to its edit box once it has processed a
              /// value that is not in its list.
              /// </summary>
              private void LookUpEdit_ProcessNewValue(DependencyObject sender, ProcessNewValueEventArgs e)
              {
                     ((LookUpEdit)sender).ClosePopup();
              }

              private void DXTabControl_SelectionChanged_1(object sender, TabControlSelectionChangedEventArgs e)
              {
              }

              private void DXTabControl_SelectionChanged_2(object sender, TabControlSelectionChangedEventArgs e)
              {
              }

              private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
              {
              }

              private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
              {
              }

              private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
              {
                     try
                     {
                            // PreviewKeyDown tunnels, so this runs before the focused control can
                            // use Tab itself. The Key value is Tab with or without Shift, so
                            // Shift+Tab also moves forward.
                            if (e.Key == System.Windows.Input.Key.Tab)
                            {
                                   var requestMoveFocus = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
                                   // A focused element that is not a UIElement gives null here, so
                                   // focus stays put, but the key is still marked handled below.
                                   var elementWithFocus = System.Windows.Input.Keyboard.FocusedElement as System.Windows.UIElement;
                                   if (elementWithFocus != null)
                                   {
                                          elementWithFocus.MoveFocus(requestMoveFocus);
                                   }
                                   // Marking the key handled stops the default Tab processing, so
                                   // focus moves only once per key press.
                                   e.Handled = true;
                            }
                     }
                     catch (Exception ex)
                     {

                     }

              }

              private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
              {

              }
              private void Pp_Closed(object sender, EventArgs e)
              {
                     try
                     {
                            // Without an echantillonViewModel as DataContext there is no list to
                            // refresh, so the handler ends here.
                            echantillonViewModel _current = DataContext as echantillonViewModel;
                            if (_current == null)
                            {
                                   return;
                            }
                            // The whole list is replaced with an untracked query result, so
                            // manufacturers saved in the other window appear without tracking
                            // entities in the view model's context.
                            _current.LookUpfabriquants = _current.mycontext.fabriquants.AsNoTracking().ToList();

                     }
                     catch (Exception ex)
                     {

                     }
              }
              private void btnewfabriquant_Click(object sender, RoutedEventArgs e)
              {
                     try
                     {
                            var c = new System.Windows.Window();
                            c.Content = new fabriquantView();
                            c.Title = "Fabriquants";
                            // Subscribing before the window is shown guarantees the lookup refresh
                            // runs whenever it is closed.
                            c.Closed += Pp_Closed;
                            mydbinit.Showwindow(c);
                     }
                     catch (Exception ex)
                     {

                     }
              }
       }
}
