/*
 * A detail line of a fretenue, tied to a supplier and to either a supplier invoice or a credit
 * note, carrying gross amount, rate, net amount and settlement status. GetInfo projects a query
 * into new instances and derives the display fields typelib and docnumero, which are not stored.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class detfretenue
    {
        public detfretenue() { }
        public static IQueryable<detfretenue> GetInfo(IQueryable<detfretenue> query)
        {
            try
            {
                // Whether ffactureid is set decides the document kind. With it, montant is kept,
                // typelib is F and the invoice is read. Without it, montant is negated and the
                // favoir is read, so a stored montant of 100 comes out as -100 with typelib AV.
                // docnumero prefers numerointerne and falls back to the numeric document number as
                // text when it is null or empty.
                return query.Select(x => new detfretenue
                {
                    detfretenueid = x.detfretenueid,
                    fretenueid = x.fretenueid,
                    fretenue = x.fretenue,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    ffactureid = x.ffactureid,
                    ffacture = x.ffacture,
                    favoirid = x.favoirid,
                    favoir = x.favoir,
                    montantbrut=x.montantbrut,
                    tauxrs=x.tauxrs,
                    montant=x.ffactureid != null ? x.montant : -x.montant,
                    priorite=x.priorite,
                    typelib = x.ffactureid != null ? "F" : "AV" ,
                    docnumero=x.ffactureid != null  ? (string.IsNullOrEmpty(x.ffacture.numerointerne) ? x.ffacture.ffacturenumero.ToString():x.ffacture.numerointerne):
                        (string.IsNullOrEmpty(x.favoir.numerointerne) ? x.favoir.favoirnumero.ToString():x.favoir.numerointerne),
                    statusreglementid=x.statusreglementid,
                    statusreglement=x.statusreglement,
                    freglementid=x.freglementid,
                    freglement=x.freglement
               }) ;

            }
            catch (Exception)
            {
                // On failure the caller receives null, not an empty query.
                return null;
            }
        }

        public long detfretenueid { get; set; }
        public long fretenueid { get; set; }
        public virtual fretenue fretenue { get; set; }
        public long fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }
        /// <summary>
        /// Both ffactureid and favoirid are optional, and GetInfo tests only ffactureid.
        /// </summary>
        public long? ffactureid { get; set; }
        public virtual ffacture ffacture { get; set; }
        public long? favoirid { get; set; }
        public virtual favoir favoir { get; set; }
        public decimal montantbrut { get; set; }
        public decimal tauxrs { get; set; }
        public decimal montant { get; set; }
        public int priorite { get; set; }
        public int? statusreglementid { get; set; }
        public virtual statusreglement statusreglement { get; set; }
        public long? freglementid { get; set; }
        public virtual freglement freglement { get; set; }

        [NotMapped]
        public string typelib { get; set; }

        [NotMapped]
        public string docnumero { get; set; }

    }
}
