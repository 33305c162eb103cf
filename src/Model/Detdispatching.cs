/*
 * Entity for one dispatching line: a product and an optional produit2 variant with a quantity,
 * moved between a site and a receiving site, with mode, type and state ids. The constructor stamps
 * both dates with the current local time. GetProduitInfo projects queries, reading the size and
 * colour labels through produit2 or copying them depending on mydbinit.Istaillecouleur. Both
 * branches derive etatdispatchinglibelle from etatdispatchingid.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public class detdispatching
    {
        /// <summary>
        /// DateTime.Now is local time. In GetProduitInfo the object initializer runs after this
        /// constructor, so the copied datecreation and dispatchingdate replace these stamps.
        /// </summary>
        public detdispatching()
        {
            this.dispatchingdate = DateTime.Now;
            this.datecreation = DateTime.Now;
        }
        /// <summary>
        /// Returns a deferred query. The flag is read at call time, and both branches set the same
        /// properties, so only the source of the two labels differs.
        /// </summary>
        public static IQueryable<detdispatching> GetProduitInfo(IQueryable<detdispatching> query, IQueryable<produit2> myprod2 = null)
        {
            // With the flag on, the labels come from produit2.taille and produit2.couleur, or ""
            // when produit2 is null. The state label is "En cours" for etatdispatchingid 0 and
            // "Validé" for any other value, so both 1 and 2 give "Validé".
            if (mydbinit.Istaillecouleur == true)
            {
                // typeid is copied here as in the projection below.
                return query.Select(x => new detdispatching
                {
                    detdispatchingid = x.detdispatchingid,
                    produitid = x.produitid,
                    produit = x.produit,

                    datecreation = x.datecreation,
                    dispatchingdate = x.dispatchingdate,

                    dispatchingid = x.dispatchingid,
                    dispatching = x.dispatching,

                    qte = x.qte,
                    produit2id = x.produit2id,
                    produit2 = x.produit2,
                    siteid = x.siteid,
                    siterecepteurid = x.siterecepteurid,
                    site = x.site,
                    siterecepteur = x.siterecepteur,

                    taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                    couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                    ordre = x.ordre,
                    prodid = x.prodid,

                    modeid = x.modeid
                    , typeid = x.typeid
                    , etatdispatchingid=x.etatdispatchingid
                    ,etatdispatchinglibelle=x.etatdispatchingid==0?"En cours":"Validé",

                }) ;
            }

            // The flag-off branch copies taillelibelle and couleurlibelle from the source instead
            // of navigating, but it computes the state label the same way.
            return query.Select(x => new detdispatching
            {
                 detdispatchingid = x.detdispatchingid,
                    produitid = x.produitid,
                    produit = x.produit,
                      datecreation = x.datecreation,
                    dispatchingdate = x.dispatchingdate,
                    dispatchingid = x.dispatchingid,
                    dispatching = x.dispatching,

                    qte = x.qte,
                couleurlibelle = x.couleurlibelle,
                produit2id = x.produit2id,
                taillelibelle = x.taillelibelle,
                produit2 = x.produit2,
                prodid = x.prodid,
               
              
                siteid = x.siteid,
                siterecepteurid = x.siterecepteurid,
                site = x.site,
                siterecepteur = x.siterecepteur,
               
                ordre = x.ordre
                   , etatdispatchingid = x.etatdispatchingid
                    , etatdispatchinglibelle = x.etatdispatchingid == 0 ? "En cours" : "Validé"

                    , modeid = x.modeid,
                typeid=x.typeid
            });

        }

        /// <summary>
        /// Returns "" for a null id, a missing match or a missing taille, because the catch
        /// swallows the resulting exception. It throws from long.Parse when the id's text is not a
        /// whole number.
        /// </summary>
        public static string gettaille(object produit2, List<produit2> myqery)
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
                ff = myqery.Where(p => p.produit2id == myproduit2).FirstOrDefault().taille.taillelibelle;
            }
            catch (Exception)
            {

            }



            return ff;
        }

        /// <summary>
        /// Colour counterpart of gettaille: it matches produit2id in the list and returns
        /// couleur.couleurlibelle, with the catch turning no match or a null couleur into "".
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
        public Int64 detdispatchingid { get; set; }
     

        public DateTime datecreation { get; set; }
        public DateTime dispatchingdate { get; set; }

        public Int64 dispatchingid { get; set; }
        public virtual dispatching dispatching { get; set; }
        public Int32 siteid { get; set; }
        public virtual site site { get; set; }
        public Int32 siterecepteurid { get; set; }
        public virtual site siterecepteur { get; set; }
        public Int64 produitid { get; set; }
        public virtual produit produit { get; set; }
        /// <summary>
        /// DataType(Currency) is display metadata only; qte is stored as an ordinary decimal.
        /// </summary>
        [DataType(DataType.Currency)]

        public decimal qte { get; set; }

        /// <summary>
        /// Nullable, so a line may have no produit2, and the flag-on projection then yields empty
        /// labels.
        /// </summary>
        public Int64? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }

        public int ordre { get; set; }

        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }

        public int prodid { get; set; }
        public int modeid { get; set; }
        public int etatdispatchingid { get; set; }
        /// <summary>
        /// Not stored. GetProduitInfo fills it from etatdispatchingid, so an entity loaded without
        /// that projection has null here.
        /// </summary>
        [NotMapped]
        public string etatdispatchinglibelle { get; set; }
        public int typeid { get; set; }


    }
}
