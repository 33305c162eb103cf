/*
 * Describes one scale operation line, tied to a product and a cash journal. GetProduitInfo
 * projects a query of these lines into new objects, copying each stored field. It also derives the
 * readable label modelib from the numeric modeid.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MahApps.Metro.Controls;

namespace Galvalia.Model
{
    public class detbalance
    {
        public static IQueryable<detbalance> GetProduitInfo(IQueryable<detbalance> query)
        {
            
            // modelib is chosen from modeid in order: 102 gives "Vente", 100 gives "Entree Plein",
            // and any other value gives "Entree Vide", for example 101 or 0. The result is still a
            // deferred query built on the one passed in.
            return query.Select(x => new detbalance
            {
                detbalanceid = x.detbalanceid,
                codebalance=x.codebalance,
                dateoperation=x.dateoperation,
                ticketid=x.ticketid,
                produitid = x.produitid,
                produit=x.produit,

                poids=x.poids,
                poidsnet=x.poidsnet,
                totalttc=x.totalttc,
                reduction=x.reduction,
                totalnet=x.totalnet,
                puttc=x.puttc,
                offre=x.offre,
                emballage=x.emballage,
                modeid=x.modeid,
                modelib=(x.modeid==102? "Vente" : x.modeid == 100 ? "Entree Plein" : "Entree Vide"),
                journalcaisseid=x.journalcaisseid,
                journalcaisse=x.journalcaisse
                
                

            });
        }

        [Key]
        public long detbalanceid { get; set; }
        public string codebalance { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public DateTime dateoperation { get; set; }
        public long ticketid { get; set; }
        public int modeid { get; set; }
        public string modelib { get; set; }
        /// <summary>
        /// DataType attributes only add metadata for display and validation. The property stays a
        /// decimal, including for weight-like fields such as poids and poidsnet.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal puttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal poids { get; set; }
        [DataType(DataType.Currency)]
        public decimal emballage { get; set; }
        [DataType(DataType.Currency)]
        public decimal poidsnet { get; set; }

        [DataType(DataType.Currency)]
            
        public decimal totalttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal reduction { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalnet { get; set; }
        [DataType(DataType.Currency)]
        public decimal offre { get; set; }

        public long journalcaisseid { get; set; }
        public virtual journalcaisse journalcaisse { get; set; }

        

    }
}
