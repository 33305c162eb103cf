using System.ComponentModel;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour dispatchingView.xaml
    /// </summary>
    public partial class dispatchingView : UserControl, INotifyPropertyChanged
    {
    }
}
