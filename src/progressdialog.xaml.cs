/*
 * Progress window that scales raw counts onto a fixed 0–100 bar. SetProgressProprity must be
 * called first: it stores the total in MyMax and turns the starting count into a percentage
 * Minimum. UpdateProgress then converts each count to a percentage and shows the count/total text
 * unless the splash flag is set. It moves the bar through the dispatcher and closes the window
 * when the bar reaches exactly 100. Errors in either step are shown in a DevExpress message box.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Xpf.Core;

namespace Galvalia
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        #region Instance Members (Public)

        

        private static BackgroundWorker bw = null;
        private static string progressHeaderText = "Pending ...";
        private static string progressMessageText = "Starting ...";
        private static int progressPercentage = 0;
        public Double MyMax;
        private Boolean _issplash = false;

        public ProgressDialog()
        {
            InitializeComponent();
        }
        public void SetProgressProprity(Double Min,Double Max,Boolean issplash=false )
        {
            try
            {
                _issplash = issplash;
                MyMax = Max;
                prgTask.Maximum = 100;
                // For example, Min 1 and Max 3 give a Minimum of 33.333. A Max of zero yields a
                // non-finite double, not a divide exception.
                Double newMin = (Min * 100) / Max;
                prgTask.Minimum = Math.Round(newMin, 3);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public void UpdateProgress(Double value)
        {

            try
            {
                Double newvalue = (value * 100) / MyMax;
                newvalue = Math.Round(newvalue, 3);
                if (_issplash == false) 
                {
                    this.pbMessage.Text = "En cours..." + value.ToString() + "/" + MyMax.ToString() ;
                }


                // Percentages outside the bar's range are ignored; for example, a count above
                // MyMax leaves the bar unchanged.
                if (newvalue >= prgTask.Minimum && newvalue <= prgTask.Maximum)
                {
                    UpdateProgressBarDelegate updatePbDelegate = new UpdateProgressBarDelegate(prgTask.SetValue);

                    prgTask.Value = newvalue;
                    this.Dispatcher.Invoke(updatePbDelegate, DispatcherPriority.Background, new object[] { ProgressBar.ValueProperty, newvalue });
                }
                // Closing needs the rounded percentage to be exactly 100, for example value 200
                // with MyMax 200.
                if (prgTask.Value == 100)
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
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
