/*
 * Code-behind for a user control that, once loaded, shows txtcoutht only to users whose
 * userdroitid is 1 or who pass the "showinfoachat" right check, and collapses it otherwise.
 * Exceptions from InitializeComponent are caught and dropped.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for nomenclatureView.xaml
    /// </summary>
    public partial class nomenclatureView : UserControl
    {
        public nomenclatureView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                bool verif = (mydbinit.CurrentUser.userdroitid == 1 || mydbinit.verifdroitbyname("showinfoachat")) ? true : false;
                txtcoutht.Visibility = verif ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {

            }
        }

        private void btupdateprix_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
