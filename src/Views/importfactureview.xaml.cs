/*
 * Code-behind for a WPF user control whose constructor loads its XAML content and shows any load
 * error in a message box instead of throwing it to the caller.
 */
using System;
using System.ServiceProcess;
using System.Net.Mail;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.EntityFrameworkCore;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Windows.Interactivity;


namespace Galvalia.Views
{
    public partial class importfactureView : System.Windows.Controls.UserControl
    {
        public importfactureView()
        {
            try {
                this.InitializeComponent();
              
            } catch (Exception exp) {
                // The full name is needed because System.Windows.Forms also defines MessageBox.
                // The constructor then returns normally, so the control exists even if its markup
                // only partly loaded.
                System.Windows.MessageBox.Show(exp.Message);
            }
        }
    
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
    
}
