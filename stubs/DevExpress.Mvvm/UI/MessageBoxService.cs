// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// the IMessageBoxService the view models get when no view declares one: a WPF MessageBox.
using System.Linq;
using System.Windows;

namespace DevExpress.Mvvm.UI {
    internal sealed class MessageBoxService : IMessageBoxService {
        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult) {
            Window owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            MessageBoxResult result = owner != null
                ? MessageBox.Show(owner, messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon, (MessageBoxResult)defaultResult)
                : MessageBox.Show(messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon, (MessageBoxResult)defaultResult);
            return (MessageResult)result;
        }
    }
}
