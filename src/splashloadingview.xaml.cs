using System.Windows.Controls;

namespace Galvalia
{
    /// <summary>
    /// Interaction logic for SplashloadingView.xaml
    /// </summary>
    public partial class SplashloadingView : UserControl
    {
        /// <summary>
        /// This view only loads its XAML. Its content is an empty Grid.
        /// </summary>
        public SplashloadingView()
        {
            InitializeComponent();
        }
    }
}
