// Stand-in for DevExpress WPF core (not served by any registry here): DXSplashScreen shows the given view in a plain
// borderless window and closes it when asked; no theming or animation.
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    /// <summary>The element a splash screen is shown over.</summary>
    public class SplashScreenOwner
    {
        public SplashScreenOwner(DependencyObject owner) { Owner = owner; }
        public DependencyObject Owner { get; private set; }
    }

    public static class DXSplashScreen
    {
        static Window current;

        public static bool IsActive => current != null;

        public static void Show<T>() where T : new() => Show(typeof(T), WindowStartupLocation.CenterScreen, null);
        public static void Show<T>(WindowStartupLocation startupLocation, SplashScreenOwner owner = null) where T : new() => Show(typeof(T), startupLocation, owner);
        public static void Show(Type splashScreenType) => Show(splashScreenType, WindowStartupLocation.CenterScreen, null);

        public static void Show(Type splashScreenType, WindowStartupLocation startupLocation, SplashScreenOwner owner)
        {
            Close();
            var view = Activator.CreateInstance(splashScreenType);
            var window = view as Window ?? new Window
            {
                Content = view,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                Topmost = true,
            };
            window.WindowStartupLocation = startupLocation;
            var ownerWindow = owner?.Owner != null ? (owner.Owner as Window ?? Window.GetWindow(owner.Owner)) : null;
            if (ownerWindow != null && ownerWindow.IsLoaded && !ReferenceEquals(ownerWindow, window)) window.Owner = ownerWindow;
            current = window;
            window.Show();
        }

        public static void Close()
        {
            var window = current;
            current = null;
            window?.Close();
        }

        /// <summary>Passes progress to a splash view that shows it (a view implementing ISplashScreen).</summary>
        public static void Progress(double value, double maxValue = 100) => (current?.Content as ISplashScreen ?? current as ISplashScreen)?.Progress(value);
    }

    public interface ISplashScreen
    {
        void Progress(double value);
    }
}
