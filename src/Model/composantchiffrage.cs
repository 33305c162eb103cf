/*
 * Links a produit to a second produit, produitcmp, under one detchiffrage and one chiffrage, with
 * many quantity figures, cost and price figures, rates, a remise and an etatchiffrageid. GetInfo
 * wraps a query in a projection that copies these fields and the four navigations into new
 * instances. The projection also derives qtetotal and couttotal by scaling qte and coutht by the
 * parent detchiffrage quantity. totalvht, totalvttc and etatchiffragelibelle are not set by it and
 * keep their defaults.
 */
using System.Linq;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace Galvalia.Model
{
    public class composantchiffrage
    {


        /// <summary>
        /// Returns null only if composing the projection throws, such as when query is null. The
        /// projection is executed later, when the caller enumerates it.
        /// </summary>
        static public IQueryable<composantchiffrage> GetInfo(IQueryable<composantchiffrage> query)
        {

            try
            {
                // qtetotal is detchiffrage.qte times qte, and couttotal is detchiffrage.qte times
                // coutht. For example, with detchiffrage.qte 4, qte 2.5 and coutht 10, qtetotal is
                // 10 and couttotal is 40.
                return query.Select(x => new composantchiffrage()
                {
                    composantchiffrageid = x.composantchiffrageid,
                    produitcmpid = x.produitcmpid,
                    produitcmp = x.produitcmp,

                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    qtedemande = x.qtedemande,
                    qteprod = x.qteprod,
                    qtereserve=x.qtereserve,
                    qtemanque = x.qtemanque,
                    qtestock= x.qtestock,
                    prixuht =x.prixuht,
                    coutht=x.coutht,
                    prixuvht=x.prixuvht,
                    prixuvttc=x.prixuvttc,
                    priorite=x.priorite,

                    detchiffrageid=x.detchiffrageid,
                    detchiffrage=x.detchiffrage,
                    chiffrageid=x.chiffrageid,
                    chiffrage=x.chiffrage,
                    
                    etatchiffrageid = x.etatchiffrageid,
                    qteteste=x.qteteste,
                    qtevalide=x.qtevalide,
                    remise=x.remise,
                    couthtnet=x.couthtnet,
                    qtetotal=x.detchiffrage.qte * x.qte,
                    couttotal=x.detchiffrage.qte * x.coutht,

                    tauxperte=x.tauxperte,
                    tauxrisque=x.tauxrisque,

                    }); 
            }
            catch (Exception e)
            {
                return null;
            }
        }
        public composantchiffrage()
        {
           
        }

        [Key]
        public long composantchiffrageid { get; set; }

        public long produitid { get; set; }

        public virtual produit produit { get; set; }
        public long produitcmpid { get; set; }
        public virtual produit produitcmp { get; set; }

        public long detchiffrageid { get; set; }

        public virtual detchiffrage detchiffrage { get; set; }

        public long chiffrageid { get; set; }

        public virtual chiffrage chiffrage { get; set; }

        public decimal qte { get; set; }
        public decimal qtevalide { get; set; }

        public decimal qteteste { get; set; }
        public int priorite { get; set; }

        /// <summary>
        /// etatchiffrageid has no navigation property here; its label lives in the unmapped
        /// etatchiffragelibelle, which GetInfo leaves null.
        /// </summary>
        public int etatchiffrageid { get; set; }
        public decimal prixuht { get; set; }
        public decimal tauxperte { get; set; }
        public decimal tauxrisque { get; set; }
        public decimal coutht { get; set; }
        public decimal prixuvht { get; set; }
        public decimal prixuvttc { get; set; }
        public decimal remise { get; set; }
        public decimal couthtnet { get; set; }


        [NotMapped]
        public decimal totalvht { get; set; }

        [NotMapped]
        public decimal totalvttc { get; set; }
        [NotMapped]
        public string etatchiffragelibelle { get; set; }

        [NotMapped]
        public decimal qtestock { get; set; }

        /// <summary>
        /// qtedemande, qtereserve and qteprod are stored columns, while qtestock and qtemanque next
        /// to them are [NotMapped]; GetInfo copies all five.
        /// </summary>
        public decimal qtedemande { get; set; }
        public decimal qtereserve { get; set; }


        public decimal qteprod { get; set; }


        [NotMapped]
        public decimal qtemanque { get; set; }

        /// <summary>
        /// Neither of these two fields is stored; GetInfo computes both from the parent
        /// detchiffrage quantity, so they hold non-zero values only on rows it produced.
        /// </summary>
        [NotMapped]
        public decimal qtetotal { get; set; }
        [NotMapped]
        public decimal couttotal { get; set; }
    }


   


}
