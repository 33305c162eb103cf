/*
 * Edits the exceptional discount of one sales document in a WPF window and writes it to the
 * database. The discount is held as a percentage and as an amount, and both are kept in step with
 * a net total. Window_Loaded fills the total and the stored discount amount from the passed
 * entity. Each editor's change handler sends its field name to calculprix, which recomputes the
 * other two fields. The currentcalc flag stops the writes made inside calculprix from starting
 * another recalculation. bvalider_Click picks a table from Mytypeid, loads the row whose key is
 * Mydocumentid, stores both discount values, saves and closes the window.
 */
using System;
using System.Linq;
using System.Net.Mail;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Dapper;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using System.Windows;

using System.Windows.Interop;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using System.Windows.Input;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using System.Windows.Threading;
using FastReport.Preview;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using Font = System.Drawing.Font;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour editremiseexcepView.xaml
    /// </summary>
    public partial class editremiseexcepView : Window
    {
        
        /// <summary>
        /// Document passed in by the caller; only totalttc and vremiseexcep are read from it, in
        /// Window_Loaded. Those members are resolved at runtime, so an object without them throws
        /// there and the exception is swallowed.
        /// </summary>
        private dynamic Entity;

        /// <summary>
        /// Re-entrancy guard: a change handler sets it before calling calculprix, and calculprix
        /// clears it when it ends. While it is true, change events raised by calculprix's own field
        /// writes return at once instead of recursing.
        /// </summary>
        private bool currentcalc;
        private bool isupdateglobal;

        /// <summary>
        /// Selects the table in bvalider_Click; the cases are 0, 1, 2, 3, 4, 5, 6 and 22. For any
        /// other value nothing is saved, but the window still closes.
        /// </summary>
        private int Mytypeid { get; set; }
        /// <summary>
        /// Key of the row to update in the table chosen by Mytypeid; it defaults to 0.
        /// </summary>
        private long Mydocumentid { get; set; }

        /// <summary>
        /// Only stores the entity and the two identifiers; the database is touched only when the
        /// user validates.
        /// </summary>
        public editremiseexcepView(object Entity,long _Mydocumentid=0,int _mytypeid=0)
        {
            try
            {
                InitializeComponent();
                
                this.Entity = Entity;
                Mydocumentid = _Mydocumentid;
                Mytypeid = _mytypeid;
         
            }
            catch(Exception exc)
            {
              
            }
        }

        /// <summary>
        /// Closes without saving; the edited values are discarded.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               
                this.Close();
                
            }
            catch (Exception exc)
            {
               
            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Marking the key handled keeps Enter from reaching the focused control, so it
                    // acts like Tab and moves focus to the next element.
                    e.Handled = true;
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);

                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }

                }

            }
            catch (Exception exc)
            {
               
            }
        }

        /// <summary>
        /// Each case opens its own context, fetches the row by key and stores both discount fields.
        /// A missing row is skipped silently.
        /// </summary>
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (Mytypeid)
                {
                    case 3:
                        using (var departmentContext = new departmentContext())
                        {
                            var myvente = departmentContext.cfactures.Where(x => x.cfactureid == Mydocumentid).FirstOrDefault();


                            if (myvente != null)
                            {

                                myvente.vremiseexcep = txtvremiseexcep.Value;
                                myvente.remiseexcep = txtremiseexcep.Value;                               
                                // Only invoices recompute the amount due here: totalttc minus the
                                // discount amount minus the deposit, e.g. 1000 - 50 - 200 = 750.
                                // The other document types store only the two discount fields.
                                myvente.netapayer = myvente.totalttc - myvente.vremiseexcep - myvente.acompte;

                                // Setting the state to Modified makes SaveChanges write every
                                // column of the entity, not only the two discount fields.
                                departmentContext.Entry(myvente).State = EntityState.Modified;

                                departmentContext.SaveChanges();

                            }
                        }

                        break;
                    case 2:
                        using (var departmentContext = new departmentContext())
                        {
                            var myvente = departmentContext.cbls.Where(x => x.cblid == Mydocumentid).FirstOrDefault();


                            if (myvente != null)
                            {

                                myvente.vremiseexcep = txtvremiseexcep.Value;
                                myvente.remiseexcep = txtremiseexcep.Value;
                               

                                departmentContext.Entry(myvente).State = EntityState.Modified;

                                departmentContext.SaveChanges();

                            }

                        }
                        break;
                    case 22:
                        using (var departmentContext = new departmentContext())
                        {
                            var myvente = departmentContext.cblts.Where(x => x.cbltid == Mydocumentid).FirstOrDefault();


                            if (myvente != null)
                            {

                                myvente.vremiseexcep = txtvremiseexcep.Value;
                                myvente.remiseexcep = txtremiseexcep.Value;
                               

                                departmentContext.Entry(myvente).State = EntityState.Modified;

                                departmentContext.SaveChanges();

                            }

                        }
                        break;
                    case 1:
                        using (var departmentContext = new departmentContext())
                        {
                            var myvente = departmentContext.ccommandes.Where(x => x.ccommandeid == Mydocumentid).FirstOrDefault();


                            if (myvente != null)
                            {

                                myvente.vremiseexcep = txtvremiseexcep.Value;
                                myvente.remiseexcep = txtremiseexcep.Value;
                               

                                departmentContext.Entry(myvente).State = EntityState.Modified;

                                departmentContext.SaveChanges();

                            }

                        }
                        break;
                    case 0:
                        using (var departmentContext = new departmentContext())
                        {
                            var myvente = departmentContext.cdeviss.Where(x => x.cdevisid == Mydocumentid).FirstOrDefault();


                            if (myvente != null)
                            {

                                myvente.vremiseexcep = txtvremiseexcep.Value;
                                myvente.remiseexcep = txtremiseexcep.Value;
                               

                                departmentContext.Entry(myvente).State = EntityState.Modified;

                                departmentContext.SaveChanges();

                            }

                        }
                        break;
                    case 4:
                        using (var departmentContext = new departmentContext())
                        {
                            var myvente = departmentContext.ctickets.Where(x => x.cticketid == Mydocumentid).FirstOrDefault();


                            if (myvente != null)
                            {

                                myvente.vremiseexcep = txtvremiseexcep.Value;
                                myvente.remiseexcep = txtremiseexcep.Value;
                               

                                departmentContext.Entry(myvente).State = EntityState.Modified;

                                departmentContext.SaveChanges();

                            }

                        }
                        break;
                    case 5:
                        using (var departmentContext = new departmentContext())
                        {
                            var myvente = departmentContext.cbrs.Where(x => x.cbrid == Mydocumentid).FirstOrDefault();


                            if (myvente != null)
                            {

                                myvente.vremiseexcep = txtvremiseexcep.Value;
                                myvente.remiseexcep = txtremiseexcep.Value;
                               

                                departmentContext.Entry(myvente).State = EntityState.Modified;

                                departmentContext.SaveChanges();

                            }

                        }
                        break;
                    case 6:
                        using (var departmentContext = new departmentContext())
                        {
                            var myvente = departmentContext.cavoirs.Where(x => x.cavoirid == Mydocumentid).FirstOrDefault();


                            if (myvente != null)
                            {

                                myvente.vremiseexcep = txtvremiseexcep.Value;
                                myvente.remiseexcep = txtremiseexcep.Value;
                               

                                departmentContext.Entry(myvente).State = EntityState.Modified;

                                departmentContext.SaveChanges();

                            }

                        }
                        break;
                }
               

                // Close is inside the try, so if loading or saving throws, the window stays open
                // and nothing signals the failure.
                this.Close();
            }
            catch (Exception exc)
            {
               
            }
        }

       
        /// <summary>
        /// champname names the field the user just edited; the other two fields are derived from it
        /// and txttotalttc, and out-of-range input is reset first.
        /// </summary>
        private void calculprix(string champname)
        {
            try
            {
              
                switch (champname)
                {
                    case "ttcnet":

                        // A net total below the gross total gives the discount. For example, a
                        // total of 200 with a net of 150 gives (1 - 0.75) * 100 = 25 percent and
                        // an amount of 50. A net total at or above the total is put back to the
                        // total, with no discount.
                        if (txttotalttcnet.Value < txttotalttc.Value)
                        {
                            txtremiseexcep.Value = (1 - (txttotalttcnet.Value / txttotalttc.Value)) * 100;
                            txtvremiseexcep.Value = txttotalttc.Value - txttotalttcnet.Value;
                        }
                        else
                        {
                            txttotalttcnet.Value = txttotalttc.Value;
                            txtremiseexcep.Value = 0;
                            txtvremiseexcep.Value = 0;
                        }

                        break;
                    case "remise":
                      
                        // A percentage outside 0 up to, but not including, 100 is reset to 0. For
                        // example, 10 percent of 200 gives a net of 180 and an amount of 20.
                        if (txtremiseexcep.Value < 0 || txtremiseexcep.Value >= 100)
                        {
                            txtremiseexcep.Value = 0;
                        }

                        txttotalttcnet.Value = txttotalttc.Value * (1 - (txtremiseexcep.Value / 100));
                        txtvremiseexcep.Value = txttotalttc.Value - txttotalttcnet.Value;
                        break;
                    case "vremise":

                        // An amount below zero, or not below the total, is reset to 0. For
                        // example, an amount of 30 on 200 gives a net of 170 and a percentage of
                        // 15.
                        if (txtvremiseexcep.Value < 0 || txtvremiseexcep.Value >= txttotalttc.Value)
                        {
                            txtvremiseexcep.Value = 0;
                        }
                        txttotalttcnet.Value = txttotalttc.Value - txtvremiseexcep.Value;
                        txtremiseexcep.Value = (1 - (txttotalttcnet.Value / txttotalttc.Value)) * 100;
                        break;
                }


            }
            catch (Exception exc)
            {
             
            }

            // The flag is cleared outside the try, so a failed calculation does not leave every
            // change handler blocked.
            currentcalc = false;
        }
        /// <summary>
        /// Runs when the percentage editor changes; the guard drops events caused by calculprix
        /// itself.
        /// </summary>
        private void txtremise_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
              
                if (currentcalc)
                {
                    return;
                }
                currentcalc = true;
                calculprix("remise");
            }
            catch (Exception exc)
            {
               
            }
        }
      
       
        /// <summary>
        /// Runs when the net total editor changes; it drives the percentage and the amount from the
        /// net total.
        /// </summary>
        private void txttotalttcnet_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
              
                if (currentcalc)
                {
                    return;
                }
                currentcalc = true;
                calculprix("ttcnet");
            }
            catch (Exception exc)
            {
            }
        }

        
        /// <summary>
        /// The total is assigned under the guard so that setting it starts no calculation. The
        /// stored amount is assigned after the guard is cleared, so its change event can reach
        /// calculprix("vremise") and derive the net total and percentage from it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
              
                currentcalc = true;
                txttotalttc.EditValue = Entity.totalttc;
                currentcalc = false;

                txtvremiseexcep.EditValue = Entity.vremiseexcep;
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Runs when the discount amount editor changes, including the assignment made in
        /// Window_Loaded.
        /// </summary>
        private void txtvremiseexcep_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
               
                if (currentcalc)
                {
                    return;
                }
                currentcalc = true;
                calculprix("vremise");
            }
            catch (Exception exc)
            {
                
            }
        }

        /// <summary>
        /// Closes without saving, like btclose_Click, but without a try block.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
