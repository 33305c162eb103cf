/*
 * Window whose DevExpress navigation frame shows a loading splash screen, centred on this window,
 * while a page is being navigated to. The splash screen is opened when navigation starts and
 * closed once it completes.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.WindowsUI.Navigation;
using System.Windows;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour Windowfbl.xaml
    /// </summary>
    public partial class Windowfbl : Window
    {

        public Windowfbl()
        {
            InitializeComponent();
           
        }
        private void dxNavigationFrame_Navigating(object sender, NavigatingEventArgs e)
        {
            // Navigated closes the splash screen that this handler opens.
            DXSplashScreen.Show<SplashloadingView>(WindowStartupLocation.CenterOwner, new SplashScreenOwner(this));
        }

        private void dxNavigationFrame_Navigated(object sender, NavigationEventArgs e)
        {
            DXSplashScreen.Close();
        }



    }
}
