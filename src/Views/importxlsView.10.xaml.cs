using System.Windows;

namespace Galvalia.Views
{
    public partial class importxlsView : Window
    {
    }
}
