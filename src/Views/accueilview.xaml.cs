/*
 * Code-behind for a start screen control that shows company and footer text and turns each button
 * click into a navigation request. Every handler passes a fixed view name to
 * DefaultMenu.MyNavigatecollection and discards any exception, so a failed navigation gives no
 * feedback from this control. The view names are plain strings, and nothing at compile time ties
 * them to existing views.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;
using static Galvalia.ViewModels.DevAVDbViewModel;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour accueilview.xaml
    /// </summary>
    public partial class accueilview : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first because it creates socname, txtcopyr and txtcontact.
        /// If reading mydbinit.mysociete.raison throws, for example when mysociete is null, the
        /// catch skips the two assignments after it, and the footer texts stay as the XAML set
        /// them.
        /// </summary>
        public accueilview()
        {
            try
            {
                InitializeComponent();
                this.socname.Text = mydbinit.mysociete.raison.ToString();
                // Footer and contact lines are fixed text, not read from the database.
                this.txtcopyr.Text = " Copyright © 2019-2023 GALVALIA BUSINESS. All rights reserved. Version 23.1.0";
                this.txtcontact.Text = "+216 70 000 000 | +216 70 000 001   contact@vendor.example";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each handler below follows one pattern: a single navigation call inside a catch that
        /// drops any exception. A new button needs a copy of one handler with only the view name
        /// string changed, plus the method name in its XAML Click attribute.
        /// </summary>
        private void BC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("ccommandeCollectionView");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The string must be spelled exactly, since it is passed to DefaultMenu unchanged and no
        /// check is made here.
        /// </summary>
        private void BL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("cblCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void Devis_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("cdevisCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void FV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("cfactureCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void ticket_click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("cticketCollectionView");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The method name and the view name share no prefix; the XAML wiring refers to the method
        /// name, not the view name.
        /// </summary>
        private void ACLT_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                DefaultMenu.MyNavigatecollection("cavoirCollectionView");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern as the handlers above; only the target view name differs.
        /// </summary>
        private void AFRSBC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("fcommandeCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void AdemandePrix_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("fdevisCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void ABRecep_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("fblCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void AFactAchat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("ffactureCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void ARetourAchat_click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("fbrCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void AAvoirFRS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("favoirCollectionView");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This target ends in windowView rather than CollectionView, and it is passed through
        /// exactly as written.
        /// </summary>
        private void Releveclt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("releveclientwindowView");
            }
            catch (Exception)
            {
            }
        }

        private void Relevefrs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("relevefournisseurwindowView");
            }
            catch (Exception)
            {
            }
        }

        private void Depense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("depenseCollectionView");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The handler name and the target name differ: this click requests mouvementbancaireView.
        /// </summary>
        private void MouvementCaisse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("mouvementbancaireView");
            }
            catch (Exception)
            {
            }
        }

        private void Regclt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("creglementCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void regFrs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("freglementCollectionView");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A thrown exception is swallowed here too, so a click that fails shows no message from
        /// this control.
        /// </summary>
        private void client_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("clientCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void fournisseur_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("fournisseurCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void Journalproduit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("journalproduitView");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The handler name carries a _1 suffix, and the XAML Click attribute must match it
        /// exactly.
        /// </summary>
        private void stock_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("stockCollectionView");
            }
            catch (Exception)
            {
            }
        }

        private void produit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("produitCollectionView");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses a bare catch, which here has the same effect as catch (Exception) in the other
        /// handlers.
        /// </summary>
        private void CAB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DefaultMenu.MyNavigatecollection("barcodeprintView");
               
            }
            catch
            {
            }
        }
    }
}
