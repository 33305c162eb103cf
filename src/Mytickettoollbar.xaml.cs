/*
 * A toolbar control whose constructor shows or hides the balance button according to
 * mydbinit.Isbalance and hands its popup to caisseViewModel.DefaultCaisse.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Models;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using Dapper;


namespace Galvalia
{
    public partial class Mytickettoollbar : UserControl
    {

        public Mytickettoollbar()
        {
            try
            {
                InitializeComponent();
                if (mydbinit.Isbalance)
                    btnbalance.Visibility = Visibility.Visible;
                else
                {
                    btnbalance.Visibility = Visibility.Collapsed;
                    // Collapsing the button alone would leave its section's width in place, so the
                    // width is set to zero to remove the space too.
                    sectionbalance.Width = new GridLength(0);
                }
                caisseViewModel.DefaultCaisse.GetPopupRemise(mypopup);


            }
            catch (Exception ex)
            {
                // Any failure here, including in GetPopupRemise, is shown in a message box and the
                // control stays partly set up.
                MessageBox.Show(ex.Message);
            }
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {
            

        }

        private void PART_Toggle_Checked(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
