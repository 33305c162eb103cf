/*
 * Lets the user search articles in a grid: the grid gets a custom search helper, the search box
 * takes focus, a clear button empties it, cancel returns to the shared cash screen, and up and
 * down buttons scroll the grid by the configured ScrollSpeed. The constructor reports its errors
 * in a message box; each handler ignores its own.
 */
using DevExpress.Mvvm.UI.Interactivity;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for SearshListArticleView.xaml
    /// </summary>
    public partial class SearshListArticleView : UserControl
    {
        public SearshListArticleView()
        {
            try
            {
                InitializeComponent();
                // The grid's search helper is replaced by SearchHelperExt before the user can
                // type.
                this.sfgrid.SearchHelper = new SearchHelperExt(this.sfgrid);
                this.PART_TextBox.Focus();
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void PART_Clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focus goes back to the box so the next search can be typed at once.
                PART_TextBox.Clear();
                PART_TextBox.Focus();
            }
            catch (Exception)
            {



            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancel hands control back to the cash screen through the shared DefaultCaisse
                // view model.
                caisseViewModel.DefaultCaisse.ShowCaisse();
            }
            catch (Exception)
            {
            }
        }

        private void buttonUP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    int speed = mydbinit.ScrollSpeed;
                    
                    // Scrolling up runs only while the offset is above zero, and the subtraction
                    // is not clamped here: offset 30 with speed 50 asks for -20.
                    if (this.sfgrid.GetVisualContainer().VerticalOffset > 0)
                    {
                        double newvalue = this.sfgrid.GetVisualContainer().VerticalOffset;
                        this.sfgrid.GetVisualContainer().SetVerticalOffset(newvalue - speed);
                    }
                    
                }
                catch (Exception)
                {
                    double test = this.sfgrid.GetVisualContainer().VerticalOffset;
                }
               
            }
            catch (Exception)
            {
            }
        }

        private void buttondown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int speed = mydbinit.ScrollSpeed;
                // Scrolling down adds ScrollSpeed with no upper bound checked here.
                double newvalue = this.sfgrid.GetVisualContainer().VerticalOffset;
                this.sfgrid.GetVisualContainer().SetVerticalOffset(newvalue + speed);
                
                
            }
            catch (Exception)
            {
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
