/*
 * Code-behind for a WPF user control that hides purchase cost fields from users without the right
 * to see them, closes its host window on request, and sends each of six print buttons to the view
 * model's MyPrint with its own fixed string code. The print handlers find the view model through
 * DataContext each time they run, so they do nothing until a fichesuiveuseViewModel is attached.
 * Every handler catches and discards any exception, so a failure leaves the screen unchanged and
 * shows no message.
 */
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fichesuiveuseView.xaml
    /// </summary>
    public partial class fichesuiveuseView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Construction never throws: an exception from InitializeComponent is caught and
        /// discarded, which can leave the control only partly built.
        /// </summary>
        public fichesuiveuseView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            { }

        }
        /// <summary>
        /// Closes the window only when this control is the window's direct content; if it sits
        /// inside another panel, Parent is not a Window and the click does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The type test and the null check that follows both guard the same case, so the
                // cast can never yield null when Close is reached.
                if (this.Parent is System.Windows.Window)
                {
                    System.Windows.Window thiswindow = this.Parent as System.Windows.Window;
                    if (thiswindow != null)
                        thiswindow.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Runs on each Loaded event, so the field visibility is worked out again whenever the
        /// control is loaded into the visual tree.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                

                // The cost fields are shown when the user's right id is 1 or the user holds the
                // named right "showinfoachat"; any other user sees neither.
                if (mydbinit.CurrentUser.userdroitid == 1 || mydbinit.verifdroitbyname("showinfoachat"))
                {
                    txtcoutht.Visibility = System.Windows.Visibility.Visible;
                    // In this branch the rights test is already true, so only mydbinit.Showcoutttc
                    // decides: with it false, the HT cost is visible and the TTC cost is hidden.
                    txtcoutttc.Visibility = mydbinit.Showcoutttc && (mydbinit.CurrentUser.userdroitid == 1 || mydbinit.verifdroitbyname("showinfoachat")) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the space the fields take in the layout,
                    // so the surrounding controls do not move.
                    txtcoutht.Visibility = System.Windows.Visibility.Hidden;
                    txtcoutttc.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {

            }


        }
        /// <summary>
        /// Each print button follows the same steps and differs only in the code it passes. If
        /// DataContext is not a fichesuiveuseViewModel, the cast gives null and nothing prints.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                fichesuiveuseViewModel vm = base.DataContext as fichesuiveuseViewModel;
                if (vm != null)
                {
                    // Button 1 passes "1".
                    vm.MyPrint("1");
                }

            }
            catch (Exception ex)
            {
            }
        }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                fichesuiveuseViewModel vm = base.DataContext as fichesuiveuseViewModel;
                if (vm != null)
                {
                    // Button 2 passes "77".
                    vm.MyPrint("77");
                }

            }
            catch (Exception ex)
            {
            }
        }
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                fichesuiveuseViewModel vm = base.DataContext as fichesuiveuseViewModel;
                if (vm != null)
                {
                    // Button 3 passes "6".
                    vm.MyPrint("6");
                }

            }
            catch (Exception ex)
            {
            }
        }
        private void btprint4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                fichesuiveuseViewModel vm = base.DataContext as fichesuiveuseViewModel;
                if (vm != null)
                {
                    // Button 4 passes "5".
                    vm.MyPrint("5");
                }

            }
            catch (Exception ex)
            {
            }
        }
        private void btprint5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                fichesuiveuseViewModel vm = base.DataContext as fichesuiveuseViewModel;
                if (vm != null)
                {
                    // Button 5 passes "3".
                    vm.MyPrint("3");
                }

            }
            catch (Exception ex)
            {
            }
        }
        private void btprint6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                fichesuiveuseViewModel vm = base.DataContext as fichesuiveuseViewModel;
                if (vm != null)
                {
                    // Button 6 passes "4".
                    vm.MyPrint("4");
                }

            }
            catch (Exception ex)
            {
            }
        }
    }
}
