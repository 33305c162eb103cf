/*
 * An intervention detail line naming a product, quantity, lot, type and prices. GetInfo projects a
 * query into new instances whose sale prices and totals come from the linked product at query
 * time, and whose typelibelle is derived from typeid.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Galvalia.Model
{    
    public class detintervention
    {
        /// <summary>
        /// prixuvht and prixuvttc are replaced by the product's current ht_vente and ttc_vente
        /// rather than the stored columns, and the totals multiply those by qte, so ht_vente 12.5
        /// with qte 4 gives totalvht 50. typeid 1 yields Service, and any other value yields the
        /// spare part label. As with the other deferred queries, only building the expression
        /// happens inside the try.
        /// </summary>
        public static IQueryable<detintervention> GetInfo(IQueryable<detintervention> query)
        {
            try
            {
                return query.Select(x=>new detintervention
                {
                detinterventionid=x.detinterventionid,
                interventionid=x.interventionid,
                intervention=x.intervention,

                produitid=x.produitid,
                produit=x.produit,
                qte=x.qte,
                qtestock=x.qtestock,
                prixuht=x.prixuht,
                coutht=x.coutht,

                prixuvht=x.produit.ht_vente,
                prixuvttc=x.produit.ttc_vente,
            
                totalvht=x.produit.ht_vente*x.qte,
                totalvttc=x.produit.ttc_vente*x.qte,

                priorite=x.priorite,
                libelle=x.libelle,
                description=x.description,
                lot=x.lot,
                siteid = x.siteid,
               site = x.site,

                dateoperation=x.dateoperation,
                datesaisie=x.datesaisie,
                typeid=x.typeid,
                typelibelle=x.typeid==1?"Service" :"Pièce de rechange/Consommable",
                });
            }
            catch (Exception)
            {
                // Callers must handle a null result.
                return null;
            }
        }

        /// <summary>
        /// The entry time is taken from the local clock when the object is made; rows from
        /// GetInfo then get the stored datesaisie, which is in the projection.
        /// </summary>
        public detintervention()
        {
            this.datesaisie = DateTime.Now;
        }
        [Key]
        public long detinterventionid { get; set; }
        public long interventionid { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public DateTime dateoperation { get; set; }

        public DateTime datesaisie { get; set; }
        public virtual intervention intervention { get; set; }

        public long produitid { get; set; }
        public virtual produit produit { get; set; }

        public decimal qte { get; set; }

        public string libelle { get; set; }
        public string description { get; set; }

        public string lot { get; set; }


        public int priorite { get; set; }
        public decimal prixuht { get; set; }
        public decimal coutht { get; set; }
        /// <summary>
        /// Stored, but GetInfo does not carry the stored values through.
        /// </summary>
        public decimal prixuvht { get; set; }
        public decimal prixuvttc { get; set; }

        [NotMapped]
        public decimal totalvht { get; set; }

        [NotMapped]
        public decimal totalvttc { get; set; }

        /// <summary>
        /// Only the value 1 has its own label in GetInfo.
        /// </summary>
        public int typeid { get; set; }

        [NotMapped]
        public string typelibelle { get; set; }

        /// <summary>
        /// Not stored, yet copied from the source row in the projection.
        /// </summary>
        [NotMapped]
        public decimal qtestock { get; set; }

    }
}
