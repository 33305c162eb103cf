using MimeKit.Cryptography;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LorraFen.Views
{
    /// <summary>
    /// Logique d'interaction pour defaultconfigView.xaml
    /// </summary>
    public partial class defaultconfigView : Window
    {
        public defaultconfigView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // GoBack throws when the journal is empty, so it runs only when a previous page
                // exists. Otherwise the click does nothing.
                if (frame.NavigationService.CanGoBack == true )
                {
                    frame.NavigationService.GoBack();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
              
            
                 // The frame starts on Pageconfig2, which becomes the first journal entry. A
                 // failure here leaves the frame empty. A page in a frame does not inherit the
                 // window's DataContext, so the settings view model is handed to it.
                 frame.Navigate(new Pageconfig2() { DataContext = DataContext });
            }
            catch (Exception ex)
            {

            }
        }
    }
}
