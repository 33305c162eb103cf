/*
 * Shows a document's net sale totals, purchase totals and margins, both HT and TTC, and lets the
 * user edit them when the document is a quote that has not been transferred. The constructor loads
 * the values from a dynamic entity while the isUpdating guard is set. Each EditValueChanged
 * handler then recomputes the other fields from the one the user edited, setting the guard so its
 * own writes do not trigger the other handlers. Every handler keeps the HT and TTC percentages
 * equal. Applying writes the HT percentage into the quote's detail lines through a new database
 * context and then closes the window.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour infosmarge.xaml
    /// </summary>
    public partial class infosmarge : Window
    {
        /// <summary>
        /// Members such as cdevisid and totalnetht are bound at runtime, so an entity without one
        /// of them throws RuntimeBinderException when it is read.
        /// </summary>
        private dynamic Entity;
        /// <summary>
        /// Set only for a cdevis whose transfere is anything other than true. It decides whether
        /// the fields are editable, whether the apply button is shown, and whether the two
        /// margin-amount handlers run.
        /// </summary>
        private bool isDevis = false;
        /// <summary>
        /// Re-entrancy guard: while it is true, every EditValueChanged handler returns at once, so
        /// programmatic writes do not cascade.
        /// </summary>
        private bool isUpdating = false;
        /// <summary>
        /// Set for cdevis, cfacture and cavoir, whose droittimbre is removed from the TTC figure
        /// shown.
        /// </summary>
        bool istimbre = false;
        public infosmarge(dynamic entity)
        {          
            
            InitializeComponent();
            Entity = entity;
            if (entity is cdevis && entity.transfere != true)
            {
                isDevis = true;
            }
            if (entity is cdevis || entity is cfacture || entity is cavoir)
            {
                istimbre = true;
            }
            // Raised before the fields are filled so the change handlers do not recompute from
            // partly loaded values.
            isUpdating = true;
            txttotalhtnet.EditValue = entity.totalnetht;
            // For example, totalttc 1190 and droittimbre 10 display 1180.
            txttotalttcnet.EditValue = (entity.totalttc - (istimbre ? entity.droittimbre : 0));
            txttotalachatht.EditValue = entity.totalhtachat;
            txttotalachatttc.EditValue = entity.totalttcachat;
            txttotalmargeht.EditValue = entity.margeht;
            txttotalmargettc.EditValue = entity.margettc;
            pmargeht.EditValue = entity.pmargeht;
            pmargettc.EditValue = entity.pmargettc;
            // Anything other than an untransferred quote is view-only. The apply button is
            // collapsed, so btAppliquerMarge_Click is reached only for quotes.
            if (isDevis == false)
            {
                txttotalhtnet.IsReadOnly = true;
                txttotalttcnet.IsReadOnly = true;
                txttotalmargeht.IsReadOnly = true;
                txttotalmargettc.IsReadOnly = true;
                pmargeht.IsReadOnly = true;
                pmargettc.IsReadOnly = true;
                btAppliquerMarge.Visibility = Visibility.Collapsed;
            }
            isUpdating = false;
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Enter moves focus to the next control, and marking the event handled stops the key from
        /// being processed further.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var moveFocus = new TraversalRequest(FocusNavigationDirection.Next);
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(moveFocus);
                e.Handled = true;
            }
        }

        private void btAppliquerMarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DXMessageBox.Show("Confirmation", "Voulez vous appliquer les nouveaux valeurs", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                // Entity must expose cdevisid, which holds for the cdevis case that makes the
                // button visible.
                long docid = (long)Entity.cdevisid;
                using (departmentContext ctx = new departmentContext())
                {
                    var detailLines = ctx.detcdeviss.Where(d => d.cdevisid == docid).ToList();
                    // Only the HT percentage is read, which is enough because every handler keeps
                    // pmargettc equal to it.
                    decimal margin = Convert.ToDecimal(pmargeht.EditValue ?? 0);

                    foreach (var line in detailLines)
                    {
                        // Lines without a positive purchase price are skipped and keep their
                        // current prices.
                        if (line.htachat <= 0) continue;

                        // For example, htachat 100, qte 2 and margin 25 give totalhtnet 250.
                        line.totalhtnet = line.htachat * line.qte * (1 + (margin / 100));
                        // taxe1 plus taxe2 is applied first and tva is compounded on top. With no
                        // taxes and tva 19, 250 becomes 297.5.
                        line.totalttcnet = line.totalhtnet * (1 + ((line.taxe1 + line.taxe2) / 100)) * (1 + (line.tva / 100));
                        // Works back to the pre-discount total, so remise 10 turns 250 into 250 /
                        // 0.9 ≈ 277.78.
                        line.totalht = line.totalhtnet / (1 - (line.remise / 100));
                        line.totalttc = line.totalht * (1 + ((line.taxe1 + line.taxe2) / 100)) * (1 + (line.tva / 100));

                        // Unit prices are derived by dividing each recomputed total by the
                        // quantity.
                        line.ht = line.totalht / line.qte;
                        line.ttc = line.totalttc / line.qte;
                        line.ttcnet = line.totalttcnet / line.qte; 

                        ctx.detcdeviss.Attach(line);
                        // Marking the entry Modified makes SaveChanges update every column of the
                        // line.
                        ctx.Entry(line).State = EntityState.Modified;
                    }
                    // A single SaveChanges call commits all changed lines together.
                    ctx.SaveChanges();
                }
                // The window closes only after a successful save. On an exception the message is
                // shown and the window stays open.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// When the net HT is edited, the margin is taken as net minus purchase and expressed as a
        /// percentage of the purchase HT. The same percentage is then applied to the purchase TTC,
        /// with no tax rate involved. For example, purchase 200 HT / 238 TTC and net 250 give
        /// margin 50, 25 %, and TTC net 297.5.
        /// </summary>
        private void txttotalhtnet_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (isUpdating) return;
            isUpdating = true;
            try
            {
                decimal htachat = Convert.ToDecimal(txttotalachatht.EditValue ?? 0);
                decimal ttceachat = Convert.ToDecimal(txttotalachatttc.EditValue ?? 0);
                decimal newHtNet = Convert.ToDecimal(txttotalhtnet.EditValue ?? 0);
                decimal margeHt = newHtNet - htachat;
                // A zero purchase total yields 0 % instead of dividing by zero.
                decimal pMargeHt = (htachat != 0) ? (margeHt / htachat) * 100 : 0;
                txttotalmargeht.EditValue = margeHt;
                pmargeht.EditValue = pMargeHt;
                pmargettc.EditValue = pMargeHt; 
                decimal newTtcNet = ttceachat * (1 + (pMargeHt / 100));
                txttotalttcnet.EditValue = newTtcNet;
                txttotalmargettc.EditValue = (newTtcNet - ttceachat);
            }
            finally { isUpdating = false; }
        }
        /// <summary>
        /// Mirror of the HT handler: the percentage comes from the TTC pair and is applied to the
        /// purchase HT. For example, purchase 238 TTC with net 297.5 gives 25 %, so the HT net
        /// becomes 250.
        /// </summary>
        private void txttotalttcnet_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (isUpdating) return;
            isUpdating = true;
            try
            {
                decimal htachat = Convert.ToDecimal(txttotalachatht.EditValue ?? 0);
                decimal ttceachat = Convert.ToDecimal(txttotalachatttc.EditValue ?? 0);
                decimal newTtcNet = Convert.ToDecimal(txttotalttcnet.EditValue ?? 0);
                decimal margeTtc = newTtcNet - ttceachat;
                decimal pMargeTtc = (ttceachat != 0) ? (margeTtc / ttceachat) * 100 : 0;
                txttotalmargettc.EditValue = margeTtc;
                pmargettc.EditValue = pMargeTtc;
                pmargeht.EditValue = pMargeTtc; 
                decimal newHtNet = htachat * (1 + (pMargeTtc / 100));
                txttotalhtnet.EditValue = newHtNet;
                txttotalmargeht.EditValue = (newHtNet - htachat);
            }
            finally { isUpdating = false; }
        }

         /// <summary>
         /// Unlike the net-total handlers, this one also checks isDevis itself. A margin amount
         /// added to the purchase HT gives the net HT and the percentage, which is then applied to
         /// the TTC side.
         /// </summary>
         private void txttotalmargeht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (isUpdating || isDevis == false) return;
            try
            {
                isUpdating = true;
                decimal htAchat = Convert.ToDecimal(txttotalachatht.EditValue ?? 0);
                decimal margeHt = Convert.ToDecimal(txttotalmargeht.EditValue ?? 0);
                decimal totalHtNet = htAchat + margeHt;
                decimal newPrc = (htAchat == 0) ? 0 : (margeHt / htAchat) * 100;
                txttotalhtnet.EditValue = totalHtNet;
                pmargeht.EditValue = newPrc;
                pmargettc.EditValue = newPrc; 
                decimal ttcAchat = Convert.ToDecimal(txttotalachatttc.EditValue ?? 0);
                decimal totalTtcNet = ttcAchat * (1 + (newPrc / 100));
                txttotalttcnet.EditValue = totalTtcNet;
                txttotalmargettc.EditValue = (totalTtcNet - ttcAchat);
            }
            finally { isUpdating = false; }
        }

        /// <summary>
        /// Takes the TTC margin amount, derives the percentage from the purchase TTC, and applies
        /// it to the HT purchase. For example, 238 TTC and margin 59.5 give 25 %, so the HT net
        /// becomes 250 and the HT margin 50.
        /// </summary>
        private void txttotalmargettc_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (isUpdating || isDevis == false) return;
            try
            {
                isUpdating = true;
                decimal ttcAchat = Convert.ToDecimal(txttotalachatttc.EditValue ?? 0);
                decimal margeTtc = Convert.ToDecimal(txttotalmargettc.EditValue ?? 0);
                decimal totalTtcNet = ttcAchat + margeTtc;
                decimal newPrc = (ttcAchat == 0) ? 0 : (margeTtc / ttcAchat) * 100;
                txttotalttcnet.EditValue = totalTtcNet;
                pmargettc.EditValue = newPrc;
                pmargeht.EditValue = newPrc; 
                decimal htAchat = Convert.ToDecimal(txttotalachatht.EditValue ?? 0);
                decimal totalHtNet = htAchat * (1 + (newPrc / 100));
                txttotalhtnet.EditValue = totalHtNet;
                txttotalmargeht.EditValue = (totalHtNet - htAchat);
            }
            finally { isUpdating = false; }
        }

        /// <summary>
        /// One percentage drives both sides: 10 % on purchases of 200 HT and 238 TTC gives nets of
        /// 220 and 261.8 and margins of 20 and 23.8.
        /// </summary>
        private void pmargeht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (isUpdating) return;
            isUpdating = true;
            try
            {
                decimal htAchat = Convert.ToDecimal(txttotalachatht.EditValue ?? 0);
                decimal ttcAchat = Convert.ToDecimal(txttotalachatttc.EditValue ?? 0);
                decimal percentage = Convert.ToDecimal(pmargeht.EditValue ?? 0);
                pmargettc.EditValue = percentage;
                decimal newHtNet = htAchat * (1 + (percentage / 100));
                txttotalhtnet.EditValue = newHtNet;
                txttotalmargeht.EditValue = (newHtNet - htAchat);
                decimal newTtcNet = ttcAchat * (1 + (percentage / 100));
                txttotalttcnet.EditValue = newTtcNet;
                txttotalmargettc.EditValue = (newTtcNet - ttcAchat);
            }
            finally { isUpdating = false; }
        }

        /// <summary>
        /// Same computation as pmargeht_EditValueChanged, starting from the TTC percentage field
        /// and copying its value into pmargeht.
        /// </summary>
        private void pmargettc_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (isUpdating) return;
            isUpdating = true;
            try
            {
                decimal htAchat = Convert.ToDecimal(txttotalachatht.EditValue ?? 0);
                decimal ttcAchat = Convert.ToDecimal(txttotalachatttc.EditValue ?? 0);
                decimal percentage = Convert.ToDecimal(pmargettc.EditValue ?? 0);
                pmargeht.EditValue = percentage;
                decimal newHtNet = htAchat * (1 + (percentage / 100));
                txttotalhtnet.EditValue = newHtNet;
                txttotalmargeht.EditValue = (newHtNet - htAchat);
                decimal newTtcNet = ttcAchat * (1 + (percentage / 100));
                txttotalttcnet.EditValue = newTtcNet;
                txttotalmargettc.EditValue = (newTtcNet - ttcAchat);
            }
            finally { isUpdating = false; }
        }
    }
}
