/*
 * Defines a stored record for a sheet that belongs to a site and a product and may link to a
 * client, orders and planning lines, with quantities, unit costs and lot data. Properties marked
 * NotMapped are not stored; they are filled only by the projection in GetfichesuiveuseInfo, which
 * copies stored columns and derives display values from the linked product. Getnumber reads
 * existing records to give a new sheet its number, and the constructor sets the defaults a new
 * record starts with.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class fichesuiveuse
    {
        /// <summary>
        /// New sheets are dated now, start in state 1 with a unit quantity of 1, and take
        /// production type 0, which GetfichesuiveuseInfo labels "PF".
        /// </summary>
        public fichesuiveuse()
        {
            fichesuiveusedate = DateTime.Now;
            datecreation = DateTime.Now;
            etatfichesuiveuseid = 1;
            qteunitaire = 1;
            typeprodid = 0;
        }

        /// <summary>
        /// Returns the next sheet number for the given year by looking only at sheets whose date
        /// falls in that year.
        /// </summary>
        public static long Getnumber(IQueryable<fichesuiveuse> query, int year)
        {
            try
            {
                // Projects just the number and date, then sorts by number descending so the first
                // row is the highest number in that year, or null if the year has none.
                var data = query.Where(x => x.fichesuiveusedate.Year == year).Select(x => new fichesuiveuse
                {
                    fichesuiveusenumero = x.fichesuiveusenumero,
                    fichesuiveusedate = x.fichesuiveusedate,
                }).OrderByDescending(x => x.fichesuiveusenumero).FirstOrDefault();
                if (data != null)
                {
                    // Continues from the highest stored number among sheets dated in the given year,
                    // so numbering restarts with each new year.
                    return data.fichesuiveusenumero + 1;
                }

                // The first sheet of a year gets the year's last two digits followed by 0001; for
                // example 2024 gives "24" + "0001", which is 240001.
                return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
            }
            catch (Exception)
            {
                // Any exception returns 1, including the one Substring throws when the year has
                // fewer than four digits, such as 999.
                return 1;
            }
        }

        /// <summary>
        /// Returns a query that has not run yet, so errors raised while it executes surface at the
        /// caller, outside this try block.
        /// </summary>
        public static IQueryable<fichesuiveuse> GetfichesuiveuseInfo(IQueryable<fichesuiveuse> query)
        {
            try
            {
                // Fills the unmapped fields while copying the stored ones: uniteproduction comes
                // from the product's unit, and datepremption falls back to three years from now
                // when the product has none. A qteunitaire of zero or less becomes 1, and
                // typeprodid 0 is shown as "PF" while any other value is shown as "SF". Results
                // are ordered newest date first.
                return query.Select(x => new fichesuiveuse
                {
                    fichesuiveuseid = x.fichesuiveuseid,
                    clientid = x.clientid,
                    client = x.client,
                    produitid = x.produitid,
                    produit = x.produit,
                    nomenclatureid = x.nomenclatureid,
                    nomenclature = x.nomenclature,
                    siteid = x.siteid,
                    site = x.site,
                    fichesuiveusenumero = x.fichesuiveusenumero,
                    fichesuiveusedate = x.fichesuiveusedate,
                    numerointerne = x.numerointerne,
                    etatfichesuiveuseid = x.etatfichesuiveuseid,
                    etatfichesuiveuse = x.etatfichesuiveuse,
                    transfere = x.transfere,
                    datecreation = x.datecreation,
                    qte = x.qte,
                    cout = x.cout,
                    ccommandeid = x.ccommandeid,
                    ccommande = x.ccommande,
                    description = x.description,
                    uniteproduction = x.produit.unite.uniteproduction,
                    ph = x.ph,
                    modeoperatoire = x.modeoperatoire,
                    phreel = x.phreel,
                    observation = x.observation,
                    confirme = x.confirme,
                    numerolot = x.numerolot,
                    qtereel = x.qtereel,
                    datepremption = x.produit.datepremption == null ? DateTime.Now.AddYears(3) : (DateTime)x.produit.datepremption,
                    frais = x.produit.frais,
                    coutump = x.coutump,
                    coututtcmp = x.coututtcmp,
                    coutuemb = x.coutuemb,
                    coututtcemb = x.coututtcemb,
                    coututotal = x.coututotal,
                    coututtctotal = x.coututtctotal,
                    qteunitaire = x.qteunitaire > 0 ? x.qteunitaire : 1,
                    typeprodid = x.typeprodid,
                    typeproduction = x.typeprodid == 0 ? "PF" : "SF",
                    qtevente = x.qtevente,
                    qteventereel = x.qteventereel,
                    uniteventeid = x.uniteventeid,
                    unitevente = x.unitevente,
                    detccid = x.detccid,
                    detcc = x.detcc,
                    detplanningprodid = x.detplanningprodid,
                    detplanningprod = x.detplanningprod,
                    pcommandeid = x.pcommandeid,
                    pcommande = x.pcommande
                }).OrderByDescending(x => x.fichesuiveusedate);
            }
            catch (Exception)
            {
                // Callers get null rather than an empty query when building the projection fails,
                // so they must check for it.
                return null;
            }
        }

        public long fichesuiveuseid { get; set; }

        public long? clientid { get; set; }

        public virtual client client { get; set; }

        public long produitid { get; set; }

        public virtual produit produit { get; set; }

        public int? uniteventeid { get; set; }

        public virtual unitevente unitevente { get; set; }

        public int? nomenclatureid { get; set; }

        public virtual nomenclature nomenclature { get; set; }

        public int siteid { get; set; }

        public virtual site site { get; set; }

        /// <summary>
        /// Holds the per-year sequence that Getnumber continues from.
        /// </summary>
        public long fichesuiveusenumero { get; set; }

        public string numerointerne { get; set; }

        public int etatfichesuiveuseid { get; set; }

        public virtual etatfichesuiveuse etatfichesuiveuse { get; set; }

        public bool transfere { get; set; }

        public DateTime datecreation { get; set; }

        /// <summary>
        /// Its year selects the numbering range in Getnumber, and it is the sort key in
        /// GetfichesuiveuseInfo.
        /// </summary>
        public DateTime fichesuiveusedate { get; set; }

        [DataType(DataType.Currency)]
        public decimal qte { get; set; }

        [DataType(DataType.Currency)]
        public decimal cout { get; set; }

        public long? ccommandeid { get; set; }
        public virtual ccommande ccommande { get; set; }

        public string description { get; set; }

        public string modeoperatoire { get; set; }

        public string ph { get; set; }

        public string phreel { get; set; }

        public string observation { get; set; }

        public bool confirme { get; set; }

        /// <summary>
        /// Nothing in this class fills this collection, and the projection leaves it null.
        /// </summary>
        [NotMapped]
        public virtual System.Collections.ObjectModel.ObservableCollection<fichesuiveusedet> fichesuiveuseItems { get; set; }

        [NotMapped]
        public string uniteproduction { get; set; }
        public string numerolot { get; set; }

        [DataType(DataType.Currency)]
        public decimal qtereel { get; set; }

        [NotMapped]
        public DateTime datepremption { get; set; }
        public decimal coutump { get; set; }
        public decimal coutuemb { get; set; }
        /// <summary>
        /// Although this is a stored column, GetfichesuiveuseInfo fills it from the product's frais
        /// instead of this record's own value.
        /// </summary>
        public decimal frais { get; set; }
        public decimal coututtcmp { get; set; }
        public decimal coututtcemb { get; set; }
        public decimal coututotal { get; set; }
        public decimal coututtctotal { get; set; }
        /// <summary>
        /// Values of zero or less are reported as 1 by the projection.
        /// </summary>
        public decimal qteunitaire { get; set; }
        public int typeprodid { get; set; }

        /// <summary>
        /// Derived from typeprodid and set only through the projection.
        /// </summary>
        [NotMapped]
        public string typeproduction { get; set; }
        public decimal qtevente { get; set; }
        public decimal qteventereel { get; set; }
        public long? detccid { get; set; }
        public virtual detcc detcc { get; set; }
        public long? detplanningprodid { get; set; }
        public virtual detplanningprod detplanningprod { get; set; }
        public long? pcommandeid { get; set; }
        public virtual pcommande pcommande { get; set; }
    }
}
