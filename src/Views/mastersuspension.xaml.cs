/*
 * Code-behind for a window that closes on a button click, can be dragged with the left mouse
 * button, and drives a select-all check box for prodprintGrid. Checking it selects every grid row
 * and sets isselected to true on each Model.detcfacture item. Unchecking clears the selection and
 * sets every flag to false. Both paths refresh the grid's view afterwards so the changed flags are
 * shown.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour mastersuspension.xaml
    /// </summary>
    public partial class mastersuspension : Window
    {
        public mastersuspension()
        {
            InitializeComponent();
            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
           
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held down, so both the changed
            // button and its state are checked first.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void CheckBox_Checked_2(object sender, RoutedEventArgs e)
        {
            try
            {
                var dtcontext = this.DataContext;
                this.prodprintGrid.SelectAll(true);
                // The as cast yields null if ItemsSource is not an
                // ObservableCollection<Model.detcfacture>. The loop then throws and the catch
                // below absorbs it, which leaves the rows selected but the flags unchanged.
                foreach (Model.detcfacture pt in prodprintGrid.ItemsSource as ObservableCollection<Model.detcfacture>)
                {
                    if (pt.isselected == false)
                    {
                        pt.isselected = true;
                    }
                }
                this.prodprintGrid.View.Refresh();

            }
            catch (Exception ex)
            {
            }
        }

        private void CheckBox_Unchecked_2(object sender, RoutedEventArgs e)
        {
            try
            {

                this.prodprintGrid.ClearSelections(false);
                foreach (Model.detcfacture pt in prodprintGrid.ItemsSource as ObservableCollection<Model.detcfacture>)
                {
                    pt.isselected = false;
                }

                this.prodprintGrid.View.Refresh();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
