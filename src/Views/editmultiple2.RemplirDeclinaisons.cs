/*
 * Builds the size and colour variant rows of one product for a transfer grid, one row per variant.
 * Each row carries the variant's stock at the sending site, its stock at the receiving site, and,
 * when transfer detail lines are loaded, the quantity being transferred. The rows replace Mydata
 * and are bound to griddynamique. Myproduitid, Mysiteid, Mysiterecepteurid and Listedets must be
 * set before remplir_declinaisons is called.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static System.Net.WebRequestMethods;

namespace Galvalia.Views
{
    public partial class editmultiple2 : Window
    {
        public decimal Myremise { get; set; }

        public void remplir_declinaisons()
        {
            // An exception from any step is caught with no message, so Mydata and the grid keep
            // what they held before the failing step.
            try
            {

                // A product id of zero means no product is chosen, so the grid is left as it is.
                if (Myproduitid == 0)
                    return;

                // remplir_griddet runs first, so whatever it does to the grid happens before the
                // rows are rebuilt.
                remplir_griddet();

                // The variant list is ordered by ordree and sets the row order in the grid.
                var proddet = mycontext.produitctviews.AsNoTracking().Where(x => x.produitid == Myproduitid).OrderBy(x => x.ordree).ToList();

                // Stock rows at the sending site become each row's qtedispo.
                var stock2 = mycontext.vproduit2stocks.AsNoTracking().Where(x => x.produitid == Myproduitid && x.siteid == Mysiteid).ToList();

                // Stock rows at the receiving site become each row's qtestock.
                var stock3 = mycontext.vproduit2stocks.AsNoTracking().Where(x => x.produitid == Myproduitid && x.siteid == Mysiterecepteurid).ToList();

                // With no detail lines, every qtetrans is zero and the dynamic join below is
                // skipped.
                if ((Listedets != null) && (Listedets.Any()))

                {
                    // Left joins keep every variant even with no stock row or detail line. A
                    // variant matching two stock rows at one site yields two rows. For example,
                    // with 12 in stock at the sender, none at the receiver and a detail qte of 3,
                    // the row gets qtedispo 12, qtestock 0 and qtetrans 3.
                    var data = (from l1 in proddet
                                join l2 in stock2 on l1.produit2id equals l2.produit2id into det2
                                from stk2 in det2.DefaultIfEmpty()
                                join l3 in stock3 on l1.produit2id equals l3.produit2id into det3

                                from stk3 in det3.DefaultIfEmpty()
                                join Details in Listedets on l1.produit2id equals ((dynamic)Details).produit2id into details
                                from detail in details.DefaultIfEmpty()                        
                                select new declinaisondata
                                {

                                    // A variant with a null tailleid or couleurid throws here and
                                    // lands in the catch, so Mydata is not replaced.
                                    produit2id =l1.produit2id,               
                                    tailleid =  l1.tailleid.Value,
                                    couleurid = l1.couleurid.Value,
                                    couleurlibelle = l1.couleurlibelle,
                                    taillelibelle = l1.taillelibelle,
                                    produitid = l1.produitid,
                                    produitlibelle = l1.produitlibelle,
                                    produitcode = l1.codeparent,
                                    produit2code = l1.produitcode ,
                                    barcode2 = l1.barcode2 ,
                                    reference = l1.reference ,
                                    ordree = l1.ordree ,
                                    qtedispo = (stk2  == null) ? 0 : stk2.qtestock,
                                    qtestock = (stk3 == null) ? 0 : stk3.qtestock,
                                    qtetrans = (detail == null) ? 0 : ((dynamic)detail).qte ,
                                });
                    // A new collection replaces Mydata, so the grid must be rebound to it below.
                    Mydata = new ObservableCollection<declinaisondata>(data.ToList());
                }
                else
                {
                    var data = (from l1 in proddet
                                join l2 in stock2 on l1.produit2id equals l2.produit2id into det2
                                from stk2 in det2.DefaultIfEmpty()
                                join l3 in stock3 on l1.produit2id equals l3.produit2id into det3
                                from stk3 in det3.DefaultIfEmpty()
                                select new declinaisondata
                                {
                                    produit2id = l1.produit2id,                  
                                    tailleid = l1.tailleid.Value,
                                    couleurid = l1.couleurid.Value,
                                    couleurlibelle = l1.couleurlibelle,
                                    taillelibelle = l1.taillelibelle,
                                    produitid = l1.produitid,
                                    produitlibelle = l1.produitlibelle,
                                    produitcode = l1.codeparent,
                                    produit2code = l1.produitcode,
                                    barcode2 = l1.barcode2,
                                    reference = l1.reference,
                                    ordree = l1.ordree,
                                    qtedispo = (stk2 == null) ? 0 : stk2.qtestock,
                                    qtestock = (stk3 == null) ? 0 : stk3.qtestock,
                                    qtetrans =  0 , 
                                });
                    Mydata = new ObservableCollection<declinaisondata>(data.ToList());
                }

                griddynamique.ItemsSource = Mydata;
                // The refresh makes the grid redraw from the new Mydata.
                griddynamique.RefreshData();
            }
            catch(Exception e)
            {

            }
            
        }

    }
}
