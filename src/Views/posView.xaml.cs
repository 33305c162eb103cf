/*
 * Code-behind for a sales-register window whose bindings come from a caisseViewModel built around
 * the given journalcaisse. Nearly every handler closes any open popup and hands keyboard focus
 * back to vbarcode. A one-second DispatcherTimer repeats that pull and also refreshes the clock
 * label, so typed input keeps landing in that one control. The timer is stopped while txtsearch
 * has focus and restarted when it loses focus; text entered there is lowercased, passed to the
 * view model's validerqte and cleared. Settings in mydbinit decide, at construction, which payment
 * controls and the quantity label show, and on load switch captions to the Viewarabe strings with
 * right-to-left layout when langueid is 1.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour xtrapos.xaml
    /// </summary>
    public partial class posView : Window
    {

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so Timer_Click can read focus state and
        /// set control properties without marshalling.
        /// </summary>
        System.Windows.Threading.DispatcherTimer Timer = new System.Windows.Threading.DispatcherTimer();
   
        bool isfirst = true;
        
        public posView(journalcaisse jc)
        {
            try
            {

                // The view model is assigned before InitializeComponent, so bindings declared in
                // the XAML resolve against it as soon as the controls are created.
                DataContext = new caisseViewModel(jc);
           

                // If anything in this block throws, the message box is shown and the remaining
                // steps are skipped, so the timer or the visibility rules below may never be
                // applied.
                InitializeComponent();

                Util.FocusThatWorks(this.vbarcode);
                

                this.IsVisibleChanged += this.caisseView_IsVisibleChanged;

                // Timer_Click runs every second from here on and is paused only by
                // txtsearch_GotFocus.
                Timer.Tick += Timer_Click;
                Timer.Interval = new TimeSpan(0, 0, 1);
                Timer.Start();

                #region Validation de la Vente
                // The payment and cash borders are hidden only when sale validation mode is on and
                // the user's right id is above 1; e.g. mode 1 with right id 2 hides both, mode 1
                // with right id 1 or mode 0 shows them.
                bordreglement.Visibility = mydbinit.modevalidationvente > 0  && mydbinit.CurrentUser.userdroitid > 1 ? Visibility.Collapsed : Visibility.Visible;
                bordespece.Visibility = mydbinit.modevalidationvente > 0 && mydbinit.CurrentUser.userdroitid > 1 ? Visibility.Collapsed : Visibility.Visible;
                // The validate border is the counterpart of the two lines above: it shows whenever
                // validation mode is non-zero, so with mode 1 and right id 1 all three borders are
                // visible.
                bordvalider.Visibility = mydbinit.modevalidationvente == 0 ? Visibility.Collapsed : Visibility.Visible;
                #endregion

                // The quantity label is shown only when the entry mode is non-zero.
                lbqte.Visibility = mydbinit.modesaisie == 0 ? Visibility.Collapsed : Visibility.Visible;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        private void Timer_Click(object sender, EventArgs e)
        {
            try
            {
                // While the search box holds focus the tick does nothing at all, so neither the
                // clock is updated nor focus taken away from the box.
                if (txtsearch.IsFocused || txtsearch.IsKeyboardFocused) return;

                DateTime dt_now = DateTime.Now;
                // A new DateTime is built from the current local time down to whole seconds,
                // dropping the sub-second part before it is turned into the clock text.
                DateTime UtcDateTime = new DateTime(dt_now.Year, dt_now.Month, dt_now.Day, dt_now.Hour, dt_now.Minute, dt_now.Second);
                mytime.Label = UtcDateTime.ToString();

                if (this.vbarcode is null) return;
                // Focus is requested again whenever vbarcode is not currently focused, so a click
                // elsewhere is undone within one second.
                if (!this.vbarcode.Focusable || !this.vbarcode.IsFocused)
                {

                    // Both the element focus call and Keyboard.Focus are made, here and in the
                    // handlers below, so that logical and keyboard focus both end on vbarcode.
                    this.vbarcode.Focus();
                    Keyboard.Focus(this.vbarcode);

                }
            }
            catch (Exception ex)
            {

            }
        }
        private void caisseView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if ((Boolean)e.NewValue)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(delegate ()
                    {
                        return;
                    }));
                }


            }
            catch (Exception ex)
            {

            }
        }
        private void mywindow_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (!isfirst)
                {
                    Keyboard.Focus(this.vbarcode);
                    this.vbarcode.Focus();
                    isfirst = false;
                }

            }
            catch (Exception ex)
            {

            }
        }
        private void showkeybord_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Starts the operating system's on-screen keyboard by executable name; if it
                // cannot be started, the exception is swallowed and nothing is shown.
                System.Diagnostics.Process.Start("osk.exe");
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Any focus arriving at the total area is passed straight on to vbarcode.
        /// </summary>
        private void zonetotal_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.vbarcode is null) return;
                this.vbarcode.Focus();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// When vbarcode's Focusable flag changes, focus is requested for it again if it is not
        /// already focused.
        /// </summary>
        private void vbarcode_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.vbarcode is null) return;
                if (!this.vbarcode.Focusable || !this.vbarcode.IsFocused)
                {
                    this.vbarcode.Focus();
                    Keyboard.Focus(this.vbarcode);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void vbarcode_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this.vbarcode.Focusable || !this.vbarcode.IsFocused)
                {
                    this.vbarcode.Focus();
                    Keyboard.Focus(this.vbarcode);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Clicking the total area closes both the local popup and the one inside mytool before
        /// returning focus to vbarcode.
        /// </summary>
        private void zonetotal_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mypopup.IsOpen) mypopup.IsOpen = false; 
                if (mytool.mypopup.IsOpen) mytool.mypopup.IsOpen = false;
                if (!this.vbarcode.Focusable || !this.vbarcode.IsFocused)
                {
                    this.vbarcode.Focus();
                    Keyboard.Focus(this.vbarcode);
                }
            }
            catch (Exception ex)
            {

            }
        }
        private void griddet_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (!this.vbarcode.Focusable || !this.vbarcode.IsFocused)
                {
                    this.vbarcode.Focus();
                    Keyboard.Focus(this.vbarcode);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Merely moving the mouse over the detail grid pulls focus back to vbarcode, so the grid
        /// cannot keep keyboard input.
        /// </summary>
        private void griddet_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (!this.vbarcode.Focusable || !this.vbarcode.IsFocused)
                {
                    this.vbarcode.Focus();
                    Keyboard.Focus(this.vbarcode);
                }
            }
            catch (Exception ex)
            {

            }
        }
        private void HamburgerMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GridLength len = new GridLength(0);
            }
            catch (Exception ex)
            {

            }

        }
        private void PART_Toggle_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The branch runs only when the toggle is unchecked; a sender that is not a
                // ToggleButton, or a null IsChecked, throws and is swallowed by the catch.
                if (!(sender as ToggleButton).IsChecked.Value)
                {
                    mypopup.IsOpen = false;
                    // The popup is made non-focusable as well as closed before FocusThatWorks
                    // moves focus back to vbarcode.
                    mypopup.Focusable = false;
                    Util.FocusThatWorks(this.vbarcode);
                }


            }
            catch (Exception ex)
            {

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.vbarcode is null) return;
                this.vbarcode.Focus();
            }
            catch (Exception ex)
            {

            }
        }


        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void VirtualKeyKeyboardKey_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// If DataContext is not a caisseViewModel, the cast yields null and the resulting
        /// exception is swallowed, so the click has no effect.
        /// </summary>
        private void qteplus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (this.DataContext as caisseViewModel).QtePlus(null);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same null-cast behaviour as qteplus_Click, calling QteMoins instead.
        /// </summary>
        private void qtemoin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (this.DataContext as caisseViewModel).QteMoins(null);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Unlike most handlers here, a failure is reported to the user through a DevExpress
        /// message box.
        /// </summary>
        private void mypopup_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {

                // Both popups are closed only when mypopup is set to stay open, since such a popup
                // would not close on its own.
                if (mypopup.StaysOpen)
                {
                    mypopup.IsOpen = false;
                    mytool.mypopup.IsOpen = false;
                }

            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // Errors while launching the keyboard are swallowed, so a failed launch gives no
                // feedback.
                KeyboardManager.LaunchOnScreenKeyboard();
            }
            catch(Exception ex)
            {

            }
            
        }

     
        private void SpinEdit_MouseDown(object sender, MouseButtonEventArgs e)
        {
           
           
        }

        /// <summary>
        /// The detail grid is made non-focusable before vbarcode is focused, so a cell click cannot
        /// leave focus in the grid; vbarcode is focused here without first checking whether it
        /// already has focus.
        /// </summary>
        private void PersonDataGrid_CellClicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mypopup.IsOpen) mypopup.IsOpen = false;
                if (mytool.mypopup.IsOpen) mytool.mypopup.IsOpen = false;
                griddet.Focusable = false;
                this.vbarcode.Focus();
                Keyboard.Focus(this.vbarcode);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Overload taking key event arguments; it runs the same popup-closing and refocus steps as
        /// the mouse version.
        /// </summary>
        private void zonetotal_MouseDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (mypopup.IsOpen) mypopup.IsOpen = false;
                if (mytool.mypopup.IsOpen) mytool.mypopup.IsOpen = false;
                if (!this.vbarcode.Focusable || !this.vbarcode.IsFocused)
                {
                    this.vbarcode.Focus();
                    Keyboard.Focus(this.vbarcode);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mypopup.IsOpen) mypopup.IsOpen = false;
                if (mytool.mypopup.IsOpen) mytool.mypopup.IsOpen = false;
                if (!this.vbarcode.Focusable || !this.vbarcode.IsFocused)
                {
                    this.vbarcode.Focus();
                    Keyboard.Focus(this.vbarcode);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The preview version runs during tunnelling, before the grid's own double-click handling,
        /// and repeats the same steps as griddet_MouseDoubleClick.
        /// </summary>
        private void griddet_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mypopup.IsOpen) mypopup.IsOpen = false;
                if (mytool.mypopup.IsOpen) mytool.mypopup.IsOpen = false;
                if (!this.vbarcode.Focusable || !this.vbarcode.IsFocused)
                {
                    this.vbarcode.Focus();
                    Keyboard.Focus(this.vbarcode);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void Grid_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.vbarcode is null) return;
                this.vbarcode.Focus();
            }
            catch (Exception ex)
            {

            }
        }

        private void mylistview2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Once the picked bottle has been added, the pick is cleared so the same bottle can be
            // picked again for the next product.
            if (mylistview2.SelectedIndex >= 0) this.Dispatcher.BeginInvoke(new Action(() => mylistview2.SelectedIndex = -1));
        }

        #region langues specifiqie 
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Captions are replaced only when langueid is 1; for any other value the texts
                // defined in the XAML stay as they are.
                if (mydbinit.langueid == 1)
                {
                    this.txtarticle.Text = Viewarabe.Article;
                    this.txtclient.Text = Viewarabe.Client;
                    this.txtfavoris.Text = Viewarabe.favoris;
                    this.txtnew.Text = Viewarabe.btnewvente;
                    this.txtjournal.Text = Viewarabe.Tickets;
                    this.txtattente.Text = Viewarabe.enattente;
                    this.txtrappel.Text = Viewarabe.rappel;
                    this.txtespece.Text = Viewarabe.Espece;
                    this.txtreglement.Text = Viewarabe.ReglementMultiple;
                    this.txtretour.Text = Viewarabe.retour;
                    this.txtacompte.Text = Viewarabe.acompte;
                    this.txtcredit.Text = Viewarabe.credit;
                    this.txtarticle0.Content = Viewarabe.ColProduitNom;
                    this.txtputtc.Text = Viewarabe.ColPrixVente;
                    this.txtstk.Text = Viewarabe.ColStock;
                    this.txtsolde.Text = Viewarabe.solde;
                    this.txtfidelite.Text = Viewarabe.fidelite;
                    this.txtvendeur.Text = Viewarabe.Vendeur;

                    this.colcode.Header = Viewarabe.Colcode;
                    this.colreference.Header = Viewarabe.Colreference;
                    this.collibelle.Header = Viewarabe.ColProduitNom;
                    this.colpttc.Header = Viewarabe.ColPrixVente;
                    this.colremise.Header = Viewarabe.ColRemise;
                    this.coltotalttc.Header = Viewarabe.Coltotalttc;
                    this.colqte.Header = Viewarabe.Colqte;
                    // The detail grid and the ticket title and total areas are switched to
                    // right-to-left so the translated text reads in its natural direction.
                    this.griddet.FlowDirection = FlowDirection.RightToLeft;

                    this.txtpaye.Text = Viewarabe.totalpaye;
                    this.txtn.Text = Viewarabe.numero;
                    this.txttitletcket.FlowDirection = FlowDirection.RightToLeft;
                    this.txttotligne.Text = Viewarabe.nombreligne;
                    this.txttotnetbrut.Text = Viewarabe.totalnetbrut;
                    this.txttotremise.Text = Viewarabe.ColRemise;
                    this.txttotqte.Text = Viewarabe.Colqte;
                    this.txttotnet.Text = Viewarabe.totalnet;
                    this.txttotticket.FlowDirection = FlowDirection.RightToLeft;

                    this.txtcaissier.FlowDirection = FlowDirection.RightToLeft;
                    // The cashier and company labels are filled only inside this branch, so with
                    // any other langueid they keep whatever the XAML gives them.
                    this.txtcaissier.Label = mydbinit.CurrentUser.login;
                    this.txtidentite.Label = mydbinit.mysociete.raison;
                    this.btdense.Content = Viewarabe.Depense;
                    this.btprint1.Content = Viewarabe.BtnPrint;
                    this.btfacturer.Content = Viewarabe.facture;


                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion
        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // If DataContext is not a caisseViewModel the box is still cleared by the finally
                // block without anything being passed on.
                caisseViewModel m = (this.DataContext as caisseViewModel);
                if (m is not null)
                {
                    // The text is lowercased with the current culture before validerqte receives
                    // it, so the view model sees e.g. "ABC12" as "abc12".
                    string p = txtsearch.Text.ToLower();
                    m.validerqte(p);
                }
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                // Runs after success, after the early return in the catch, and when the view model
                // is missing, so the box is always emptied for the next entry.
                txtsearch.Text = "";
            }
        }

    

        private void txtsearch_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stopping the timer keeps its once-a-second focus pull from taking focus away
                // while the user types here; the clock label also stops updating until focus
                // leaves.
                this.Timer.Stop();
            }
            catch(Exception ex)
            {

            }
        }

        private void txtsearch_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restarting resumes both the clock refresh and the focus pull back to vbarcode.
                this.Timer.Start();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
