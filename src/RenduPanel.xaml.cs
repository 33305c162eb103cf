/*
 * A window that shows the amount received and the change, formatted to three decimals. It closes
 * on the OK button or as soon as the mouse enters it. On load, it takes its label text from
 * Viewarabe when mydbinit.langueid is 1.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;


namespace Galvalia
{
    /// <summary>
    /// Interaction logic for RenduPanel.xaml
    /// </summary>
    public partial class RenduPanel : Window
    {

        static DXMessageBox _messageBox;
        static MessageBoxResult _result = MessageBoxResult.No;

        public RenduPanel(decimal rendu, decimal recu)
        {
            
            try
            {
                InitializeComponent();
                MessageTitle.Text = recu.ToString("0.000");
                // The change is negated before display, for example a rendu of -2.5 shows as
                // 2.500; the "0.000" format uses the current culture's separator.
                txtMsg.Text = (-rendu).ToString("0.000");
                btnOk.Focus();
            }
            catch(Exception ex)
            {

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            
            this.Close();
        }

        private void ThemedWindow_TouchEnter(object sender, TouchEventArgs e)
        {
           
        }

        private void ThemedWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the window with the mouse closes it, so the window stays open only until
            // the pointer moves over it.
            this.Close();
        }

        private void myrendu_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // For any other langueid, the labels keep the text defined in XAML.
                if (mydbinit.langueid == 1)
                {
                    lbmontantrecu.Label = Viewarabe.montantrecu;
                    lbmontantrendu.Label = Viewarabe.montantrendu;
                }


            }
            catch(Exception ex)
            {

            }
        }
    }
}
