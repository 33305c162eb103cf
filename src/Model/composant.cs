/*
 * Links a produit to a second produit, produitcmp, with a quantity, a priorite and four stored
 * price or cost figures. GetInfo wraps a query in a projection that copies the stored columns and
 * both navigations into new instances. totalvht, totalvttc and qtestock are [NotMapped] and not
 * copied there, so projected rows read zero in them.
 */
using System.Linq;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace Galvalia.Model
{
    public class composant
    {


        /// <summary>
        /// Returns null only when composing the projection throws, such as for a null query. The
        /// query itself runs later, outside this try.
        /// </summary>
        static public IQueryable<composant> GetInfo(IQueryable<composant> query)
        {

            try
            {
                return query.Select(x => new composant()
                {
                    composantid = x.composantid,
                    produitcmpid = x.produitcmpid,
                    produitcmp = x.produitcmp,

                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    prixuht=x.prixuht,
                    coutht=x.coutht,
                    prixuvht=x.prixuvht,
                    prixuvttc=x.prixuvttc,
                    priorite=x.priorite

                });
            }
            catch (Exception e)
            {
                return null;
            }
        }
        public composant()
        {
           
        }

        [Key]
        public long composantid { get; set; }

        public long produitid { get; set; }

        public virtual produit produit { get; set; }
        /// <summary>
        /// Both produitid and produitcmpid refer to produit rows, and each is paired with its own
        /// navigation property.
        /// </summary>
        public long produitcmpid { get; set; }
        public virtual produit produitcmp { get; set; }

        public decimal qte { get; set; }

        public int priorite { get; set; }
        public decimal prixuht { get; set; }
        public decimal coutht { get; set; }
        public decimal prixuvht { get; set; }
        public decimal prixuvttc { get; set; }

        [NotMapped]
        public decimal totalvht { get; set; }

        [NotMapped]
        public decimal totalvttc { get; set; }

        [NotMapped]
        public decimal qtestock { get; set; }
    }


   


}
