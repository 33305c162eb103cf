/*
 * Splash window that, once its XAML loads, starts an endless storyboard animating the width of
 * rectangleProgress. It implements IDisposable with only a flag that records the first Dispose
 * call.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Galvalia
{
    /// <summary>
    /// Interaction logic for MySplashScreen.xaml
    /// </summary>

    public partial class MySplashScreen : Window, IDisposable
    {
        
        public MySplashScreen()
        {
            try
            {
                InitializeComponent();
                // repeat animation
                var animation = new DoubleAnimation
                {
                    From = rectangleProgress.Width,
                    To = rectangleProgress.Width + rectangleBackground.Width,
                    Duration = TimeSpan.FromSeconds(3),
                    RepeatBehavior = RepeatBehavior.Forever
                };

                // Each 3-second cycle grows rectangleProgress from its starting width by the width
                // of rectangleBackground, then restarts from the beginning. For example, widths 20
                // and 200 animate from 20 to 220 and back to 20.
                var storyboard = new Storyboard();
                storyboard.Children.Add(animation);
                Storyboard.SetTargetName(animation, rectangleProgress.Name);
                Storyboard.SetTargetProperty(animation, new PropertyPath(WidthProperty));
                // Begin(this) resolves the target name in this window's name scope, which is why
                // the animation is targeted by name.
                storyboard.Begin(this);
            }
            catch (Exception ex)
            {

            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region IDisposable Support
        private bool disposedValue = false; // Pour détecter les appels redondants

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls find the flag already set and do nothing.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        
    }
}
