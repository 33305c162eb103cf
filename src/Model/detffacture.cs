/*
 * An entity for one line of a ffacture, holding quantity, unit prices, three discounts, four taxes
 * plus tva with their amounts, and totals, linked to produit, produit2, detfbl, site and detfc.
 * GetProduitInfo is a projection that callers compose onto a query: it copies the stored columns
 * and fills the NotMapped display fields from navigation properties, so each row carries its fbl
 * numbers, size and colour labels and a net unit price. Members not named in that projection, such
 * as htlocal, the local totals, qteretour and dtcts, keep their type defaults in the rows it
 * returns.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class detffacture
    {
        /// <summary>
        /// Only adds a Select to the given query and returns it without running it, so every
        /// expression inside must be one the query provider can translate.
        /// </summary>
        public static IQueryable<detffacture> GetProduitInfo(IQueryable<detffacture> query)
        {
            // Two values are derived here. ttcnet is totalttcnet divided by qte, rounded to three
            // decimals: 37.50 over 4 gives 9.375, and a qte of 0 gives 0 instead of dividing.
            // remiseglobal is the overall discount percentage: a totalht of 200 with a totalhtnet
            // of 170 gives (1 - 0.85) * 100 = 15, and a totalht of zero or less gives 0.
            // taillelibelle and couleurlibelle become empty strings when there is no produit2.
            return query.Select(x => new detffacture
            {
                detffactureid = x.detffactureid,
                produitid = x.produitid,
                produit = x.produit,
                taxefamilleid = x.taxefamilleid,
                ffactureid = x.ffactureid,
                ffacture = x.ffacture,
                ht = x.ht,
                qte = x.qte,
                qtetrans = x.qtetrans,
                totalht = x.totalht,
                totalhtnet = x.totalhtnet,
                ttc = x.ttc,
                remise = x.remise,
                remise2 = x.remise2,
                totalttc = x.totalttc,
                totalttcnet = x.totalttcnet,
                taxe1 = x.taxe1,
                taxe2 = x.taxe2,
                taxe3 = x.taxe3,
                taxe4 = x.taxe4,
                tva = x.tva,
                vtaxe1 = x.vtaxe1,
                vtaxe2 = x.vtaxe2,
                vtaxe3 = x.vtaxe3,
                vtaxe4 = x.vtaxe4,
                vtva = x.vtva,
                detfblid = x.detfblid,
                detfbl = x.detfbl,
                siteid = x.siteid,
                site = x.site,
                date = x.date,
                description = x.description,

                fblnumero = x.detfbl.fbl.fblnumero.ToString(),
                fblnumerointerne = x.detfbl.fbl.numerointerne,
                fblid = x.detfbl.fbl.fblid,
                ordre = x.ordre,
                produit2id = x.produit2id,
                produit2 = x.produit2,
                prodid = x.prodid,
                ttcnet = x.qte != 0 ? Math.Round(x.totalttcnet / x.qte, 3) : 0,

                taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                dlc = x.dlc,
                lot = x.lot,
                //remise global
              remiseglobal = (x.totalht > 0 ? (1 - (x.totalhtnet / x.totalht)) * 100  : 0), //pour pb note frais et avoir sur facture 
               modestock = x.modestock,
                modedevise = x.modedevise,
                remise3=x.remise3,
                detfcid=x.detfcid,
                detfc=x.detfc  
            });
        }

        [Key]
        public Int64 detffactureid { get; set; }

        public Int64 ffactureid { get; set; }
        public virtual ffacture ffacture { get; set; }
        public Int64 produitid { get; set; }

        public virtual produit produit { get; set; }
        public Int32 taxefamilleid { get; set; }

        [DataType(DataType.Currency)]
        public decimal ht { get; set; }

        [DataType(DataType.Currency)]
        public decimal htlocal { get; set; }

        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }

        /// <summary>
        /// Divisor for ttcnet in GetProduitInfo, where a value of 0 is handled by returning 0.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal qte { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalht { get; set; }

        [DataType(DataType.Currency)]
        public decimal remise { get; set; }

        [DataType(DataType.Currency)]
        public decimal remise2 { get; set; }
        public decimal remise3 { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalhtnet { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalhtnetlocal { get; set; }

        [DataType(DataType.Currency)]
        public decimal taxe1 { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtaxe1 { get; set; }

        [DataType(DataType.Currency)]
        public decimal taxe2 { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtaxe2 { get; set; }

        [DataType(DataType.Currency)]
        public decimal taxe3 { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtaxe3 { get; set; }

        [DataType(DataType.Currency)]
        public decimal taxe4 { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtaxe4 { get; set; }

        [DataType(DataType.Currency)]
        public decimal tva { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtva { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalttcnet { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalttcnetlocal { get; set; }

        /// <summary>
        /// Nullable, so a line can exist without a detfbl. The fbl fields in the projection are
        /// read through this link.
        /// </summary>
        public Nullable<Int64> detfblid { get; set; }
        public virtual detfbl detfbl { get; set; }

        public decimal qtetrans { get; set; }

        public int siteid { get; set; }
        public virtual site site { get; set; }

        public DateTime date { get; set; }

        public string description { get; set; }

        /// <summary>
        /// These three are not stored. Only GetProduitInfo fills them, from detfbl.fbl.
        /// </summary>
        [NotMapped]
        public Nullable<Int64> fblid { get; set; }
        [NotMapped]
        public string fblnumero { get; set; }
        [NotMapped]
        public string fblnumerointerne { get; set; }

        public int ordre { get; set; }

        /// <summary>
        /// DefaultValue is metadata only and does not assign the property; a new instance still
        /// starts at 0 because that is the decimal default.
        /// </summary>
        [DefaultValue(0)]
        public decimal qteretour { get; set; }
        public Nullable<Int64> produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public int prodid { get; set; }
        /// <summary>
        /// Filled only by GetProduitInfo, as totalttcnet / qte, or 0 when qte is 0.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; }

        /// <summary>
        /// Filled by GetProduitInfo from produit2.taille, or an empty string when produit2 is null.
        /// </summary>
        [NotMapped]
        public string taillelibelle { get; set; }
        /// <summary>
        /// Filled by GetProduitInfo from produit2.couleur, or an empty string when produit2 is
        /// null.
        /// </summary>
        [NotMapped]
        public string couleurlibelle { get; set; }

        public Nullable<DateTime> dlc { get; set; }
        public string lot { get; set; }

        public int modestock { get; set; }
        /// <summary>
        /// Unlike the NotMapped fields this is a stored column, yet GetProduitInfo does not copy
        /// it: it recomputes it from totalht and totalhtnet.
        /// </summary>
        public decimal remiseglobal { get; set; }
        public int modedevise { get; set; }
        /// <summary>
        /// Not stored and not set by GetProduitInfo, so it is null unless other code assigns it.
        /// </summary>
        [NotMapped]
        public ObservableCollection<detffacture> dtcts { get; set; }

        public Nullable<Int64> detfcid { get; set; }

        public virtual detfc detfc { get; set; }
    }
}
