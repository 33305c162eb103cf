/*
 * Records an entry tying a client to a produitclt, with the decimal quantities qtetheo, qte and
 * ecart. GetProduitInfo projects a query of such entries onto fresh entreeclt objects, and the
 * projection includes the client and produitclt navigations.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model {

    public class entreeclt {

        /// <summary>
        /// Both timestamps take the local clock at construction. A row loaded or projected from
        /// storage overwrites them with the stored values.
        /// </summary>
        public entreeclt() {
            this.datecreation = DateTime.Now;
            this.date = DateTime.Now;
        }

        public static IQueryable<entreeclt> GetProduitInfo(IQueryable<entreeclt> query) {
            return query.Select(x => new entreeclt {
                entreecltid = x.entreecltid,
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

        /// <summary>
        /// Primary key, 64-bit like the two foreign keys below.
        /// </summary>
        [Key]
        public Int64 entreecltid { get; set; }
        public Int64 clientid { get; set; }
        public virtual client client { get; set; }

        public Int64 produitcltid { get; set; }
        public virtual produitclt produitclt { get; set; }

        public String description { get; set; }

        public Decimal qtetheo { get; set; }

        public Decimal qte { get; set; }

        public Decimal ecart { get; set; }
        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }
    }
}
