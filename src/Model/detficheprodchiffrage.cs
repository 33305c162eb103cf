/*
 * An entity row linking a ficheprodchiffrage to a product, a second component product and a
 * costing line, holding requested, produced, reserved, tested and validated quantities alongside
 * unit prices and costs. GetInfo turns a query of these rows into a query of new instances
 * carrying the copied columns and navigation properties, so the caller filters before and
 * enumerates after. Several quantity, total and label fields are marked NotMapped and are not
 * stored; of those, only qtestock and qtemanque are carried through GetInfo.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{    
    public class detficheprodchiffrage
    {
        /// <summary>
        /// Select only composes the query and nothing runs until the caller enumerates it, so the
        /// catch covers building the expression and errors during execution reach the caller
        /// instead. qtepropose, totalvht, totalvttc and etatchiffragelibelle are not in the
        /// projection and stay at their defaults on the returned rows.
        /// </summary>
        public static IQueryable<detficheprodchiffrage> GetInfo(IQueryable<detficheprodchiffrage> query)
        {
            try
            {
                return query.Select(x => new detficheprodchiffrage
                {
                    detficheprodchiffrageid = x.detficheprodchiffrageid,
                    ficheprodchiffrageid = x.ficheprodchiffrageid,
                    ficheprodchiffrage = x.ficheprodchiffrage,

                    composantchiffrageid = x.composantchiffrageid,
                    composantchiffrage =  x.composantchiffrage,
                    produitcmpid=x.produitcmpid,
                    produitcmp=x.produitcmp,
                    produitid = x.produitid,
                    produit = x.produit,

                    qtechiffre = x.qtechiffre,
                    qtedemande=x.qtedemande,
                    qteprod=x.qteprod,
                    qtereserve=x.qtereserve,
                    qtemanque=x.qtemanque,
                    qtestock=x.qtestock,


                    prixuht=x.prixuht,
                    coutht=x.coutht,
                    prixuvht=x.prixuvht,
                    prixuvttc=x.prixuvttc,
                    priorite=x.priorite,

                    detchiffrageid=x.detchiffrageid,
                    detchiffrage=x.detchiffrage,
                    chiffrageid=x.chiffrageid,
                    chiffrage=x.chiffrage,
                    etatchiffrageid=x.etatchiffrageid,
                    qteteste=x.qteteste,
                    qtevalide=x.qtevalide,
                    
                    siteid = x.siteid,
                    site = x.site,

                    dateoperation=x.dateoperation,
                    datesortie=x.datesortie,
                });

            }
            catch (Exception)
            {
                // On failure callers get null rather than an empty query, and they must check for
                // it before chaining further operators.
                return null;
            }
        }

        [Key]
        public long detficheprodchiffrageid { get; set; }
        public long ficheprodchiffrageid { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public DateTime dateoperation { get; set; }
        public DateTime datesortie { get; set; }
        public virtual ficheprodchiffrage ficheprodchiffrage { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        /// <summary>
        /// A second product reference alongside produitid, and both point at the produit type.
        /// </summary>
        public long produitcmpid { get; set; }
        public virtual produit produitcmp { get; set; }
        /// <summary>
        /// This is the only nullable link in the row, so a row may exist without a
        /// composantchiffrage.
        /// </summary>
        public long? composantchiffrageid { get; set; }
        public virtual composantchiffrage composantchiffrage { get; set; }
        public long detchiffrageid { get; set; }
        public virtual detchiffrage detchiffrage { get; set; }
        public long chiffrageid { get; set; }
        public virtual chiffrage chiffrage { get; set; }
        public decimal qtechiffre { get; set; }
        public decimal qtevalide { get; set; }

        public decimal qteteste { get; set; }

        public int priorite { get; set; }

        public int etatchiffrageid { get; set; }
        public decimal prixuht { get; set; }
        public decimal coutht { get; set; }
        public decimal prixuvht { get; set; }
        public decimal prixuvttc { get; set; }

        /// <summary>
        /// Not stored, and GetInfo does not fill it, so it reads zero unless assigned in memory.
        /// </summary>
        [NotMapped]
        public decimal totalvht { get; set; }

        [NotMapped]
        public decimal totalvttc { get; set; }

        [NotMapped]
        public string etatchiffragelibelle { get; set; }

        [NotMapped]
        public decimal qtestock { get; set; }

        public decimal qtedemande { get; set; }
        public decimal qtereserve { get; set; }
        public decimal qtepropose { get; set; }
        public decimal qteprod { get; set; }

        [NotMapped]
        public decimal qtemanque { get; set; }


    }
}
