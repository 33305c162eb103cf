/*
 * Part of a WPF user control for a stock-dispatching screen. The constructor binds the control to
 * itself and sets a date window from the start of yesterday to the end of today. It then reads the
 * discount rates of the latest active promotion from the shared database context mycontext into
 * listeremises. The feed button asks about quantities sold the previous day, runs
 * ProduitService.AlimenterStockManuel behind a progress dialog and then refreshes through
 * Actualiser. The close button removes the view from the menu and disposes mycontext, so no query
 * may use it afterwards. The selection properties raise change notifications for bindings.
 */
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Galvalia.ViewModels;
using Galvalia.Services;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.CodeView;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour dispatchingView.xaml
    /// </summary>
    public partial class dispatchingView : UserControl, INotifyPropertyChanged
    {
        public dispatchingView(int _modeid = 0)
        {
            // Any failure here is shown to the user, and the view can still open with rates or a
            // promotion id left only partly set.
            try
            {
                InitializeComponent();
                // Binding against the control itself lets the XAML reach the properties below, and
                // INotifyPropertyChanged keeps those bindings refreshed.
                DataContext = this;
                Modeid = _modeid;
                // datedebut is midnight at the start of the previous day, and it also filters the
                // promotions below.
                datedebut = DateTime.Now.Date.AddDays(-1);
                // datefin is 23:59 today, so the window spans yesterday and today up to the last
                // minute.
                datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
                btnalimentermanuel.Visibility = Visibility.Visible;
                // 0 is always the first entry, so the rate list offers no discount even when no
                // promotion is found.
                listeremises = new() { 0 };
                // Picks the active promotion with the latest end date among those ending on or
                // after datedebut. The result is null when none qualifies, and then Mycodepromoid
                // stays unchanged.
                var lastremise = mycontext.codesoldepromos.Where(x => x.isactif == true && x.datefin >= datedebut).OrderByDescending(x => x.datefin).FirstOrDefault();
                if (lastremise != null)
                {
                    Mycodepromoid = lastremise.codesoldepromoid;
                    var x1 = new List<decimal>();
                    // Each of the five queries takes the distinct positive values of one rate
                    // column of that promotion's detail lines. Zero rates are dropped so that 0 is
                    // not added twice.
                    var groupedremises = mycontext.detcodesoldepromos.Where(x => x.codesoldepromoid == lastremise.codesoldepromoid && x.remise > 0).Select(x => x.remise).Distinct().ToList();
                    if (groupedremises != null && groupedremises.Any())
                    {
                        x1.AddRange(groupedremises);
                    }

                    var groupedremises2 = mycontext.detcodesoldepromos.Where(x => x.codesoldepromoid == lastremise.codesoldepromoid && x.remise2 > 0).Select(x => x.remise2).Distinct().ToList();
                    if (groupedremises2 != null && groupedremises2.Any())
                    {
                        x1.AddRange(groupedremises2);
                    }
                    var groupedremises3 = mycontext.detcodesoldepromos.Where(x => x.codesoldepromoid == lastremise.codesoldepromoid && x.remise3 > 0).Select(x => x.remise3).Distinct().ToList();
                    if (groupedremises3 != null && groupedremises3.Any())
                    {
                        x1.AddRange(groupedremises3);
                    }
                    var groupedremises4 = mycontext.detcodesoldepromos.Where(x => x.codesoldepromoid == lastremise.codesoldepromoid && x.remise4 > 0).Select(x => x.remise4).Distinct().ToList();
                    if (groupedremises4 != null && groupedremises4.Any())
                    {
                        x1.AddRange(groupedremises4);
                    }
                    var groupedremises5 = mycontext.detcodesoldepromos.Where(x => x.codesoldepromoid == lastremise.codesoldepromoid && x.remise5 > 0).Select(x => x.remise5).Distinct().ToList();
                    if (groupedremises5 != null && groupedremises5.Any())
                    {
                        x1.AddRange(groupedremises5);
                    }
                    if (x1 != null && x1.Any())
                    {
                        // Distinct is applied again to merge rates shared across columns. For
                        // example, remise {10, 20} and remise2 {20, 30} give 10, 20, 20, 30, which
                        // reduces to 10, 20, 30, so listeremises ends as 0, 10, 20, 30.
                        x1 = x1.Distinct().ToList();
                        listeremises.AddRange(x1);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void MyPrint(object obj)
        {
           
        }

        private void Rr_Closed(object sender, EventArgs e)
        {
           
        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }
        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            try
            {
                // Uses the conditional-formatting value as the cell's result and marks the event
                // handled, so the grid applies that value instead of its default evaluation.
                e.Result = e.ConditionalValue;
                e.Handled = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Dropping ItemsSource on unload releases the grid's hold on its data, and any error
            // here is ignored.
            try
            {
                ((DevExpress.Xpf.Grid.GridControl)sender).ItemsSource = null;
            }
            catch (Exception)
            {

            }
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes the "dispatchingView" menu entry, then disposes mycontext, after which
                // the context cannot serve queries. Errors in either step are ignored.
                DevAVDbViewModel.DefaultMenu.RemoveByid("dispatchingView");
                mycontext.Dispose();
            }
            catch (Exception)
            {

            }
        }

        private async void btnalimenter_Click(object sender, RoutedEventArgs e)
        {
            // Answering No returns before any dialog is created or any service is called.
            if (DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", "Voulez vous alimenter par qte vendue Hier", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            ProduitService produitService = new ProduitService();
            ProgressDialog pb = null;
            try
            {
                // Créer et afficher le dialog de progression
                pb = new ProgressDialog();
                // Progress runs from 1 to 100. It is set to 10 and 30 before the service call and
                // to 80 and 100 after it completes, so the bar stays still while the call is
                // awaited.
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);

                // Désactiver le bouton pendant l'opération
                btnalimentermanuel.IsEnabled = false;

                pb.UpdateProgress(30);

                // Awaiting keeps the UI thread free. If the service throws, the catch shows the
                // message and Actualiser is skipped.
                await produitService.AlimenterStockManuel();

                pb.UpdateProgress(80);

                pb.UpdateProgress(100);

                // Rafraîchir l'affichage
                Actualiser();
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show("Erreur lors de l'alimentation du stock: " + ex.Message, "Erreur",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // This runs on success or failure, so the button is re-enabled and the dialog
                // closes. The null check covers a failure while creating the dialog.
                btnalimentermanuel.IsEnabled = true;
                if (pb != null)
                {
                    pb.Close();
                }
            }
        }

        /// <summary>
        /// A plain nullable id with no change notification, so bindings do not see updates made in
        /// code.
        /// </summary>
        public virtual long? Myfournisseurid { get; set; }

        public fournisseur SelectedFournisseur
        {
            get { return _SelectedFournisseur; }
            set
            {
                // Assigning the same fournisseur again raises nothing.
                if (this._SelectedFournisseur == value) return;
                _SelectedFournisseur = value;
                RaisePropertyChanged(nameof(SelectedFournisseur));
            }
        }

        /// <summary>
        /// The setter compares list references, so adding items to the current list in place raises
        /// no notification. A new list must be assigned for bindings to refresh.
        /// </summary>
        public List<object> Selectedsaisons
        {
            get { return selectedsaisons; }
            set
            {
                if (this.selectedsaisons != value)
                {
                    selectedsaisons = value;
                    RaisePropertyChanged(nameof(Selectedsaisons));
                }
            }
        }
        /// <summary>
        /// Follows the same reference rule as Selectedsaisons, here for the chosen discount rates.
        /// </summary>
        public List<object> Selectedremises
        {
            get { return selectedremise; }
            set
            {
                if (this.selectedremise != value)
                {
                    selectedremise = value;
                    RaisePropertyChanged(nameof(Selectedremises));
                }
            }
        }
        /// <summary>
        /// Follows the same reference rule, here for the chosen rayons.
        /// </summary>
        public List<object> Selectedrayons
        {
            get { return selectedrayon; }
            set
            {
                if (this.selectedrayon != value)
                {
                    selectedrayon = value;
                    RaisePropertyChanged(nameof(Selectedrayons));
                }
            }
        }
        /// <summary>
        /// Follows the same reference rule, here for the chosen familles.
        /// </summary>
        public List<object> Selectedfamilles
        {
            get { return selectedfamilles; }
            set
            {
                if (this.selectedfamilles != value)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged(nameof(Selectedfamilles));
                }
            }
        }
        /// <summary>
        /// Follows the same reference rule, here for the chosen sousfamilles.
        /// </summary>
        public List<object> Selectedsousfamilles
        {
            get { return selectedsousfamilles; }
            set
            {
                if (this.selectedsousfamilles != value)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged(nameof(Selectedsousfamilles));
                }
            }
        }

    }
}
