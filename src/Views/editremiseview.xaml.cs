/*
 * Edits a single sale line (rr) in a dialog with linked fields for quantity, unit and total prices
 * before and after tax, three stacked discounts and, when a packaging quantity is given,
 * package-level quantity and price. Editing any field runs its EditValueChanged handler, which
 * calls calculprix to rebuild the other fields. The shared flag currentcalc stops the writes made
 * inside calculprix from starting new recalculations, and isupdateglobal does the same between the
 * unit fields and the package fields. Validating copies every field back into rr and hands it to
 * the data context's addrowdet or editrowdet method through a dynamic call.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Services;
using Galvalia.Models;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour editremiseview.xaml
    /// </summary>
    public partial class editremiseView : Window
    {
        /// <summary>
        /// Receives the edited line on validation; it is called dynamically, so it only needs
        /// public addrowdet and editrowdet methods that accept the line.
        /// </summary>
        object MyDataContext;
        object Entity;
        int Mytypeid { get; set; }
        /// <summary>
        /// The line being edited: Window_Loaded reads the starting values from it, calculprix reads
        /// the fodec, dc and tva rates from it, and bvalider_Click writes the results back into it.
        /// </summary>
        Detailvente rr;
        /// <summary>
        /// Re-entrancy guard: it is true while calculprix is writing fields, so the
        /// EditValueChanged events those writes raise return at once instead of recalculating
        /// again.
        /// </summary>
        bool currentcalc = false;
        /// <summary>
        /// Units per package; zero or less hides the package row, and every conversion between unit
        /// and package values is skipped.
        /// </summary>
        decimal Qtecolisage { get; set; }
        /// <summary>
        /// Guard between the unit fields (txtqte, txtpuht) and the package fields (txtqteglobal,
        /// txtpuhtglobal), so a value written on one side is not converted back to the other.
        /// </summary>
        bool isupdateglobal = false;
        /// <summary>
        /// Picks addrowdet or editrowdet on validation and sets the window title; the constructor
        /// sets it from its argument, which defaults to false.
        /// </summary>
        bool isadd = true;
        public editremiseView(object Entity, Detailvente _rr, object MyDataContext, int _mytypeid = 0, bool _isadd = false, decimal qtecolisage = 0)
        {
            try
            {

                InitializeComponent();

                this.rr = _rr;
                this.Entity = Entity;
                this.MyDataContext = MyDataContext;
                this.isadd = _isadd;
                this.Qtecolisage = qtecolisage;
                // The package row is shown only when a positive packaging quantity was passed.
                this.grcolisage.Visibility = Qtecolisage > 0 ? Visibility.Visible : Visibility.Collapsed;
             
            }
            catch (Exception ex)
            {
            }
        }
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// navigation entre les control on utilisant enter
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves focus to the next control in tab order, and marking it handled stops
                // the key from going any further, so it can't act as a default-button press.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);

                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(request);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Writes every field back into rr and passes rr to the data context. Any exception,
        /// including the runtime binder error raised when the data context has no matching method,
        /// is swallowed, and the window then stays open.
        /// </summary>
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the same guard as calculprix, so a line with no quantity or unit price is
                // never saved and the click does nothing.
                if (txtqte.Value <= 0 || txtpuht.Value <= 0)
                    return;

               rr.qte=  txtqte.Value;

                rr.remise = this.txtremise .Value ;
                rr.remise2 = this.txtremise2 .Value ;
                rr.remise3 = this.txtremise3.Value;
                // Overall discount as one percentage, worked out from the totals. Example: a total
                // of 200 and a net total of 171 give (1 - 0.855) * 100 = 14.5.
                rr.remiseg = (1 - txttotalhtnet.Value / txttotalht.Value) * 100;

                rr.totalht = txttotalht.Value;
                rr.totalhtnet = txttotalhtnet.Value;
                rr.totalttc = txttotalttc.Value;
                rr.totalttcnet = txttotalttcnet.Value;
                rr.prixht = txtpuht.Value;
                rr.prixttc = txtputtc.Value;
                rr.prixttcnet = txtputtcnet.Value;
               
                // Because the call is dynamic, the method is looked up on the runtime type of
                // MyDataContext when the button is clicked.
                if (isadd)
                    ((dynamic)MyDataContext).addrowdet(rr);
                else
                    ((dynamic)MyDataContext).editrowdet(rr);

                this.Close();
                }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The unit price before tax changed. currentcalc is raised before any other field is
        /// written, so neither the package price write nor calculprix's own writes run another
        /// recalculation.
        /// </summary>
        private void txtpuht_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                if (Qtecolisage > 0 && !isupdateglobal)
                {
                    isupdateglobal = true;
                    // Example: a unit price of 2.5 with 12 per package gives a package price of
                    // 30. That write raises txtpuhtglobal's handler, which returns early because
                    // isupdateglobal is true, and its finally block then clears the flag again.
                    txtpuhtglobal.Value = txtpuht.Value * Qtecolisage;
                }
                calculprix("puht");
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// calvul des priox selon le paramatre qui a change
        /// </summary>
        private void calculprix(string champname)
        {
            try
            {
                // With no positive quantity or unit price, nothing is recalculated. The guard is
                // cleared here because this early return skips the reset at the end of the method.
                if (txtqte.Value <= 0 || txtpuht.Value <= 0)
                {
                    currentcalc = false;
                    return;
                }

                // champname names the field the user just edited. Each case treats that field as
                // fixed and derives the others from it, along with the current discounts and rr's
                // tax rates.
                switch (champname)
                {
                    case "puht":
                        this.txttotalht.Value = this.txtpuht.Value * this.txtqte.Value;
                        // The discounts stack, each applied to the amount left by the previous
                        // one. Example: a total of 200 with discounts of 10, 5 and 0 gives 200 *
                        // 0.9 * 0.95 * 1 = 171.
                        this.txttotalhtnet.Value = this.txttotalht.Value * (1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100);

                        // The tax factor is (1 + (fodec + dc) / 100) * (1 + tva / 100). Example:
                        // unit price 100, fodec 1, dc 0, tva 19 gives 100 * 1.01 * 1.19 = 120.19.
                        this.txtputtc.Value = this.txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        this.txttotalttc.Value = this.txtputtc.Value * this.txtqte.Value;

                        this.txttotalttcnet.Value = this.txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        // The net unit price after tax comes from the net total, so it already
                        // includes every discount.
                        this.txtputtcnet.Value = this.txttotalttcnet.Value / this.txtqte.Value;
                        break;


                    case "totalht":
                      // A typed total before tax sets the unit price as total divided by quantity.
                      // Everything else then follows the same path as the puht case.
                      this.txtpuht.Value = this.txttotalht.Value / this.txtqte.Value;
                        this.txttotalhtnet.Value = this.txttotalht.Value * (1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100);

                        this.txtputtc.Value = this.txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        this.txttotalttc.Value = this.txtputtc.Value * this.txtqte.Value;

                        this.txttotalttcnet.Value = this.txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        this.txtputtcnet.Value = this.txttotalttcnet.Value / this.txtqte.Value;
                        break; 

                    case "qte":
                         this.txttotalht.Value = this.txtpuht.Value * this.txtqte.Value;
                        this.txttotalhtnet.Value = this.txttotalht.Value * (1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100);

                        this.txtputtc.Value = this.txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        this.txttotalttc.Value = this.txtputtc.Value * this.txtqte.Value;

                        this.txttotalttcnet.Value = this.txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        this.txtputtcnet.Value = this.txttotalttcnet.Value / this.txtqte.Value;
                        break;

                    case "puttc":
                         // A typed unit price after tax is turned back into the price before tax
                         // by dividing by the tax factor. All the totals are then rebuilt from
                         // that price.
                         this.txtpuht.Value = this.txtputtc.Value / ((1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100));
                        this.txttotalht.Value = this.txtpuht.Value * this.txtqte.Value;
                        this.txttotalhtnet.Value = this.txttotalht.Value * (1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100);

                        this.txtputtc.Value = this.txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        this.txttotalttc.Value = this.txtputtc.Value * this.txtqte.Value;

                        this.txttotalttcnet.Value = this.txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        this.txtputtcnet.Value = this.txttotalttcnet.Value / this.txtqte.Value;
                        break;
                    case "totalttc":
                        // A typed total after tax is first split into a unit price per quantity,
                        // then the tax is removed from it, and the rest of the chain follows.
                        this.txtputtc.Value = this.txttotalttc.Value / this.txtqte.Value;
                        this.txtpuht.Value = this.txtputtc.Value / ((1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100));
                        this.txttotalht.Value = this.txtpuht.Value * this.txtqte.Value;
                        this.txttotalhtnet.Value = this.txttotalht.Value * (1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100);



                        this.txttotalttcnet.Value = this.txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        this.txtputtcnet.Value = this.txttotalttcnet.Value / this.txtqte.Value;
                        break;

                    case "totalttcnet":
                        // A net total at or above the gross total means no discount. All discounts
                        // are cleared and the gross values are rebuilt from the typed net amount.
                        if (this.txttotalttcnet.Value >= this.txttotalttc.Value)
                        {

                            this.txtremise.Value = 0;
                            this.txtremise2.Value= 0;
                            this.txtremise3.Value = 0;
                            this.txtremise4.Value = 0;

                            this.txttotalttc.Value = this.txttotalttcnet.Value;
                            this.txtputtc.Value = this.txttotalttc.Value / this.txtqte.Value;
                            this.txtpuht.Value = this.txtputtc.Value / ((1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100));
                            this.txttotalht.Value = this.txtpuht.Value * this.txtqte.Value;
                            this.txttotalhtnet.Value = this.txttotalht.Value * (1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100);

                            this.txttotalttcnet.Value = this.txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                            this.txtputtcnet.Value = this.txttotalttcnet.Value / this.txtqte.Value;
                        }
                        else{

                            // Otherwise the whole gap is put into the first discount as one rate,
                            // and the other two are cleared. Example: a gross total of 238 and a
                            // typed net of 214.2 give (1 - 0.9) * 100 = 10.
                            this.txtremise.Value = (1 - this.txttotalttcnet.Value / this.txttotalttc.Value) * 100;
                            this.txtremise2.Value = 0;
                            this.txtremise3.Value = 0;
                            this.txtremise4.Value = this.txtremise.Value;

                            this.txttotalhtnet.Value = this.txttotalht.Value * (1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100);


                            this.txtputtcnet.Value = this.txttotalttcnet.Value / this.txtqte.Value;


                        }
                        break;

                    case "totalhtnet":
                        // Works like the totalttcnet case, but on the amounts before tax: a net at
                        // or above the gross clears the discounts, and a lower net is turned into
                        // a single first-discount rate.
                        if (this.txttotalhtnet.Value >= this.txttotalht.Value)
                        {

                            this.txtremise.Value = 0;
                            this.txtremise2.Value= 0;
                            this.txtremise3.Value = 0;
                            this.txtremise4.Value = 0;

                            this.txttotalttcnet.Value = this.txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                            this.txtputtcnet.Value = this.txttotalttcnet.Value / this.txtqte.Value;
                            // With all discounts at zero here, this leaves the gross unit price
                            // after tax equal to the net one, so the gross totals rebuilt below
                            // match the typed net amount.
                            this.txtputtc.Value = this.txtputtcnet.Value / (1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100);
                            this.txtpuht.Value = this.txtputtc.Value / ((1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100));
                            this.txttotalht.Value = this.txtpuht.Value * this.txtqte.Value;
                            this.txttotalhtnet.Value = this.txttotalht.Value * (1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100);


                            this.txtputtc.Value = this.txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                            this.txttotalttc.Value = this.txtputtc.Value * this.txtqte.Value;
                        }
                        else
                        {

                            // Example: a total of 200 and a typed net of 150 give a first discount
                            // of 25, and the net amounts after tax are then worked out from the
                            // 150.
                            this.txtremise.Value = (1 - this.txttotalhtnet.Value / this.txttotalht.Value) * 100;
                            this.txtremise2.Value = 0;
                            this.txtremise3.Value = 0;
                            this.txtremise4.Value = this.txtremise.Value;

                            this.txttotalttcnet.Value = this.txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                            this.txtputtcnet.Value = this.txttotalttcnet.Value / this.txtqte.Value;
                        }
                        break;


                  

                    case "puttcnet":

                        // A typed net unit price after tax is grossed up by dividing by the
                        // combined discount factor, then by the tax factor, to get back to the
                        // unit price before tax.
                        this.txtputtc.Value = this.txtputtcnet.Value / ((1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100));
                        this.txtpuht.Value = this.txtputtc.Value / ((1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100));
                        this.txttotalht.Value = this.txtpuht.Value * this.txtqte.Value;
                        this.txttotalhtnet.Value = this.txttotalht.Value * (1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100);


                        this.txtputtc.Value = this.txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        this.txttotalttc.Value = this.txtputtc.Value * this.txtqte.Value;

                        this.txttotalttcnet.Value = this.txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        this.txtputtcnet.Value = this.txttotalttcnet.Value / this.txtqte.Value;
                        break;
                    case "remise":
                        // A discount change leaves the gross values as they are and only rebuilds
                        // the net totals and the net unit price.
                        this.txttotalhtnet.Value = this.txttotalht.Value * (1 - this.txtremise.Value / 100) * (1 - this.txtremise2.Value / 100) * (1 - this.txtremise3.Value / 100);

                        this.txttotalttcnet.Value = this.txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + (rr.tva) / 100);
                        this.txtputtcnet.Value = this.txttotalttcnet.Value / this.txtqte.Value;
                        break;

                }

                // Runs after every case, so the read-only overall discount always matches the
                // final net and gross totals before tax.
                this.txtremise4.Value = (1 - this.txttotalhtnet.Value / this.txttotalht.Value) * 100;
            }

           
            catch (Exception ex)
            {
            }
            // This sits outside the try so the guard is cleared even after an exception; the early
            // return clears it itself. Otherwise every later edit would be ignored.
            currentcalc = false;
        }

        /// <summary>
        /// A quantity change is mirrored into the package count before the line is recalculated.
        /// Example: 24 units with 12 per package gives 2 packages.
        /// </summary>
        private void txtqte_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                if (Qtecolisage > 0 && !isupdateglobal)
                {
                    isupdateglobal = true;
                    // When txtqteglobal's handler set this quantity, isupdateglobal is already
                    // true, so this conversion is skipped and the package count is not written
                    // back.
                    txtqteglobal.Value = txtqte.Value / Qtecolisage;
                }

                calculprix("qte");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Editing the total before tax recalculates the unit price from it; the same guard pattern
        /// as the other field handlers.
        /// </summary>
        private void txttotalht_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                calculprix("totalht");

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Typing a net total lets calculprix work the discount rate back out from it, rather than
        /// applying the current rates.
        /// </summary>
        private void txttotalhtnet_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                calculprix("totalhtnet");

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Only the first discount field has a handler here; it recalculates the net amounts from
        /// the three current rates.
        /// </summary>
        private void txtremise_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                calculprix("remise");

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The handlers below differ only in the field name they pass, and each one raises
        /// currentcalc before calling calculprix.
        /// </summary>
        private void txtputtc_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                calculprix("puttc");

            }
            catch (Exception ex)
            {
            }
        }

        private void txtputtcnet_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                calculprix("puttcnet");

            }
            catch (Exception ex)
            {
            }
        }

        private void txttotalttc_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                calculprix("totalttc");

            }
            catch (Exception ex)
            {
            }
        }

        private void txttotalttcnet_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                calculprix("totalttcnet");

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Fills the fields from rr once the window has loaded. currentcalc stays raised the whole
        /// time, so each field assignment's change event returns at once and the stored values are
        /// shown as they are, not recalculated.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                currentcalc = true;

                // The net totals are set before the gross ones, so the later assignments can't
                // overwrite them through any handler.
                this.txttotalhtnet.EditValue = rr.totalhtnet;
                this.txttotalttcnet.EditValue = rr.totalttcnet;
                this.txtpuht.EditValue = rr.prixht;
                this.txtqte.EditValue = rr.qte;
                this.txttotalht.EditValue = rr.totalht;
                this.txtremise.EditValue = rr.remise;
                this.txtremise2 .EditValue = rr.remise2;
                this.txtremise3.EditValue = rr.remise3;
                this.txtputtc .EditValue =rr.prixttc;
                this.txtputtcnet.EditValue = rr.prixttcnet;
                this.txttotalttc.EditValue = rr.totalttc;
                // When the stored total is not positive, the overall discount is shown as zero
                // instead of being divided by zero.
                this.txtremise4.Value = this.txttotalht.Value > 0 ? (1 - this.txttotalhtnet.Value / this.txttotalht.Value) * 100 : 0;

                // The package values are worked out from the loaded unit values. Because
                // currentcalc is still true, any write back into txtqte or txtpuht from the
                // package handlers does not trigger calculprix.
                if (Qtecolisage > 0)
                {
                    isupdateglobal = true;
                    txtqteglobal.Value = txtqte.Value / Qtecolisage;
                    txtpuhtglobal.Value = txtpuht.Value * Qtecolisage;
                    isupdateglobal = false;
                }


                // From here on, each user edit recalculates the line.
                currentcalc = false ;
                if (rr != null)
                    txtlibelle.Text = rr.libelle;
                if (isadd)
                    this.Title = "Ajout Ligne";
                else
                    this.Title = "Modification Ligne ";

                // Focus starts on the first discount with its text selected, so typing replaces
                // the current rate.
                txtremise.Focus();
                txtremise.SelectAll();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A package count typed by the user becomes a unit quantity. Example: 3 packages of 12
        /// give 36. Writing txtqte runs its handler, which recalculates the line but skips writing
        /// back here because isupdateglobal is set.
        /// </summary>
        private void txtqteglobal_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // Returns when the change came from a unit-side handler. The finally block still
                // clears the flag, which lets the next user edit through.
                if ( isupdateglobal ) return;
                if (Qtecolisage > 0 && txtqteglobal.Value > 0)
                {
                    isupdateglobal = true;
                    txtqte.Value = txtqteglobal.Value * Qtecolisage;
                }


            }
            catch (Exception ex)
            {
            }
            finally { isupdateglobal = false; }
        }

        /// <summary>
        /// A package price typed by the user becomes a unit price. Example: 30 for a package of 12
        /// gives 2.5. txtpuht's handler then recalculates the line without converting back.
        /// </summary>
        private void txtpuhtglobal_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (isupdateglobal) return;
                // Zero or negative package prices are not converted, so the unit price keeps its
                // last value.
                if (Qtecolisage > 0 && txtpuhtglobal.Value > 0)
                {
                    isupdateglobal = true;
                    txtpuht.Value = txtpuhtglobal.Value / Qtecolisage;
                }


            }
            catch (Exception ex)
            {
            }
            finally { isupdateglobal = false; }
        }
    }
}
