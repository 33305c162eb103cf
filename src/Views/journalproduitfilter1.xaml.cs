/*
 * Filter dialog for the product journal. The second constructor fills the product, client,
 * supplier, family, subfamily, rayon and saison lookups from collections supplied by the caller,
 * then preselects the caller's current choices. The two buttons only set DialogResult and close,
 * so a caller that opens the window modally gets true from the validate button and false from the
 * cancel button.
 */
using Galvalia.Model;

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for journalproduitfilter1.xaml
    /// </summary>
    public partial class journalproduitfilter1 : Window
    {
        public journalproduitfilter1()
        {
            InitializeComponent();
        }
        public journalproduitfilter1(ObservableCollection<produit> LookUpproduits, ObservableCollection<client> LookUpclients, ObservableCollection<fournisseur> LookUpfournisseurs, ObservableCollection<famille> familles, ObservableCollection<sousfamille> sousfamilles, produit SelectedProduct, client SelectedClient, fournisseur SelectedFournisseur, ObservableCollection<object> Selectedfamilles, ObservableCollection<object> Selectedsousfamilles,ObservableCollection<category> rayons, ObservableCollection<category4> saisons, ObservableCollection<object> Selectedrayons, ObservableCollection<object> Selectedsaisons)
        {
            try
            {
                InitializeComponent();
                this.lookproduct.ItemsSource = LookUpproduits;
                this.lookclient.ItemsSource = LookUpclients;
                this.lookfournisseur.ItemsSource = LookUpfournisseurs;
                this.Lookfamille.ItemsSource = familles;
                this.Looksousfamille.ItemsSource = sousfamilles;
                this.Lookrayon.ItemsSource = rayons;
                this.Looksaison.ItemsSource= saisons;
                // The single-choice lookups are keyed by id. The null-conditional turns a missing
                // selection into a null EditValue, so that lookup opens empty instead of throwing.
                this.lookproduct.EditValue = SelectedProduct?.produitid;
                this.lookclient.EditValue = SelectedClient?.clientid;
                this.lookfournisseur.EditValue = SelectedFournisseur?.fournisseurid;
                // The multi-choice lookups take the caller's collection of selected objects
                // directly as their EditValue.
                this.Lookfamille.EditValue = Selectedfamilles;
                this.Looksousfamille.EditValue = Selectedsousfamilles;
                this.Lookrayon.EditValue = Selectedrayons;
                this.Looksaison.EditValue = Selectedsaisons;
            }
            catch (Exception ex)
            {
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult works only when the window was opened with ShowDialog; WPF
            // throws if it was shown modelessly.
            DialogResult = false;
            Close();
        }

        private void btn_valider_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
