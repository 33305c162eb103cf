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
                // The view model is assigned before InitializeComponent, so XAML bindings find it
                // as the tree is built. A failure in either step is only shown as a message and
                // leaves the control partly built.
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
                // A language id of 1 swaps every tile caption to the Viewarabe strings. Any other
                // value keeps the French headers set in the XAML.
                if (mydbinit.langueid == 1)
                {
                    Myvente.Header = Galvalia.Views.Viewarabe.Caisse;
                    mystock.Header = Galvalia.Views.Viewarabe.Stock;
                    Myclient.Header = Galvalia.Views.Viewarabe.Client;
                    myarticle.Header = Galvalia.Views.Viewarabe.Article;
                    myfournisseur.Header = Galvalia.Views.Viewarabe.Fournisseur;
                    myjournalprod.Header = Galvalia.Views.Viewarabe.JournalProduit;
                    mycloture.Header = Galvalia.Views.Viewarabe.Cloture;
                    myedition.Header = Galvalia.Views.Viewarabe.Barcode;
                    journalcloture.Header = Galvalia.Views.Viewarabe.JournalCaisse;
                    myvendeur.Header = Galvalia.Views.Viewarabe.Vendeur;
                    myfbl.Header = Galvalia.Views.Viewarabe.Reception;
                    mycticket.Header = Galvalia.Views.Viewarabe.Tickets;
                    myetatjournee.Header = Galvalia.Views.Viewarabe.EtatJournee;
                    myconfig.Header = Galvalia.Views.Viewarabe.Configuration;
                    mydepense.Header = Galvalia.Views.Viewarabe.Depense;
                    releveclt.Header = Galvalia.Views.Viewarabe.RelevesClients;
                }


                // The closing tile is disabled only when modevalidationvente equals 1. This is
                // checked on each Loaded, so a change applies the next time the menu loads.
                mycloture.IsEnabled = !(mydbinit.modevalidationvente == 1);

            }
            catch (Exception ex)
            {

            }
        }
    }
}
