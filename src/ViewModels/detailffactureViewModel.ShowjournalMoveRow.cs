/*
 * Finds the latest purchase price of a product from the current supplier, reads stock quantities,
 * opens the multi-edit dialog, and reorders document detail rows, with bindable flags for the
 * editor. showjournal works only after Showjournalinit is set. It compares the newest
 * delivery-note line (typeid 15) with the newest invoice line (typeid 16) and publishes the date
 * and unit price of the more recent one. MoveRowUp and MoveRowDown move the current item in
 * Listedets and then call Rorder. Rorder writes the new order to the detail table chosen by
 * Mytypeid in one transaction and reloads the grid, and the move commands then refocus the moved
 * row by index.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Microsoft.EntityFrameworkCore;
using Dapper;
using System.Data;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using System.Net.Mail;
using System.Windows.Forms;
using System.Drawing;
using Window = System.Windows.Window;
using Point = System.Windows.Point;
using MenuItem = System.Windows.Controls.MenuItem;
using ListBox = System.Windows.Controls.ListBox;
using Binding = System.Windows.Data.Binding;
using DevExpress.Mvvm;
using Galvalia.Common;
using DevExpress.Xpf.Grid;

namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel : ViewModelBase
    {
        /// <summary>
        /// Sets Mylastdate, Mylastachatht and Showjournalachat from the supplier's most recent
        /// purchase of prodid, and raises change notifications so the view refreshes. Any exception
        /// is swallowed, so the values keep whatever state they had reached.
        /// </summary>
        void showjournal(long prodid)
        {
            try
            {
                // This runs before the reset, so while not initialised the previously shown date
                // and price stay as they were.
                if (!Showjournalinit) return;
                Mylastdate = "";
                Mylastachatht = 0;
                // A product id of 0 hides the panel. Date and price are cleared here, but no
                // change notification is raised for them.
                if (prodid == 0)
                {
                    Showjournalachat = false;
                    RaisePropertyChanged(nameof(Showjournalachat));
                    return;
                }
                // Only delivery-note headers of the current supplier with transfere false take
                // part, and each line takes its date from its header. Sorting by calendar day and
                // then by line id keeps one line: among lines on the same day, the highest
                // detfblid wins.
                var list1 = (from l1 in mycontext.detfbls.AsNoTracking().Where(x => x.produitid == prodid)
                             join l3 in mycontext.fbls.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && x.transfere == false) on l1.fblid equals l3.fblid
                             select new journalproduit
                             {
                                 docid = l1.detfblid,
                                 qte = l1.qte,
                                 qtetrans = l1.qtetrans,
                                 transfere = l1.qte == l1.qtetrans,
                                 totalht = l1.totalht,
                                 ht = l1.ht,
                                 ttc = l1.ttc,
                                 remise = l1.remise,
                                 totalhtnet = l1.totalhtnet,
                                 totalttc = l1.totalttcnet,
                                 tva = l1.vtva,
                                 date = l3.fbldate,
                                 totalttcnet = l1.totalttcnet,
                                 typeid = 15,
                                 doclibelle = "BL",
                                 doctype = "Achat"
                             }).OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();

                // Invoice lines are ranked by calendar day only, with no secondary key inside this
                // query.
                var list2 = (from l1 in mycontext.detffactures.AsNoTracking().Where(x => x.produitid == prodid)
                             join l3 in mycontext.ffactures.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid) on l1.ffactureid equals l3.ffactureid
                             select new journalproduit
                             {
                                 docid = l1.detffactureid,
                                 qte = l1.qte,
                                 qtetrans = l1.qtetrans,
                                 transfere = l1.qte == l1.qtetrans,
                                 totalht = l1.totalht,
                                 ht = l1.ht,
                                 ttc = l1.ttc,
                                 remise = l1.remise,
                                 totalhtnet = l1.totalhtnet,
                                 totalttc = l1.totalttcnet,
                                 tva = l1.vtva,
                                 date = l3.ffacturedate,
                                 totalttcnet = l1.totalttcnet,
                                 typeid = 16,
                                 doclibelle = "FACTURE",
                                 doctype = "Achat"
                             }).OrderByDescending(x => x.date.Date).FirstOrDefault();

                // Holds at most two candidates, one per document kind. A null result from either
                // query is skipped.
                var mylist = new List<journalproduit>();

                if (list1 != null) mylist.Add(list1);
                if (list2 != null) mylist.Add(list2);

                // Same-day candidates fall back to docid, and ids from the two tables are compared
                // as plain numbers. For example, a delivery-note line dated 03/05 with id 40 beats
                // an invoice line dated 03/05 with id 12.
                var list = mylist.OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();
                if (list != null)
                {
                    Mylastdate = list.date.ToString("dd/MM/yyyy");
                    // Unit price is net total before tax divided by quantity. For example,
                    // totalhtnet 250 and qte 10 give 25.
                    Mylastachatht = list.totalhtnet / list.qte;
                    RaisePropertyChanged(nameof(Mylastdate));
                    RaisePropertyChanged(nameof(Mylastachatht));
                }

                // The panel is shown even when neither query found a line; the date is then empty
                // and the price 0.
                Showjournalachat = true;
                RaisePropertyChanged(nameof(Showjournalachat));
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns the stock quantity for a product, or 0 when there is no id, no matching row, or
        /// an error.
        /// </summary>
        decimal getstock(long? prodid, long? prod2id = null)
        {
            try
            {
                if (prodid == null) return 0;

                // With global stock turned on, the product's own rows (which count all its
                // variants) are summed across every site and the second product id is ignored. A
                // product with no stock rows gives 0.
                if (mydbinit.showstockglobal) return (mycontext.stocks.AsNoTracking().Where(x => x.produitid == prodid && x.produit2id == null)).Sum(x => x.qtestock);
                else
                {
                    // In size/colour mode the row must match both ids at the current site.
                    if (mydbinit.Istaillecouleur)
                    {
                        var stock = mycontext.stocks.AsNoTracking().Where(x => x.produitid == prodid && x.produit2id == prod2id && x.siteid == Mysiteid).FirstOrDefault();
                        if (stock != null) return stock.qtestock;
                        else return 0;
                    }
                    else
                    {
                        // Otherwise it takes the first row for the product at the current site,
                        // whatever its produit2id. No ordering decides which row comes first when
                        // there are several.
                        var stock = mycontext.stocks.AsNoTracking().Where(x => x.produitid == prodid && x.siteid == Mysiteid).FirstOrDefault();
                        if (stock != null) return stock.qtestock;
                        else return 0;
                    }
                }
            }
            catch (Exception)
            {
                // A failed query returns 0, the same value as an empty stock.
                return 0;
            }
        }

        /// <summary>
        /// Opens the multi-edit dialog modally for the selected product, but only when not in add
        /// mode. Editmultiple_Closed handles its result. The guard checks MyCurrentItem, while
        /// SelectedProduct is what gets read, and any exception is shown in a message box.
        /// </summary>
        [Command]
        public void Addct(object obj)
        {
            try
            {
                if (MyCurrentItem == null) return;

                if (!ISADD)
                {
                    var wdial = new Galvalia.Views.editmultiple(Mydate, Mytypeid, SelectedProduct.produitid, Mydocumentid, true);
                    wdial.Closed += Editmultiple_Closed;
                    wdial.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the same dialog with an extra false argument and no ISADD check.
        /// </summary>
        [Command]
        public void Editct(object obj)
        {
            try
            {
                if (MyCurrentItem == null) return;
                var wdial = new Galvalia.Views.editmultiple(Mydate, Mytypeid, SelectedProduct.produitid, Mydocumentid, true, false);
                wdial.Closed += Editmultiple_Closed;
                wdial.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Moves the current row one place up. A row already at index 0, or not found (-1), is left
        /// alone. For example, a row at index 3 moves to 2 and is then focused and selected at
        /// handle 2.
        /// </summary>
        [Command]
        public void MoveRowUp(object obj)
        {
            try
            {
                if (MyCurrentItem == null) return;
                int currentIndex = Listedets.IndexOf(MyCurrentItem);
                if (currentIndex <= 0) return;
                var ff = currentIndex - 1;
                Listedets.Move(currentIndex, currentIndex - 1);
                // Rorder saves the new order and reloads the grid, so focus and selection are
                // reapplied by index afterwards.
                Rorder(MyCurrentItem);
                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = ff;
                griddet.SelectItem(ff);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The mirror of MoveRowUp: the last row (index Count-1) or a missing row stops it.
        /// Otherwise the row moves one down and index+1 is refocused after the reload.
        /// </summary>
        [Command]
        public void MoveRowDown(object obj)
        {
            try
            {
                if (MyCurrentItem == null) return;
                int currentIndex = Listedets.IndexOf(MyCurrentItem);
                if (currentIndex < 0 || currentIndex == Listedets.Count - 1) return;
                int u = currentIndex + 1;
                Listedets.Move(currentIndex, currentIndex + 1);
                Rorder(MyCurrentItem);
                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = u;
                griddet.SelectItem(u);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Saves the current order of Listedets. Mytypeid selects the detail table and its key
        /// column. Any type not listed leaves both names empty, so the update fails and is rolled
        /// back in the inner catch with no message.
        /// </summary>
        [Command]
        public void Rorder(object arr)
        {
            try
            {
                if (!Listedets.Any()) return;
                string mytable = "";
                string mytablefield = "";
                switch (Mytypeid)
                {
                    case 12:
                        mytable = "detfdeviss"; mytablefield = "detfdevisid";
                        break;
                    case 13:
                        mytable = "detfcs"; mytablefield = "detfcid";
                        break;
                    case 15:
                        mytable = "detfbls"; mytablefield = "detfblid";
                        break;
                    case 16:
                        mytable = "detffactures"; mytablefield = "detffactureid";
                        break;
                    case 17:
                        mytable = "detfbrs"; mytablefield = "detfbrid";
                        break;
                    case 18:
                        mytable = "detfavoirs"; mytablefield = "detfavoirid";
                        break;
                    case 7:
                        mytable = "detbonsorties"; mytablefield = "detbonsortieid";
                        break;
                    case 8:
                        mytable = "detbonentrees"; mytablefield = "detbonentreeid";
                        break;
                    case 9:
                        mytable = "detbontransferts"; mytablefield = "detbontransfertid";
                        break;
                }
                using (var dbcontext = new departmentContext())
                {
                    try
                    {
                        // Rows get descending ordre values from Count down to 1. For example,
                        // three rows get 3, 2, 1, so the top row holds the highest value.
                        var f = Listedets.Count;
                        // A separate context with one transaction, so either every row's ordre
                        // changes or none does.
                        dbcontext.Database.BeginTransaction();
                        foreach (var g in Listedets)
                        {
                            // Only the table and column names from the switch are concatenated
                            // into the SQL. The ordre value and the key read by getmyvaluelong go
                            // as parameters.
                            dbcontext.Database.ExecuteSqlRaw("update " + mytable + " set ordre={0} where " + mytablefield + "={1} ", f, getmyvaluelong(g, mytablefield));
                            f = f - 1;
                        }
                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // A failure is rolled back silently, and the grid is still reloaded below.
                        dbcontext.Database.RollbackTransaction();
                    }
                }

                // Reloads the detail list from the database, so the grid reflects the saved ordre.
                remplir_griddet();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Raises a change notification on every assignment, even when the value is unchanged.
        /// </summary>
        public string Mylot
        {
            get { return mylot; }
            set
            {
                if (mylot != value)
                {
                    mylot = value;
                }


                RaisePropertyChanged(nameof(Mylot));
            }
        }

        public virtual DateTime? dlc { get; set; }
        public virtual DateTime? dateproduction { get; set; }
        public virtual dynamic Selecteddet { get; set; }
        public virtual string TileEdit { get; set; }
        public virtual bool ISADD { get; set; }
        public RelayCommand SavedetCommand
        {
            get { return _SavedetCommand; }
            set { _SavedetCommand = value; }
        }
        public bool Isstock
        {
            get { return _Isstock; }
            set
            {
                if (_Isstock == value) return;
                _Isstock = value;
                RaisePropertyChanged(nameof(Isstock));
            }
        }

        public bool Isvente
        {
            get { return _Isvente; }
            set
            {
                if (_Isvente == value) return;
                _Isvente = value;
                RaisePropertyChanged(nameof(Isvente));
            }
        }

        /// <summary>
        /// Kept as the opposite of ISNEWARTICLE. The equality guard ends the mutual setter calls
        /// after one round.
        /// </summary>
        public bool ISARTICLE
        {
            get
            {
                return _ISARTICLE;
            }
            set
            {
                if (_ISARTICLE == value) return;

                _ISARTICLE = value;

                RaisePropertyChanged(nameof(ISARTICLE));

                ISNEWARTICLE = !ISARTICLE;
            }
        }

        /// <summary>
        /// Setting this to true makes ISARTICLE false, whose setter then sees no change here and
        /// returns. After that, the default tax family is applied and the tax list is refilled.
        /// </summary>
        public bool ISNEWARTICLE
        {
            get
            {
                return _ISNEWARTICLE;
            }
            set
            {
                if (_ISNEWARTICLE == value) return;

                _ISNEWARTICLE = value;

                RaisePropertyChanged(nameof(ISNEWARTICLE));

                ISARTICLE = !ISNEWARTICLE;

                if (ISNEWARTICLE)
                {
                    // Without a default tax family, Mytaxefamilleid keeps its value, but
                    // remplir_taxe still runs.
                    if (mydbinit.mytaxefamille != null)
                    {
                        Mytaxefamilleid = mydbinit.mytaxefamille.taxefamilleid;
                        RaisePropertyChanged(nameof(Mytaxefamilleid));
                    }
                    remplir_taxe(0, true);
                }
            }
        }
        /// <summary>
        /// The setter raises no change notification, so a bound view does not see later
        /// assignments.
        /// </summary>
        public bool Showdimention
        {
            get { return _showdimention; }
            set
            {
                _showdimention = value;
            }
        }


    }
}
