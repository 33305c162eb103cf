/*
 * Handles printing and grid row actions for the payment window. Most print paths reload the
 * payment from the database without tracking, so output reflects stored data rather than unsaved
 * edits. They pass the rows through creglement.GetfichesuivedetInfo, put them in a
 * MyMasterObjectSource with the amount in words from ConvertisseurNombreEnLettre, and call
 * mycalcul.ShowReport with a report name. The toolbar print handlers return early while Isadd is
 * set or Myentity is null, so they act only on a payment already loaded in the form. The grid's
 * menu handler dispatches on the clicked item's Tag to open creglementimpayeView, call
 * mycalcul.PrintMyCretenue, or print a receipt for the selected grid row.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Xpf.CodeView;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static System.Collections.Specialized.BitVector32;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour creglementwindow.xaml
    /// </summary>
    public partial class creglementwindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Resets the row-0 input fields. The ids come from a freshly constructed creglement, so
        /// they take whatever defaults that constructor sets. Any exception is swallowed, leaving
        /// the fields partly reset.
        /// </summary>
        void initrow0()
        {
            try
            {
                creglement creglement = new creglement();
                Mymode0id = creglement.modereglementid;
                Mybanque0id = creglement.agencebid;
                Mystatus0id = creglement.statusreglementid;

                Myecheance0 = DateTime.Now;
                Mydescription0 = "";
                Mynumero0 = "";

                Mymontantrs0 = 0;
                Mybanque0 = "";
                // Only a new payment in add mode with Myid still 0 starts with the amount
                // prefilled from Mysoldeclt. Every other case starts at 0.
                if (Isadd && Myid == 0)
                {
                    Mymontant0 = Mysoldeclt;
                }
                else
                {
                    Mymontant0 = 0;
                }
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Exceptions from addrow0 are swallowed, so a failed add leaves the window unchanged with
        /// no message.
        /// </summary>
        private void btaddrow0Click(object sender, RoutedEventArgs e)
        {
            try
            {
                addrow0();

            }
            catch (Exception)
            {


            }
        }
        public void Printrecu()
        {
            try
            {
                if (Isadd)
                {
                    return;
                }
                if (Myentity == null)
                {
                    return;
                }
                // If the payment is gone from the database Imprimerrecu throws and the catch
                // shows the message.
                Imprimerrecu(Myentity.creglementid);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        // Prints the receipt of payment creglementid. The payment is reloaded by id without
        // tracking, so the receipt reflects the stored row, not unsaved edits in the form.
        private void Imprimerrecu(long creglementid)
        {
            List<creglement> list = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == creglementid)).ToList();
            // FirstOrDefault is not null-checked here; if the payment is gone from the
            // database this throws to the caller.
            var x11 = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(list.FirstOrDefault().montantnet, 3));
            var obj = new MyMasterObjectSource();
            var responses = new ObservableCollection<creglement>();
            responses.Add(list.FirstOrDefault());
            obj.creglements = responses;
            obj.paramstring = x11;
            mycalcul.ShowReport(obj, "recucreglement");
        }
        /// <summary>
        /// Printrecu already catches and shows its own errors, so this outer catch only guards the
        /// call itself.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Printrecu();
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Prints the report named traiteclient for the saved payment. It only prints when the
        /// reloaded row has modereglementid 3; in every other case it returns without printing.
        /// </summary>
        public void Printtaite()
        {
            try
            {
                if (Isadd)
                {
                    return;
                }
                if (Myentity == null)
                {
                    return;
                }
                // The payment is reloaded by id without tracking, so the rounding applied below
                // touches only this loaded copy.
                creglement myfact = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Myentity.creglementid)).FirstOrDefault();
                if (myfact == null || myfact.modereglementid != 3)
                {
                    return;
                }
                var x11 = ConvertisseurNombreEnLettre.NumberConverted(decimal.Round(myfact.montantnet, 3));
                // Builds a second copy of the amount for the report, rounded to three decimals,
                // formatted with the pattern's spaces and wrapped in a '#' on each side.
                var strmontant = "#" + decimal.Round(myfact.montantnet, 3).ToString("# ### ###.000") + "#";
                // Rounds the loaded copy itself so fields bound straight to montantnet show the
                // same three-decimal value as the two strings.
                myfact.montantnet = decimal.Round(myfact.montantnet, 3);

                FastReport.Report report = new FastReport.Report();
                // When a second address exists it replaces the main address on the object passed
                // to the report until the print ends.
                mycalcul.imprimeravecsociete(mysociete =>
                {
                if (!string.IsNullOrEmpty(mydbinit.mysociete.adresse2))
                {
                    mysociete.adresse = mydbinit.mysociete.adresse2;
                }
                /////clients
                var obj = new MyMasterObjectSource();
                var responses = new ObservableCollection<creglement>();
                responses.Add(myfact);
                // Only the client referenced by this payment's clientid is loaded. If that client
                // no longer exists, the report gets an empty client collection.
                var _clients = mycontext.clients.AsNoTracking().Where(x => x.clientid == myfact.clientid).ToList();


                obj.creglements = responses;
                obj.clients = new ObservableCollection<client>(_clients);
                obj.mysociete = mysociete;
                obj.paramstring = x11;
                obj.paramstring2 = strmontant;
                mycalcul.ShowReport(obj, "traiteclient");
                });
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        private void btprint4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Printtaite();
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Prints the multiple receipt. A payment with multipleid above 0 prints every row sharing
        /// that multipleid; otherwise it prints only its own row.
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Isadd)
                {
                    return;
                }
                if (Myentity == null)
                {
                    return;
                }
                List<creglement> list;
                if (Myentity.multipleid > 0)
                {
                    list = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.multipleid == Myentity.multipleid)).ToList();
                }
                else
                {
                    list = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Myentity.creglementid)).ToList();
                }

                // The amount in words is taken from the total of every row in the group.
                var x11 = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(list.Sum(r => r.montantnet), 3));
                FastReport.Report report = new FastReport.Report();



                var obj = new MyMasterObjectSource();
                ObservableCollection<creglement> p = new ObservableCollection<creglement>();
                // Each row goes through creglement.GetInfolettrage before being added, so the
                // report sees any values that call sets on the row.
                foreach (var item in list)
                {
                    creglement.GetInfolettrage(item);
                }
                p.AddRange(list);

                obj.creglements = p;

                obj.paramstring = x11;
                mycalcul.ShowReport(obj, "recucreglementmultiple");
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }


        private void griddet_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {

        }

        /// <summary>
        /// Entering the group box clears the grid's current row and hides grpaffect, btadd and
        /// btdelete. This stops those controls from acting on a grid row while the user edits the
        /// group.
        /// </summary>
        private void GroupBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.griddet.CurrentItem = null;
                this.grpaffect.Visibility = Visibility.Hidden;
                this.btadd.Visibility = Visibility.Hidden;
                this.btdelete.Visibility = Visibility.Hidden;

            }
            catch (Exception ex)
            {

            }
        }

        private void chrs_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void chrs_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void btprintrs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Isadd)
                {
                    return;
                }
                // Printing needs typeid 0 and a montantrs above 0. A payment with no amount in
                // montantrs, or of another type, prints nothing.
                if (Myentity == null || Myentity.typeid != 0 || Myentity.montantrs <= 0)
                {
                    return;
                }
                mycalcul.PrintMyCretenue(Myentity);


            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        private void btsuiviimpaye_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (Isadd)
                {
                    return;
                }
                // Acts only for a saved payment whose statusreglementid is 4.
                if (Myentity == null || Myentity.statusreglementid != 4)
                {
                    return;
                }
                creglement creglement = null;
                if (Myentity != null)
                {
                    creglement = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Myentity.creglementid).FirstOrDefault();
                }
                else if (Listedets != null && Listedets.Any())
                {
                    var r = Listedets.FirstOrDefault();
                    if (r != null)
                    {
                        creglement = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == r.id).FirstOrDefault();
                    }

                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Closing the window opened from the grid menu reloads the detail grid, so changes made
        /// there show up in the grid.
        /// </summary>
        private void Creg_Closed(object sender, EventArgs e)
        {
            try
            {
                remplirgriddet();
            }
            catch (Exception ex)
            {


            }
        }
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {


            try
            {


                // The menu item's Tag holds the action key, which the switch below compares as a
                // string. Items without a Tag do nothing.
                object currentItem0 = e.Item.Tag;
                if (currentItem0 == null)
                {
                    return;

                }
                // Every action needs a current row in griddet. Its id field identifies the payment
                // that is reloaded below.
                var rr = this.griddet.CurrentItem as rreglement;
                if (rr == null)
                {
                    return;
                }
                // The row's payment is loaded without tracking and can be null if the id no longer
                // exists.
                creglement creglement = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == rr.id).FirstOrDefault();

                switch (currentItem0.ToString())
                {
                    case "0":

                        // This action is only offered for a payment with statusreglementid 4.
                        if (creglement == null || creglement.statusreglementid != 4)
                        {
                            return;
                        }
                        // The remaining amount is montantnet minus acompteimpaye, floored at zero.
                        // For example, 1000 with 300 already paid gives 700, while 1000 with 1200
                        // paid gives -200, which becomes 0.
                        var reste = creglement.montantnet - creglement.acompteimpaye;
                        if (reste < 0)
                        {
                            reste = 0;
                        }
                        var impayewindow = new creglementimpayeView(77,
                            reste,
                            creglement.creglementid,
                            creglement.clientid,
                            creglement.montantnet,
                            0,
                            creglement
                            );
                        // Hooking Closed before showing the window ensures the grid refreshes when
                        // the window is dismissed.
                        impayewindow.Closed += new EventHandler(Creg_Closed);
                        mydbinit.Showwindow(impayewindow);
                        break;

                    case "1":
                        mycalcul.PrintMyCretenue(creglement);
                        break;
                    case "2":
                        // Prints the receipt of the grid row loaded above.
                        if (creglement == null)
                        {
                            return;
                        }
                        Imprimerrecu(creglement.creglementid);

                        break;
                    default:

                        break;
                }


            }
            catch (Exception ex)
            {
            }

        }




    }


}
