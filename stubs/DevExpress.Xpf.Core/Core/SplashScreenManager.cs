// Stand-in for DevExpress WPF core (not served by any registry here): SplashScreenManager shows the start-up splash
// (title, subtitle, status, copyright of a DXSplashScreenViewModel) in a plain borderless window, and closes it
// once the application's first other window has loaded; no theming or animation.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;

namespace DevExpress.Xpf.Core
{
    public class SplashScreenManager
    {
        Window window;
        bool closeOnFirstWindow;

        SplashScreenManager(DXSplashScreenViewModel viewModel) { ViewModel = viewModel ?? new DXSplashScreenViewModel(); }

        public DXSplashScreenViewModel ViewModel { get; private set; }
        public bool IsActive => window != null;

        public static SplashScreenManager CreateThemed(DXSplashScreenViewModel viewModel = null) => new SplashScreenManager(viewModel);
        /// <summary>
        /// splashScreenFactory is ignored, and the same plain window is shown. DevExpress builds
        /// the splash from the factory.
        /// </summary>
        public static SplashScreenManager Create(Func<object> splashScreenFactory, DXSplashScreenViewModel viewModel = null) => new SplashScreenManager(viewModel);

        /// <summary>Shows the splash now and closes it when the first other window of the application has loaded.</summary>
        public void ShowOnStartup()
        {
            closeOnFirstWindow = true;
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(OnAnyWindowLoaded));
            Show();
        }

        void OnAnyWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (!closeOnFirstWindow || ReferenceEquals(sender, window)) return;
            closeOnFirstWindow = false;
            Close();
        }

        public void Show(Window owner = null, WindowStartupLocation startupLocation = WindowStartupLocation.CenterScreen)
        {
            if (window != null) return;
            window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                Topmost = true,
                WindowStartupLocation = owner != null ? startupLocation : WindowStartupLocation.CenterScreen,
                DataContext = ViewModel,
                Content = CreateContent(),
            };
            if (owner != null && owner.IsLoaded) window.Owner = owner;
            // The splash is shown on the calling UI thread. DevExpress runs its splash screen on a
            // separate thread.
            window.Show();
        }

        FrameworkElement CreateContent()
        {
            var panel = new StackPanel { Margin = new Thickness(24), MinWidth = 320 };
            if (ViewModel.Logo != null)
            {
                var logo = ViewModel.Logo.IsAbsoluteUri ? ViewModel.Logo : new Uri(new Uri("pack://application:,,,"), ViewModel.Logo);
                try { panel.Children.Add(new Image { Source = new BitmapImage(logo), MaxHeight = 120, Margin = new Thickness(0, 0, 0, 12) }); }
                catch (Exception) { }
            }
            foreach (var path in new[] { nameof(DXSplashScreenViewModel.Title), nameof(DXSplashScreenViewModel.Subtitle), nameof(DXSplashScreenViewModel.Status), nameof(DXSplashScreenViewModel.Copyright) })
            {
                var text = new TextBlock { Margin = new Thickness(0, 2, 0, 2) };
                text.SetBinding(TextBlock.TextProperty, new Binding(path));
                panel.Children.Add(text);
            }
            return panel;
        }

        public void Close()
        {
            var w = window;
            window = null;
            w?.Close();
        }
    }
}
