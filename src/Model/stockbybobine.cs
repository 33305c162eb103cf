/*
 * Two stock row types: one keyed by stockbybobineid with arrivage, lot, weight and location
 * details, and one keyed by stockbylotid with lot and dlc. Both constructors take siteid from the
 * shared mydbinit.mysite, so that static state must be loaded before any instance is built. Each
 * type has a static GetstockInfo that wraps a query in a Select, which projects chosen columns and
 * related objects into new instances. The query is only composed there and runs when the caller
 * enumerates it.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;



namespace Galvalia.Model
{
    public class stockbybobine
    {
        public stockbybobine()
        {
            // The site comes from global state rather than a parameter; the quantity fields start
            // at zero, the same as the decimal default.
            siteid = mydbinit.mysite.siteid;
            qtestock = 0;
            qteentree = 0;
            qtesortie = 0;
        }
        public static IQueryable<stockbybobine> GetstockInfo(IQueryable<stockbybobine> query)
        {
            // Select only builds an expression, so the catch covers failures while composing, such
            // as a null query, which yields null here. Errors from the data source surface later,
            // when the result is enumerated. grammagegr, largeurmm, longueurm and perime are not
            // in the initializer, so projected rows do not carry them over from the source.
            try { return query.Select(x => new stockbybobine
            {
                stockbybobineid = x.stockbybobineid,
                arrivagenumero=x.arrivagenumero,
                datereception=x.datereception,
                produitid = x.produitid,
                produit = x.produit,
                siteid = x.siteid,
                site = x.site,
                qtestock = x.qtestock,
                qtereserve=x.qtereserve,
                qteentree=x.qteentree,
                qtesortie=x.qtesortie,
                qtenet=x.qtenet,
                lot=x.lot,
                dlc=x.dlc,
                poids=x.poids,
                poidstotal=x.poidstotal,
                arrivageid=x.arrivageid,
                fabriquantid =x.fabriquantid,
                fabriquant=x.fabriquant,
                emplacementid=x.emplacementid,
                emplacement=x.emplacement,
                typematiereid=x.typematiereid,
                typematiere=x.typematiere,
                modereceptionid=x.modereceptionid,
                detfblid=x.detfblid,
                detfbl=x.detfbl,
                detbontransfertid=x.detbontransfertid,
                detbontransfert=x.detbontransfert,
            }); } catch (Exception) { return null; }
        }
        public long stockbybobineid { get; set; }
        public long arrivageid { get; set; }
        public string arrivagenumero { get; set; }
        public DateTime datereception{ get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public Int32 siteid { get; set; }
        public virtual site site { get; set; }
        public decimal qtestock { get; set; }
        public decimal poidstotal { get; set; }
        public decimal poids { get; set; }
        public decimal qtenet { get; set; }
        public decimal qtereserve { get; set; }
        public decimal qteentree { get; set; }
        public decimal qtesortie { get; set; }
        public decimal grammagegr { get; set; }
        public decimal largeurmm { get; set; }
        public decimal longueurm { get; set; }
        [Required]
        public string lot { get; set; }
        /// <summary>
        /// dlc is nullable here, while stockbylot.dlc is not.
        /// </summary>
        public DateTime? dlc { get; set; }
        public bool perime { get; set; }
        public Int32? fabriquantid { get; set; }
        public virtual fabriquant fabriquant { get; set; }
        public int? emplacementid { get; set; }
        public virtual emplacement emplacement { get; set; }
        public int? typematiereid { get; set; }
        public virtual typematiere typematiere { get; set; }
        public int modereceptionid { get; set; }
        public long? detfblid { get; set; }
        public virtual detfbl detfbl { get; set; }
        public long? detbontransfertid { get; set; }
        public virtual detbontransfert detbontransfert { get; set; }
    }
    public class stockbylot
    {
        public stockbylot()
        {
            siteid = mydbinit.mysite.siteid;
            qtestock = 0;
            qteentree = 0;
            qtesortie = 0;
        }
        public static IQueryable<stockbylot> GetstockInfo(IQueryable<stockbylot> query)
        {
            // Uses the same composition-only pattern as stockbybobine.GetstockInfo. codesimilaire
            // is read through the related produit instead of from a column on the row, and perime
            // is not copied.
            try { return query.Select(x => new stockbylot
            {
                stockbylotid = x.stockbylotid,
                produitid = x.produitid,
                produit = x.produit,
                siteid = x.siteid,
                site = x.site,
                qtestock = x.qtestock,
                qtereserve = x.qtereserve,
                qteentree = x.qteentree,
                qtesortie = x.qtesortie,
                qtenet = x.qtenet,
                lot = x.lot,
                dlc = x.dlc,
                codesimilaire=x.produit.codesimilaire,
            }); } catch (Exception) { return null; }
        }
        public long stockbylotid { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public Int32 siteid { get; set; }
        public virtual site site { get; set; }
        public decimal qtestock { get; set; }
        public decimal qtenet { get; set; }
        public decimal qtereserve { get; set; }
        public decimal qteentree { get; set; }
        public decimal qtesortie { get; set; }
        [Required]
        public string lot { get; set; }
        public DateTime dlc { get; set; }
        public bool perime { get; set; }
        /// <summary>
        /// Filled by GetstockInfo from produit.codesimilaire; an instance built any other way holds
        /// zero unless it is set.
        /// </summary>
        public int codesimilaire { get; set; }
    }
}
