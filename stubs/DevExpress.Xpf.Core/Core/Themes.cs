// Stand-in for DevExpress WPF core (not served by any registry here): theme settings are kept but nothing is themed.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public static class CompatibilitySettings
    {
        public static bool AllowThemePreload { get; set; }
    }

    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; }
    }

    public static class ThemeManager
    {

        /// <summary>Themes are not drawn here: preloading has nothing to load.</summary>
        public static void PreloadThemeResource(string themeName, bool runTypeInitializers = true) { }
    }

    /// <summary>A window (the themed window of the library, here a plain WPF window).</summary>
    public class ThemedWindow : Window
    {
        public static readonly DependencyProperty ShowIconProperty = DependencyProperty.Register(nameof(ShowIcon), typeof(bool), typeof(ThemedWindow), new FrameworkPropertyMetadata(true));
        public bool ShowIcon { get => (bool)GetValue(ShowIconProperty); set => SetValue(ShowIconProperty, value); }
    }
}
