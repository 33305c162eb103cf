/*
 * Keeps the price fields of one sales detail line consistent: quantity, unit HT, gross and net HT,
 * discount percentage and amount, unit and line TTC, and the DC, FODEC and TVA amounts. Each
 * editable price setter stores its value, raises a change notification and passes a key naming the
 * edited field to MychangePrix. Mycalcul_prix branches on the same keys and recomputes the other
 * fields, either forward from HT or backward from TTC, holding IsLockedPrix true while it writes.
 * Width and length can set the quantity, and a product id picks a product out of LookUpproduits.
 * remplir_griddet reloads the grid rows for the current document type, and Adddetail clears the
 * description fields before a new line is entered.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Input;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// ViewModel for details on sales (detail de vente) in the Galvalia application.
    /// Handles product selection and price calculations.
    /// </summary>
    public partial class detailventeViewModel : ViewModelBase
    {
        /// <summary>
        /// Recalculate prices based on which component was edited (quantity, HT, net HT, TTC, remise, vremise, netttc).
        /// Uses itemcode to branch behavior.
        /// </summary>
        /// <param name="itemcode">Key indicating which value changed</param>
        private void Mycalcul_prix(string itemcode)
        {
            // Recomputes the whole price line from the single field named by itemcode. Each branch
            // reads the edited value and the stored rates Mytauxdc, Mytauxfodec and Mytauxtva,
            // then writes the derived fields back through their property setters. The netht branch
            // hands its work to the brutht or vremise branch by calling this method again. In the
            // forward branches, DC and FODEC are percentages of net HT, and TVA is a percentage of
            // net HT already raised by DC plus FODEC.
            decimal mybrutht, mynetht, myttc, mynetttc, myqte, myht;
            mybrutht = 0;
            mynetht = 0;
            myttc = 0;
            mynetttc = 0;
            myqte = 0;
            decimal myremise = 0;
            decimal myvremise;
            try
            {
                // IsLockedPrix is raised before any property is written here and is cleared in the
                // finally block, so it is reset even when a branch returns early or an exception
                // is swallowed.
                IsLockedPrix = true;
                switch (itemcode)
                {
                    case "qte":
                        // User edited quantity -> recompute everything from current qte & ht
                        myqte = Myqte;
                        myht = Myht;
                        // Example: qte 10 and unit HT 5 give a gross HT of 50; with a 10 %
                        // discount, Myvremise becomes 5 and net HT 45.
                        mybrutht = myqte * myht;
                        Mybrutht = mybrutht;
                        myremise = Myremise;
                        Myvremise = mybrutht * myremise / 100;
                        mynetht = mybrutht * (1 - myremise / 100);
                        Mynetht = mynetht;
                        mybrutht = mynetht;  // Net HT used for taxes
                        // Continuing the example with DC 0 %, FODEC 1 % and TVA 19 %: Myvdc is 0
                        // and Myvfodec 0.45. The TVA base then becomes 45.45 and Myvtva 8.6355.
                        Myvdc = mybrutht * Mytauxdc / 100;
                        Myvfodec = mybrutht * Mytauxfodec / 100;
                        mybrutht = mybrutht * (1 + (Mytauxdc + Mytauxfodec) / 100);
                        Myvtva = mybrutht * Mytauxtva / 100;
                        // Net TTC
                        mybrutht = mynetht * (1 + (Mytauxfodec + Mytauxdc) / 100) *
                                   (1 + (Mytauxtva / 100));
                        mynetttc = mybrutht;
                        Mynetttc = mynetttc;
                        break;

                    case "ht":
                        // User edited unit HT -> recompute totals
                        myqte = Myqte;
                        // A non-positive quantity leaves every field as it was. Returning here
                        // also skips the three tax notifications at the end of the method, while
                        // the finally block still runs.
                        if (myqte <= 0) return;
                        myht = Myht;
                        mybrutht = myqte * myht;
                        Mybrutht = mybrutht;
                        myremise = Myremise;
                        Myvremise = mybrutht * myremise / 100;
                        mynetht = mybrutht * (1 - myremise / 100);
                        Mynetht = mynetht;
                        mybrutht = mynetht;
                        // The unit HT is kept aside so that the unit TTC goes through the same DC,
                        // FODEC and TVA factors as the line total, but without the discount.
                        myttc = myht;  // To compute unit TTC
                        Myvdc = mybrutht * Mytauxdc / 100;
                        Myvfodec = mybrutht * Mytauxfodec / 100;
                        mybrutht = mybrutht * (1 + (Mytauxdc + Mytauxfodec) / 100);
                        Myvtva = mybrutht * Mytauxtva / 100;
                        // Unit TTC chain
                        myttc =  myttc *
                                (1 + (Mytauxfodec + Mytauxdc) / 100) *
                                (1 + (Mytauxtva / 100));
                        Myttc = myttc;
                        mynetttc = mynetht * (1 + (Mytauxfodec + Mytauxdc) / 100) *
                                   (1 + (Mytauxtva / 100));
                        Mynetttc = mynetttc;
                        break;

                    case "brutht":
                        // User edited gross HT -> derive unit HT then recompute
                        myqte = Myqte;
                        if (myqte <= 0) return;
                        mybrutht = Mybrutht;
                        // Unit HT is derived back from the gross total; for example, a gross of 50
                        // over qte 4 gives 12.5. The qte check above keeps this from dividing by
                        // zero.
                        myht = mybrutht / myqte;
                        Myht = myht;
                        myremise = Myremise;
                        Myvremise = mybrutht * myremise / 100;
                        mynetht = mybrutht * (1 - myremise / 100);
                        Mynetht = mynetht;
                        mybrutht = mynetht;
                        // Tax chain
                        Myvdc = mybrutht * Mytauxdc / 100;
                        Myvfodec = mybrutht * Mytauxfodec / 100;
                        mybrutht = mybrutht * (1 + (Mytauxdc + Mytauxfodec) / 100);
                        Myvtva = mybrutht * Mytauxtva / 100;
                        myttc = myht * (1 + (Mytauxfodec + Mytauxdc) / 100) *
                                       (1 + (Mytauxtva / 100));
                        Myttc = myttc;
                        mynetttc = mynetht * (1 + (Mytauxfodec + Mytauxdc) / 100) *
                                   (1 + (Mytauxtva / 100));
                        Mynetttc = mynetttc;
                        break;

                    case "netht":
                        // If no remise, only adjust unit HT; else recalc remise
                        if (Mynetht > Mybrutht)
                        {
                            Myremise = 0;
                            Myvremise = 0;
                            Mybrutht = Mynetht;
                            Mycalcul_prix("brutht");
                        }
                        else
                        {
                            // Otherwise the gap between gross and net becomes the discount amount,
                            // and the vremise branch turns it into a percentage. For example,
                            // gross 100 and net 90 give Myvremise 10 and Myremise 10 %.
                            myvremise = Mybrutht - Mynetht;
                            Myvremise = myvremise;
                            Mycalcul_prix("vremise");
                        }
                        break;

                    case "ttc":
                        // User edited unit TTC
                        myttc = Myttc;
                        // The edited unit TTC is treated as a price before discount. It is
                        // multiplied by qte, then TVA is stripped, then DC plus FODEC, in reverse
                        // order of the forward chain. Example: unit TTC 11.9, qte 1, TVA 19 % and
                        // DC and FODEC at 0 give a TVA amount of 1.9 and a gross HT of 10.
                        mybrutht = myttc * Myqte;
                        Myvdc = 0;
                        Myvfodec = 0;
                        Myvtva = 0;
                        mybrutht = mybrutht / (1 + Mytauxtva / 100);
                        Myvtva = mybrutht * Mytauxtva / 100;
                        mybrutht = mybrutht / (1 + (Mytauxfodec + Mytauxdc) / 100);
                        // In this branch the TVA, DC and FODEC amounts are taken from the gross HT
                        // before the discount is applied further down, whereas the forward
                        // branches tax the net HT.
                        Myvdc = mybrutht * Mytauxdc / 100;
                        Myvfodec = mybrutht * Mytauxfodec / 100;
                        myqte = Myqte;
                        // The quantity is checked only after the tax amounts are written. With qte
                        // at zero the gross is zero, so those amounts are zero, and the line
                        // totals are cleared before returning.
                        if (myqte <= 0)
                        {
                            Mybrutht = 0;
                            Mynetht = 0;
                            Mynetttc = 0;
                            return;
                        }
                        myht = mybrutht / myqte;
                        Myht = myht;
                        myht = mybrutht / myqte;
                        Mybrutht = mybrutht;

                        // Apply remise
                        Myvremise = mybrutht * Myremise / 100;
                        mynetht = mybrutht * (1 - Myremise / 100);
                        Mynetht = mynetht;
                        // Net TTC
                        mybrutht = mynetht * (1 + (Mytauxfodec + Mytauxdc) / 100) *
                                (1 + (Mytauxtva / 100));
                        mynetttc = mybrutht;
                        Mynetttc = mynetttc;
                        break;

                    case "remise":
                        // User edited discount % -> recompute vremise and net HT
                        myqte = Myqte;
                        if (myqte <= 0) return;
                        // The stored gross HT is reused as it is rather than recomputed from qte ×
                        // unit HT; only the discount and the values that follow it change.
                        mybrutht = Mybrutht;
                        myht = Myht;
                        Myvremise = mybrutht * Myremise / 100;
                        mynetht = mybrutht * (1 - Myremise / 100);
                        Mynetht = mynetht;
                        mybrutht = mynetht;
                        Myvdc = mybrutht * Mytauxdc / 100;
                        Myvfodec = mybrutht * Mytauxfodec / 100;
                        mybrutht = mybrutht * (1 + (Mytauxdc + Mytauxfodec) / 100);
                        Myvtva = mybrutht * Mytauxtva / 100;
                        mybrutht = mynetht * (1 + (Mytauxfodec + Mytauxdc) / 100) *
                                   (1 + (Mytauxtva / 100));
                        mynetttc = mybrutht;
                        Mynetttc = mynetttc;
                        break;

                    case "vremise":
                        // User edited remise value (amount)
                        myqte = Myqte;
                        if (myqte <= 0) return;
                        mybrutht = Mybrutht;
                        myht = Myht;
                        // The amount is turned into a percentage of the gross; for example, 5 on a
                        // gross of 50 gives 10 %. A zero gross yields 0 % instead of dividing by
                        // zero.
                        Myremise = mybrutht != 0 ? (Myvremise / mybrutht) * 100 : 0;
                        mynetht = mybrutht * (1 - Myremise / 100);
                        Mynetht = mynetht;
                        mybrutht = mynetht;
                        Myvdc = mybrutht * Mytauxdc / 100;
                        Myvfodec = mybrutht * Mytauxfodec / 100;
                        mybrutht = mybrutht * (1 + (Mytauxdc + Mytauxfodec) / 100);
                        Myvtva = mybrutht * Mytauxtva / 100;
                        mybrutht = mynetht * (1 + (Mytauxfodec + Mytauxdc) / 100) *
                                   (1 + (Mytauxtva / 100));
                        mynetttc = mybrutht;
                        Mynetttc = mynetttc;
                        break;

                    case "netttc":
                        // User edited net TTC -> derive HT & taxes backward
                        myqte = Myqte;
                        if (myqte <= 0) return;
                        // Net TTC is unwound in the same order as in the ttc branch, but here the
                        // result is the net HT after discount, not the gross.
                        mybrutht = Mynetttc;

                        Myvdc = 0;
                        Myvfodec = 0;
                        Myvtva = 0;
                        mybrutht /= (1 + Mytauxtva / 100);
                        Myvtva = mybrutht * Mytauxtva / 100;
                        mybrutht /= (1 + (Mytauxfodec + Mytauxdc) / 100);
                        Myvdc = mybrutht * Mytauxdc / 100;
                        Myvfodec = mybrutht * Mytauxfodec / 100;

                         mynetht = mybrutht;
                        Mynetht = mynetht;

                        // Check whether existing Mybrutht can accommodate mynetht
                        if ((Mybrutht < mynetht) || (Mybrutht <= 0))
                        {
                            if (Myremise > 0)
                            {
                                mybrutht /= (1 - Myremise / 100);
                                Myvremise = mybrutht * (Myremise / 100);
                            }
                            Mybrutht = mybrutht;

                            // Unit HT and unit TTC are then derived from the rebuilt gross; for
                            // example, a gross of 100 over qte 4 gives a unit HT of 25.
                            myht = mybrutht / myqte;
                            Myht = myht;

                            mybrutht = mynetht;

                            myttc = myht *
                                    (1 + (Mytauxfodec + Mytauxdc) / 100) *
                                    (1 + (Mytauxtva / 100));
                            Myttc = myttc;
                        }
                        else
                        {
                            // Backward compute remise to fit the net HT
                            mybrutht = (1 - (mynetht / Mybrutht)) * 100;
                            Myremise = mybrutht;
                            Myvremise = Mybrutht * (Myremise / 100);
                        }
                        break;

                    case "netuttc":
                        // User edited net unit TTC -> multiply by qte then treat as netttc
                        myqte = Myqte;
                        if (myqte <= 0) return;

                        // The net unit TTC times qte becomes the line net TTC; for example,
                        // 5.40855 × 10 = 54.0855. The rest of this branch repeats the netttc steps
                        // on that total.
                        mybrutht = Mynetuttc * myqte;
                        Mynetttc = mybrutht;
                        IsLockedPrix = true;

                        Myvdc = 0;
                        Myvfodec = 0;
                        Myvtva = 0;
                        mybrutht /= (1 + Mytauxtva / 100);
                        Myvtva = mybrutht * Mytauxtva / 100;
                        mybrutht /= (1 + (Mytauxfodec + Mytauxdc) / 100);
                        Myvdc = mybrutht * Mytauxdc / 100;
                        Myvfodec = mybrutht * Mytauxfodec / 100;

                        mynetht = mybrutht;
                        Mynetht = mynetht;
                        if ((Mybrutht < mynetht) || (Mybrutht <= 0))
                        {
                            if (Myremise > 0)
                            {
                                mybrutht /= (1 - (Myremise / 100));
                                Myvremise = mybrutht * (Myremise / 100);
                            }
                            Mybrutht = mybrutht;

                            myht = mybrutht / myqte;
                            Myht = myht;

                            mybrutht = mynetht;

                            myttc = myht *
                                    (1 + (Mytauxfodec + Mytauxdc) / 100) *
                                    (1 + (Mytauxtva / 100));
                            Myttc = myttc;
                        }
                        else
                        {
                            mybrutht = (1 - (mynetht / Mybrutht)) * 100;
                            Myremise = mybrutht;
                            Myvremise = Mybrutht * (Myremise / 100);
                        }
                        break;
                }

                // Notify UI
                RaisePropertyChanged("Myvdc");
                RaisePropertyChanged("Myvfodec");
                RaisePropertyChanged("Myvtva");
            }
            catch (Exception ex)
            {
                // Any exception ends the recalculation silently, and whatever fields were already
                // written keep their new values.
                return;
            }
            finally
            {
                IsLockedPrix = false; // Unlock to allow subsequent recalculations
            }
        }

        /// <summary>
        /// Populate grid collection depending on current document type.
        /// Each document type has its related "detc..." collection.
        /// </summary>
        private void remplir_griddet()
        {
            // Rebuilds the grid source for the current document. Each Mytypeid listed below
            // selects its own detail table, keeps the rows whose document key equals Mydocumentid,
            // orders them by ordre descending, and passes that query to the matching
            // GetProduitInfo.
            try
            {
                if (_Listedets != null)
                {
                    // The old collection is emptied before it is replaced, so anything still
                    // holding the previous instance sees it empty. For a Mytypeid with no case
                    // below, the emptied collection stays in _Listedets and the notification still
                    // fires.
                    _Listedets.Clear();
                }

                switch (Mytypeid)
                {
                    case 0: // Quote detail
                        _Listedets = new ObservableCollection<object>(
                             detcdevis.GetProduitInfo(mycontext.detcdeviss.Where(x => x.cdevisid == Mydocumentid).OrderByDescending(x => x.ordre))

                        );
                        break;

                    case 1: // Purchase order detail
                        _Listedets = new ObservableCollection<object>(
                            detcc.GetProduitInfo(mycontext.detccs.Where(x => x.ccommandeid == Mydocumentid).OrderByDescending(x => x.ordre))

                        );
                        break;

                    case 2: // Delivery bill detail
                        _Listedets = new ObservableCollection<object>(
                           (detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.cblid == Mydocumentid).OrderByDescending(x => x.ordre)))
                        );
                        break;

                    case 20: // Delivery note (variant)
                        _Listedets = new ObservableCollection<object>(
                            detcblt.GetProduitInfo(mycontext.detcblts.Where(x => x.cbltid == Mydocumentid).OrderByDescending(x => x.ordre))
                        );
                        break;

                    case 3: // Invoice detail
                        _Listedets = new ObservableCollection<object>(
                            detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.cfactureid == Mydocumentid).OrderByDescending(x => x.ordre))
                        );
                        break;

                    case 5: // "Bon de reception" / receipt detail
                        _Listedets = new ObservableCollection<object>(
                            detcbr.GetProduitInfo(mycontext.detcbrs.Where(x => x.cbrid == Mydocumentid).OrderByDescending(x => x.ordre))
                        );
                        break;

                    case 6: // Credit note
                        _Listedets = new ObservableCollection<object>(
                             detcavoir.GetProduitInfo(mycontext.detcavoirs.Where(x => x.cavoirid == Mydocumentid).OrderByDescending(x => x.ordre))
                        );
                        break;

                    case 4: // Ticket
                        _Listedets = new ObservableCollection<object>(
                            detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.cticketid == Mydocumentid).OrderByDescending(x => x.ordre))
                        );
                        break;
                }

                // A single notification after the switch is enough, because _Listedets is replaced
                // by a new instance rather than filled in place.
                RaisePropertyChanged("Listedets");  // Notify UI binding
            }
            catch (Exception ex)
            {
                // Errors are ignored
            }
        }

        // Description properties ------------------------------------------------

        /// <summary>
        /// Short product description (bound to UI)
        /// </summary>
        public string Mydescription
        {
            // Like the other notifying properties in this file, the setter raises its change
            // notification even when the assigned value equals the stored one.
            get { return mydescription; }
            set
            {
                if (mydescription != value)
                {
                    mydescription = value;
                }

                RaisePropertyChanged("Mydescription");
            }
        }

        /// <summary>
        /// Technical product description (bound to UI)
        /// </summary>
        public string Mydescriptiontechnique
        {
            get { return mydescriptiontechnique; }
            set
            {
                if (mydescriptiontechnique != value)
                {
                    mydescriptiontechnique = value;
                }

                RaisePropertyChanged("Mydescriptiontechnique");
            }
        }

        // Stock
        public decimal Mystock
        {
            // Stock only notifies; nothing in this file derives it or reacts to it.
            get { return _Mystock; }
            set
            {
                if (_Mystock != value)
                {
                    _Mystock = value;
                }

                RaisePropertyChanged("Mystock");
            }
        }

        // Last sale unit HT for this product
        public decimal Mylastventeht { get; set; }

        // Last date string (formatted)
        public string Mylastdate { get; set; }

        /// <summary>
        /// Width for dimension-based quantity calculation (if Showdimention enabled)
        /// </summary>
        public decimal Mylargeur
        {
            // Width and length together feed the quantity. For example, width 2.5 and length 4
            // give Myqte 10, and that assignment runs the quantity setter together with its price
            // recalculation.
            get { return mylargeur; }
            set
            {
                if (mylargeur != value)
                {
                    mylargeur = value;
                }

                RaisePropertyChanged("Mylargeur");

                // If dimension mode is on, auto-update quantity as Width * Length
                if ((Showdimention) && (Mylargeur > 0) && (Mylongueur > 0))
                {
                    // The quantity is overwritten only when dimension mode is on and both sides
                    // are positive; a zero or negative side leaves the last quantity in place.
                    Myqte = Mylargeur * Mylongueur;
                }
            }
        }

        /// <summary>
        /// Toggle to enable width/length surface quantity logic
        /// </summary>
        public bool Showdimention
        {
            // Showdimention raises no change notification. Switching it on does not recompute the
            // quantity until width or length is set again.
            get { return _showdimention; }
            set { _showdimention = value; }
        }

        /// <summary>
        /// Length for dimension-based quantity calculation (if Showdimention enabled)
        /// </summary>
        public decimal Mylongueur
        {
            get { return mylongueur; }
            set
            {
                if (mylongueur != value)
                {
                    mylongueur = value;
                }

                RaisePropertyChanged("Mylongueur");

                // Same rule as in the width setter, so editing either dimension refreshes the
                // quantity.
                if ((Showdimention) && (Mylargeur > 0) && (Mylongueur > 0))
                {
                    Myqte = Mylargeur * Mylongueur;
                }
            }
        }

        /// <summary>
        /// Quantity (units). When changed, recalculates pricing.
        /// </summary>
        public decimal Myqte
        {
            get { return _Myqte; }
            set
            {
                if (_Myqte != value)
                {
                    _Myqte = value;
                }

                // Order matters here: MychangePrix receives the qte key on every assignment,
                // including an unchanged value. Verifremisebyinterval runs only afterwards, and
                // only when remisebyinterval on mydbinit is true.
                RaisePropertyChanged("Myqte");

                // Recalculate with "qte" mode
                MychangePrix("qte");

                // Optional business rule: apply discount by interval when quantity changes
                if (mydbinit.remisebyinterval)
                {
                    Verifremisebyinterval();
                }
            }
        }

        /// <summary>
        /// Quantity in other units (display/secondary)
        /// </summary>
        public decimal Myqtebyunite
        {
            // Unlike Myqte, this quantity and Mynbrunite below only notify and never pass a key to
            // MychangePrix.
            get { return _Myqtebyunite; }
            set
            {
                if (_Myqtebyunite != value)
                {
                    _Myqtebyunite = value;
                }

                RaisePropertyChanged("Myqtebyunite");
            }
        }

        // Number of units
        public decimal Mynbrunite
        {
            get { return _Mynbrunite; }
            set
            {
                if (_Mynbrunite != value)
                {
                    _Mynbrunite = value;
                }

                RaisePropertyChanged("Mynbrunite");
            }
        }

        /// <summary>
        /// Unit HT price (excluding taxes) - triggers recalculation.
        /// </summary>
        public decimal Myht
        {
            get { return _Myht; }
            set
            {
                if (_Myht != value)
                {
                    _Myht = value;
                }

                RaisePropertyChanged("Myht");
                // Each price setter passes the key of a branch of Mycalcul_prix: "ht" here, then
                // "brutht", "netht", "ttc", "netuttc", "netttc", "remise" and "vremise" in the
                // setters below.
                MychangePrix("ht");
            }
        }

        /// <summary>
        /// Gross HT for the line (before discount), changes cascade.
        /// </summary>
        public decimal Mybrutht
        {
            get { return _Mybrutht; }
            set
            {
                if (_Mybrutht != value)
                {
                    _Mybrutht = value;
                }

                RaisePropertyChanged("Mybrutht");
                MychangePrix("brutht");
            }
        }

        /// <summary>
        /// Net HT (after discount). Editing it triggers pricing logic for discount or prices.
        /// </summary>
        public decimal Mynetht
        {
            get { return _Mynetht; }
            set
            {
                if (_Mynetht != value)
                {
                    _Mynetht = value;
                }

                RaisePropertyChanged("Mynetht");
                MychangePrix("netht");
            }
        }

        /// <summary>
        /// Unit TTC (including taxes). Editing triggers taxed pricing.
        /// </summary>
        public decimal Myttc
        {
            get { return _Myttc; }
            set
            {
                if (_Myttc != value)
                {
                    _Myttc = value;
                }

                RaisePropertyChanged("Myttc");
                MychangePrix("ttc");
            }
        }

        /// <summary>
        /// Net unit TTC (after discount) - triggers pricing 'netuttc'.
        /// </summary>
        public decimal Mynetuttc
        {
            get { return _Mynetuttc; }
            set
            {
                if (_Mynetuttc != value)
                {
                    _Mynetuttc = value;
                }

                RaisePropertyChanged("Mynetuttc");
                MychangePrix("netuttc");
            }
        }

        /// <summary>
        /// Net TTC for the line - triggers pricing 'netttc' and updates the net unit TTC.
        /// </summary>
        public decimal Mynetttc
        {
            get { return _Mynetttc; }
            set
            {
                if (_Mynetttc != value)
                {
                    _Mynetttc = value;
                }

                RaisePropertyChanged("Mynetttc");
                MychangePrix("netttc");

                try
                {
                    // Compute net unit TTC from net line TTC
                    IsLockedPrix = true;
                    // After the netttc recalculation, the unit net TTC is derived; for example,
                    // 54.0855 over qte 10 gives 5.40855. With qte at zero or below, the line total
                    // itself is used instead of dividing.
                    Mynetuttc = (Myqte > 0)? Mynetttc / Myqte : Mynetttc;
                    RaisePropertyChanged("Mynetuttc");
                    IsLockedPrix = false;
                }
                catch(Exception ex)
                {
                    // Suppressed
                }
                
            }
        }

        /// <summary>
        /// Discount percentage (triggers recalculation 'remise').
        /// </summary>
        public decimal Myremise
        {
            get { return _Myremise; }
            set
            {
                if (_Myremise != value)
                {
                    _Myremise = value;
                }

                RaisePropertyChanged("Myremise");
                MychangePrix("remise");
            }
        }

        /// <summary>
        /// Discount amount (triggers recalculation 'vremise').
        /// </summary>
        public decimal Myvremise
        {
            get { return _Myvremise; }
            set
            {
                if (_Myvremise != value)
                {
                    _Myvremise = value;
                }

                RaisePropertyChanged("Myvremise");
                MychangePrix("vremise");
            }
        }

        /// <summary>
        /// Selected product ID (nullable). Setting it loads the SelectedProduct object from LookUpproduits.
        /// </summary>
        public long? Myproduitid
        {
            get
            {
                return _Myproduitid;
            }
            set
            {
                // Unlike the other setters, an unchanged id returns before notifying, so the
                // product lookup runs only on a real change.
                if (_Myproduitid == value)
                {
                    return;
                }
                if (_Myproduitid != value)
                {
                    _Myproduitid = value;
                }
                RaisePropertyChanged("Myproduitid");

                // Attempt to locate product object in lookup
                if ((Myproduitid > 0))
                {
                    // A null or non-positive id skips the lookup and keeps the previous
                    // SelectedProduct. An id that is absent from LookUpproduits sets
                    // SelectedProduct to null through FirstOrDefault.
                    SelectedProduct = LookUpproduits.Where(x => x.produitid == Myproduitid).FirstOrDefault();
                    RaisePropertyChanged("SelectedProduct");
                }
            }
        }

        /// <summary>
        /// TVA amount (computed).
        /// </summary>
        public decimal Myvtva
        {
            // The TVA, DC and FODEC amounts are outputs of Mycalcul_prix; unlike the price fields,
            // setting them passes no key to MychangePrix.
            get { return _Myvtva; }
            set
            {
                if (_Myvtva != value)
                {
                    _Myvtva = value;
                }

                RaisePropertyChanged("Myvtva");
            }
        }

        /// <summary>
        /// DC amount (computed).
        /// </summary>
        public decimal Myvdc
        {
            get { return _Myvdc; }
            set
            {
                if (_Myvdc != value)
                {
                    _Myvdc = value;
                }

                RaisePropertyChanged("Myvdc");
            }
        }

        /// <summary>
        /// FODEC amount (computed).
        /// </summary>
        public decimal Myvfodec
        {
            get { return _Myvfodec; }
            set
            {
                if (_Myvfodec != value)
                {
                    _Myvfodec = value;
                }

                RaisePropertyChanged("Myvfodec");
            }
        }

        /// <summary>
        /// Gross weight.
        /// </summary>
        public decimal Mypoidbrut
        {
            // The gross and net weights only notify; nothing in this file derives them from the
            // quantity.
            get { return mypoidbrut; }
            set
            {
                if (mypoidbrut != value)
                {
                    mypoidbrut = value;
                }

                RaisePropertyChanged("Mypoidbrut");
            }
        }

        /// <summary>
        /// Net weight.
        /// </summary>
        public decimal Mypoidnet
        {
            get { return myPoidnet; }
            set
            {
                if (myPoidnet != value)
                {
                    myPoidnet = value;
                }

                RaisePropertyChanged("Mypoidnet");
            }
        }

        // Commands (bound in XAML or code)
        public ICommand GetLookUpEditCommand { get; private set; }

        /// <summary>
        /// Command invoked when the user wants to add a detail line (new product).
        /// Clears description fields and shows the product panel for form input.
        /// </summary>
        [Command]
        public void Adddetail()
        {
            // Unlike the other methods here, a failure is shown to the user through DXMessageBox
            // instead of being swallowed.
            try
            {
                // Prepare for a new detail entry
                MyCurrentItem = null;

                Mydescription = "";                    // Clear short description
                RaisePropertyChanged("Mydescription");

                Mydescriptiontechnique = "";            // Clear technical description
                RaisePropertyChanged("Mydescriptiontechnique");

                // Show product selection / input panel (if not already visible)
                if (ShowProductsPanel == false)
                {
                    // This method only ever raises the panel flag and never lowers it.
                    ShowProductsPanel = true;
                    RaisePropertyChanged("ShowProductsPanel");
                }
            }
            catch (Exception ex)
            {
                // Report error to user
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
