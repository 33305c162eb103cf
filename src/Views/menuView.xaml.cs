/*
 * A menu control that takes a new menuViewModel as its DataContext before building its XAML. On
 * load, when mydbinit.langueid is 1, each menu item header is replaced by its string from
 * Galvalia.Viewarabe. The cloture item is then enabled or disabled from the sales validation mode.
 * Errors during loading are swallowed, so a failure leaves whatever headers and state were already
 * set.
 */
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for menuView.xaml
    /// </summary>
    public partial class menuView : UserControl
    {
        public menuView()
        {
            try
            {
                this.DataContext = new menuViewModel();
                InitializeComponent();
               
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                // Only langueid 1 switches the headers; any other value keeps the headers defined
                // in the XAML.
                if (mydbinit.langueid == 1)
                {
                    Myvente.Header = Galvalia.Viewarabe.Caisse;
                    mystock.Header = Galvalia.Viewarabe.Stock;
                    Myclient.Header = Galvalia.Viewarabe.Client;
                    myarticle.Header = Galvalia.Viewarabe.Article;
                    myfournisseur.Header = Galvalia.Viewarabe.Fournisseur;
                    myjournalprod.Header = Galvalia.Viewarabe.JournalProduit;
                    mycloture.Header = Galvalia.Viewarabe.Cloture;
                    myedition.Header = Galvalia.Viewarabe.Barcode;
                    journalcloture.Header = Galvalia.Viewarabe.JournalCaisse;
                    myvendeur.Header = Galvalia.Viewarabe.Vendeur;
                    myfbl.Header = Galvalia.Viewarabe.Reception;
                    mycticket.Header = Galvalia.Viewarabe.Tickets;
                    myetatjournee.Header = Galvalia.Viewarabe.EtatJournee;
                    myconfig.Header = Galvalia.Viewarabe.Configuration;
                    mydepense.Header = Galvalia.Viewarabe.Depense;
                    releveclt.Header = Galvalia.Viewarabe.RelevesClients;
                }


                // Runs for every language: modevalidationvente 1 disables the cloture item, and
                // any other value, such as 0 or 2, enables it.
                mycloture.IsEnabled = !(mydbinit.modevalidationvente == 1);

            }
            catch (Exception ex)
            {

            }
        }
    }
}
