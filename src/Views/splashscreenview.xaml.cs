using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for SplashScreenView.xaml
    /// </summary>
    public partial class SplashScreenView : UserControl
    {
        /// <summary>
        /// All content comes from the XAML; no data context is set.
        /// </summary>
        public SplashScreenView()
        {
            InitializeComponent();
        }
      
    }
}
