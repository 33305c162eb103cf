/*
 * Dialog window that hosts the creglement search. The constructor loads the markup and passes its
 * five arguments straight to a new creglementsearchViewModel set as DataContext, so filtering and
 * loading of rows happen during construction, before the window is shown.
 */
using DevExpress.Xpf.Core;
using System.Data.Common;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using static Galvalia.Views.creglementsearchViewModel;
using Window = System.Windows.Window;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour creglementsearch.xaml
    /// </summary>
    public partial class creglementsearch : Window
    {
        public creglementsearch(int modeid,long bordid, int agenceid, int statusid,bool ispointage)
        {
            InitializeComponent();
            DataContext = new creglementsearchViewModel(modeid,bordid,agenceid, statusid, ispointage);






        }

        /// <summary>
        /// Closes the dialog without saving anything here, since the writes happen only in the view
        /// model's Myvalide command.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
