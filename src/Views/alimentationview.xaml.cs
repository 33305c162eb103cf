/*
 * Window for entering an amount, whose bindings come from the alimentationViewModel passed to its
 * constructor. A departmentContext is created lazily the first time mycontext is read, and
 * PropertyChanged is raised when it is replaced. Both the window and the preview key handlers turn
 * Tab into an explicit move to the next focusable element. Loading puts focus on vmontant, and one
 * button closes the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.Model;


using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour alimentationview.xaml
    /// </summary>
    public partial class alimentationView : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        // a datacontext variable 
        protected departmentContext mycontext
        {
            // The first read creates a departmentContext and caches it in _context, and every
            // later read returns that same instance until the setter replaces it.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;

                OnPropertyChanged("mycontext");
            }
        }

        //an integer to transfer promotion ID to form
        public int Mypromoid { get; set; }
        private departmentContext _context;




        //form constructor
        public alimentationView(alimentationViewModel ctt)
        {
            try { InitializeComponent();

                // XAML bindings resolve against the view model given by the caller.
                DataContext = ctt;

            }
            catch (Exception ex) { }
        }



        //to refresh controls
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // With no subscribers the event is null, so the check keeps the raise from throwing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
          try { }
            catch (Exception ex) { }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try           
            {
                // The focus move is requested in Next direction, which is the next element in tab
                // order from the focused one.
                if (e.Key == Key.Tab)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = (Keyboard.FocusedElement as UIElement);
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    // The key is consumed even when nothing is focused, so the default Tab
                    // navigation never runs after this handler and focus moves at most once.
                    e.Handled = true;
                }
            }            
            catch (Exception ex)
            {}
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

        /// <summary>
        /// Same Tab handling as Window_KeyDown, but on the tunnelling preview event, so it runs
        /// before the focused child control receives the key.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = (Keyboard.FocusedElement as UIElement);
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex) { }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Typing can begin in the amount field at once, without a click.
            vmontant.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


    }

}
