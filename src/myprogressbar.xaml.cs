/*
 * Movable progress window driven by repeated SetValue calls. The first call fixes the bar's
 * Minimum, and each call then moves the bar through the dispatcher at Background priority.
 * TaskItemMax sets the Maximum, and ProgressInfo is a plain stored string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Galvalia
{
    /// <summary>
    /// Interaction logic for MyProgressbar.xaml
    /// </summary>
    public partial class MyProgressbar : Window
    {
        private bool isfirst = true;
        #region Instance Members (Public)
        public MyProgressbar()
        {
            try
            {
                InitializeComponent();
                
            }
            catch (Exception ex)
            {

            }
        }
        public string ProgressInfo { get; set; }
        public double TaskItemMax
        {
            set
            {
                try
                {
                    this.prgTask.Maximum = value;
                }
                catch (Exception)
                {
                }
            }
        }
        public void SetValue(Double value)
        {
            try
            {
                // Only the first call sets Minimum; for example, a first SetValue(5) makes 5 the
                // empty point. The flag is cleared afterwards, so later calls only move the bar.
                if (isfirst)
                {
                    this.prgTask.Minimum = value;
                    
                }
                isfirst = false;
                UpdateProgressBarDelegate updatePbDelegate = new UpdateProgressBarDelegate(prgTask.SetValue);
                this.prgTask.Value += value;
                // Invoke waits until the delegate has run, and the delegate sets Value to the
                // argument itself, so the bar ends at value.
                this.Dispatcher.Invoke(updatePbDelegate, DispatcherPriority.Background,new object[] { ProgressBar.ValueProperty, value });
            }
            catch (Exception ex)
            {
            }
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }
        #endregion // Instance Members (Public)

        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);



    }
}
