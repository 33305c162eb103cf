/*
 * Dialog that records a payment against one document (`mycbl`) and splits it into payment headers
 * and allocation rows. The constructor loads banks, payment modes and statuses from the shared
 * `mydbinit.mycontext` and starts the amount at the document's `netapayer`. The withholding
 * checkbox handlers recompute `Montantrs` and `Montantnet` from the document totals and the
 * company rate. The mode combo sets the status and the visibility of `mygroup`. The validate
 * button derives the withheld, surplus and remainder amounts, then writes them through a new
 * `departmentContext` inside one transaction before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for reglementcbl.xaml
    /// </summary>
    public partial class reglementbl : Window
    {
        /// <summary>
        /// Document being settled; its `netapayer`, `totalttc`, `clientid` and `cblid` drive every
        /// amount and the allocation rows written on validation.
        /// </summary>
        private Model.cbl mycbl;

        /// <summary>
        /// Setting `DataContext` to the window itself lets the XAML bind straight to the properties
        /// below. The entered amount starts at the full `netapayer`, so no withholding is assumed
        /// until the checkbox is ticked.
        /// </summary>
        public reglementbl(Model.cbl mycbl)
        {

            // Any exception during setup is discarded, so the window still opens with whatever was
            // assigned before the failure.
            try
            {
                InitializeComponent();
                this.mycbl = mycbl;
                this.DataContext = this;
                Selectedreglementdet = new Model.creglement();
                Montantnet = mycbl.netapayer;
                banques = mydbinit.mycontext.agencebs.ToList();
                mydate.DateTime = DateTime.Now;
                Lookupmodes = mydbinit.mycontext.modereglements.ToList();
                Lookupstatus = mydbinit.mycontext.statusreglements.ToList();
                mycombobanque.ItemsSource = banques;
                mycombobanque.SelectedValue = Myagencebid;
                mycombobanque.SelectedValuePath = "agencebid";
                mycombobanque.DisplayMemberPath = "libelle";
                // `FirstOrDefault` yields null when no bank has `Myagencebid`; `IndexOf(null)`
                // then returns -1, which leaves the combo with no selection.
                Model.agenceb banque = banques.Where(x => x.agencebid == Myagencebid).FirstOrDefault();
                mycombobanque.SelectedIndex = banques.IndexOf(banque);
                // The ids are copied from a freshly constructed `creglement`, so they hold that
                // type's default values until the user changes them.
                Mymodeid = Selectedreglementdet.modereglementid;
                Mystatusid = Selectedreglementdet.statusreglementid;
                Myagencebid = Selectedreglementdet.agencebid;
            }
            catch (Exception)
            {

            }

        }

        //Selected banqueModel
        public List<Model.agenceb> banques { get; set; }

        //Selected statusModel
        public List<Model.statusreglement> Lookupstatus { get; set; }

        //Selected modeModel
        public List<Model.modereglement> Lookupmodes { get; set; }

        //Selected montant net
        public decimal Montantnet { get; set; }

        //Selected montant retenu la source
        public decimal Montantrs { get; set; }

        //Selected reglementdet
        public virtual Model.creglement Selectedreglementdet { get; set; }

        //Selected depense
        public virtual Model.depense Selecteddepense { get; set; }

        //bool chequedetails visibility
        public bool Showinfocheque { get; set; }

        //banque id
        public int Myagencebid { get; set; }

        //mode id
        public int Mymodeid { get; set; }

        //status id
        public int Mystatusid { get; set; }
        /// <summary>
        /// Three amounts are derived before anything is written. `montanttotal` is the net amount
        /// plus any withholding. `Restituteur` is the shortfall when the remainder box is ticked.
        /// `nonaffecte` is the surplus over `netapayer`. The surplus case is tested first, so it
        /// takes precedence over the remainder case.
        /// </summary>
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A zero or negative amount stops here, before any database work.
                if (Montantnet <= 0)
                {
                    DXMessageBox.Show("Attention ,Montant non valide");
                    return;
                }


                // This local shadows the property and stays 0 unless the withholding box is
                // ticked, so a stale property value is never recorded. Example: `netapayer` 1000,
                // withholding 18, net 982 gives a `montanttotal` of 1000.
                decimal Montantrs = 0;
                decimal montanttotal = Montantnet;
                if (mychkretenue.IsChecked == true)
                {
                    Montantrs = this.Montantrs;
                    montanttotal = Montantnet + Montantrs;
                }

                decimal Restituteur = 0;
                // A remainder arises only when the box is ticked and the total falls short.
                // Example: `netapayer` 1000, net 900, no withholding gives `Restituteur` = 100.
                if (myremise.IsChecked == true && montanttotal < mycbl.netapayer)
                {
                    Restituteur = mycbl.netapayer - montanttotal;
                }

                decimal nonaffecte = 0;
                // The surplus compares the net amount alone with `netapayer`. Example: net 1200
                // against 1000 gives `nonaffecte` = 200.
                if (Montantnet > mycbl.netapayer)
                {
                    nonaffecte = Montantnet - mycbl.netapayer;
                }

                decimal Montantapayer = 0;

                // If `Commit` is never reached, disposing the transaction rolls back every row
                // added below, including those already saved by the intermediate `SaveChanges`
                // calls.
                using (var db = new Model.departmentContext())
                using (var tx = db.Database.BeginTransaction())
                {

                    if (nonaffecte > 0)
                    {

                        var creglement = db.creglements.Add(new Model.creglement
                        {
                            clientid = mycbl.clientid,
                            siteid = mydbinit.mysite.siteid,
                            date = Selectedreglementdet.date,
                            echeance = Selectedreglementdet.echeance,
                            montant = montanttotal,
                            montantnet = Montantnet,
                            montantrs = Montantrs,

                            nonaffecte = nonaffecte,
                            modereglementid = Mymodeid,
                            statusreglementid = Mystatusid,
                            numero = Selectedreglementdet.numero,
                            raisonreglement = Selectedreglementdet.raisonreglement,
                            agencereglement = Selectedreglementdet.agencereglement,
                            telreglement = Selectedreglementdet.telreglement,
                            observation = Selectedreglementdet.observation,
                            description = Selectedreglementdet.description,
                            documentid = 0,
                            typeid = 2,
                            agencebid = Myagencebid,


                        });
                        // Saving here makes the database assign `creglementid`, which the
                        // allocation rows below need as their foreign key.
                        db.SaveChanges();
                        long creglementid = creglement.Entity.creglementid;
                        // Only the part that fits the document is allocated to it. With net 1200
                        // and surplus 200, this row gets 1000 and the next row gets 200.
                        Montantapayer = Montantnet - nonaffecte;


                        db.creglementdets.Add(new Model.creglementdet
                        {
                            clientid = creglement.Entity.clientid,
                            montant = Montantapayer,
                            creglementid = creglementid,
                            documentid = mycbl.cblid,
                            typeid = 2
                        });


                        // The surplus goes to a separate allocation with type 4 and document 0
                        // rather than to the document.
                        db.creglementdets.Add(new Model.creglementdet
                        {
                            clientid = creglement.Entity.clientid,
                            montant = nonaffecte,
                            creglementid = creglementid,
                            documentid = 0,
                            typeid = 4
                        });
                    }

                    else if (Restituteur > 0)
                    {
                        // Shortfall path: the main payment is allocated in full to the document,
                        // and a second payment covers the remainder.
                        var creglement = db.creglements.Add(new Model.creglement
                        {
                            clientid = mycbl.clientid,
                            siteid = mydbinit.mysite.siteid,
                            date = Selectedreglementdet.date,
                            echeance = Selectedreglementdet.echeance,
                            montant = montanttotal,
                            montantnet = Montantnet,
                            montantrs = Montantrs,
                            modereglementid = Mymodeid,
                            statusreglementid = Mystatusid,
                            numero = Selectedreglementdet.numero,
                            raisonreglement = Selectedreglementdet.raisonreglement,
                            agencereglement = Selectedreglementdet.agencereglement,
                            telreglement = Selectedreglementdet.telreglement,
                            observation = Selectedreglementdet.observation,
                            description = Selectedreglementdet.description,
                            documentid = 0,
                            typeid = 2,
                            agencebid = Myagencebid

                        });
                        db.SaveChanges();
                        long creglementid = creglement.Entity.creglementid;




                        // The whole net amount is allocated to the document here; the shortfall is
                        // covered by the second payment below.
                        db.creglementdets.Add(new Model.creglementdet
                        {
                            clientid = creglement.Entity.clientid,
                            montant = Montantnet,
                            creglementid = creglementid,
                            documentid = mycbl.cblid,
                            typeid = 2
                        });



                        // The remainder is its own payment, with fixed mode 7 and no withholding,
                        // carrying the same date, reference and bank details as the main one.
                        var creglementrestituteur = db.creglements.Add(new Model.creglement
                        {
                            clientid = mycbl.clientid,
                            siteid = mydbinit.mysite.siteid,
                            date = Selectedreglementdet.date,
                            echeance = Selectedreglementdet.echeance,
                            montant = Restituteur,
                            montantnet = Restituteur,
                            montantrs = 0,
                            modereglementid = 7,
                            statusreglementid = Mystatusid,
                            numero = Selectedreglementdet.numero,
                            raisonreglement = Selectedreglementdet.raisonreglement,
                            agencereglement = Selectedreglementdet.agencereglement,
                            telreglement = Selectedreglementdet.telreglement,
                            observation = Selectedreglementdet.observation,
                            description = Selectedreglementdet.description,
                            documentid = 0,
                            typeid = 2,
                            agencebid = Myagencebid

                        });
                        // This save gives the remainder payment its id before its allocation row
                        // is added.
                        db.SaveChanges();
                        long Restituteurid = creglementrestituteur.Entity.creglementid;


                        // The remainder is also allocated to the same document, so the two
                        // allocations together reach `netapayer`, e.g. 900 + 100 = 1000.
                        db.creglementdets.Add(new Model.creglementdet
                        {
                            clientid = creglement.Entity.clientid,
                            montant = Restituteur,
                            creglementid = Restituteurid,
                            documentid = mycbl.cblid,
                            typeid = 2
                        });



                    }


                    else
                    {

                        // Plain path: one payment, with its whole net amount allocated to the
                        // document.
                        var creglement = db.creglements.Add(new Model.creglement
                        {
                            clientid = mycbl.clientid,
                            siteid = mydbinit.mysite.siteid,
                            date = Selectedreglementdet.date,
                            echeance = Selectedreglementdet.echeance,
                            montant = montanttotal,
                            montantnet = Montantnet,
                            montantrs = Montantrs,
                            modereglementid = Mymodeid,
                            statusreglementid = Mystatusid,
                            numero = Selectedreglementdet.numero,
                            raisonreglement = Selectedreglementdet.raisonreglement,
                            agencereglement = Selectedreglementdet.agencereglement,
                            telreglement = Selectedreglementdet.telreglement,
                            observation = Selectedreglementdet.observation,
                            description = Selectedreglementdet.description,
                            documentid = 0,
                            typeid = 2,
                            agencebid = Myagencebid

                        });
                        db.SaveChanges();
                        long creglementid = creglement.Entity.creglementid;

                        db.creglementdets.Add(new Model.creglementdet
                        {
                            clientid = creglement.Entity.clientid,
                            montant = Montantnet,
                            creglementid = creglementid,
                            documentid = mycbl.cblid,
                            typeid = 2
                        });


                    }
                    // All payment and allocation rows are written inside one transaction that is
                    // committed here. The dialog closes only if that call returns without throwing.
                    db.SaveChanges();
                    tx.Commit();
                }
                this.Close();
            }
            catch (Exception msg)
            {
                // Any failure, including a database error before commit, is shown to the user and
                // the dialog stays open.
                DXMessageBox.Show(msg.Message);
            }

        }

        /// <summary>
        /// Closes without writing anything.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reloads the mode and status lists after the window has loaded and puts keyboard focus on
        /// the amount field.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Lookupmodes = mydbinit.mycontext.modereglements.ToList();
                Lookupstatus = mydbinit.mycontext.statusreglements.ToList();
                mymontant.Focus();
            }
            catch (Exception)
            {

            }

        }

        private void ComboBoxAdv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Reads `Mymodeid` as it stands when the event fires. Mode 1 sets status 2 and the second
        /// status item; any other mode sets status 1 and the first item. The group of extra fields
        /// is shown only for modes above 1.
        /// </summary>
        private void ComboBoxAdv_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (Mymodeid == 1)
                {
                    Mystatusid = 2;
                    mycombostatus.SelectedIndex = 1;
                }
                else
                {
                    Mystatusid = 1;
                    mycombostatus.SelectedIndex = 0;
                }

                mygroup.Visibility = Mymodeid > 1 ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// Makes Enter act like Tab by moving focus to the next element.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);

                    // Gets the element with keyboard focus.
                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

                    // Change keyboard focus.
                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(tRequest);
                    }
                    // Marking the key handled keeps Enter from also reaching the focused control's
                    // own handling.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Branches on `IsChecked` rather than assuming a state, so it gives the same result as the
        /// unchecked handler whichever event fires.
        /// </summary>
        private void mychkretenue_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mychkretenue.IsChecked == true)
                {
                    // The withholding is a percentage of `totalttc` and is subtracted from
                    // `netapayer`. Example: `totalttc` 1200 at rate 1.5 gives 18, so a `netapayer`
                    // of 1000 leaves a net of 982.
                    Montantrs = mycbl.totalttc * mydbinit.mysociete.tauxrs / 100;
                    myretenue.Visibility = Visibility.Visible;
                    myretenue.Value = (double)Montantrs;

                    Montantnet = mycbl.netapayer - Montantrs;
                    mymontant.Value = Montantnet;

                }
                else
                {
                    // Unticking clears the withholding and restores the full `netapayer` as the
                    // net amount.
                    Montantrs = 0;
                    myretenue.Visibility = Visibility.Hidden;
                    myretenue.Value = 0;

                    Montantnet = mycbl.netapayer;
                    mymontant.Value = Montantnet;

                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Uses the same branching as the checked handler, so both events leave the amounts and the
        /// field visibility consistent.
        /// </summary>
        private void mychkretenue_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mychkretenue.IsChecked == true)
                {
                    Montantrs = mycbl.totalttc * mydbinit.mysociete.tauxrs / 100;
                    myretenue.Visibility = Visibility.Visible;
                    myretenue.Value = (double)Montantrs;

                    Montantnet = mycbl.netapayer - Montantrs;
                    mymontant.Value = Montantnet;

                }
                else
                {
                    Montantrs = 0;
                    myretenue.Visibility = Visibility.Hidden;
                    myretenue.Value = 0;

                    Montantnet = mycbl.netapayer;
                    mymontant.Value = Montantnet;

                }
            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// Highlights the button while it has keyboard focus.
        /// </summary>
        private void Button_GotFocus(object sender, RoutedEventArgs e)
        {
            mybutton.Background = Brushes.LimeGreen;
        }

        /// <summary>
        /// Restores the button's normal background colour when focus leaves it.
        /// </summary>
        private void Button_LostFocus(object sender, RoutedEventArgs e)
        {

            mybutton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#253a51");

        }

        /// <summary>
        /// Any exception from the keyboard launch is discarded so the dialog keeps working.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                KeyboardManager.LaunchOnScreenKeyboard();
            }
            catch (Exception)
            {

            }
        }
    }
}
