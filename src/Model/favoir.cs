/*
 * Defines the favoir document, a record linked to a fournisseur, with totals and links to fbr,
 * ffacture, user and site. The constructor seeds state, mode, settlement and tax-rate defaults
 * from mydbinit. Getnumber computes the next number to assign per site and per year, Getfacture
 * finds a document by that number, and GetfactureInfo builds the listing projection, restricted to
 * the current site when configured. All three helpers compose onto a query the caller supplies.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model {

    public class favoir {

        /// <summary>
        /// Reads mydbinit.mysociete and mydbinit.mysite without null checks, so both must be set
        /// before a favoir is created. The literal ids 1, 6 and 1 are assigned as the starting
        /// etatfactureid, modepieceid and modalitereglementid.
        /// </summary>
        public favoir() {
            this.favoirdate = DateTime.Now;
            this.datecreation = DateTime.Now;
            this.etatfactureid = 1;
            this.modepieceid = 6;
            this.tauxrs = mydbinit.mysociete.tauxrs;
            this.userid = mydbinit.userid;
            this.siteid = mydbinit.mysite.siteid;
            this.modalitereglementid = 1;
        }

        /// <summary>
        /// Finds the highest favoirnumero among documents dated in the given year at the current
        /// site and returns it plus one. When there are none, it builds the first number from the
        /// last two digits of year followed by 0001. For example, a year ending in 27 gives 270001,
        /// and the next call, finding 270001, returns 270002.
        /// </summary>
        public static Int64 Getnumber(IQueryable<favoir> query, Int32 year) {
            // Only the number, date and site are projected, because the filter and the sort need
            // nothing else. The site comparison uses the current mydbinit.mysite.
            favoir inv = query
                .Select(x => new favoir {
                    favoirnumero = x.favoirnumero,
                    favoirdate = x.favoirdate,
                    siteid = x.siteid
                }).Where(x => (x.favoirdate.Date.Year == year) && x.siteid == mydbinit.mysite.siteid)
                .OrderByDescending(x => x.favoirnumero)
                .FirstOrDefault();
            if (inv != null) {
                return inv.favoirnumero + 1;
            }
            else {
                // Substring(2, 2) needs a year string of at least four digits; a shorter one
                // throws ArgumentOutOfRangeException.
                return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
            }
        }

        /// <summary>
        /// Returns the first document whose favoirnumero equals numm, with only favoirid and
        /// favoirnumero filled, or null when none matches. Site and year are not checked.
        /// </summary>
        public static favoir Getfacture(IQueryable<favoir> query, Int64 numm) {
            return query
                .Select(x => new favoir {
                    favoirid = x.favoirid,
                    favoirnumero = x.favoirnumero,
                })
                .Where(x => x.favoirnumero == numm)
                .FirstOrDefault();
        }

        /// <summary>
        /// Filters to the current site only when both mydbinit.siteclientobligatoire and
        /// CurrentUserdroit.docventebysite are true; otherwise the condition is true for every row.
        /// The projection copies stored columns and navigations but not the unmapped baseht and tva
        /// fields, which stay zero.
        /// </summary>
        public static IQueryable<favoir> GetfactureInfo(IQueryable<favoir> query) {
            try {
                return query.Where(x => mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite ? x.siteid == mydbinit.mysite.siteid : true).Select(x => new favoir {
                    favoirid = x.favoirid,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    siteid = x.siteid,
                    site = x.site,
                    favoirnumero = x.favoirnumero,
                    favoirdate = x.favoirdate,
                    numerointerne = x.numerointerne,
                    modepieceid = x.modepieceid,
                    modepiece = x.modepiece,
                    etatfactureid = x.etatfactureid,
                    etatfacture = x.etatfacture,
                    cloture = x.cloture,
                    datecreation = x.datecreation,
                    totalbrutht = x.totalbrutht,
                    remise = x.remise,
                    vremise = x.vremise,
                    totalnetht = x.totalnetht,
                    totaldc = x.totaldc,
                    totalfodec = x.totalfodec,
                    totaltva = x.totaltva,
                    droittimbre = x.droittimbre,
                    totalttc = x.totalttc,
                    acompte = x.acompte,
                    netapayer = x.netapayer,
                    totalqte = x.totalqte,
                    totalrs = x.totalrs,
                    rspaye = x.rspaye,
                    tauxrs = x.tauxrs,
                    fbrid = x.fbrid,
                    fbr = x.fbr,
                    ffactureid = x.ffactureid,
                    ffacture = x.ffacture,
                    description = x.description,
                    userid = x.userid,
                    user = x.user,
                    correction = x.correction,
                    raison = x.raison,
                    declare = x.declare,
                    datedeclaration = x.datedeclaration,
                    modestock = x.modestock,
                    notelibelle = x.notelibelle,
                    modalitereglementid = x.modalitereglementid,
                    modalitereglement = x.modalitereglement,
                });
            }
            catch (Exception) {
                // Null signals that building the query failed, so callers must check for it before
                // enumerating.
                return null;
            }
        }

        public Int64 favoirid { get; set; }
        public Int64 fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public Int64 favoirnumero { get; set; }
        public String numerointerne { get; set; }
        public Int32 modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }
        public Int32 etatfactureid { get; set; }
        public virtual etatfacture etatfacture { get; set; }
        public Boolean cloture { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime favoirdate { get; set; }

        /// <summary>
        /// DataType.Currency is a display and formatting hint; it does not change how the decimal
        /// is stored.
        /// </summary>
        [DataType(DataType.Currency)]
        public Decimal totalbrutht { get; set; }

        [DataType(DataType.Currency)]
        public Decimal remise { get; set; }

        [DataType(DataType.Currency)]
        public Decimal vremise { get; set; }

        [DataType(DataType.Currency)]
        public Decimal totalnetht { get; set; }

        [DataType(DataType.Currency)]
        public Decimal totaldc { get; set; }

        [DataType(DataType.Currency)]
        public Decimal totalfodec { get; set; }

        [DataType(DataType.Currency)]
        public Decimal totaltva { get; set; }

        [DataType(DataType.Currency)]
        public Decimal droittimbre { get; set; }

        [DataType(DataType.Currency)]
        public Decimal totalttc { get; set; }

        [DataType(DataType.Currency)]
        public Decimal acompte { get; set; }

        [DataType(DataType.Currency)]
        public Decimal netapayer { get; set; }

        [DataType(DataType.Currency)]
        public Decimal totalqte { get; set; }

        [DataType(DataType.Currency)]
        public Decimal totalrs { get; set; }

        [DataType(DataType.Currency)]
        public Decimal rspaye { get; set; }
        [DataType(DataType.Currency)]
        public Decimal tauxrs { get; set; }

        /// <summary>
        /// Optional links, null when the document has no fbr, ffacture or user.
        /// </summary>
        public Int64? fbrid { get; set; }
        public virtual fbr fbr { get; set; }
        public Int64? ffactureid { get; set; }
        public virtual ffacture ffacture { get; set; }
        public Int32? userid { get; set; }
        public virtual user user { get; set; }
        public String description { get; set; }

        [DataType(DataType.Currency)]
        public Decimal correction { get; set; }
        public String raison { get; set; }
        public Boolean declare { get; set; }
        public DateTime? datedeclaration { get; set; }
        public int modestock { get; set; }
        public String notelibelle { get; set; }

        /// <summary>
        /// Unmapped working fields: they are not stored, and no method in this class fills them.
        /// </summary>
        [NotMapped]
        public Decimal baseht0 { get; set; }

        [NotMapped]
        public Decimal baseht1 { get; set; }

        [NotMapped]
        public Decimal baseht7 { get; set; }

        [NotMapped]
        public Decimal baseht13 { get; set; }

        [NotMapped]
        public Decimal tva0 { get; set; }

        [NotMapped]
        public Decimal tva1 { get; set; }

        [NotMapped]
        public Decimal tva7 { get; set; }

        [NotMapped]
        public Decimal tva13 { get; set; }
        /// <summary>
        /// Nullable column, though the constructor starts it at 1.
        /// </summary>
        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }
    }
}
