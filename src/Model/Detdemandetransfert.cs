/*
 * Entity for one line of a demandetransfert. It holds the product and an optional produit2
 * variant, the quantities requested, sent, received and their gap, the amounts and taxes, the
 * sending and receiving sites, and batch data. GetProduitInfo wraps a query in a projection whose
 * source for the size and colour labels depends on the static flag mydbinit.Istaillecouleur: it
 * either reads them through the produit2 navigation or copies the unstored label fields. gettaille
 * and getcouleur look the same labels up in an already loaded produit2 list and return an empty
 * string whenever that lookup cannot complete.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Model
{
   public class detdemandetransfert
    {
        /// <summary>
        /// Both branches copy the same set of properties, so callers get the same shape either way.
        /// dtcts is never assigned and is null on the returned objects. The query is deferred until
        /// enumeration.
        /// </summary>
        public static IQueryable<detdemandetransfert> GetProduitInfo(IQueryable<detdemandetransfert> query,IQueryable<produit2> myprod2=null)
        {
            // The flag is read when this method is called, not when the query runs. A query built
            // before the flag changes keeps the branch chosen here.
            if (mydbinit.Istaillecouleur==true)
            {
                return query.Select(x => new detdemandetransfert
            {
                detdemandetransfertid = x.detdemandetransfertid,
                produitid = x.produitid,
                produit = x.produit,
                taxefamilleid = x.taxefamilleid,
                demandetransfertid = x.demandetransfertid,
                demandetransfert = x.demandetransfert,
                ht = x.ht,
                qte = x.qte,
                qteenvoi = x.qteenvoi,
                qterecu = x.qterecu,
                qteecart = x.qteecart,

                pointer = x.pointer,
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

                siteid = x.siteid,
                siterecepteurid = x.siterecepteurid,
                site = x.site,
                siterecepteur = x.siterecepteur,
                date = x.date,
                description = x.description,
                largeur = x.largeur,
                longueur=x.longueur,
                surface=x.surface,
                produit2id = x.produit2id,

                produit2 = x.produit2,
                taillelibelle = x.produit2 !=null? x.produit2.taille.taillelibelle:"",
                couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                ordre = x.ordre,
                prodid = x.prodid,
                dlc=x.dlc,
                dateproduction=x.dateproduction,
                lot=x.lot,
                modestock=x.modestock,
                etatdemandetransfertid=x.etatdemandetransfertid,
                journalcaisseid=x.journalcaisseid,
                journalcaisse=x.journalcaisse

            });
            }
           
            // This branch copies taillelibelle and couleurlibelle from the source object, and the
            // projection never navigates to produit2.taille or produit2.couleur.
            return query.Select(x => new detdemandetransfert
            {
                detdemandetransfertid = x.detdemandetransfertid,
                produitid = x.produitid,
                produit = x.produit,
                taxefamilleid = x.taxefamilleid,
                demandetransfertid = x.demandetransfertid,
                demandetransfert = x.demandetransfert,
                ht = x.ht,
                qte = x.qte,
                qteenvoi = x.qteenvoi,
                qterecu = x.qterecu,
                qteecart = x.qteecart,
                couleurlibelle = x.couleurlibelle,
                produit2id = x.produit2id,
                taillelibelle = x.taillelibelle,

                produit2 = x.produit2,
                pointer = x.pointer,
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

                siteid = x.siteid,
                siterecepteurid = x.siterecepteurid,
                site = x.site,
                siterecepteur = x.siterecepteur,
                date = x.date,
                description = x.description,
                largeur = x.largeur,
                longueur = x.longueur,
                surface = x.surface,
                prodid = x.prodid,
                ordre = x.ordre,
                dlc = x.dlc,
                dateproduction = x.dateproduction,
                lot = x.lot,
                modestock = x.modestock,
                etatdemandetransfertid=x.etatdemandetransfertid,
                journalcaisseid=x.journalcaisseid,
                journalcaisse=x.journalcaisse
            });
        }

        /// <summary>
        /// Finds the size label of the produit2 in myqery whose id equals the given value. The id
        /// arrives as an object and becomes a long through its string form, so a boxed 42L and the
        /// string "42" both match produit2id 42.
        /// </summary>
        public static string gettaille(object produit2, List<produit2> myqery)
        {
            long myproduit2 = 0;
            // A null id returns an empty label before any parsing.
            if (produit2 == null)
            {
                return "";
            }
            // The parse sits outside the try, so an id whose text is not a whole number, such as
            // "abc", throws to the caller instead of yielding "".
            myproduit2 = long.Parse(produit2.ToString());
            string ff = "";
            try
            {
                // If nothing matches, FirstOrDefault returns null and the member access throws; a
                // null taille throws the same way. The empty catch below swallows either case, and
                // ff keeps its initial "".
                ff = myqery.Where(p => p.produit2id == myproduit2).FirstOrDefault().taille.taillelibelle;
            }
            catch (Exception)
            {

            }



            return ff;
        }

        /// <summary>
        /// Same lookup as gettaille but for couleur.couleurlibelle. It returns "" for a null id, no
        /// match or a missing couleur, and throws from the parse on non-numeric text.
        /// </summary>
        public static string getcouleur(object produit2, List<produit2> myqery)
        {
            long myproduit2 = 0;
            if (produit2 == null)
            {
                return "";
            }
            myproduit2 = long.Parse(produit2.ToString());
            string ff = "";
            try
            {
                ff = myqery.Where(p => p.produit2id == myproduit2).FirstOrDefault().couleur.couleurlibelle;
            }
            catch (Exception)
            {

            }



            return ff;
        }
        [Key]
        public Int64 detdemandetransfertid { get; set; }

        public Int64 demandetransfertid { get; set; }
        /// <summary>
        /// virtual, so a lazy-loading proxy can override it if the context uses one.
        /// demandetransfertid holds the foreign key.
        /// </summary>
        public virtual demandetransfert demandetransfert { get; set; }

        /// <summary>
        /// The line has two separate links to site, paired as siteid/site and
        /// siterecepteurid/siterecepteur, and both projections copy both pairs.
        /// </summary>
        public Int32 siteid { get; set; }
        public virtual site site { get; set; }
        public Int32 siterecepteurid { get; set; }
        public virtual site siterecepteur { get; set; }
        public Int64 produitid { get; set; }
        public virtual produit produit { get; set; }

        public Int32 taxefamilleid { get; set; }
        /// <summary>
        /// Precision(18, 6) gives the column 18 digits with 6 after the point, so the largest
        /// storable magnitude is 999999999999.999999.
        /// </summary>
        [Precision(18, 6)]
        public decimal ht { get; set; }
        [Precision(18, 6)]
        public decimal ttc { get; set; }
        [Precision(18, 6)]
        public decimal qte { get; set; }
        [Precision(18, 6)]
        public decimal totalht { get; set; }
        [Precision(18, 6)]
        public decimal remise { get; set; }
        [Precision(18, 6)]
        public decimal remise2 { get; set; }
        [Precision(18, 6)]
        public decimal totalhtnet { get; set; }
        [Precision(18, 6)]
        public decimal taxe1 { get; set; }
        [Precision(18, 6)]
        public decimal vtaxe1 { get; set; }

        [Precision(18, 6)]
        public decimal taxe2 { get; set; }
        [Precision(18, 6)]
        public decimal vtaxe2 { get; set; }

        [Precision(18, 6)]
        public decimal taxe3 { get; set; }
        [Precision(18, 6)]
        public decimal vtaxe3 { get; set; }

        [Precision(18, 6)]
        public decimal taxe4 { get; set; }
        [Precision(18, 6)]
        public decimal vtaxe4 { get; set; }

        [Precision(18, 6)]
        public decimal tva { get; set; }
        [Precision(18, 6)]
        public decimal vtva { get; set; }

        [Precision(18, 6)]
        public decimal totalttc { get; set; }
        [Precision(18, 6)]
        public decimal totalttcnet { get; set; }

        /// <summary>
        /// These three quantities have no Precision attribute, unlike the amounts above. Their
        /// column precision is whatever the model configuration or the provider default gives.
        /// </summary>
        public decimal qteecart { get; set; }

        public decimal qteenvoi { get; set; }

        public decimal qterecu { get; set; }
        public DateTime date { get; set; }
        public string description { get; set; }

        public decimal largeur { get; set; }

        public decimal longueur { get; set; }

        public decimal surface { get; set; }
       
        /// <summary>
        /// Nullable, so a line may have no produit2. The flag-on projection then yields "" for both
        /// labels.
        /// </summary>
        public Int64? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        /// <summary>
        /// DefaultValue is metadata only; pointer starts false through the bool default.
        /// </summary>
        [DefaultValue(false)]
        public bool pointer { get; set; }
        public int ordre { get; set; }
        /// <summary>
        /// These labels are not stored. They hold a value only when GetProduitInfo or a caller sets
        /// them, for example from gettaille and getcouleur.
        /// </summary>
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }

        public int prodid { get; set; }
        public System.DateTime? dlc { get; set; }
        public System.DateTime? dateproduction { get; set; }

        public string lot { get; set; }
        public int modestock { get; set; }
        public int etatdemandetransfertid { get; set; }
        public Int64? journalcaisseid { get; set; }

        public virtual journalcaisse journalcaisse { get; set; }

        /// <summary>
        /// Not stored, and both projections leave it null, so anything it holds is put there in
        /// memory by other code.
        /// </summary>
        [NotMapped]
        public ObservableCollection<detdemandetransfert> dtcts { get; set; }

    }
}
