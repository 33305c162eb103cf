/*
 * Handles cashier input on the current sales ticket: scanned or typed codes, quantity changes,
 * dose, millilitre and pack entries, and removing one line or every line. Most handlers first
 * check that the ticket belongs to the open cash journal and has no payment. Scanned text either
 * becomes a new quantity for the selected line, or is looked up as a product that ExecuteDetail
 * then adds. Quantity handlers share Myqte, Selecteddetcticket and MyCurrentItem. They run
 * Remplirprix, then MychangePrix("qte"), then copy the computed totals into the line and save it
 * through a new departmentContext or through ExecuteSavedetcticket. After a database write,
 * remplir_grid and myrefresh reload the grid, and the saved grid index is put back.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Data;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
using Dapper;
using Syncfusion.Windows.Controls.Grid;
using Galvalia.Common;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.EntityFrameworkCore;
using Galvalia.Views;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid.HitInfo;
using Microsoft.Xaml.Behaviors;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    public partial class caisseViewModel : ViewModelBase
    {
        #region Control de saisie code à barre

        /// <summary>
        /// // Lecteur code à barre
        /// </summary>
        /// <param name="obj"></param>
        public void BarcodeKeyDown(object obj)
        {
            // Every exit, including the early returns, runs the finally block, which clears
            // BarCode and the Vbarcode text box so the next scan starts empty.
            try
            {
                if (string.IsNullOrEmpty(BarCode))
                {
                    return;
                }
                // A ticket from another cash journal is read-only here, so no scan may change it.
                if (CurrentCtickt.journalcaisseid != mydbinit.CurrentJournalCaisse.journalcaisseid)
                {
                    DXMessageBox.Show("Information", "Ce ticket est non modifiable !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Amounts are rounded to 3 decimals before testing for zero. A ticket with a
                // deposit and nothing left to pay, or a return ticket with nothing left to pay,
                // counts as settled.
                if ((CurrentCtickt.acompte > 0 && decimal.Round(CurrentCtickt.netapayer, 3) == 0) ||
                    (decimal.Round(CurrentCtickt.netapayer, 3) == 0 && CurrentCtickt.retour == true))
                {
                    DXMessageBox.Show("Information", "Ce ticket est payé!!Merci de supprimer le paiement pour la modifier!!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // A deposit alone also blocks editing, even when part of the amount is still due.
                if (CurrentCtickt.acompte > 0)
                {
                    DXMessageBox.Show("Information", "Merci de supprimer le paiement pour  modifier ce ticket !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The "*99" code resets the quick-product fields to quantity 1, price 0 and no
                // description, and raises change notifications so the dialog shows them. It then
                // opens ProduitRapideView modally, with this view model as its DataContext.
                if (BarCode.Trim() == "*99")
                {
                    Myqte = 1;
                    Myttc = 0;
                    Mydescription = null;
                    this.RaisePropertyChanged("Mydescription");
                    this.RaisePropertyChanged("Myqte");
                    this.RaisePropertyChanged("Myttc");
                    myprodrapid = new Views.ProduitRapideView() { DataContext = this };
                    myprodrapid.ShowDialog();
                    return;
                }


                decimal result;
                // In entry mode 0, a numeric code of at most 4 characters, or one containing a
                // dot, is read as a quantity for the selected line rather than as a barcode. For
                // example, "3" and "2.5" set the quantity, while "12345" is looked up as a
                // product.
                if (mydbinit.modesaisie==0 && decimal.TryParse(BarCode, out result) && (BarCode.Length <= 4 || BarCode.Contains(".")))
                {
                    if(MyCurrentItem!=null)
                    {
                        // The grid index is saved so the same row can be selected again after
                        // remplir_grid reloads the rows.
                        var ss = griddet.SelectedIndex;
                        if (MyCurrentItem.retour)
                        {
                            var mydate = DateTime.Now.AddDays(-mydbinit.periode_retour);
                            // For a return line, the entered quantity is capped by what this
                            // client bought of the selected product on tickets dated within the
                            // last periode_retour days. For example, with purchases of 2 and 3 in
                            // that window, the sum is 5, so "-6" (absolute value 6) is refused.
                            var sum = detcticket.GetProduitInfo(this.mycontext.detctickets.Where(x=>x.produitid==SelectedProduct.produitid).Where(x=>x.cticket.cticketdate>=mydate && x.cticket.clientid== Selectedclient.clientid)).Sum(x => x.qte);
                            if (Math.Abs(Convert.ToDecimal(BarCode)) > sum)
                            {
                                DXMessageBox.Show("Information", "La quantité saisie est supérieure à la  quantité vendues!!", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }
                        Myqte = Convert.ToDecimal(BarCode);
                        // Zero or a negative entry is treated as a request to remove the line, and
                        // the user is asked to confirm. If the user declines, the method returns
                        // without changing anything.
                        if (this.Myqte <= 0)
                        {
                            var result2 = DXMessageBox.Show(Localization.ViewResources.Confirmation_Caption, "Cette ligne va être supprimer !!", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                            if (result2 == MessageBoxResult.Yes)
                            {
                                Deletedetcticket("001");
                                // The deleted row's index no longer exists, so the selection moves
                                // to the first row.
                                ss = 0;
                            }
                            else
                                return;
                        }
                        else
                        {
                            // Remplirprix and MychangePrix run after the new quantity is set. The
                            // totals copied below (Mybrutht, Mynetht, Mynetttc, Mytotalttc) are
                            // read only after these calls.
                            Selecteddetcticket.qte = Myqte;
                            Remplirprix(null);
                            IsLockedPrix = false;
                            MychangePrix("qte");
                            // Copies the tax rates and amounts from itemsremise onto the line by
                            // label. TVA goes to tva and vtva, DC to taxe1 and vtaxe1, and FODEC
                            // to taxe2 and vtaxe2. Any other label is ignored.
                            foreach (var a in itemsremise)
                            {
                                if (a.libelle == "TVA")
                                {
                                    Selecteddetcticket.tva = a.taux;
                                    Selecteddetcticket.vtva = a.valeur;
                                }
                                else if (a.libelle == "DC")
                                {
                                    Selecteddetcticket.taxe1 = a.taux;
                                    Selecteddetcticket.vtaxe1 = a.valeur;
                                }
                                else if (a.libelle == "FODEC")
                                {
                                    Selecteddetcticket.taxe2 = a.taux;
                                    Selecteddetcticket.vtaxe2 = a.valeur;
                                }
                            }
                            {
                                Selecteddetcticket.qte = this.Myqte;
                                Selecteddetcticket.totalht = this.Mybrutht;
                                Selecteddetcticket.totalhtnet = this.Mynetht;
                                Selecteddetcticket.totalttcnet = this.Mynetttc;
                                Selecteddetcticket.totalttc = this.Mytotalttc;
                                // This branch only runs when Myqte is above zero, so the division
                                // is defined. For example, a net total of 7.500 for quantity 3
                                // gives a unit price of 2.500.
                                Selecteddetcticket.puttcnet = this.Mynetttc / Myqte;
                                // VerifFidelite has to run before Mytotalfidelite is read for the
                                // line.
                                VerifFidelite();
                                Selecteddetcticket.totalfidelite = this.Mytotalfidelite;

                                using (var dbContext = new departmentContext())
                                {
                                    // The line is attached to a new context and marked Modified,
                                    // so every column of the row is written without going through
                                    // mycontext.
                                    dbContext.detctickets.Attach(Selecteddetcticket);
                                    dbContext.Entry(Selecteddetcticket).State = EntityState.Modified;
                                    dbContext.SaveChanges();
                                }

                            }
                        }
                        remplir_grid();
                        myrefresh();
                        griddet.SelectedIndex = ss;
                        return;
                        }
                }
                produit myproduit = null;
                // Chooses how the barcode is resolved for each activity. Activities 0, 2, 5 and 6
                // use GetProduitA0, 3 uses GetProduitA3 and 4 uses GetProduitA4. Any other value
                // leaves the product null, which gives the "Article Inexistant" message.
                switch (this.Activiteid)
                {
                    case 0:
                    case 2:
                    case 5:
                    case 6:
                        myproduit = GetProduitA0();
                        break;
                    case 1:
                        // Activity 1 with a scale enabled: codes starting with "24" or "25" go to
                        // GetProduitA1. Any other code resolves through the size/colour lookup or
                        // the plain lookup, with quantity 1.
                        if (mydbinit.Isbalance == true)
                        {
                            if (BarCode.StartsWith("24") || BarCode.StartsWith("25"))
                            {
                                myproduit = GetProduitA1();
                            }
                            else
                            {
                                if (mydbinit.Istaillecouleur == true)
                                {
                                    myproduit = GetProduitA3();
                                }
                                else
                                {
                                    myproduit = GetProduitA0();
                                }
                                Myqte = 1;
                                this.RaisePropertyChanged("Myqte");
                            }
                            // After a "25" code the method returns here, before the product check.
                            // Nothing is passed to ExecuteDetail, no "Article Inexistant" message
                            // is shown, and the finally block still clears the barcode.
                            if (Activiteid == 1 && BarCode.StartsWith("25"))
                            {
                                return;
                            }
                        }
                        else
                        {
                            // Activity 1 without a scale resolves like a plain or size/colour
                            // product and always starts at quantity 1.
                            if (mydbinit.Istaillecouleur == true)
                            {
                                myproduit = GetProduitA3();
                            }
                            else
                            {
                                myproduit = GetProduitA0();
                            }
                            Myqte = 1;
                            this.RaisePropertyChanged("Myqte");
                        }


                        break;
                    case 3:
                        myproduit = GetProduitA3();
                        break;
                    case 4:
                        myproduit = GetProduitA4();
                        break;
                    default:
                        break;
                }
                if (myproduit != null)
                {
                    // ExecuteDetail reads SelectedProduct, so the product must be assigned first.
                    SelectedProduct = myproduit;

                    ExecuteDetail();
                }
                else
                {
                    BarCode = null;
                    DXMessageBox.Show("Information", "Article Inexistant", MessageBoxButton.OK);
                }

                return;

            }
            catch (Exception exp)
            {

                // Any exception during the scan is shown to the user as its message text.
                DXMessageBox.Show(exp.Message);
            }
            finally
            {
                BarCode = null;
                Vbarcode.Text = null;
            }
        }










        /// <summary>
        /// Each read of the property builds a new Command bound to Cleardetcticket.
        /// </summary>
        public ICommand CleardetcticketCommand { get { return new Command(Cleardetcticket, true); } }
        /// <summary>
        /// vider un ticket
        /// </summary>
        /// <param name="code"></param>
        public void Cleardetcticket(object code)
        {
            try
            {
                // Because && binds before ||, the method returns silently in three cases: the
                // ticket is fully paid (nothing due but a positive total), it has a deposit, or it
                // belongs to another journal.
                if (CurrentCtickt.netapayer == 0 && CurrentCtickt.totalttc > 0 || CurrentCtickt.acompte > 0 || CurrentCtickt.journalcaisseid != mydbinit.CurrentJournalCaisse.journalcaisseid)
                    return;
                var mess1 = "Voulez vous vider ce ticket ?";
                var mess2 = Localization.ViewResources.Confirmation_Caption;
                // When langueid is 1, the confirmation text comes from the Viewarabe resources
                // instead of the default localized ones.
                if (mydbinit.langueid == 1)
                {

                    mess1 = Viewarabe.Confirmation_vider_ticket;
                    mess2 = Viewarabe.Confirmation;

                }
                var result = DXMessageBox.Show(mess2, mess1, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                // The rights check runs only after the user confirms. The command parameter is
                // passed to it as a string, so a null parameter throws and the catch shows the
                // message.
                if (!mydbinit.verifdroitcaisse(code.ToString()))
                {
                    return;
                }
                // Deletes every detail row of the current ticket in one SaveChanges on a new
                // context, leaving the ticket header in place.
                using (var dbContext = new departmentContext())
                {
                    var detcticketstodelete = dbContext.detctickets.Where(x => x.cticketid == CurrentCtickt.cticketid).ToList();
                    dbContext.detctickets.RemoveRange(detcticketstodelete);
                    dbContext.SaveChanges();
                }
                // After the rows are deleted, the selection and quantity are reset and the grid is
                // reloaded before TicketToEncoure runs.
                myrefresh();
                MyCurrentItem = null;
                SelectedProduct = null;
                QuantiteArticle = 0;
                remplir_grid();
                TicketToEncoure();
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }


        }


        public ICommand ValiderMydoseCommand { get { return new Command(ValiderMydose, true); } }
        /// <summary>
        /// Turns a number of doses into a weight, quantity = doses × PoidsDose, and saves it on a
        /// dose line (product type 10). For example, 3 doses with PoidsDose 0.005 give 0.015 and
        /// the description "3 DOSE". Any exception, such as a non-numeric entry, ends the method
        /// with no message.
        /// </summary>
        public void ValiderMydose(object obj)
        {

            try
            {
                if (obj == null)
                {
                    return;
                }
                // When the selected product is itself a dose product, the entry replaces the
                // quantity and description of the selected line.
                if (SelectedProduct != null && SelectedProduct.typeproduitid == 10)
                {
                    decimal mqte = decimal.Parse(obj.ToString());
                    mqte = mqte * mydbinit.PoidsDose;
                    Myqte = mqte;
                    Selecteddetcticket.qte = Myqte;
                    Mydescription = obj.ToString() + " DOSE";
                    Selecteddetcticket.description = obj.ToString() + " DOSE";
                    Remplirprix(null);
                    IsLockedPrix = false;
                    MychangePrix("qte");
                    ExecuteSavedetcticket(null);
                }
                else
                {
                    // Otherwise the dose is tied to a base line (product type 11). Without a base
                    // line on the ticket, nothing happens.
                    var lignebase = LookUpdetctickets.LastOrDefault(x => x.produit.typeproduitid == 11);
                    if (lignebase != null)
                    {
                        var lignesdoses = LookUpdetctickets.Where(x => x.produit.typeproduitid == 10);
                        if (lignesdoses.Any())
                        {
                            // With more than one base line (as counted by mycalcul.Count), the
                            // target is chosen from the selected line. With a single base line,
                            // the last dose line is updated.
                            if (mycalcul.Count(LookUpdetctickets.Where(x => x.produit.typeproduitid == 11)) > 1)
                            {

                                if (SelectedProduct.typeproduitid == 10)
                                {
                                    var mydoseproduit = lignesdoses.Where(x => x.produitid == SelectedProduct.produitid && x.produit.typeproduitid == 10).FirstOrDefault();
                                    Selecteddetcticket = mydoseproduit;
                                    MyCurrentItem = mydoseproduit;
                                    decimal mqte = decimal.Parse(obj.ToString());
                                    mqte = mqte * mydbinit.PoidsDose;
                                    Myqte = mqte;
                                    Selecteddetcticket.qte = Myqte;
                                    Mydescription = obj.ToString() + " DOSE";
                                    Selecteddetcticket.description = obj.ToString() + " DOSE";
                                    Remplirprix(null);
                                    IsLockedPrix = false;
                                    MychangePrix("qte");
                                    ExecuteSavedetcticket(null);



                                }
                                else
                                {
                                    // When the selected line is a base line, its barcode2 is
                                    // changed into the dose product's code: lowercased, then "e"
                                    // becomes "b", then "t" becomes "bt". For example, "E12T"
                                    // becomes "b12bt". A type 10 product with that barcode2,
                                    // compared in lowercase, is then looked up.
                                    if (Selecteddetcticket.produit.typeproduitid == 11)
                                    {
                                        lignebase = Selecteddetcticket;
                                        var refbase = lignebase.produit.barcode2;
                                        refbase = refbase.ToLower().Replace("e", "b");
                                        refbase = refbase.ToLower().Replace("t", "bt");
                                        this.SelectedProduct = this.mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 10 && x.barcode2 != null && x.barcode2.ToLower() == refbase).FirstOrDefault();
                                        if (this.SelectedProduct == null)
                                        {
                                            return;
                                        }
                                        // Unlike the branches that edit an existing line, this
                                        // path sets ISADD and passes Myqte to Remplirprix before
                                        // saving the new dose product.
                                        ISADD = true;
                                        decimal mqte = decimal.Parse(obj.ToString());
                                        mqte = mqte * mydbinit.PoidsDose;
                                        Myqte = mqte;
                                        Remplirprix(Myqte);
                                        IsLockedPrix = false;
                                        MychangePrix("qte");
                                        Mydescription = obj.ToString() + " DOSE";
                                        ExecuteSavedetcticket(null);
                                    }


                                }

                            }
                            else
                            {
                                // With one base line and existing dose lines, the last dose line
                                // on the ticket gets the new quantity and description.
                                var mydtlignes = lignesdoses.LastOrDefault(x => x.produit.typeproduitid == 10);

                                Selecteddetcticket = mydtlignes;
                                MyCurrentItem = mydtlignes;
                                decimal mqte = decimal.Parse(obj.ToString());
                                mqte = mqte * mydbinit.PoidsDose;
                                Myqte = mqte;
                                Selecteddetcticket.qte = Myqte;
                                Mydescription = obj.ToString() + " DOSE";
                                Selecteddetcticket.description = obj.ToString() + " DOSE";
                                Remplirprix(null);
                                IsLockedPrix = false;
                                MychangePrix("qte");
                                ExecuteSavedetcticket(null);
                            }
                        }
                        else
                        {
                            // With no dose line yet, the dose product is derived from the last
                            // base line's barcode2 by the same lowercase and letter replacement,
                            // and saved as described above.
                            var refbase = lignebase.produit.barcode2;
                            refbase = refbase.ToLower().Replace("e", "b");
                            refbase = refbase.ToLower().Replace("t", "bt");
                            this.SelectedProduct = this.mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 10 && x.barcode2 != null && x.barcode2.ToLower() == refbase).FirstOrDefault();
                            if (this.SelectedProduct == null)
                            {
                                return;
                            }
                            ISADD = true;
                            decimal mqte = decimal.Parse(obj.ToString());
                            mqte = mqte * mydbinit.PoidsDose;
                            Myqte = mqte;
                            Remplirprix(Myqte);
                            IsLockedPrix = false;
                            MychangePrix("qte");
                            Mydescription = obj.ToString() + " DOSE";
                            ExecuteSavedetcticket(null);
                        }
                    }
                   
                }
                return;

            }
            catch (Exception exp)
            {

            }


        }






    
        /// <summary>
        /// Plain flags with no change notification, so a binding reads them only when it next
        /// queries them.
        /// </summary>
        public bool ShowColisage { get; set; }

        public bool ShowParfum { get; set; }

        public ICommand ValiderMyBotCommand { get { return new Command(ValiderMyBot, true); } }
        /// <summary>
        /// The parameter is a product id as text. That product is loaded without tracking and added
        /// through ExecuteDetail with quantity 1. A non-numeric id throws, and the empty catch
        /// ignores it.
        /// </summary>
        public void ValiderMyBot(object obj)
        {

            try
            {
                if (obj == null)
                {
                    return;
                }
               
                    this.SelectedProduct = this.mycontext.produits.AsNoTracking().Where(x => x.produitid == long.Parse(obj.ToString())).FirstOrDefault();
                Myqte = 1;

                    ExecuteDetail();
                
              
            }



            catch (Exception exp)
            {

            }


        }

        public ICommand ValiderMyColisageCommand { get { return new Command(ValiderMyColisage, true); } }
        /// <summary>
        /// Requires a selected product with qtecolisage above 1, and the selected line must be that
        /// product. Otherwise the entry is ignored.
        /// </summary>
        public void ValiderMyColisage(object obj)
        {

            try
            {
                if (obj == null)
                {
                    return;
                }
                if (SelectedProduct == null)
                {
                  return;
                }

                if (SelectedProduct.qtecolisage <= 1)
                {
                    return;
                }

                if (Selecteddetcticket != null && Selecteddetcticket.produitid == SelectedProduct.produitid)
                {
                    decimal qte = decimal.Parse(obj.ToString());
                    // The entered count is divided by qtecolisage. For example, 6 with qtecolisage
                    // 12 gives a line quantity of 0.5.
                    qte = (qte * 1) / (SelectedProduct.qtecolisage);
                    Myqte = qte;
                    Selecteddetcticket.qte = Myqte;
                    Remplirprix(null);
                    IsLockedPrix = false;
                    MychangePrix("qte");
                    ExecuteSavedetcticket(null);
                }
               
            }



            catch (Exception exp)
            {

            }


        }


        public ICommand ValiderMyMLCommand { get { return new Command(ValiderMyML, true); } }
        /// <summary>
        /// Converts millilitres to litres (quantity = ml / 1000). For example, 250 gives 0.25 and
        /// the description "250 ML". The value is applied only to a base line (type 11), and
        /// nothing happens if the ticket has none.
        /// </summary>
        public void ValiderMyML(object obj)
        {

            try
            {
                if (obj == null)
                {
                    return;
                }
                var lignebase = LookUpdetctickets.LastOrDefault(x => x.produit.typeproduitid == 11);
                if (lignebase != null)
                {
                    // The selected line takes the value when it is a base line. Otherwise the last
                    // base line on the ticket becomes the selected and current line and takes it.
                    if (Selecteddetcticket.produit.typeproduitid == 11)
                    {
                        lignebase = Selecteddetcticket;
                        MyCurrentItem = lignebase;
                        decimal mqte = decimal.Parse(obj.ToString());
                        mqte = mqte / 1000;
                        Myqte = mqte;
                        Selecteddetcticket.qte = Myqte;
                        Mydescription = obj.ToString() + " ML";
                        Selecteddetcticket.description = Mydescription;
                        Remplirprix(null);
                        IsLockedPrix = false;
                        MychangePrix("qte");
                        ExecuteSavedetcticket(null);
                    }
                    else
                    {

                        Selecteddetcticket = lignebase;
                        MyCurrentItem = lignebase;
                        decimal mqte = decimal.Parse(obj.ToString());
                        mqte = mqte / 1000;
                        Myqte = mqte;
                        Selecteddetcticket.qte = Myqte;
                        Mydescription = obj.ToString() + " ML";
                        Selecteddetcticket.description = Mydescription;
                        Remplirprix(null);
                        IsLockedPrix = false;
                        MychangePrix("qte");
                        ExecuteSavedetcticket(null);
                        return;
                    }
                }
            }



            catch (Exception exp)
            {

            }


        }



        public produit Selectedbot
        {
            get
            {
                return selectedbot;

            }

            set
            {
                // Assigning the same instance again raises no change notification.
                if (selectedbot == value)
                {
                    return;
                }

                selectedbot = value;
                this.RaisePropertyChanged("Selectedbot");
            }
        }

        public ObservableCollection<int> LookUpcolisages
        {
            get
            {

                return _LookUpcolisages;
            }

            set
            {

                _LookUpcolisages = value;
                this.RaisePropertyChanged("LookUpcolisages");
            }

        }
        /// <summary>
        /// The list of type 2 products, ordered by short label, is loaded from mycontext on the
        /// first read and kept afterwards. That first load raises no notification, unlike an
        /// assignment through the setter.
        /// </summary>
        public ObservableCollection<produit> LookUpbots
        {
            get
            {
                if (_LookUpbots == null)
                {
                    _LookUpbots = new ObservableCollection<produit>(produit.GetProduitInfo2(this.mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 2).OrderBy(x => x.produitlibellecourt)));

                }
                return _LookUpbots;


            }
            set
            {
                _LookUpbots = value;
                this.RaisePropertyChanged("LookUpbots");
            }

        }




        public ICommand DeleteTicketRowCommand { get { return new Command(DeleteTicketRow, true); } }
        public void DeleteTicketRow(object obj)
        {
            try
            {
                // The first guard skips fully paid tickets and tickets from another journal before
                // any prompt is shown.
                if (CurrentCtickt.netapayer == 0 && CurrentCtickt.totalttc > 0 || CurrentCtickt.journalcaisseid != mydbinit.CurrentJournalCaisse.journalcaisseid)
                    return;
                if (MyCurrentItem == null)
                {
                    return;
                }
                var mess1 = Localization.ViewResources.Confirmation_Delete_row;
                var mess2 = Localization.ViewResources.Confirmation_Caption;
                if (mydbinit.langueid == 1)
                {

                    mess1 = Viewarabe.Confirmation_Delete_row;
                    mess2 = Viewarabe.Confirmation;


                }
                var result = DXMessageBox.Show(mess2, mess1, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                var ss = griddet.SelectedIndex;
                // After confirmation, a stricter guard runs: the method also returns when nothing
                // is left to pay at all or when a deposit exists. The user gets no message in
                // these cases.
                if (CurrentCtickt.netapayer == 0 || CurrentCtickt.acompte > 0 || CurrentCtickt.journalcaisseid != mydbinit.CurrentJournalCaisse.journalcaisseid)
                    return;
                if (myCurrentItem == null)
                {
                    return;
                }
                // The command parameter is passed as a string to the cash-rights check, and the
                // deletion goes ahead only if the check passes.
                if (obj.ToString() != null)
                {
                    if (!mydbinit.verifdroitcaisse(obj.ToString()))
                    {
                        return;
                    }
                }
                using (var dbContext = new departmentContext())
                {
                    // The row is found again by detcticketid in a new context. If it no longer
                    // exists, nothing is removed and the refresh still runs.
                    var detcticketsupr = dbContext.detctickets.Where(x => x.detcticketid == myCurrentItem.detcticketid).FirstOrDefault();
                    if (detcticketsupr != null)
                    {
                        dbContext.detctickets.Remove(detcticketsupr);
                        dbContext.SaveChanges();
                    }


                }
                myrefresh();
                MyCurrentItem = null;
                SelectedProduct = null;
                QuantiteArticle = 0;
                // TicketToEncoure runs before the grid reload here. Afterwards the first row is
                // selected if any row remains.
                TicketToEncoure();
                remplir_grid();
                if (griddet != null && griddet.Items.Count > 0)
                {
                    griddet.SelectedIndex = 0;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }


        }
        public ICommand QtePlusCommand { get { return new Command(QtePlus, true); } }
        public void QtePlus(object obj)
        {

            try
            {
                if (MyCurrentItem == null)
                {
                    return;
                }
                if (CurrentCtickt.journalcaisseid != mydbinit.CurrentJournalCaisse.journalcaisseid)
                {
                    DXMessageBox.Show("Information", "Ce ticket est non modifiable !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Unlike the scan handler, the zero test here uses the raw netapayer with no
                // rounding.
                if (CurrentCtickt.acompte > 0 && CurrentCtickt.netapayer == 0)
                {
                    DXMessageBox.Show("Information", "Ce ticket est payé!!Merci de supprimer le paiement pour la modifier!!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (CurrentCtickt.acompte > 0)
                {
                    DXMessageBox.Show("Information", "Merci de supprimer le paiement pour  modifier ce ticket !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var ss = griddet.SelectedIndex;
                ISADD = false;
                // The quantity is incremented on the item itself. If the return check fails, the
                // item and Myqte are both set back to the previous value.
                Myqte = MyCurrentItem.qte += 1;
                if (MyCurrentItem.retour)
                {
                    var mydate = DateTime.Now.AddDays(-mydbinit.periode_retour);
                    var sum = detcticket.GetProduitInfo(this.mycontext.detctickets.Where(x => x.produitid == SelectedProduct.produitid).Where(x => x.cticket.cticketdate >= mydate && x.cticket.clientid == Selectedclient.clientid)).Sum(x => x.qte);
                    // Myqte is compared without Math.Abs, against the same purchase total for this
                    // client and product within periode_retour days as used for scanned
                    // quantities.
                    if (Myqte > sum)
                    {
                        Myqte = MyCurrentItem.qte -= 1;
                        DXMessageBox.Show("Information", "La quantité saisie est supérieure à la  quantité vendues!!", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                this.RaisePropertyChanged("Myqte");
                // The new quantity is passed to Remplirprix here, whereas the scan and dose paths
                // pass null after writing the quantity onto the line.
                Remplirprix(Myqte);
                IsLockedPrix = false;
                MychangePrix("qte");
                // The same TVA, DC and FODEC mapping as for scanned quantities is copied onto the
                // selected line before saving.
                foreach (var a in itemsremise)
                {
                    if (a.libelle == "TVA")
                    {
                        Selecteddetcticket.tva = a.taux;
                        Selecteddetcticket.vtva = a.valeur;
                    }
                    else if (a.libelle == "DC")
                    {
                        Selecteddetcticket.taxe1 = a.taux;
                        Selecteddetcticket.vtaxe1 = a.valeur;
                    }
                    else if (a.libelle == "FODEC")
                    {
                        Selecteddetcticket.taxe2 = a.taux;
                        Selecteddetcticket.vtaxe2 = a.valeur;
                    }
                }
                {
                    Selecteddetcticket.qte = this.Myqte;
                    Selecteddetcticket.totalht = this.Mybrutht;
                    Selecteddetcticket.totalhtnet = this.Mynetht;
                    Selecteddetcticket.totalttcnet = this.Mynetttc;
                    Selecteddetcticket.totalttc = this.Mytotalttc;
                    Selecteddetcticket.puttcnet = this.Mynetttc / Myqte;
                    VerifFidelite();
                    Selecteddetcticket.totalfidelite = this.Mytotalfidelite;

                    using (var dbContext = new departmentContext())
                    {
                        // The line is saved as a full-row update through a new context, as in the
                        // scan handler.
                        dbContext.detctickets.Attach(Selecteddetcticket);
                        dbContext.Entry(Selecteddetcticket).State = EntityState.Modified;
                        dbContext.SaveChanges();
                    }

                }
                remplir_grid();
                myrefresh();
                // The row index saved before the reload is selected again, so focus stays on the
                // edited line.
                griddet.SelectedIndex = ss;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }
        /// <summary>
        /// Each read builds a new Command bound to QteMoins.
        /// </summary>
        public ICommand QteMoinsCommand { get { return new Command(QteMoins, true); } }

        #endregion
    }
}
