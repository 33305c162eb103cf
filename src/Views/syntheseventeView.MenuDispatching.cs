/*
 * Handles a bar-button click by collecting data for the product in the grid's current row. For
 * each site flagged for both sale and transfer, it gathers per-variant stock, sales totals for the
 * view's date range, and today's dispatch lines. It builds those into dispatchingdata rows and
 * opens EditdispatchingView with them. The clicked item's Tag chooses the mode passed to the
 * editor, and any exception is shown in a message box.
 */
#pragma warning disable IDE0090, IDE1006
namespace Galvalia.Views
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpf.Grid;
    using Galvalia.Model;
    using Microsoft.EntityFrameworkCore;


    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {

                
                // The cast expects the clicked item to be a FrameworkContentElement; if it is not,
                // the exception is caught below and its message is shown.
                object Tag = ((FrameworkContentElement)e.Item).Tag;
                if (Tag == null)
                { return; }
                // If the grid has no current row, prodid stays 0 and every product-filtered query
                // below runs with id 0.
                long prodid = 0;
                synthesevente sd = gridControl.CurrentItem as synthesevente;
                if (sd != null)
                    prodid = sd.produitid;
                int codsoldepromoid = 0;

                
                // Chooses the active promo code whose end date is on or after datedebut, taking
                // the one that ends latest; codsoldepromoid stays 0 when none matches.
                codesoldepromo codrep = mycontext.codesoldepromos.Where(x => x.isactif == true && x.datefin >= this.datedebut).OrderByDescending(x => x.datefin).FirstOrDefault();


                if (codrep != null)
                    codsoldepromoid = codrep.codesoldepromoid;

                List<produitctview> thedata = mycontext.produitctviews.AsNoTracking().Where(x=>x.produitid==prodid).ToList();
                

                // The dates are copied to locals for the query. A null datedebut or datefin
                // removes that bound.
                var vdatedeb = this.datedebut;
                var vdatefin = this.datefin;
                // ToList loads the filtered rows before the grouping, so the grouping runs in
                // memory. It yields one row per product, variant and site, with qte summed.
                List<statdetcticketview> vteview = (from p in mycontext.statdetcticketviews.AsNoTracking().Where(x => 1 == 1 && ((this.datedebut == null ? true : x.datedocument >= vdatedeb) && (this.datefin == null ? true : x.datedocument <= vdatefin))).ToList()
                                           group p by new {p.produitid,p.produit2id,p.siteid } into pg select new statdetcticketview ()
                                           {

                                               produitid=pg.Key.produitid,
                                               siteid=pg.Key.siteid,
                                               produit2id = pg.Key.produit2id,
                                               qte=pg.Sum(j=>j.qte)

                                               
                                               
                        }).ToList();
                

                // With modetypestkid fixed at 1, the ternary filters below accept every row. A
                // value of 0 would keep only rows with positive physical or virtual stock.
                var modetypestkid = 1;

                // Keeps only the stock rows of site 101 for this product; these are joined later
                // as stk3.
                List<stock2> thestockdetail = mycontext.stock2s.AsNoTracking().Where(x=> x.produitid==prodid&& ((modetypestkid == 0 ? (x.qtestock > 0 || x.stockvirtuel > 0) : true)) && x.siteid == 101).ToList();






                // Sums physical and virtual stock across all sites for each variant; these totals
                // feed the stk column.
                List<stock2> thestockdetail2 = (from p in mycontext.stock2s.AsNoTracking().Where(x => x.produitid == prodid)
                                           group p by p.produit2id into pg
                                           
                                           select new stock2()
                                           {
                                               produit2id = pg.Key, qtestock = pg.Sum(j => j.qtestock),
                                               stockvirtuel = pg.Sum(j => j.stockvirtuel)

                                           }
                    ).ToList();


                // Loads the product's stock rows for every site; the loop narrows them to one site
                // to fill reserve.
                var thestockdetail3 = mycontext.stock2s.AsNoTracking().Where(x => x.produitid == prodid && ((modetypestkid == 0 ? (x.qtestock > 0 || x.stockvirtuel > 0) : true))).ToList();




                var sitextendervente = this.sites.Where(x => x.isvente == true && x.istransfert==true).OrderBy(x => x.ordre).ToList();


                var isstocktheorique = true;



                ObservableCollection<dispatchingdata> isav = new ObservableCollection<dispatchingdata>();





                // Each site adds one set of rows, one per variant in thedata, multiplied by any
                // duplicate join matches.
                foreach (site dd in sitextendervente)
                {
                    var stheo = vteview.Where(x => x.siteid == dd.siteid).ToList();
                    var stksite = thestockdetail3.Where(x => x.siteid == dd.siteid).ToList();
                    // Compares calendar dates only, so only mode-0 lines created today for this
                    // receiving site are joined.
                    var det00 = mycontext.detdispatchings.AsNoTracking().Where(x => x.modeid == 0 && x.siterecepteurid == dd.siteid && x.datecreation.Date == DateTime.Now.Date).ToList();
                    var det002 = mycontext.detdispatchings.AsNoTracking().Where(x => x.modeid == 1 && x.siterecepteurid == dd.siteid && x.datecreation.Date == DateTime.Now.Date);
                    // Mode-1 lines for today are summed per variant, with siteid set to 100. Their
                    // total becomes the row's qte.
                    var det01 = (from p in det002
                                 group p by p.produit2id into g
                                 select new detdispatching()
                                 {
                                     produit2id = g.Key,

                                     siterecepteurid = g.FirstOrDefault().siterecepteurid,
                                     siteid = 100,
                                     qte = g.Sum(x => x.qte)
                                 }
                                  ).ToList();




                    // Every join is a left join, so each variant of thedata appears even without
                    // stock, sales or dispatch data. A join with several matches, such as two
                    // mode-0 lines for one variant, produces one row per match.
                    isav.AddRange(from l1 in thedata
                                  join det2 in thestockdetail2 on l1.produit2id equals det2.produit2id into prodstk
                                  from stk2 in prodstk.DefaultIfEmpty()
                                  join det3 in thestockdetail on l1.produit2id equals det3.produit2id into stk3s
                                  from stk3 in stk3s.DefaultIfEmpty()
                                  join det4 in stheo on l1.produit2id equals det4.produit2id into detv
                                  from detv2 in detv.DefaultIfEmpty()
                                  join det5 in stksite on l1.produit2id equals det5.produit2id into detk
                                  from detk2 in detk.DefaultIfEmpty()


                                  join det6 in det00 on l1.produit2id equals det6.produit2id into tt
                                  from tt2 in tt.DefaultIfEmpty()

                                  join det7 in det01 on l1.produit2id equals det7.produit2id into tt01
                                  from tt01B in tt01.DefaultIfEmpty()

                                  select new dispatchingdata()
                                  {
                                      achat = 0,
                                      produitid = l1.produitid,
                                      produit2id = l1.produit2id,
                                      statistique = dd.isvente == true && detv2 != null ? detv2.qte * (decimal)1 : 0,
                                      stk = stk2 != null && dd.isvente == true ? (int)stk2.qtestock : 0,
                                      reserve = detk2 != null ? (int)detk2.qtestock : 0,
                                      dispatch_theorique = dd.isvente == true && detv2 != null ? (detv2.qte * (decimal)1) - (stk2 != null ? (decimal)stk2.qtestock : 0) - (tt2!=null?tt2.qte:0) + (detk2 != null ? (decimal)detk2.qtestock : 0) : 0,
                                      siteid = dd.siteid,
                                      sitename = dd.sitename,
                                      modetypestkid = modetypestkid,
                                      notqtedetstktheorique = l1.notqtedetstktheorique,
                                      famille1name = l1.famille1name,
                                      famillename = l1.famillename,
                                      produitname = l1.produitname,
                                      max1 = l1.max1,
                                      qesaydachat = l1.qesaydachat,
                                      produit2name = l1.produit2name,
                                      qte = tt01B != null ? tt01B.qte : 0




                                  });

                }

                // Tags other than "0" and "1" build all the data but open no window.
                switch (Tag.ToString())
                {
                    case "0":
                        // Tag "0" passes 1 as the last argument; tag "1" below passes 0. Both pass
                        // the promo id and a null fourth argument.
                        mydbinit.Showwindow(new EditdispatchingView(prodid, isav.ToList<dispatchingdata>(), codsoldepromoid, null, 1));
                        break;
                    case "1":
                        mydbinit.Showwindow(new EditdispatchingView(prodid, isav.ToList<dispatchingdata>(), codsoldepromoid, null, 0));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Shows only the exception message; nothing is rethrown and no window opens.
                MessageBox.Show(ex.Message);
            }
        }
    }

}
