// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// the few places where the MVVM core touches WPF (design mode, CommandManager requery, the
// default message box service), kept together in one file.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace DevExpress.Mvvm {
    internal static class WpfBridge {
        public static bool IsInDesignMode() {
            return (bool)DependencyPropertyDescriptor
                .FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement))
                .Metadata.DefaultValue;
        }
        public static void AddRequerySuggested(EventHandler handler) {
            CommandManager.RequerySuggested += handler;
        }
        public static void RemoveRequerySuggested(EventHandler handler) {
            CommandManager.RequerySuggested -= handler;
        }
        public static void InvalidateRequerySuggested() {
            CommandManager.InvalidateRequerySuggested();
        }
        public static IMessageBoxService CreateMessageBoxService() {
            return new DevExpress.Mvvm.UI.MessageBoxService();
        }
    }
}
