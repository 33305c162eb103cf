/*
 * Part of the sortieclt class. It records, for a client and a client product, a theoretical
 * quantity, an actual quantity and an ecart value, with two dates. New instances stamp date and
 * datecreation with the current local time. GetProduitInfo maps a query into new instances
 * carrying these fields and both navigations.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public partial class sortieclt
    {

        /// <summary>
        /// Only the two dates are set here; every other value keeps its type default until
        /// assigned.
        /// </summary>
        public sortieclt()
        {
            this.datecreation = System.DateTime.Now;
            this.date = System.DateTime.Now;
        }

        /// <summary>
        /// Deferred projection: ecart is copied as stored and is not recomputed from qtetheo and
        /// qte.
        /// </summary>
        public static IQueryable<sortieclt> GetProduitInfo(IQueryable<sortieclt> query)
        {
            return query.Select(x => new sortieclt()
            {
                sortiecltid = x.sortiecltid,
                clientid = x.clientid,
                client = x.client,
                produitcltid = x.produitcltid,
                produitclt = x.produitclt,
                description = x.description,
                qtetheo = x.qtetheo,
                qte = x.qte,
                ecart = x.ecart,
                date = x.date,
                datecreation = x.datecreation
            });
        }
        [System.ComponentModel.DataAnnotations.Key]
        public long sortiecltid { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public long produitcltid { get; set; }
        public virtual produitclt produitclt { get; set; }
        public string description { get; set; }
        /// <summary>
        /// qtetheo, qte and ecart are independent decimals; nothing in this part keeps ecart equal
        /// to any difference of the other two.
        /// </summary>
        public decimal qtetheo { get; set; }
        public decimal qte { get; set; }
        public decimal ecart { get; set; }
        public System.DateTime date { get; set; }
        public System.DateTime datecreation { get; set; }
    }
}
