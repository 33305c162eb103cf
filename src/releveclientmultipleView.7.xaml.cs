using System.ComponentModel;
using System.Windows.Controls;

namespace Galvalia
{
    public partial class releveclientmultipleView : UserControl, INotifyPropertyChanged
    {
    }
}
