/*
 * Part of a WPF window that shows a product's history. It takes a dictionary of parameters when
 * the window loads, sets ids, the title and the document-type flags from it, and then calls
 * Afficher. In purchase mode the two tab headers are swapped, and opening the second tab loads the
 * other side of the history: purchases from sale mode, sales from purchase mode. Escape closes the
 * window, and the refresh button calls Afficher again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm.Native;
using Galvalia.Model;
using Syncfusion.Windows.Shared;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Xpf.Core;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour historiqueproduitView.xaml
    /// </summary>
    public partial class historiqueproduitView : Window, INotifyPropertyChanged
    {
        public virtual bool ISALL { get; set;  }
        /// <summary>
        /// Unlike ISALL, this setter raises PropertyChanged, so bindings on ISOPEN update whenever
        /// it is assigned.
        /// </summary>
        public bool ISOPEN { get { return _isopen; } set { _isopen = value; RaisePropertyChanged("ISOPEN"); } }
        
        /// <summary>
        /// Reads only the keys it knows and ignores any others. Each value is cast directly to
        /// Int32, long or bool, so a value boxed as another type throws and the catch below ends
        /// the method before the flags are set or Afficher is called.
        /// </summary>
        public void getparams(Dictionary<string, object> parameter)
        {
            try
            {
                bool isachat = false;
                // Stays 0 unless "type2id" is supplied; a positive value later forces ISBL on.
                var type2id = 0;
                // With a null dictionary the properties keep their current values, and the flags
                // are still computed from them.
                if (parameter != null)
                {
                    foreach (KeyValuePair<string, object> entry in parameter)
                    {
                        if (entry.Key == "typeid")
                        {
                            Mytypeid = (Int32)entry.Value;
                        }
                        if (entry.Key == "type2id")
                        {
                            type2id = (Int32)entry.Value; 
                        }
                        if (entry.Key == "Mytitle")
                        {
                            Mytitle = entry.Value.ToString();
                        }
                        if (entry.Key == "documentid")
                        {
                            Mydocumentid = (long)entry.Value;
                        }
                        if (entry.Key == "prodid")
                        {
                            Myproduitid = (long)entry.Value;
                        }

                        if (entry.Key == "clientid")
                        {
                            Myclientid = (long)entry.Value;
                        }
                        if (entry.Key == "fournisseurid")
                        {
                            Myfournisseurid = (long)entry.Value;
                        }
                        if (entry.Key == "isachat")
                        {
                            isachat = (bool)entry.Value;
                        }

                    }
                }
                
                // Purchase mode applies when the supplier id is positive or the flag was passed;
                // for example, fournisseurid 12 with isachat false still gives true.
                this.isachat = Myfournisseurid > 0 | isachat;
                if (this.isachat)
                {
                    // Each flag is true when Mytypeid equals the matching purchase enum member.
                    // IsTicket is not assigned in this branch, so it keeps its previous value.
                    ISDevis = Mytypeid == (int)Nornenix_Enums.Xproenum.devisachat;
                    ISCommande = Mytypeid == (int)Nornenix_Enums.Xproenum.commandeachat;
                    ISBL = Mytypeid == (int)Nornenix_Enums.Xproenum.Bonachat;
                    ISFacture = Mytypeid == (int)Nornenix_Enums.Xproenum.factureachat;
                    ISRetour = Mytypeid == (int)Nornenix_Enums.Xproenum.retourachat;
                    ISAvoir = Mytypeid == (int)Nornenix_Enums.Xproenum.avoirachat;
                    
                }
                else
                {
                    ISDevis = Mytypeid == (int)Nornenix_Enums.Xproenum.Devis;
                    ISCommande = Mytypeid == (int)Nornenix_Enums.Xproenum.Commande;
                    ISBL = Mytypeid == (int)Nornenix_Enums.Xproenum.BonLiv;
                    IsTicket = Mytypeid == (int)Nornenix_Enums.Xproenum.BonTicket;
                    ISFacture = Mytypeid == (int)Nornenix_Enums.Xproenum.Facture;
                    ISRetour = Mytypeid == (int)Nornenix_Enums.Xproenum.Retour;
                    ISAvoir = Mytypeid == (int)Nornenix_Enums.Xproenum.Avoir;
                    // isvente is set only in the sale branch; purchase mode leaves it unchanged.
                    isvente = true;
                }
                Title = Mytitle;
                // This is added to whatever flag is already true; for example, a Facture typeid
                // with type2id 3 leaves both ISFacture and ISBL true.
                if (type2id>0)
                {
                    ISBL = true;

                }
                if (this.isachat)
                {
                    // In purchase mode the first tab holds purchases, so the headers are swapped
                    // to match what each tab shows.
                    tabvente.Header = "Achat";
                    tabachat.Header = "Vente";
                }
                // Runs only after the ids, flags and title are in place.
                Afficher(null);
            }
            catch (Exception Ex)
            {

            }
        }

        public virtual DateTime Mydate { get; set; }
        public long Mydocumentid { get; set; }
        public string Mytitle { get; set; }

       
        private void prodprintGrid2_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {
        }

        private void prodprintGrid2_CurrentCellDropDownSelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellDropDownSelectionChangedEventArgs e)
        {
        }

        private void prodprintGrid2_CurrentCellActivated(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellActivatedEventArgs e)
        {
        }

   
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {if (e.Key == Key.Escape)
                {
                    // Marking the key handled stops it from routing further before the window
                    // closes.
                    e.Handled = true;

                    Close();
                }
           }
           catch (Exception Ex)
           {
             
           }
        }

        private void btaddrow0Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Refreshes by making the same call that getparams ends with.
                Afficher(null);
            }
            catch (Exception Ex)
            {
                
            }
        }

        private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // Only the second tab loads data here, and it loads again each time that tab is
                // selected. It shows the side opposite the current mode, which matches the swapped
                // headers.
                if (dxtab1.SelectedIndex == 1)
                {
                    if (!isachat)
                    {
                        afficherachat2();
                    }
                    else
                    {
                         affichevente2();
                    }
                
                }
            }
            catch (Exception Ex)
            {
               
            }
        }

        /// <summary>
        /// Raises PropertyChanged so bindings on Showtiers update.
        /// </summary>
        public bool Showtiers { get { return _Showtiers; } set {
                _Showtiers =value;
                RaisePropertyChanged("Showtiers");
            } }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When no parameter dictionary was set before loading, getparams is skipped, so
                // Afficher is not called when the window loads.
                if (parameter != null)
                {
                    getparams(parameter);
                }
            }
            catch (Exception Ex)
            {

            }
        }
    }
}
