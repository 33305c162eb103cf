/*
 * Links a produit to a second produit, produitcmp, with a quantity, priorite and four price or
 * cost figures, and ties that row to one detcdevis and one cdevis. GetInfo wraps a query in a
 * projection that copies all stored columns and all four navigations into new instances. The
 * [NotMapped] totals and qtestock are left out, so they read zero on projected rows.
 */
using System.Linq;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace Galvalia.Model
{
    public class composantcdevis
    {


        /// <summary>
        /// Returns null only when building the projection throws, for instance with a null query.
        /// Failures during later enumeration are not caught here.
        /// </summary>
        static public IQueryable<composantcdevis> GetInfo(IQueryable<composantcdevis> query)
        {

            try
            {
                return query.Select(x => new composantcdevis()
                {
                    composantcdevisid = x.composantcdevisid,
                    produitcmpid = x.produitcmpid,
                    produitcmp = x.produitcmp,

                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    prixuht=x.prixuht,
                    coutht=x.coutht,
                    prixuvht=x.prixuvht,
                    prixuvttc=x.prixuvttc,
                    priorite=x.priorite,

                    detcdevisid=x.detcdevisid,
                    detcdevis=x.detcdevis,
                    cdevisid=x.cdevisid,
                    cdevis=x.cdevis

                });
            }
            catch (Exception e)
            {
                return null;
            }
        }
        public composantcdevis()
        {
           
        }

        [Key]
        public long composantcdevisid { get; set; }

        public long produitid { get; set; }

        public virtual produit produit { get; set; }
        public long produitcmpid { get; set; }
        public virtual produit produitcmp { get; set; }

        /// <summary>
        /// detcdevisid and cdevisid are stored and projected independently; nothing in this class
        /// keeps them pointing at matching records.
        /// </summary>
        public long detcdevisid { get; set; }

        public virtual detcdevis detcdevis { get; set; }

        public long cdevisid { get; set; }

        public virtual cdevis cdevis { get; set; }

        public decimal qte { get; set; }

        public int priorite { get; set; }
        public decimal prixuht { get; set; }
        public decimal coutht { get; set; }
        public decimal prixuvht { get; set; }
        public decimal prixuvttc { get; set; }

        /// <summary>
        /// These fields are not database columns and GetInfo does not set them, so any non-zero
        /// value has to be assigned after loading.
        /// </summary>
        [NotMapped]
        public decimal totalvht { get; set; }

        [NotMapped]
        public decimal totalvttc { get; set; }

        [NotMapped]
        public decimal qtestock { get; set; }
    }


   


}
