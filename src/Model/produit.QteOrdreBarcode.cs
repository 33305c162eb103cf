/*
 * Reads detfbl lines for one product: the summed qte, or the ordre of its first matching line,
 * with 0 for a null list or any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvalia.Model
{
    public partial class produit {
        private static decimal getqtebarcode(List<detfbl> dett, long prodid)
        {
            try
            {
                if (dett == null) { return 0; }
                // Lines with qte 2 and 3 for prodid give 5.
                return dett.Where(x => x.produitid == prodid).Sum(x => x.qte);
            }
            catch (Exception err)
            {
                return 0;
            }


        }

        private static int getordrebarcode(List<detfbl> dett, long prodid)
        {
            try
            {
                if (dett == null) { return 0; }
                // List order decides which line counts, and no match ends as 0.
                return dett.Where(x => x.produitid == prodid).FirstOrDefault().ordre;
            }
            catch (Exception err)
            {
                return 0;
            }


        }
    }
}
