/*
 * Code-behind for the depenseView window. One constructor only loads the markup; the other also
 * takes a depenseViewModel as DataContext. Tab presses are intercepted so focus moves to the next
 * element and the default Tab handling is suppressed. The vmontant field takes focus once loading
 * ends, and a button closes the window. The window also raises its own property change
 * notifications and keeps a lazily created context.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Window = System.Windows.Window;
using Galvalia.Model;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using global::System.Runtime.CompilerServices;
using Galvalia.ViewModels;
using Microsoft.Win32;
using UserControl = System.Windows.Controls.UserControl;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour depenseView.xaml
    /// </summary>
    public partial class depenseView : Window,INotifyPropertyChanged
    {
        private departmentContext _context;
        protected departmentContext mycontext { get => _context ?? (_context = new departmentContext()); set { _context = value; OnPropertyChanged("mycontext"); } }
        public int Mypromoid { get; set; }

        public depenseView()
        {
            try
            {
                InitializeComponent();
                
              
            }
            catch (Exception ex)
            {


            }
           

        }
        /// <summary>
        /// An exception from InitializeComponent also skips the DataContext assignment, since both
        /// sit in the same try block, and the window is still returned.
        /// </summary>
        public depenseView(depenseViewModel ctt )
        {
            try
            {


                InitializeComponent();
             

                DataContext = ctt;

            }
            catch (Exception ex)
            {


            }


        }
      

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills name with the calling member's name, so a property setter can
        /// call OnPropertyChanged() without arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Tab is handled. Focus moves to the next element in tab order, and Handled
                // is set so WPF's own Tab navigation does not move focus a second time.
                if (e.Key == Key.Tab)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);

                    // Gets the element with keyboard focus.
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

                    // Change keyboard focus.
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }

                    e.Handled = true; // Mark event path as handled.
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Same Tab handling as Window_KeyDown, but as a preview handler it runs during the
                // tunnelling phase, before the focused control receives the key.
                if (e.Key == Key.Tab)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);

                    // Gets the element with keyboard focus.
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

                    // Change keyboard focus.
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }

                    e.Handled = true; // Mark event path as handled.
                }

            }
            catch (Exception ex)
            {
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the cursor in vmontant once loading ends, because a Focus call made before the
            // element is loaded does not take effect.
            vmontant.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
