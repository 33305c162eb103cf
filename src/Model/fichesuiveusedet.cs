/*
 * An entity for one detail line of a fichesuiveuse: a product, its quantities, costs, lot codes
 * and production phase. Static helpers do three jobs: they format lot text, sum positive stock of
 * other products that share a codesimilaire, and project queries into new instances whose computed
 * fields are filled in. Each projection sorts by phaseproductionid. GetfichesuivedetInfo3 picks
 * its cost formula from mydbinit.modecout. Every helper catches all exceptions and returns an
 * empty string, 0 or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model
{
    public class fichesuiveusedet
    {
        /// <summary>
        /// Builds one line per lot row whose fichesuiveusedetid equals id and whose lot is not the
        /// empty string, separating lines with CRLF. For example, rows (lot A, no dlc, fournisseur
        /// F) and (lot B, no dlc, fournisseur "") give "LOT: A FRS:F\r\nLOT: B". With no matching
        /// rows the result is "".
        /// </summary>
        public static string getlotinfo(long id,IEnumerable<detlotfichesuiveuse> querylot)
        {
            string reponse = "";
            // An exception thrown during enumeration returns the text built up to that point, not
            // an empty string.
            try
            {
                foreach (var x in querylot.Where(x => x.fichesuiveusedetid == id))
                {
                    if (x.lot != "")
                    {
                        if (reponse != "") reponse = reponse + "\r\n";
                        reponse = reponse + "LOT: " + x.lot;
                        if (x.dlc != null) reponse = reponse + " DLC:" + x.dlc.ToString();
                        if (x.fournisseur != "") reponse = reponse + " FRS:" + x.fournisseur;
                    }
                }
            }
            catch (Exception)
            { }

            return reponse;
        }
        /// <summary>
        /// Joins the two lot codes and skips any that is null or empty. ("A", null) gives "A",
        /// (null, "B") gives "B", ("A", "B") gives "A\r\nB", and two empty values give "".
        /// </summary>
        public static string getlot(string lot,string lot2)
        {
            string reponse = "";
            try
            {

                if (!string.IsNullOrEmpty(lot)) reponse = reponse + lot;

                if (!string.IsNullOrEmpty(lot2))
                {
                    if (reponse != "")
                        reponse += "\r\n";
                    reponse = reponse + lot2;
                }
               
            }
            catch (Exception)
            { }

            return reponse;
        }
        /// <summary>
        /// Sums qtenet over stock rows that share codesimilaire but belong to a different product,
        /// counting only positive quantities. Rows (prod 1, code 7, 5), (prod 2, code 7, 3) and
        /// (prod 3, code 7, -2) with prodid 1 give 3. Sum runs the query immediately, so a failure
        /// inside it is caught here and yields 0.
        /// </summary>
        public static decimal getstocksimilaire(int codesimilaire,long prodid,IQueryable<stockbylot> stk)
        {

            decimal reponse = 0;
            try
            {


                reponse = stk.Where(x => x.produitid != prodid && x.codesimilaire == codesimilaire && x.qtenet > 0).Sum(x => x.qtenet);
            }
            catch (Exception)
            { }

            return reponse;
        }
        /// <summary>
        /// Projects lines with a computed cout equal to the quantity times a unit price. The
        /// quantity is qtereel when positive, otherwise qte. The price source depends on
        /// mydbinit.modecout, and qteglobal takes the parent's qtereel if positive, else its qte.
        /// The query is deferred, so the try block only covers building it; errors raised when it
        /// is later enumerated reach the caller.
        /// </summary>
        public static IQueryable<fichesuiveusedet> GetfichesuivedetInfo3(IQueryable<fichesuiveusedet> result)
        {
            try
            {

                // Mode 0 uses pamp when positive, otherwise ht_achat reduced by remise_achat
                // percent and rounded to 3 decimals. For example, ht_achat 10 with remise 20 gives
                // 8.000, and qte 3 with qtereel 0 gives cout 24.
                if (mydbinit.modecout == 0)
                {
                    return result.Select(x => new fichesuiveusedet
                    {
                        fichesuiveusedetid = x.fichesuiveusedetid,
                        fichesuiveuseid = x.fichesuiveuseid,
                        fichesuiveuse = x.fichesuiveuse,
                        produitid = x.produitid,
                        produit = x.produit,
                        qte = x.qte,
                        qteglobal = x.fichesuiveuse.qtereel > 0 ? x.fichesuiveuse.qtereel : x.fichesuiveuse.qte,
                        pourcentage = x.pourcentage,
                        qtereel = x.qtereel,
                        stockclient = x.stockclient,
                        qtestock = x.qtestock,
                        cout = x.qtereel > 0 ? (x.qtereel * (x.produit.pamp > 0 ? x.produit.pamp: Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)))) : (x.qte * ( x.produit.pamp>0 ? x.produit.pamp: Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)))),
                        phaseproductionid = x.phaseproductionid,
                        phaseproduction = x.phaseproduction,
                        priorite = x.priorite,
                        lot = fichesuiveusedet.getlot(x.lot, x.lot2),
                        confirme=x.confirme,
                        fournisseurlibelle = x.produit.fournisseur.nom
                    }).OrderBy(x => x.phaseproductionid);
                }
                // Mode 1 uses cout_revient for typeproduitid 5. Other products use dernachat when
                // positive, otherwise the discounted ht_achat.
                if (mydbinit.modecout == 1)
                {
                    return result.Select(x => new fichesuiveusedet
                    {
                        fichesuiveusedetid = x.fichesuiveusedetid,
                        fichesuiveuseid = x.fichesuiveuseid,
                        fichesuiveuse = x.fichesuiveuse,
                        produitid = x.produitid,
                        produit = x.produit,
                        qte = x.qte,
                        qteglobal = x.fichesuiveuse.qtereel > 0 ? x.fichesuiveuse.qtereel : x.fichesuiveuse.qte,
                        pourcentage = x.pourcentage,
                        qtereel = x.qtereel,
                        stockclient = x.stockclient,
                        qtestock = x.qtestock,
                        cout = x.qtereel > 0 ? (x.qtereel*(x.produit.typeproduitid==5 ? x.produit.cout_revient : x.produit.dernachat > 0 ? x.produit.dernachat : Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)))) : (x.qte*(x.produit.typeproduitid == 5 ? x.produit.cout_revient : x.produit.dernachat > 0 ? x.produit.dernachat : Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)))),
                        phaseproductionid = x.phaseproductionid,
                        phaseproduction = x.phaseproduction,
                        priorite = x.priorite,
                        lot = fichesuiveusedet.getlot(x.lot, x.lot2),
                        confirme=x.confirme,
                        fournisseurlibelle = x.produit.fournisseur.nom
                    }).OrderBy(x => x.phaseproductionid);
                }




                // Any other modecout reverses the mode 1 preference: the discounted ht_achat when
                // it is positive, otherwise dernachat.
                return result.Select(x => new fichesuiveusedet
                {
                    fichesuiveusedetid = x.fichesuiveusedetid,
                    fichesuiveuseid = x.fichesuiveuseid,
                    fichesuiveuse = x.fichesuiveuse,
                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    qteglobal = x.fichesuiveuse.qtereel > 0 ? x.fichesuiveuse.qtereel : x.fichesuiveuse.qte,
                    pourcentage = x.pourcentage,
                    qtereel = x.qtereel,
                    stockclient = x.stockclient,
                    qtestock = x.qtestock,
                    cout = x.qtereel > 0 ? (x.qtereel * (Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)) > 0 ? Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)) : x.produit.dernachat)) : (x.qte*(Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)) > 0 ? Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)) : x.produit.dernachat)),
                    phaseproductionid = x.phaseproductionid,
                    phaseproduction = x.phaseproduction,
                    priorite = x.priorite,
                    lot = fichesuiveusedet.getlot(x.lot, x.lot2),
                    confirme=x.confirme,
                    fournisseurlibelle = x.produit.fournisseur.nom
                }).OrderBy(x => x.phaseproductionid);
            }
            catch (Exception)
            {
                // Callers must handle a null query when building the projection fails.
                return null;
            }

        }
        /// <summary>
        /// Copies the stored cost and price fields unchanged. Only qtereel falls back to qte when
        /// it is not positive. qtestock and codesimilaire come from the product rather than the
        /// line, coutunitaire copies coutureel, and qteglobal uses the parent's real or planned
        /// quantity.
        /// </summary>
        public static IQueryable<fichesuiveusedet> GetfichesuivedetInfo(IQueryable<fichesuiveusedet> query)
        {
            try
            {

                return query.Select(x => new fichesuiveusedet
                {
                    fichesuiveusedetid = x.fichesuiveusedetid,
                    fichesuiveuseid = x.fichesuiveuseid,
                    fichesuiveuse = x.fichesuiveuse,
                    produitid = x.produitid,
                    produit = x.produit,
                    siteid = x.siteid,
                    qte = x.qte,
                    pourcentage = x.pourcentage,
                    qtereel = x.qtereel > 0 ? x.qtereel : x.qte,
                    qteglobal = x.fichesuiveuse.qtereel > 0 ? x.fichesuiveuse.qtereel : x.fichesuiveuse.qte,
                    qtestock = x.produit.qtestock,
                    stockclient = x.stockclient,
                    cout = x.cout,
                    coutttc = x.coutttc,
                    prixu = x.prixu,
                    prixuttc = x.prixuttc,
                    coutureel = x.coutureel,
                    coututtcreel = x.coututtcreel,
                    phaseproductionid = x.phaseproductionid,
                    phaseproduction = x.phaseproduction,
                    priorite = x.priorite,
                    coutunitaire = x.coutureel,
                    lot=x.lot,
                    lot2=x.lot2,
                    confirme=x.confirme,
                    qtelot=x.qtelot,
                    qtelot2=x.qtelot2,
                    codesimilaire=x.produit.codesimilaire,
                }).OrderBy(x => x.phaseproductionid);
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// The divisor for coutunitaire is the parent's qtereel if positive, else its qte if
        /// positive, else none. For example, qte 2 and pamp 5 give cout 10; with a parent qtereel
        /// of 0 and qte 4, coutunitaire is 2.5. lot2, siteid and qteglobal are left at their
        /// defaults.
        /// </summary>
        public static IQueryable<fichesuiveusedet> GetfichesuivedetInfo2(IQueryable<fichesuiveusedet> query,IQueryable<stock> querystock)
        {
            try
            {
                var mystock = stock.GetstockInfo2(querystock);
                // qtestock takes the first stock row for the product, or 0 when none exists. cout
                // is recomputed from pamp or ht_achat without discount. coutunitaire divides this new
                // value, not the stored x.cout.
                return query.Select(x => new fichesuiveusedet
                {
                    fichesuiveusedetid = x.fichesuiveusedetid,
                    fichesuiveuseid = x.fichesuiveuseid,
                    fichesuiveuse = x.fichesuiveuse,
                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    pourcentage = x.pourcentage,
                    qtereel = x.qtereel,
                    qtestock = mystock.FirstOrDefault(p=>p.produitid==x.produitid)==null ? 0: mystock.Where(p => p.produitid == x.produitid).FirstOrDefault().qtestock,
                    cout = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat),
                    phaseproductionid = x.phaseproductionid,
                    phaseproduction = x.phaseproduction,
                    priorite = x.priorite,
                    stockclient = x.stockclient,
                    coutunitaire = x.fichesuiveuse.qtereel > 0 ? (x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) / x.fichesuiveuse.qtereel) : (x.fichesuiveuse.qte > 0 ? (x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) / x.fichesuiveuse.qte) : x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat)),
                    lot=x.lot,
                    confirme=x.confirme,
                }).OrderBy(x => x.phaseproductionid);
            }
            catch (Exception)
            {
                return null;
            }

        }

      
        /// <summary>
        /// New instances start in phase 1. Projections that assign phaseproductionid overwrite it,
        /// because object initializers run after the constructor.
        /// </summary>
        public fichesuiveusedet()
        {
            phaseproductionid = 1;
        }
        public long fichesuiveusedetid { get; set; }
        public long fichesuiveuseid { get; set; }
        public fichesuiveuse fichesuiveuse { get; set; }
        public long produitid { get; set; }
        public produit produit { get; set; }

        /// <summary>
        /// The Currency DataType is an annotation hint for display and formatting. It does not
        /// change how the quantity is stored.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal qte { get; set; }

        [DataType(DataType.Currency)]
        public decimal pourcentage { get; set; }

        [DataType(DataType.Currency)]
        public decimal qtereel { get; set; }

        [DataType(DataType.Currency)]
        public decimal qtestock { get; set; }

        [DataType(DataType.Currency)]
        public decimal qtestocksimilaire { get; set; }

        [DataType(DataType.Currency)]
        public decimal cout { get; set; }
        public decimal coutttc { get; set; }
        public decimal prixu { get; set; }
        public decimal prixuttc { get; set; }
        public decimal coutureel { get; set; }
        public decimal coututtcreel { get; set; }
        public bool stockclient { get; set; }
        public int priorite { get; set; }
        public bool confirme { get; set; }
        public bool annulee { get; set; }

      
        /// <summary>
        /// Nullable, so a line can have no phase. Every projection sorts on this key.
        /// </summary>
        public int? phaseproductionid { get; set; }
        public virtual phaseproduction phaseproduction { get; set; }

        /// <summary>
        /// Not stored in the database. It is filled only by GetfichesuivedetInfo (as a copy of
        /// coutureel) and by GetfichesuivedetInfo2 (as cost divided by the parent quantity).
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public decimal coutunitaire { get; set; }

        /// <summary>
        /// Not stored. It is filled by GetfichesuivedetInfo3 and GetfichesuivedetInfo from the
        /// parent's qtereel or qte.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public decimal qteglobal { get; set; }


        public int siteid { get; set; }
        public virtual site site { get; set; }
        /// <summary>
        /// lot and lot2 are the two codes that getlot merges. GetfichesuivedetInfo3 stores the
        /// merged text in lot and leaves lot2 unset.
        /// </summary>
        public string lot { get; set; }
        public decimal qtelot { get; set; }
        public string lot2 { get; set; }
        public decimal qtelot2 { get; set; }
       
        /// <summary>
        /// Not stored. Only GetfichesuivedetInfo copies it from the product; elsewhere it stays 0.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]

        public int codesimilaire { get; set; }

        /// <summary>
        /// Not stored. It is filled only by GetfichesuivedetInfo3 from the product's fournisseur
        /// name.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]

        public string fournisseurlibelle { get; set; }

        
    }
}
