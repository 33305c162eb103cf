/*
 * Edits one document line (rr) in a dialog and hands it back to the calling screen. A constructor
 * takes whichever caller object is given and keeps it as the dynamic MyDataContext. It reads the
 * product without tracking and shows the width and length fields only for products sold in "M2".
 * It fills the editors while IsLockedPrix is true, so their change handlers do not recalculate
 * during loading. After that, each editor writes into rr and calculprix rebuilds the totals, while
 * the total editor works backwards to a discount or price. On confirm the line is checked, then
 * passed to the caller's addrowdet or editrowdet.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DevExpress.Xpf.Editors;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour piecedetaille.xaml
    /// </summary>
    public partial class piecedetaille : Window, INotifyPropertyChanged
    {
        departmentContext _context;
        /// <summary>
        /// Creates the departmentContext on first read; the setter replaces it and raises the
        /// change notification.
        /// </summary>
        public departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }
        /// <summary>
        /// Being dynamic, SelectedProduct, addrowdet and editrowdet are resolved at run time, so a
        /// caller without them throws a binder exception that the surrounding try swallows.
        /// </summary>
        dynamic MyDataContext;
        /// <summary>
        /// Detailvente must be a reference type, since calculprix assigns its fields through an in
        /// parameter. Edits made here therefore land on the caller's object, even when the window
        /// is closed with btclose.
        /// </summary>
        Detailvente rr;
        #region property
        /// <summary>
        /// Holds the product read from the database for rr.produitid, not
        /// MyDataContext.SelectedProduct, which only feeds the header text.
        /// </summary>
        produit SelectedProduct;
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        bool _showdimention;
        /// <summary>
        /// Set to true in the constructor only when the product's sale unit is "M2"; nothing here
        /// sets it back to false.
        /// </summary>
        public bool Showdimention
        {
            get { return _showdimention; }
            set { _showdimention = value; RaisePropertyChanged("Showdimention"); }
        }
        framedetachat Myframedetachat;
        #endregion
        #region declaration
        /// <summary>
        /// Chooses the window title and whether confirm calls addrowdet or editrowdet.
        /// </summary>
        bool isadd = true;
        #endregion

        #region init
        /// <summary>
        /// The first non-null of vm, vmbl, vmfact, vmdev and vmcc wins, in that order. If all are
        /// null, no header is set and confirm closes the window without passing rr anywhere.
        /// </summary>
        public piecedetaille(Galvalia.ViewModels.Detailvente _rr, bool _isadd, ViewModels.cticketViewModel vm = null, ViewModels.cblViewModel vmbl = null, ViewModels.cfactureViewModel vmfact = null, ViewModels.cdevisViewModel vmdev = null, ViewModels.ccommandeViewModel vmcc = null)
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                if (vm != null)
                    MyDataContext = vm;
                else if (vmbl != null)
                    MyDataContext = vmbl;
                else if (vmfact != null)
                    MyDataContext = vmfact;
                else if (vmdev != null)
                    MyDataContext = vmdev;
                else if (vmcc != null)
                    MyDataContext = vmcc;
                isadd = _isadd;
                if (isadd)
                {
                    this.Title = "Ajout Ligne";
                    if (MyDataContext != null)
                        header.Content = MyDataContext.SelectedProduct.produitlibelle;
                }
                else
                {
                    this.Title = "Modification Ligne";
                    if (MyDataContext != null)
                        header.Content = MyDataContext.SelectedProduct.produitlibelle;
                }
                // Replaces the DataContext = this set above, so XAML bindings resolve against the
                // caller, or against null when no caller was given.
                this.DataContext = MyDataContext;
                rr = _rr;
                try
                {
                    // With AsNoTracking, attaching the unit from the mydbinit.myunites cache below
                    // only fills the navigation in memory, for the "M2" test.
                    SelectedProduct = mycontext.produits.AsNoTracking().Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    if ((SelectedProduct != null) && (SelectedProduct.unite == null) && mydbinit.myunites != null)
                    {
                        unite myu = mydbinit.myunites.Where(x => x.uniteid == SelectedProduct.uniteid).FirstOrDefault();
                        SelectedProduct.unite = myu;
                    }
                    if ((SelectedProduct != null) && (SelectedProduct.unite != null) && (SelectedProduct.unite.unitevente == "M2"))
                    {
                        Showdimention = true;
                    }
                }
                catch (Exception ex)
                {

                }
                // Hidden keeps the layout space of the dimension fields even when they are not
                // shown.
                grlargeur.Visibility = Showdimention == true ? Visibility.Visible : Visibility.Hidden;
                // Assigning editor values fires their EditValueChanged handlers, and this lock
                // makes them return before touching rr.
                IsLockedPrix = true;
                mylargeur.Value = (rr.largeur > 0) ? rr.largeur : 0;
                mylongueur.Value = (rr.longueur > 0) ? rr.longueur : 0;
                // A zero quantity is stored as 1 on rr before it is shown, and the totals are
                // rebuilt from it.
                if (rr.qte == 0) { rr.qte = 1; calculprix(in rr, "qte", rr.qte); IsLockedPrix = true; }
                myqte.Value = rr.qte;
                mypu.Value = rr.prixht;
                myremise.Value = (rr.remise > 0) ? rr.remise : 0;
                mytotal.Value = rr.totalttcnet;
                // Unlocks only after every editor holds rr's values, so from here on user edits
                // recalculate.
                IsLockedPrix = false;
                mylargeur.Focus();
            }
            catch (Exception ex)
            {

            }

        }


        /// <summary>
        /// Same loading flow as the constructor above, for frame callers; frmachat is preferred
        /// over frmvente.
        /// </summary>
        public piecedetaille(Galvalia.ViewModels.Detailvente _rr, bool _isadd, framedetachat frmachat = null, framedetvente frmvente = null)
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                if (frmachat != null)
                    MyDataContext = frmachat;
                else if (frmvente != null)
                    MyDataContext = frmvente;
                isadd = _isadd;
                if (isadd)
                {
                    this.Title = "Ajout Ligne";
                    if (MyDataContext != null)
                        header.Content = MyDataContext.SelectedProduct.produitlibelle;
                }
                else
                {
                    this.Title = "Modification Ligne";
                    if (MyDataContext != null)
                        header.Content = MyDataContext.SelectedProduct.produitlibelle;
                }
                this.DataContext = MyDataContext;
                rr = _rr;
                try
                {
                    SelectedProduct = mycontext.produits.AsNoTracking().Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    if ((SelectedProduct != null) && (SelectedProduct.unite == null) && mydbinit.myunites != null)
                    {
                        unite myu = mydbinit.myunites.Where(x => x.uniteid == SelectedProduct.uniteid).FirstOrDefault();
                        SelectedProduct.unite = myu;
                    }
                    if ((SelectedProduct != null) && (SelectedProduct.unite != null) && (SelectedProduct.unite.unitevente == "M2"))
                    {
                        Showdimention = true;
                    }
                }
                catch (Exception ex)
                {

                }
                grlargeur.Visibility = Showdimention == true ? Visibility.Visible : Visibility.Hidden;
                IsLockedPrix = true;
                mylargeur.Value = (rr.largeur > 0) ? rr.largeur : 0;
                mylongueur.Value = (rr.longueur > 0) ? rr.longueur : 0;
                // calculprix clears the lock in its finally block, so it is set again right after
                // the call.
                if (rr.qte == 0) { rr.qte = 1; calculprix(in rr, "qte", rr.qte); IsLockedPrix = true; }
                myqte.Value = rr.qte;
                mypu.Value = rr.prixht;
                myremise.Value = (rr.remise > 0) ? rr.remise : 0;
                mytotal.Value = rr.totalttcnet;
                IsLockedPrix = false;
                mylargeur.Focus();
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Checks that the quantity is positive and the unit price positive, the price check
        /// applying unless mydbinit.acceptprix0 is set. The finally block closes the window on
        /// every path, including the early returns after a message, so a rejected line also closes
        /// the dialog.
        /// </summary>
        private void bconfitmer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                    return;
                if (rr.qte <= 0)
                {
                    DXMessageBox.Show("Qte non Valide");
                    return;
                }
                if (rr.prixht <= 0)
                    if (!mydbinit.acceptprix0)
                    {
                        DXMessageBox.Show("Erreur ,Prix 0");
                        return;
                    }

                if (isadd)
                    MyDataContext.addrowdet(rr);
                else
                    MyDataContext.editrowdet(rr);
            }
            catch (Exception ex)
            {
            }

            finally
            {
                this.Close();
            }
        }
        /// <summary>
        /// Reentrancy guard: calculprix sets mytotal.Value, which would otherwise run
        /// mytotal_EditValueChanged and recalculate again.
        /// </summary>
        bool IsLockedPrix;
        /// <summary>
        /// Discounts are percentages applied one after the other. Example: qte 2, prixht 10,
        /// prixttc 11.9, remise 10, remise2 0 gives totalht 20, totalhtnet 18, totalttc 23.8,
        /// totalttcnet 21.42 and prixttcnet 10.71. Only colname "totalttc" keeps the existing
        /// totalttc.
        /// </summary>
        private void calculprix(in Detailvente rr, string colname, decimal colvalue)
        {
            try
            {
                IsLockedPrix = true;
                rr.totalht = rr.qte * rr.prixht;
                rr.totalhtnet = rr.totalht * (1 - rr.remise / 100) * (1 - rr.remise2 / 100);
                rr.totalttc = (colname == "totalttc") ? rr.totalttc : rr.prixttc * rr.qte;
                rr.totalttcnet = rr.totalttc * (1 - rr.remise / 100) * (1 - rr.remise2 / 100);
                rr.prixttcnet = rr.prixttc * (1 - rr.remise / 100) * (1 - rr.remise2 / 100);
                mytotal.Value = rr.totalttcnet;
            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsLockedPrix = false;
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

        #endregion

        /// <summary>
        /// Enter moves focus to the next control, as Tab does. The key is then marked handled so it
        /// is not processed further.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    var request = new TraversalRequest(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement keyboardFocus)
                    {
                        keyboardFocus.MoveFocus(request);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Stores the width, and once the length is positive sets the quantity to width × length,
        /// for example 2.5 × 4 = 10. Setting myqte.Value also runs myqte_EditValueChanged, which
        /// stores rr.qte and recalculates before the call below does so again.
        /// </summary>
        private void mylargeur_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix == true) return;
                rr.largeur = mylargeur.Value;
                if (mylongueur.Value <= 0) return;
                myqte.Value = mylargeur.Value * mylongueur.Value;
                calculprix(in rr, "qte", myqte.Value);

            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Mirror of the width handler, triggered from the length side.
        /// </summary>
        private void mylongueur_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix == true) return;
                rr.longueur = mylongueur.Value;
                if (mylargeur.Value <= 0) return;
                myqte.Value = mylargeur.Value * mylongueur.Value;
                calculprix(in rr, "qte", myqte.Value);
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// totalht follows any quantity, but a zero or negative quantity skips calculprix, so the
        /// net and TTC totals keep their previous values.
        /// </summary>
        private void myqte_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix == true) return;
                rr.qte = myqte.Value;
                rr.totalht = rr.qte * rr.prixht;
                if (myqte.Value <= 0) return;

                calculprix(in rr, "qte", myqte.Value);

            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// The discount is stored before the sign check, so a negative value stays in rr without a
        /// recalculation.
        /// </summary>
        private void myremise_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix == true) return;
                rr.remise = myremise.Value;
                if (myremise.Value < 0) return;
                calculprix(in rr, "remise", myremise.Value);

            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// prixttc = prixht × (1 + (dc + fodec)/100) × (1 + tva/100). For example, 100 with dc 0,
        /// fodec 1 and tva 19 gives 101 × 1.19 = 120.19.
        /// </summary>
        private void mypu_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                try
                {
                    if (IsLockedPrix == true) return;
                    rr.prixht = mypu.Value;
                    rr.totalht = rr.qte * rr.prixht;
                    rr.prixttc = rr.prixht * (1 + (rr.dc + rr.fodec) / 100) * (1 + (rr.tva) / 100);
                    if (mypu.Value <= 0) return;

                    calculprix(in rr, "pu", mypu.Value);

                }
                catch (Exception ex)
                {

                }

            }
            catch (Exception ex)
            {

            }

        }


        /// <summary>
        /// Works from a typed net TTC total back to prices or discount, dividing by rr.qte and the
        /// same tax factor as the unit price handler. With rr.qte at 0, the division throws and the
        /// handler stops with rr partly updated.
        /// </summary>
        private void mytotal_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix == true) return;

                rr.totalttcnet = mytotal.Value;
                rr.prixttcnet = rr.totalttcnet / rr.qte;
                rr.totalhtnet = rr.totalttcnet / ((1 + (rr.dc + rr.fodec) / 100) * (1 + (rr.tva) / 100));
                // A target above the gross total becomes the new gross: the discounts are cleared
                // and the HT and TTC unit prices are derived back from it.
                if (rr.totalttc < rr.totalttcnet)
                {
                    rr.totalttc = rr.totalttcnet;
                    rr.prixttc = rr.totalttcnet/rr.qte;
                    rr.remise = 0;
                    rr.remise2 = 0;
                    rr.totalht = rr.totalttc /((1 + (rr.dc + rr.fodec) / 100) * (1 + (rr.tva) / 100));
                    rr.prixht = rr.totalht/rr.qte;
                }else if(rr.totalttc == 0)
                {
                    rr.remise = 0;
                    rr.totalttc = rr.totalttcnet;
                    rr.prixttc = rr.totalttcnet / rr.qte;
                    rr.remise = 0;
                    rr.remise2 = 0;
                    rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + (rr.tva) / 100));
                    rr.prixht = rr.totalht / rr.qte;
                }
                else
                {
                    // Otherwise the gap becomes a single discount: a totalttc of 200 with a target
                    // of 150 gives remise 25 and remise2 0.
                    rr.remise = (1 - rr.totalttcnet / rr.totalttc) * 100;
                    rr.remise2 = 0;
                }    
                if (mytotal.Value <= 0) return;
                // calculprix rebuilds every total from rr. In the discount case this reproduces
                // the target, since 200 × (1 − 25/100) = 150, and it writes the target back to
                // mytotal under the lock.
                calculprix(in rr, "pu", mypu.Value);

            }
            catch (Exception ex)
            {

            }

        }
    }
}
