/*
 * Entity for one line of a cticketbalance record, with a static helper that projects a query of
 * these lines into new instances that carry every property, including the cticketbalance
 * navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;


namespace Galvalia.Model
{
    public class detcticketbalance
    {
        /// <summary>
        /// Returns a deferred query, so nothing runs until the caller enumerates it. Each result is
        /// a fresh object built from the source row's values.
        /// </summary>
        public static IQueryable<detcticketbalance> GetProduitInfo(System.Linq.IQueryable<detcticketbalance> query)
        {

            return query.Select(x => new detcticketbalance
            {
                detcticketbalanceid = x.detcticketbalanceid,
                codebalance = x.codebalance,
                produitlibelle=x.produitlibelle,
                cticketbalance=x.cticketbalance,
                cticketbalanceid=x.cticketbalanceid,
                ttc=x.ttc,
                qte=x.qte,
                totalttc=x.totalttc,
               
            
            });
        }
        [Key]
        public Int64 detcticketbalanceid { get; set; }

        public Int64 cticketbalanceid { get; set; }
        public virtual cticketbalance cticketbalance { get; set; }

        public string codebalance { get; set; }
        

        public string produitlibelle { get; set; }


        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }


        [DataType(DataType.Currency)]
        public decimal qte { get; set; }


        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }

    }
}
