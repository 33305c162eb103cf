// Stand-in for the "Pretty" message box library (not served by any registry here): PrettyMessageBox shows
// a plain WPF MessageBox with the title, the message (and the exception's details when one is given).
using System;
using System.Windows;

namespace Pretty
{
    /// <summary>
    /// Maps the image, button and result options onto a standard WPF MessageBox. The exception
    /// overload adds the exception's text after a blank line and always uses the error image with
    /// an OK button.
    /// </summary>
    public enum ImageOptions { None, Information, Question, Warning, Exclamation, Error }

    public enum ButtonOptions { OK, OKCancel, YesNo, YesNoCancel }

    public enum MessageBoxResults { None, OK, Cancel, Yes, No }

    public static class PrettyMessageBox
    {
        public static MessageBoxResults Show(string title, string message)
            => Show(title, message, ImageOptions.Information, ButtonOptions.OK);

        public static MessageBoxResults Show(string title, string message, Exception exception)
            => Show(title, exception == null ? message : message + Environment.NewLine + Environment.NewLine + exception, ImageOptions.Error, ButtonOptions.OK);

        public static MessageBoxResults Show(string title, string message, ImageOptions image, ButtonOptions buttons)
        {
            var result = MessageBox.Show(message, title, ToButton(buttons), ToImage(image));
            switch (result)
            {
                case MessageBoxResult.OK: return MessageBoxResults.OK;
                case MessageBoxResult.Cancel: return MessageBoxResults.Cancel;
                case MessageBoxResult.Yes: return MessageBoxResults.Yes;
                case MessageBoxResult.No: return MessageBoxResults.No;
                default: return MessageBoxResults.None;
            }
        }

        private static MessageBoxButton ToButton(ButtonOptions buttons)
        {
            switch (buttons)
            {
                case ButtonOptions.OKCancel: return MessageBoxButton.OKCancel;
                case ButtonOptions.YesNo: return MessageBoxButton.YesNo;
                case ButtonOptions.YesNoCancel: return MessageBoxButton.YesNoCancel;
                default: return MessageBoxButton.OK;
            }
        }

        private static MessageBoxImage ToImage(ImageOptions image)
        {
            switch (image)
            {
                case ImageOptions.Information: return MessageBoxImage.Information;
                case ImageOptions.Question: return MessageBoxImage.Question;
                case ImageOptions.Warning: return MessageBoxImage.Warning;
                case ImageOptions.Exclamation: return MessageBoxImage.Exclamation;
                case ImageOptions.Error: return MessageBoxImage.Error;
                default: return MessageBoxImage.None;
            }
        }
    }
}
