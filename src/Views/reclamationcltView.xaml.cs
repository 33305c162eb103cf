/*
 * A window that edits one complaint record through the reclamationcltViewModel passed to its
 * constructor and set as its DataContext. The code-behind itself handles focus on load, Tab
 * navigation and closing. It also raises PropertyChanged for its own members and creates a
 * departmentContext the first time mycontext is read.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Syncfusion.Windows.Tools.Controls;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Model;
using DevExpress.Xpf.Core;
using Syncfusion.PivotAnalysis.Base;
using Microsoft.Win32;
using System.Windows.Shell;
using System.Net.Mail;
using System.Net.Http;
using System.Net.NetworkInformation;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for reclamationcltView.xaml
    /// </summary>
    public partial class reclamationcltView : Window, INotifyPropertyChanged
    {
        departmentContext _context;
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; OnPropertyChanged("mycontext"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public int Mypromoid { get; set; }

        /// <summary>
        /// If InitializeComponent or the assignment throws, the exception is swallowed and the
        /// window opens without its view model.
        /// </summary>
        public reclamationcltView(Galvalia.ViewModels.reclamationcltViewModel ctt)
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
        /// <summary>
        /// With no argument, CallerMemberName supplies the calling member's name; the mycontext
        /// setter passes its name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Controlevent
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Tab asks the focused element to move focus to the next element in tab order. Marking the
        /// key handled stops later handlers from processing the same keystroke.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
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

                    // Mark keystroke as handled
                    e.Handled = true;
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
        #endregion

        /// <summary>
        /// Same Tab handling as Window_KeyDown. As a preview handler it runs while the event
        /// tunnels down, before child controls see the key.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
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

                    // Mark keystroke as handled
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Puts focus on lookcommande once loaded, so typing can start there.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.lookcommande.Focus();
        }

        /// <summary>
        /// Closes the window; no saving is done in this handler.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
