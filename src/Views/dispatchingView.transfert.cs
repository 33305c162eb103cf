/*
 * Moves stock between two stores. The store pickers fill from the sites table, and Actualiser
 * reloads three things for the chosen pair and the current Modeid: the pending transfer lines, the
 * variants stocked in the sending store, and both stores' stock and seven-day sales. Ajouterligne
 * and Supprimerligne edit the pending dispatch lines in their own short-lived contexts and
 * transactions, then reload. btnvalider_Click turns the selected pending lines into transfer notes
 * in state 2 and moves their dispatch lines and headers to state 1, all in one transaction. Reads
 * go through the view's mycontext untracked, so that context never holds edits from these paths.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// The transfer version of the screen: a sending store (sitefrom) and a receiving store
    /// (siteto), the products with stock in the sending store (ProdBas), the lines of the pending
    /// transfer order of that pair (det, and the transfer list List2), and the save that turns the
    /// lines selected in the transfer list into a transfer note (the first commit's save, moved here
    /// from DispatchingView.ListeDispatching.cs).
    /// </summary>
    public partial class dispatchingView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// A store as the store pickers show it: ValueMember Id, DisplayMember Title, column Ordre.
        /// </summary>
        public class transfertsite
        {
            /// <summary>
            /// Id holds the site's siteid; the double-click handlers put it in the picker's
            /// EditValue, and Getsiteid reads it back from there.
            /// </summary>
            public int Id { get; set; }
            public string Title { get; set; }
            public int Ordre { get; set; }
        }

        /// <summary>
        /// A product line of the grids: STOCK/vt7j are the sending store's stock and 7-day sales,
        /// STOCK2/vt7j2 the receiving store's. In ProdBas, qterec is the quantity typed by the user
        /// and qte the quantity already in the pending order; in det and List2, QTÉ/qterec is the
        /// pending line's quantity.
        /// </summary>
        public class transfertligne
        {
            /// <summary>
            /// Left at 0 on ProdBas rows, which are built from variants rather than from dispatch
            /// lines; Supprimerligne refuses rows with 0.
            /// </summary>
            public long detdispatchingid { get; set; }
            /// <summary>
            /// btnvalider_Click groups the selected rows by this key to find the dispatch headers
            /// to turn into transfer notes.
            /// </summary>
            public long dispatchingid { get; set; }
            public long produitid { get; set; }
            /// <summary>
            /// When this is null, Actualiser looks stock and sales up under variant 0, so such a
            /// line shows 0 unless a (site, 0) key exists.
            /// </summary>
            public long? produit2id { get; set; }
            public string nom { get; set; }
            /// <summary>
            /// On det and List2 rows this equals qterec; on ProdBas rows it stays 0, and the
            /// pending quantity goes in qte instead.
            /// </summary>
            public decimal QTÉ { get; set; }
            public decimal qte { get; set; }
            /// <summary>
            /// Ajouterligne writes this value as the pending line's quantity, replacing any earlier
            /// value rather than adding to it; 0 or less saves nothing.
            /// </summary>
            public decimal qterec { get; set; }
            public decimal STOCK { get; set; }
            public decimal STOCK2 { get; set; }
            public decimal vt7j { get; set; }
            public decimal vt7j2 { get; set; }
        }

        #region Bound members
        /// <summary>
        /// Each setter below raises PropertyChanged on every assignment, even an unchanged value.
        /// Actualiser replaces the collections whole, so the grids rebind on each reload.
        /// </summary>
        private bool _loadsite = true;
        public bool loadsite
        {
            get { return _loadsite; }
            set { _loadsite = value; RaisePropertyChanged(nameof(loadsite)); }
        }

        private object _CurrentItem;
        /// <summary>
        /// The toolbar handlers cast this to transfertligne; any other object becomes null, and
        /// Ajouterligne and Supprimerligne then return without doing anything.
        /// </summary>
        public object CurrentItem
        {
            get { return _CurrentItem; }
            set { _CurrentItem = value; RaisePropertyChanged(nameof(CurrentItem)); }
        }

        private object _SelectedItems;
        public object SelectedItems
        {
            get { return _SelectedItems; }
            set { _SelectedItems = value; RaisePropertyChanged(nameof(SelectedItems)); }
        }

        private ObservableCollection<object> _listitems = new ObservableCollection<object>();
        public ObservableCollection<object> listitems
        {
            get { return _listitems; }
            set { _listitems = value; RaisePropertyChanged(nameof(listitems)); }
        }

        private ObservableCollection<object> _listitemsct = new ObservableCollection<object>();
        public ObservableCollection<object> listitemsct
        {
            get { return _listitemsct; }
            set { _listitemsct = value; RaisePropertyChanged(nameof(listitemsct)); }
        }

        private ObservableCollection<object> _ListGenerate = new ObservableCollection<object>();
        public ObservableCollection<object> ListGenerate
        {
            get { return _ListGenerate; }
            set { _ListGenerate = value; RaisePropertyChanged(nameof(ListGenerate)); }
        }

        /// <summary>
        /// Rebuilt by each Actualiser from the pair's pending lines; btnActualisenonregl_Click
        /// copies it into List2.
        /// </summary>
        private ObservableCollection<transfertligne> _det = new ObservableCollection<transfertligne>();
        public ObservableCollection<transfertligne> det
        {
            get { return _det; }
            set { _det = value; RaisePropertyChanged(nameof(det)); }
        }

        /// <summary>
        /// Only variants whose summed stock in the sending store is above 0, narrowed to an exact
        /// code match when filtre1 holds text.
        /// </summary>
        private ObservableCollection<transfertligne> _ProdBas = new ObservableCollection<transfertligne>();
        public ObservableCollection<transfertligne> ProdBas
        {
            get { return _ProdBas; }
            set { _ProdBas = value; RaisePropertyChanged(nameof(ProdBas)); }
        }

        /// <summary>
        /// After a reload this is a separate collection holding the same line objects as det, so
        /// removing a row from it leaves det untouched.
        /// </summary>
        private ObservableCollection<transfertligne> _List2 = new ObservableCollection<transfertligne>();
        public ObservableCollection<transfertligne> List2
        {
            get { return _List2; }
            set { _List2 = value; RaisePropertyChanged(nameof(List2)); }
        }

        private ICommand _sitefromCommand;
        /// <summary>
        /// Each command is built on first read and reused; the lambda reads the sitefrom or siteto
        /// picker when it runs, not when it is built.
        /// </summary>
        public ICommand sitefromCommand => _sitefromCommand ?? (_sitefromCommand = new DelegateCommand(() => Ouvrirsites(sitefrom)));
        private ICommand _sitetoCommand;
        public ICommand sitetoCommand => _sitetoCommand ?? (_sitetoCommand = new DelegateCommand(() => Ouvrirsites(siteto)));
        private ICommand _ValidFilter;
        /// <summary>
        /// ValidFilter, ActCommand and ActualiserVenteCommand all run the same Actualiser; a
        /// command set from outside replaces the default, and the getter rebuilds it only while the
        /// field is null.
        /// </summary>
        public ICommand ValidFilter { get => _ValidFilter ?? (_ValidFilter = new DelegateCommand(Actualiser)); set => _ValidFilter = value; }
        private ICommand _ActCommand;
        public ICommand ActCommand { get => _ActCommand ?? (_ActCommand = new DelegateCommand(Actualiser)); set => _ActCommand = value; }
        private ICommand _ActualiserVenteCommand;
        public ICommand ActualiserVenteCommand { get => _ActualiserVenteCommand ?? (_ActualiserVenteCommand = new DelegateCommand(Actualiser)); set => _ActualiserVenteCommand = value; }
        #endregion

        /// <summary>
        /// Loads the stores into the picker that was double-clicked and opens its list.
        /// </summary>
        void Ouvrirsites(DevExpress.Xpf.Editors.ComboBoxEdit combo)
        {
            try
            {
                // Stores are sorted by ordre; if the query throws, the catch leaves the previous
                // item list in place and the popup stays closed.
                combo.ItemsSource = mycontext.sites.AsNoTracking().OrderBy(x => x.ordre)
                    .Select(x => new transfertsite { Id = x.siteid, Title = x.libelle, Ordre = x.ordre }).ToList();
                combo.ShowPopup();
            }
            catch (Exception)
            {
            }
        }

        int Getsiteid(DevExpress.Xpf.Editors.ComboBoxEdit combo)
        {
            // 0 stands for "no store chosen", and Actualiser and Ajouterligne stop on it.
            // Convert.ToInt32 accepts the int Id that the double-click handlers store.
            return combo.EditValue == null ? 0 : Convert.ToInt32(combo.EditValue);
        }

        /// <summary>
        /// Reloads, for the chosen pair of stores, the pending transfer lines (det) and the
        /// products with stock in the sending store (ProdBas, narrowed to the code typed in
        /// filtre1), each with both stores' stock and their sales of the last seven days.
        /// </summary>
        void Actualiser()
        {
            try
            {
                int idfrom = Getsiteid(sitefrom);
                int idto = Getsiteid(siteto);
                // Both stores are needed; returning here leaves det, ProdBas and List2 with
                // whatever the previous reload put in them.
                if (idfrom == 0 || idto == 0)
                {
                    return;
                }
                // Sales are counted from the start of the day seven days ago, as the dispatch
                // screen counts its recent transfers.
                var sevenDaysAgo = DateTime.Now.Date.AddDays(-7);
                // Sums qtestock per (site, variant) for the two stores in the database, then keys
                // a dictionary by that pair; grouping first makes the keys unique, so ToDictionary
                // cannot meet a duplicate. Two stock rows of 3 and 4 for site 1 and variant 9 give
                // (1, 9) -> 7.
                var stocks = mycontext.stock2s.AsNoTracking().Where(x => x.siteid == idfrom || x.siteid == idto)
                    .GroupBy(x => new { x.siteid, x.produit2id })
                    .Select(g => new { g.Key.siteid, g.Key.produit2id, qte = g.Sum(s => s.qtestock) }).ToList()
                    .ToDictionary(x => (x.siteid, x.produit2id), x => x.qte);
                // Same grouping over ticket sales lines dated from sevenDaysAgo inclusive. Run at
                // 14:00, the window starts at midnight seven days earlier, covering seven whole
                // days plus today's hours.
                var ventes = mycontext.statdetcticketviews.AsNoTracking().Where(x => (x.siteid == idfrom || x.siteid == idto) && x.datedocument >= sevenDaysAgo)
                    .GroupBy(x => new { x.siteid, x.produit2id })
                    .Select(g => new { g.Key.siteid, g.Key.produit2id, qte = g.Sum(v => v.qte) }).ToList()
                    .ToDictionary(x => (x.siteid, x.produit2id), x => x.qte);

                // Pending lines (state 0) of the current mode, going from idfrom to idto, in their
                // ordre. The first Select stays translatable to SQL; the names are joined in
                // memory after ToList. A line without a variant gets empty size and colour, so
                // reference "A1" and label "Shirt" give "A1 Shirt  ".
                var lignes = mycontext.detdispatchings.AsNoTracking()
                    .Where(x => x.etatdispatchingid == 0 && x.typeid == Modeid && x.siteid == idfrom && x.siterecepteurid == idto)
                    .OrderBy(x => x.ordre)
                    .Select(x => new
                    {
                        x.detdispatchingid, x.dispatchingid, x.produitid, x.produit2id, x.qte, x.produit.reference, x.produit.produitlibelle,
                        taille = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                        couleur = x.produit2 != null ? x.produit2.couleur.couleurlibelle : ""
                    }).ToList()
                    .Select(x => new transfertligne
                    {
                        detdispatchingid = x.detdispatchingid,
                        dispatchingid = x.dispatchingid,
                        produitid = x.produitid,
                        produit2id = x.produit2id,
                        nom = x.reference + " " + x.produitlibelle + " " + x.taille + " " + x.couleur,
                        QTÉ = x.qte,
                        qterec = x.qte
                    }).ToList();

                string rftxt = filtre1.Text;
                // An empty filtre1 disables the filter. Otherwise the text must equal the product
                // reference, the product's barcode2, produitcode or the variant's barcode2
                // exactly; a partial code matches nothing.
                bool isfiltre = !string.IsNullOrEmpty(rftxt);
                // Variants stocked in the sending store; a summed stock of 0 or below keeps a
                // variant out of ProdBas even if it has pending lines.
                List<long> stockfrom = stocks.Where(x => x.Key.siteid == idfrom && x.Value > 0).Select(x => x.Key.produit2id).ToList();
                // The pending quantity per variant is summed in memory from lignes: pending lines
                // of 2 and 3 for one variant give qte 5.
                var prods = mycontext.produit2s.AsNoTracking()
                    .Where(x => stockfrom.Contains(x.produit2id)
                        && (isfiltre ? (x.produit.reference == rftxt || x.produit.barcode2 == rftxt || x.produit.produitcode == rftxt || x.barcode2 == rftxt) : true))
                    .OrderBy(x => x.ordree)
                    .Select(x => new { x.produitid, x.produit2id, x.produit.reference, x.produit.produitlibelle, x.taille.taillelibelle, x.couleur.couleurlibelle }).ToList()
                    .Select(x => new transfertligne
                    {
                        produitid = x.produitid,
                        produit2id = x.produit2id,
                        nom = x.reference + " " + x.produitlibelle + " " + x.taillelibelle + " " + x.couleurlibelle,
                        // The quantity already in the pending order for this product.
                        qte = lignes.Where(l => l.produit2id == x.produit2id).Sum(l => l.QTÉ)
                    }).ToList();

                // One pass fills both lists. The objects in lignes are the same ones det and List2
                // receive, so all three show these figures.
                foreach (var l in lignes.Concat(prods))
                {
                    // A null variant falls back to key 0, matching how the dictionaries were
                    // keyed.
                    long p2 = l.produit2id ?? 0;
                    l.STOCK = stocks.TryGetValue((idfrom, p2), out var s1) ? s1 : 0;
                    l.STOCK2 = stocks.TryGetValue((idto, p2), out var s2) ? s2 : 0;
                    l.vt7j = ventes.TryGetValue((idfrom, p2), out var v1) ? v1 : 0;
                    l.vt7j2 = ventes.TryGetValue((idto, p2), out var v2) ? v2 : 0;
                }

                // Assigning new collections raises PropertyChanged, which rebinds the grids;
                // ProdBas rows are distinct objects from the det rows.
                det = new ObservableCollection<transfertligne>(lignes);
                ProdBas = new ObservableCollection<transfertligne>(prods);
                // The transfer list offers the pending lines to the save, all selected as the
                // dispatch list's detail grid selects them (remplirdet).
                List2 = new ObservableCollection<transfertligne>(lignes);
                dgridlist.SelectAll();
                // The save button works on what has just been reloaded ("ACTUALISEZ AVANT").
                btnvalider.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // On error the message is shown, and the lists keep whatever was assigned before
                // the failure.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes the line's typed quantity into the pending transfer order of the chosen pair of
        /// stores, creating the order when none is pending, as EditdispatchingView's save does.
        /// </summary>
        void Ajouterligne(transfertligne rr)
        {
            try
            {
                int idfrom = Getsiteid(sitefrom);
                int idto = Getsiteid(siteto);
                // A null line, a quantity of 0 or less, or a missing store returns before any
                // database work and without reloading.
                if (rr == null || rr.qterec <= 0 || idfrom == 0 || idto == 0)
                {
                    return;
                }
                // A separate context keeps this transaction apart from mycontext and is disposed
                // at the end of the block.
                using (Model.departmentContext dbcontext = new Model.departmentContext())
                {
                    try
                    {
                        dbcontext.Database.BeginTransaction();
                        Model.dispatching tempdisp = Model.dispatching.GetPending(dbcontext, Modeid, idfrom, idto);
                        // Looks for an existing line of the same dispatch, mode, product and
                        // variant, so adding the same variant twice updates one line instead of
                        // creating two.
                        Model.detdispatching detrr = dbcontext.detdispatchings.Where(x => x.dispatchingid == tempdisp.dispatchingid && x.typeid == this.Modeid && x.produitid == rr.produitid && x.produit2id == rr.produit2id).FirstOrDefault();
                        if (detrr != null)
                        {
                            // Only a pending line takes the new quantity (pending 3, typed 5 gives
                            // 5). A line already in state 1 is left as it is, and the empty
                            // transaction still commits.
                            if (detrr.etatdispatchingid == 0)
                            {
                                detrr.qte = rr.qterec;
                                dbcontext.Entry(detrr).State = EntityState.Modified;
                                dbcontext.SaveChanges();
                            }
                        }
                        else
                        {
                            // ordre is the dispatch's line count plus one, whatever the lines'
                            // state or mode: with 4 lines the new one gets 5.
                            int compte = dbcontext.detdispatchings.Count(x => x.dispatchingid == tempdisp.dispatchingid) + 1;
                            dbcontext.detdispatchings.Add(new Model.detdispatching
                            {
                                ordre = compte,
                                siteid = idfrom,
                                siterecepteurid = idto,
                                qte = rr.qterec,
                                dispatchingid = tempdisp.dispatchingid,
                                produitid = rr.produitid,
                                produit2id = rr.produit2id,
                                typeid = Modeid
                            });
                            dbcontext.SaveChanges();
                        }
                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // The error is not shown; the reload below then shows the database as it
                        // stands.
                        dbcontext.Database.RollbackTransaction();
                    }
                }
                // Reloads so det shows the new quantity and ProdBas's qte includes it.
                Actualiser();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes a pending line of the transfer order (as the dispatch screen's line delete does)
        /// and reloads.
        /// </summary>
        bool Supprimerligne(transfertligne rr)
        {
            try
            {
                // Only lines loaded from detdispatchings carry a key. ProdBas rows return false
                // here, which tells row_ItemClick to keep the row.
                if (rr == null || rr.detdispatchingid == 0)
                {
                    return false;
                }
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return false;
                }
                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        // State 0 is checked again in the database, so a line turned into a
                        // transfer note since the last reload is not deleted.
                        var MyCommande = db.detdispatchings.Where(x => x.etatdispatchingid == 0 && x.detdispatchingid == rr.detdispatchingid);
                        if (MyCommande.Count() > 0)
                        {
                            db.detdispatchings.RemoveRange(MyCommande);
                            db.SaveChanges();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                Actualiser();
                // True once the user has confirmed, whether or not a row matched or the inner
                // delete succeeded; its own errors are swallowed above.
                return true;
            }
            catch (Exception)
            {
            }
            // Reached only when an exception escapes the outer block, for example from the dialog
            // or from Actualiser.
            return false;
        }

        private void btnactualiser_Click(object sender, RoutedEventArgs e)
        {
            Actualiser();
        }

        private void Scan1_Click(object sender, RoutedEventArgs e)
        {
            // The scanned or typed code in filtre1 narrows the product list.
            Actualiser();
        }

        /// <summary>
        /// Changing either store reloads; until both are set, Actualiser returns early.
        /// </summary>
        private void sitefrom_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            Actualiser();
        }

        private void siteto_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            Actualiser();
        }

        /// <summary>
        /// Picks the double-clicked store of the popup list as the sending store.
        /// </summary>
        private void vsitesemetteur_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            try
            {
                // GetRow gives the bound row object; only a transfertsite row sets the picker, and
                // any other row is ignored.
                if (((TableView)sender).Grid.GetRow(e.HitInfo.RowHandle) is transfertsite s)
                {
                    sitefrom.EditValue = s.Id;
                    sitefrom.ClosePopup();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Picks the double-clicked store of the popup list as the receiving store.
        /// </summary>
        private void vsiterecepteur_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            try
            {
                if (((TableView)sender).Grid.GetRow(e.HitInfo.RowHandle) is transfertsite s)
                {
                    siteto.EditValue = s.Id;
                    siteto.ClosePopup();
                }
            }
            catch (Exception)
            {
            }
        }

        private void btnajoutprod_Click(object sender, RoutedEventArgs e)
        {
            // A button inside a grid row carries its line as DataContext; when that is not a
            // transfertligne, the grid's current item is used instead.
            Ajouterligne((sender as FrameworkElement)?.DataContext as transfertligne ?? CurrentItem as transfertligne);
        }

        private void btnajoutlgn1_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            Ajouterligne(CurrentItem as transfertligne);
        }

        private void btndeletedet_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            Supprimerligne(CurrentItem as transfertligne);
        }

        private void row_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            transfertligne rr = CurrentItem as transfertligne;
            if (Supprimerligne(rr))
            {
                List2.Remove(rr);
            }
        }

        /// <summary>
        /// Lists the lines of the pair's pending order, i.e. not yet transferred.
        /// </summary>
        private void btnActualisenonregl_Click(object sender, RoutedEventArgs e)
        {
            // When either store is unset, Actualiser returns early, and List2 then takes det as it
            // stood before.
            Actualiser();
            List2 = new ObservableCollection<transfertligne>(det);
        }

        /// <summary>
        /// Same flow as the transfer request, but it creates transfer notes that keep the
        /// dispatch's own direction (site to receiving site). Both the header and the line query
        /// are also limited to the current mode. The dispatches and lines are those of the lines
        /// selected in the transfer list (dgridlist).
        /// </summary>
        private void btnvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing selected returns here; finally still runs and re-enables the button, and
                // no progress dialog has been opened.
                if (this.dgridlist.SelectedItems == null || this.dgridlist.SelectedItems.Count == 0)
                {
                    return;
                }
                // Disabled while the save runs and re-enabled in finally on every path out of the
                // try.
                btnvalider.IsEnabled = false;
                pb2 = new ProgressDialog();
                // The dialog runs from 1 to 100 and is stepped to 10, 30, 80 and 100 as the save
                // advances.
                pb2.SetProgressProprity(1, 100, false);
                pb2.Show();
                pb2.UpdateProgress(10);

                // Distinct dispatch keys of the selected rows: rows from dispatches 4, 4 and 7
                // give [4, 7].
                List<long> Listeids = new List<long>();
                foreach (var item in this.dgridlist.SelectedItems)
                {
                    if (item != null)
                    {
                        long id = (item as transfertligne).dispatchingid;
                        if (!Listeids.Contains(id))
                        {
                            Listeids.Add(id);
                        }
                       
                    }
                }
                // Headers are read again, still pending and in the current mode, so a header moved
                // to state 1 since the reload drops out.
                var MyListes = mycontext.dispatchings.AsNoTracking().Where(x => x.etatdispatchingid == 0 && x.typeid == Modeid &&  Listeids.Contains(x.dispatchingid)).ToList();
                var SelectedDispatchs = this.dgridlist.SelectedItems;

                // Variants of the selected rows. Lines are matched on dispatch and variant
                // separately, so a selected variant 12 of dispatch 7 also brings in a pending
                // variant-12 line of a selected dispatch 4.
                List<long?> Listeidp = new List<long?>();
                if (SelectedDispatchs != null)
                {
                    foreach (var item in SelectedDispatchs)
                    {
                        if (item != null)
                        {
                            Listeidp.Add((item as transfertligne).produit2id);
                        }
                    }
                }
                
                
                // ToList runs the query once; the loop below filters this list in memory by each
                // header's dispatchingid.
                var MyListesdet = detdispatching.GetProduitInfo(mycontext.detdispatchings.AsNoTracking().Where(x => x.etatdispatchingid == 0 && x.typeid == Modeid && Listeids.Contains(x.dispatchingid) && Listeidp.Any(vv => vv == x.produit2id)),null).ToList();



                pb2.UpdateProgress(30);

                // When no header or no line qualifies, nothing is written, and the dialog goes to
                // 100 and closes after finally.
                if (MyListes.Any() && MyListesdet.Any())
                {
                    // Any header whose siteid is not 101 stops the whole save before the first
                    // write, so no note is made for any selected dispatch.
                    if (MyListes.Where(x => x.siteid != 101).FirstOrDefault() != null)
                    {
                        DevExpress.Xpf.Core.DXMessageBox.Show("Expediteur non valide !");
                        pb2.Close();
                        return;
                    }

                    using (departmentContext db = new departmentContext())
                    {

                        try
                        {

                            // One transaction covers every dispatch: a failure on any of them
                            // rolls back all notes and all state changes.
                            db.Database.BeginTransaction();
                            foreach (dispatching d in MyListes)
                            {

                                // The note keeps the dispatch's own sending and receiving stores
                                // and gets state 2. Its number comes from Getnumber with the
                                // dispatch's creation year and sending site. The immediate
                                // SaveChanges makes the generated bontransfertid available to the
                                // lines.
                                var l6 = db.bontransferts.Add(new bontransfert { siteid = d.siteid, siterecepteurid = d.siterecepteurid, bontransfertnumero = bontransfert.Getnumber(db.bontransferts, d.datecreation.Year, d.siteid), etatbontransfertid = 2 });
                                db.SaveChanges();
                                var idi6 = l6.Entity.bontransfertid;
                                var num66 = l6.Entity.bontransfertnumero;
                                // Line order restarts at 1 for each note.
                                int t6 = 1;
                                foreach (var item in MyListesdet.Where(x => x.dispatchingid == d.dispatchingid).ToList())
                                {
                                    decimal ht = item.produit.ht_vente;
                                    decimal ttc = item.produit.ttc_vente;
                                    decimal qte = item.qte;
                                    decimal ht_vente = item.produit.ht_vente;
                                    decimal tvavente = item.produit.tvavente;
                                    decimal dcvente = item.produit.dcvente;
                                    decimal fodecvente = item.produit.fodecvente;



                                    // Taxes apply to the pre-tax sale value. With ht 10, qte 2,
                                    // dcvente 1, fodecvente 1 and tvavente 19: taxe1 = 0.2 and
                                    // taxe2 = 0.2; vtva = 20 × 1.02 × 0.19 = 3.876; totalttc = 20
                                    // × 1.02 × 1.19 = 24.276, which is 20 + 0.4 + 3.876.
                                    decimal taxe1 = ht_vente * qte * (item.produit.dcvente / 100);
                                    decimal taxe2 = ht * qte * (item.produit.fodecvente / 100);
                                    decimal vtva = ht * qte * (1 + (item.produit.dcvente + item.produit.fodecvente) / 100) * (item.produit.tvavente / 100);
                                    decimal totalht = ht * qte;
                                    // No discount is applied, so totalhtnet equals totalht, and
                                    // totalttcnet below equals totalttc.
                                    decimal remise = 0;
                                    decimal totalhtnet = ht * qte;
                                    decimal totalttc = ht * qte * (1 + (item.produit.dcvente + item.produit.fodecvente) / 100) * (1 + item.produit.tvavente / 100);








                                    // ht, tva, taxe1 and taxe2 store the product's price and
                                    // rates; vtva, vtaxe1 and vtaxe2 store the computed amounts.
                                    // Both qteenvoi and qte take the dispatch line's quantity.
                                    db.detbontransferts.Add(new detbontransfert { bontransfertid = idi6,  etatbontransfertid = 2,qteenvoi= item.qte,
                                        siteid = item.siteid, siterecepteurid = item.siterecepteurid, date = DateTime.Now, qte = item.qte, produitid = item.produitid, produit2id = item.produit2id,
                                        taxefamilleid = item.produit.taxefamilleid, ht = ht_vente, ttc = ttc, tva = tvavente, taxe1 = dcvente, taxe2 = fodecvente,
                                        vtva = vtva, vtaxe1 = taxe1, vtaxe2 = taxe2, remise = remise, totalht = totalht, totalhtnet = totalhtnet, totalttc = totalttc, totalttcnet = totalttc, ordre = t6 });
                                    t6++;



                                    //detdispatching
                                    var MyOnedetdispatch = db.detdispatchings.Where(x => x.detdispatchingid == item.detdispatchingid).FirstOrDefault();
                                    // The dispatch line moves to state 1, which takes it out of
                                    // every pending query; it is written by the next SaveChanges
                                    // of this loop.
                                    if (MyOnedetdispatch != null)
                                    {
                                        MyOnedetdispatch.etatdispatchingid = 1;

                                        db.detdispatchings.Attach(MyOnedetdispatch);
                                        db.Entry(MyOnedetdispatch).State = EntityState.Modified;
                                    }
                                }

                                var OneDispatch = db.dispatchings.Where(x => x.dispatchingid == d.dispatchingid).FirstOrDefault();
                                if (OneDispatch != null)
                                {
                                    // The header moves to state 1 once its selected lines are
                                    // written, whether or not all of its lines were selected;
                                    // unselected lines keep state 0 and still appear in det.
                                    OneDispatch.etatdispatchingid = 1;

                                    db.dispatchings.Attach(OneDispatch);
                                    db.Entry(OneDispatch).State = EntityState.Modified;
                                    db.SaveChanges();
                                }


                                // Writes the line states even when the header was not found above.
                                db.SaveChanges();
                            }

                            db.Database.CommitTransaction();

                        }
                        catch (Exception)
                        {

                            // The error is not shown; the reload that follows still lists the
                            // lines as pending.
                            db.Database.RollbackTransaction();
                        }
                    }

                    pb2.UpdateProgress(80);
                    // Reloads so the transferred lines leave det and List2.
                    Actualiser();
                }
                pb2.UpdateProgress(100);

            }
            catch (Exception)
            {


            }
            finally
            {
               // Runs on every exit from the try, the early returns included.
               btnvalider.IsEnabled = true; 
            }
        

            // Reached only after normal completion or a caught exception; the early returns inside
            // the try either close the dialog themselves or never opened it.
            if (pb2 != null) { pb2.Close(); }
        }

        private void sizetemplate_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // The first commit holds no code for this handler.
        }

        private void btndelrow_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // The first commit holds no code for this handler.
        }

        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // The first commit holds no code for this handler.
        }

        private void dxgridmag_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // The first commit holds no code for this handler.
        }

        private void dgview_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // The first commit holds no code for this handler.
        }

        private void dgview_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // The first commit holds no code for this handler.
        }

        private void tabledetails_FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
        {
            // The first commit holds no code for this handler.
        }

        private void tabledetails_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The first commit holds no code for this handler.
        }

        private void CurrentItemTrackerBehavior_PasteCompleted(object sender, EventArgs e)
        {
            // The first commit holds no code for this handler.
        }

        private void filtre1_Popup(object sender, RoutedEventArgs e)
        {
            // The first commit holds no code for this handler.
        }

        private void TableView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            // The first commit holds no code for this handler.
        }
    }
}
