// Stand-in for DevExpress WPF (not served by any registry here): DXMessageBox shows a real WPF MessageBox and returns its result.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// Routes every Show overload to System.Windows.MessageBox and turns a null text or caption
    /// into an empty string. The owner overloads fall back to the ownerless call when the owner is
    /// null, and a FrameworkElement owner is replaced by its window. A MessageBoxType picks the
    /// buttons and icon: Confirmation gives OK and Cancel with a question icon, and Information, or
    /// any unlisted value, gives OK with an information icon.
    /// </summary>
    public class DXMessageBox : System.Windows.Controls.Control
    {
        /// <summary>Kinds of box the program asks for by name.</summary>
        public enum MessageBoxType { Information, Warning, Error, Confirmation, ConfirmationWithYesNo }

        public static MessageBoxResult Show(string messageBoxText)
            => MessageBox.Show(messageBoxText ?? string.Empty);

        public static MessageBoxResult Show(string messageBoxText, string caption)
            => MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
            => MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, button);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
            => MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, button, icon);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
            => MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, button, icon, defaultResult);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
            => MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, button, icon, defaultResult, options);

        public static MessageBoxResult Show(Window owner, string messageBoxText)
            => owner != null ? MessageBox.Show(owner, messageBoxText ?? string.Empty) : Show(messageBoxText);

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
            => owner != null ? MessageBox.Show(owner, messageBoxText ?? string.Empty, caption ?? string.Empty) : Show(messageBoxText, caption);

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button)
            => owner != null ? MessageBox.Show(owner, messageBoxText ?? string.Empty, caption ?? string.Empty, button) : Show(messageBoxText, caption, button);

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
            => owner != null ? MessageBox.Show(owner, messageBoxText ?? string.Empty, caption ?? string.Empty, button, icon) : Show(messageBoxText, caption, button, icon);

        public static MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
            => Show(owner != null ? Window.GetWindow(owner) : null, messageBoxText, caption, button, icon);

        /// <summary>Caption first, then the question, with the buttons named (buttons:).</summary>
        public static MessageBoxResult Show(string caption, string messageBoxText, MessageBoxButton? buttons)
            => MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, buttons ?? MessageBoxButton.OK);

        /// <summary>Caption first, then the text, with the buttons and image named (buttonType:, image:).</summary>
        public static MessageBoxResult Show(string caption, string messageBoxText, MessageBoxButton? buttonType, MessageBoxImage? image)
            => MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, buttonType ?? MessageBoxButton.OK, image ?? MessageBoxImage.None);

        public static MessageBoxResult Show(string messageBoxText, MessageBoxType type)
            => Show(messageBoxText, string.Empty, type);

        public static MessageBoxResult Show(string caption, string messageBoxText, MessageBoxType type)
        {
            switch (type)
            {
                case MessageBoxType.Error: return MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                case MessageBoxType.Warning: return MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
                case MessageBoxType.Confirmation: return MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, MessageBoxButton.OKCancel, MessageBoxImage.Question);
                case MessageBoxType.ConfirmationWithYesNo: return MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);
                default: return MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
