/*
 * Applies one discount percentage to every product in a list for a single promotion code. The
 * caller passes the codesoldepromo and the product rows; on confirmation btadd_Click opens its own
 * context and transaction, updates the existing detail row of each product or inserts a new one,
 * then saves and commits, or rolls back and shows the error. The dialog then closes with
 * DialogResult true, while Cancel closes it with false.
 */
using System;
using System.Linq;
using System.Windows;
using Galvalia.Model;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Core;
using System.ComponentModel;

namespace Galvalia.Views.Promo
{
    /// <summary>
    /// Logique d'interaction pour EditsoldepromoView.xaml
    /// </summary>
    public partial class EditsoldepromoView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Properties
        /// </summary>
        private departmentContext _context = null;
        /// <summary>
        /// Created on first read and kept for the window's lifetime; assigning a new context raises
        /// PropertyChanged.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value; RaisePropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stays 0 until a caller sets it.
        /// </summary>
        public int Mypromoid { get; set; } = 0;

        private codesoldepromo Entity { get; set; }

        private ObservableCollection<vdetcodesoldepromo> Lsdets { get; set; }
        /// <summary>
        /// Keeps references to the caller's entity and list; Lsdets rows are read only when saving,
        /// so changes the caller makes to the list before confirmation are included.
        /// </summary>
        public EditsoldepromoView(codesoldepromo _Entity, ObservableCollection<vdetcodesoldepromo> lsdetpromo)
        {
            try
            {
                InitializeComponent();
                Entity = _Entity;
                Lsdets = lsdetpromo;
            }
            catch (Exception)
            { }
        }
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (departmentContext c = new departmentContext())
                {
                    try
                    {
                        c.Database.BeginTransaction();
                        // All rows are written by one SaveChanges inside one transaction, so a
                        // failure on any product leaves none of them stored.
                        foreach (var pp in Lsdets)
                        {
                            // Each product is matched by promo id and product id; FirstOrDefault
                            // takes the first row if several match.
                            var yy = c.detcodesoldepromos.Where(x => x.codesoldepromoid == Entity.codesoldepromoid && x.produitid == pp.produitid).FirstOrDefault();
                            if (yy != null)
                            {
                                // The selected combo index picks which remise/prixttc pair to set.
                                // Indexes 0 to 4 are Remise 1 to Remise 5; any other index leaves the
                                // prices unchanged but still copies qtestock.
                                switch (comboremise.SelectedIndex)
                                {
                                    case 0:
                                        yy.remise = txtremise.Value;
                                        // Price is the old price less the percentage: ancienprix
                                        // 200 with a remise of 15 gives 200 * 0.85 = 170.
                                        yy.prixttc = pp.ancienprix * (1 - txtremise.Value / 100);
                                        break;
                                    case 1:
                                        yy.remise2 = txtremise.Value;
                                        yy.prixttc2 = pp.ancienprix * (1 - txtremise.Value / 100);
                                        break;
                                    case 2:
                                        yy.remise3 = txtremise.Value;
                                        yy.prixttc3 = pp.ancienprix * (1 - txtremise.Value / 100);
                                        break;
                                    case 3:
                                        yy.remise4 = txtremise.Value;
                                        yy.prixttc4 = pp.ancienprix * (1 - txtremise.Value / 100);
                                        break;
                                    case 4:
                                        yy.remise5 = txtremise.Value;
                                        yy.prixttc5 = pp.ancienprix * (1 - txtremise.Value / 100);
                                        break;
                                }
                                // Stock quantity is refreshed from the list row whichever discount
                                // slot was chosen.
                                yy.qtestock = pp.qtestock;
                                // Marking the entry Modified makes SaveChanges write every column
                                // of the row, not only the changed ones.
                                c.detcodesoldepromos.Attach(yy);
                                c.Entry(yy).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            }
                            else
                            {   //new insert
                                // New rows take ttc_vente as their old price and as the base; only
                                // remise is set, yet all five prices get the same discounted
                                // value, and qtestock is not copied here.
                                c.detcodesoldepromos.Add(new detcodesoldepromo()
                                {
                                    codesoldepromoid = Entity.codesoldepromoid,
                                    produitid = pp.produitid,
                                    ancienprix = pp.ttc_vente,
                                    remise=txtremise.Value,
                                    prixttc = pp.ttc_vente * (1-txtremise.Value / 100),
                                    prixttc2 = pp.ttc_vente * (1-txtremise.Value / 100),
                                    prixttc3 = pp.ttc_vente * (1-txtremise.Value / 100),
                                    prixttc4 = pp.ttc_vente * (1-txtremise.Value / 100),
                                    prixttc5 = pp.ttc_vente * (1-txtremise.Value / 100)
                                });
                            }
                        }
                        // Commit follows only a successful SaveChanges; any exception in the loop
                        // or the save goes to the rollback below.
                        c.SaveChanges();
                        c.Database.CommitTransaction();
                        
                    }
                    catch (Exception ex)
                    {
                        c.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
                DialogResult = true;
                Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes without writing anything; the caller sees DialogResult false.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }
    }
}
