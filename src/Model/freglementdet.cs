/*
 * Defines a detail line that splits a freglement payment across documents; each line holds an
 * amount, a montantrs share and the documentid it applies to. When a payment has documentid 0,
 * freglement's GetInfoRetenue reads lines with positive montantrs to find the invoices.
 */
using System;
using System.Linq;
using DevExpress.Xpf.Editors;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Galvalia.ViewModels;
using System.Dynamic;
namespace Galvalia.Model
{
    public class freglementdet
    {

        public freglementdet()
        {
            
        }

      
        /// <summary>
        /// Adds a projection to the caller's query that copies each line with its freglement,
        /// fournisseur and statusreglement navigations. Execution is left to the caller, and null
        /// is returned only if building the projection throws.
        /// </summary>
        public static IQueryable<freglementdet> GetfreglementdetInfo(IQueryable<freglementdet> query)
        {
            try
            {
                return query.Select(x => new freglementdet
                {
                    freglementdetid = x.freglementdetid,
                    freglementid = x.freglementid,
                    freglement = x.freglement,
                    montant = x.montant,
                    montantrs = x.montantrs,
                    documentid = x.documentid,
                    typeid = x.typeid,
                    libelle = x.libelle,
                    documentavid = x.documentavid,
                    montantav = x.montantav,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    statusreglementid = x.statusreglementid,
                    statusreglement = x.statusreglement
                });

            }
            catch (Exception)
            {
                return null;
            }
        }


        public long freglementdetid { get; set; }
        public long freglementid { get; set; }
        public virtual freglement freglement { get; set; }
        /// <summary>
        /// fournisseurid and statusreglementid are nullable, so a line may carry neither.
        /// </summary>
        public long? fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }
        public int? statusreglementid { get; set; }
        public virtual statusreglement statusreglement { get; set; }

        public decimal montant { get; set; }
        public decimal montantrs { get; set; }
        public long documentid { get; set; }

        public int typeid { get; set; }

        public string libelle { get; set; }

        public long documentavid { get; set; }

        public decimal montantav { get; set; }

    }
}
