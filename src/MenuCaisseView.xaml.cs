/*
 * WPF view with a collapsible hamburger menu: the toggle widens it to 200 when checked and narrows
 * it to 50 when unchecked, and menu picks pass their Tag to menuViewModel.DefaultSubMenu for
 * display or navigation.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows;
using DevExpress.Xpf.Core;
using System.Windows.Controls.Primitives;

namespace Galvalia
{
    /// <summary>
    /// Interaction logic for MenuCaisseView.xaml
    /// </summary>
    public partial class MenuCaisseView : UserControl
    {
        DateTime datetime = new DateTime();
        RotateTransform MinHandTr = new RotateTransform();
        RotateTransform HourHandTr = new RotateTransform();
        RotateTransform SecHandTr = new RotateTransform();
        DispatcherTimer dT = new DispatcherTimer();
        internal DispatcherTimer timer = new DispatcherTimer();

        public MenuCaisseView()
        {
            try
            {

                // The view model is assigned before the XAML loads; an exception from either step
                // is shown in a message box instead of propagating.
                DataContext = new ViewModels.menuViewModel();
                InitializeComponent();
                // Sets the collapsed width directly, because setting IsChecked to a value it
                // already holds may not raise Unchecked.
                HamburgerMenubutton.IsChecked = false;
                HamburgerMenu.Width = 50;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {



        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                HamburgerMenu.Width = 200;


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {

                HamburgerMenu.Width = 50;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender that is not a ListBoxItem gives null, so reading IsSelected throws and
                // the catch shows the message.
                var item = sender as ListBoxItem;
                if (item.IsSelected)
                {
                    menuViewModel.DefaultSubMenu.ShowItem(item.Tag);
                }
                // Clearing the selection lets the same item raise Selected again on a later click;
                // unchecking the toggle collapses the menu through ToggleButton_Unchecked.
                item.IsSelected = false;
                HamburgerMenubutton.IsChecked = false;
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                // The Tag is converted to a string as the navigation target; any exception here is
                // caught without a message.
                menuViewModel.DefaultSubMenu.MyNavigateTo(item.Tag.ToString());
            }
            catch (Exception ex)
            {


            }
        }
    }
}
