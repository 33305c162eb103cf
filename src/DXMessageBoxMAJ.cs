using System.Windows;
using DevExpress.Xpf.Core;

namespace Galvalia
{
    /// <summary>
    /// Message box of the update (mise à jour) screens: shows the text under the caption
    /// "Mise à jour" and returns the button the user chose.
    /// </summary>
    public static class DXMessageBoxMAJ
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return DXMessageBox.Show(messageBoxText, "Mise à jour");
        }

        public static MessageBoxResult Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon)
        {
            return DXMessageBox.Show(messageBoxText, "Mise à jour", button, icon);
        }
    }
}
