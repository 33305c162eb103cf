/*
 * Turns part of a client's loyalty points into a purchase voucher. Setting the client builds a
 * title from the client's name, point balance and the configured points-per-step and
 * value-per-step. Generebonachat checks the chosen point count against that balance and step, and
 * works out the voucher value. It saves the voucher in a transaction on a fresh context, then
 * prints it by reading it back through the lazily created shared context. Last, it closes the
 * window passed in.
 */
using Galvalia.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.Windows.Shared;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using System.Windows.Media.Converters;
using DevExpress.Xpf.Core;

namespace Galvalia.ViewModels
{
    public class masterfideliteViewModel : ViewModelBase
    {
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                // Created on first read and kept for the view model's lifetime; voucher numbering
                // and the read-back for printing both go through this instance, not the one used
                // for saving.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public masterfideliteViewModel(client myclient)
        {

            try
            {
                // Assigned through the property, not the field, so the title is built at
                // construction.
                Selectedclient = myclient;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #region Properties
        /// <summary>
        /// Raises no change event itself; the Selectedclient setter raises it after rebuilding the
        /// text.
        /// </summary>
        public string Titlefidelite { get; set; }
        private decimal mypointsfid;
        public decimal Mypointfid
        {
            set
            {
                if (mypointsfid==value) return;
                mypointsfid = value; RaisePropertyChanged("Mypointfid");

            }
            get { return mypointsfid; }
        }

        private client selectedclient;
        public client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                // Assigning the same client again leaves the title as it is and raises nothing.
                if (selectedclient == value) return;
                selectedclient = value;

                if (selectedclient != null)
                {
                    // "0.###" shows up to three decimals without trailing zeros (120.50 gives
                    // "120.5"), while "0.000" always shows three (5 gives "5.000").
                    Titlefidelite = "Client : " + selectedclient.nom + " Points Fidélité : " + (selectedclient.pointfidelite).ToString("0.###") +
                    "  NB : " + mydbinit.myconfigfidelite.nbrpoints_reduction.ToString("0.###") + "=" + mydbinit.myconfigfidelite.valeur_reduction.ToString("0.000");
                }
                // Raised even when the client is null, in which case the title keeps its previous
                // text.
                RaisePropertyChanged("Titlefidelite");
            }
        }
        #endregion

        #region Commands

        public System.Windows.Input.ICommand GenerebonachatCommand
        {
            get
            {
                return new Command(Generebonachat, true);
            }
        }
        public void Generebonachat(Object obj)
        {
            try
            {
                int entiernbrpoint = 0;
                // Parsing the quotient's text succeeds only when it has no fractional part, so the
                // points must be a whole multiple of the step: 300 / 100 gives "3" and passes, 250
                // / 100 gives "2.5" and fails.
                bool ss = Int32.TryParse((Mypointfid / mydbinit.myconfigfidelite.nbrpoints_reduction).ToString(), out entiernbrpoint);
                // Also rejects more points than the client holds and fewer than one step; on
                // rejection the method returns before closing the window.
                if (Mypointfid> Selectedclient.pointfidelite || Mypointfid < mydbinit.myconfigfidelite.nbrpoints_reduction || !ss) { DXMessageBox.Show("Le nombre de point non valide");return; }
                // The number is taken for the current year from the shared context, before the
                // transaction starts.
                var nextnumero = bonachat.Getnumber(mycontext.bonachats, DateTime.Now.Year);
                // Value is whole steps times the value per step: 300 points, step 100, value 5.000
                // gives 3 × 5.000 = 15.000.
                decimal valeurbonachat = Math.Truncate(Mypointfid / mydbinit.myconfigfidelite.nbrpoints_reduction) * mydbinit.myconfigfidelite.valeur_reduction;
                // A separate, short-lived context does the write so the transaction and its
                // rollback cover only this insert.
                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        // Total and amount due are both the voucher value, and totalfidelite
                        // records the points spent.
                        bonachat newbonachat = new bonachat
                        {
                            bonachatnumero = nextnumero,
                            bonachatdate = DateTime.Now,
                            datecreation = DateTime.Now,
                            clientid = Selectedclient.clientid,
                            etatfactureid = 1,
                            modepieceid = 1,
                            siteid = mydbinit.mysite.siteid,
                            totalttc = valeurbonachat,
                            netapayer = valeurbonachat,
                            caissierid = mydbinit.mycaissier.employeeid,
                            employeeid = mydbinit.myvendeur.employeeid,
                            userid = mydbinit.CurrentUser.userid,
                            totalfidelite = Mypointfid
                        };
                        db.bonachats.Add(newbonachat);
                        // Nothing becomes durable until the commit below; a failure here lands in
                        // the catch and is rolled back.
                        db.SaveChanges();
                        // The voucher is printed only after the commit, reading it back by number
                        // through the other context. A print failure after the commit is
                        // reported on its own and does not touch the committed transaction.
                        db.Database.CommitTransaction();
                        try
                        {
                            mycalcul.PrintMyBonachatFidelite(Galvalia.Model.bonachat.Getfbonachat(mycontext.bonachats, nextnumero), true, false, 2);
                        }
                        catch (Exception printex)
                        {
                            DXMessageBox.Show(printex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached only for save or commit failures, since print errors are caught
                        // on their own above.
                        db.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);

                    }
                }
                // The window closes after any save attempt, including one that was rolled back.
                if (obj != null)
                {
                    (obj as Window).Close();

                }

            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction block, such as a zero step in the
                // division above.
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
    }
}
