/*
 * Edits one composantchiffrage row. The user picks a product by reference or by code, and the
 * window proposes a unit cost from that product's purchase fields. The save button then writes the
 * product, cost and sale prices back to the row. Either lookup handler stores the matched product
 * in Ancienprodid and Ancienproduit, and btadd_Click reads both, so a lookup must succeed before
 * saving does anything. Lookups go through the lazily created mycontext without tracking, while
 * saving opens its own short-lived context and transaction.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour EditcomposantchiffrageView.xaml
    /// </summary>
    public partial class EditcomposantchiffrageView : Window, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }
        private departmentContext _context;
        /// <summary>
        /// Created on first read and reused by every lookup for the window's lifetime; the save
        /// path does not use it and opens a separate context instead.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }

        public int Mypromoid { get; set; }

        /// <summary>
        /// The row being edited; only its composantchiffrageid is used when saving, and the row
        /// itself is reloaded from the database.
        /// </summary>
        private composantchiffrage Entity { get; set; }

        public EditcomposantchiffrageView(composantchiffrage _Entity)
        {
            try
            {
                InitializeComponent();
                Entity = _Entity;

                // Prefills the reference box from the current product. Any exception here, for
                // instance a null produitcmp, is caught and ignored, so the window still opens.
                txtreference.Text = _Entity.produitcmp.reference;
            }
            catch (Exception Ex)
            {


            }
        }
        /// <summary>
        /// Id and snapshot of the last product matched by a lookup. Both stay null until a match
        /// and are reset to null when a non-empty entry matches nothing; an emptied box leaves the
        /// previous match in place.
        /// </summary>
        private long? Ancienprodid { get; set; }
        private produit Ancienproduit { get; set; }



        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a matched product the click does nothing and the window stays open.
                if (Ancienprodid is null) { return; }
                using (departmentContext _contextdata = new departmentContext())
                {
                    try
                    {
                        _contextdata.Database.BeginTransaction();

                        // Reloaded by id in this context so the update is tracked here rather than
                        // in mycontext. If the row no longer exists, nothing is written but the
                        // transaction is still committed.
                        composantchiffrage chiffrage = _contextdata.composantchiffrages.Where(x => x.composantchiffrageid == Entity.composantchiffrageid).FirstOrDefault();
                        if (chiffrage != null)
                        {
                            chiffrage.produitcmpid = Ancienprodid.Value;
                            chiffrage.prixuht = txtprixht.Value;
                            // Cost is the unit price times the row's existing quantity, e.g. 2.5 ×
                            // 4 = 10; qte itself is not changed here.
                            chiffrage.coutht = txtprixht.Value * chiffrage.qte;
                            // Sale prices come from the product snapshot taken at lookup time, not
                            // from a fresh read of the database.
                            chiffrage.prixuvht = Ancienproduit.ht_vente;
                            chiffrage.prixuvttc = Ancienproduit.ttc_vente;

                            _contextdata.composantchiffrages.Attach(chiffrage);
                            // Setting the state to Modified makes SaveChanges update all mapped
                            // columns of the row, not only the ones assigned above.
                            _contextdata.Entry(chiffrage).State = EntityState.Modified;
                            _contextdata.SaveChanges();
                        }
                        _contextdata.Database.CommitTransaction();
                    }
                    catch (Exception Ex)
                    {
                        // Any failure rolls back and shows the message; execution then still
                        // reaches the lines below, so the dialog closes with a true result either
                        // way.
                        _contextdata.Database.RollbackTransaction();
                        DXMessageBox.Show(Ex.Message);
                    }
                }
                DialogResult = true;
                Close();
            }
            catch (Exception Ex)
            {

            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Tab is handled by hand: focus moves to the next element and the event is marked
                // handled so the default Tab navigation does not move it a second time.
                if (e.Key == Key.Tab)
                {
                    TraversalRequest requ = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(requ);
                    e.Handled = true;
                }
            }
            catch (Exception Ex)
            {

              
            }
        }

        /// <summary>
        /// Runs when the reference text changes and matches it against reference, barcode2 or
        /// produitcode; the first match is taken with no ordering applied.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                string rftxt = txtreference.Text;

                if (!string.IsNullOrEmpty(rftxt))
                {
                    var oldproduit = mycontext.produits.AsNoTracking().Where(x => x.reference == rftxt || x.barcode2 == rftxt || x.produitcode == rftxt).FirstOrDefault();
                    if (oldproduit != null)
                    {

                        Ancienprodid = oldproduit.produitid;
                        Ancienproduit = oldproduit;
                        txtreference.Text = rftxt;
                        txtcode.Text = oldproduit.produitcode;
                        txtpf.Text = oldproduit.produitlibelle;

                        decimal pict_btl = 0;


                        // mydbinit.modecout selects the cost basis: 0 uses pamp, 1 uses dernachat,
                        // and any other value uses ht_achat less remise_achat percent. Modes 0 and
                        // 1 also fall back to that last formula when their base is 0 or below.
                        // Each result is then raised by fodecachat + dcachat percent.
                        if (mydbinit.modecout == 0)
                        {
                            // For example, with pamp 0, ht_achat 20, remise_achat 10 and
                            // fodecachat + dcachat 3, the result is 20 × 0.9 × 1.03 = 18.54.
                            pict_btl = oldproduit.pamp > 0M ? oldproduit.pamp * (1M + (oldproduit.fodecachat + oldproduit.dcachat) / 100) : oldproduit.ht_achat * (1M - oldproduit.remise_achat / 100) * (1M + (oldproduit.fodecachat + oldproduit.dcachat) / 100);
                        }
                        else if (mydbinit.modecout == 1)
                        {
                            pict_btl = oldproduit.dernachat > 0M ? oldproduit.dernachat * (1M + (oldproduit.fodecachat + oldproduit.dcachat) / 100) : oldproduit.ht_achat * (1M - oldproduit.remise_achat / 100) * (1M + (oldproduit.fodecachat + oldproduit.dcachat) / 100);
                        }
                        else
                        {
                            pict_btl = oldproduit.ht_achat * (1M - oldproduit.remise_achat / 100) * (1M + (oldproduit.fodecachat + oldproduit.dcachat) / 100);
                        }


                        // Rounded to 3 decimals with the default midpoint-to-even rule, e.g.
                        // 18.5436 becomes 18.544, before it is shown as the proposed unit price.
                        pict_btl = Math.Round(pict_btl, 3);
                        txtprixht.Value = pict_btl;


                    }
                    else
                    {
                        Ancienprodid = null;
                        Ancienproduit = null;
                    }
                }
            }
            catch (Exception Ex)
            {

                
            }
        }

        /// <summary>
        /// Same lookup as for the reference box but triggered by the code box. It uses the same
        /// matching fields and cost formulas; only the order of the OR conditions differs.
        /// </summary>
        private void txtsearchcode_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                string rftxt = txtcode.Text;

                if (!string.IsNullOrEmpty(rftxt))
                {
                    var oldproduit = mycontext.produits.AsNoTracking().Where(x => x.produitcode == rftxt || x.reference == rftxt || x.barcode2 == rftxt).FirstOrDefault();
                    if (oldproduit != null)
                    {

                        Ancienprodid = oldproduit.produitid;
                        Ancienproduit = oldproduit;
                        txtreference.Text = rftxt;
                        txtcode.Text = oldproduit.produitcode;
                        txtpf.Text = oldproduit.produitlibelle;

                        decimal pict_btl = 0;


                        if (mydbinit.modecout == 0)
                        {
                            pict_btl = oldproduit.pamp > 0M ? oldproduit.pamp * (1M + (oldproduit.fodecachat + oldproduit.dcachat) / 100) : oldproduit.ht_achat * (1M - oldproduit.remise_achat / 100) * (1M + (oldproduit.fodecachat + oldproduit.dcachat) / 100);
                        }
                        else if (mydbinit.modecout == 1)
                        {
                            pict_btl = oldproduit.dernachat > 0M ? oldproduit.dernachat * (1M + (oldproduit.fodecachat + oldproduit.dcachat) / 100) : oldproduit.ht_achat * (1M - oldproduit.remise_achat / 100) * (1M + (oldproduit.fodecachat + oldproduit.dcachat) / 100);
                        }
                        else
                        {
                            pict_btl = oldproduit.ht_achat * (1M - oldproduit.remise_achat / 100) * (1M + (oldproduit.fodecachat + oldproduit.dcachat) / 100);
                        }


                        pict_btl = Math.Round(pict_btl, 3);
                        txtprixht.Value = pict_btl;


                    }
                    else
                    {
                        Ancienprodid = null;
                        Ancienproduit = null;
                    }
                }
            }
            catch (Exception Ex)
            {


            }
        }
    }
}
