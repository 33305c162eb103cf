/*
 * Models a detreassorttc line, which has the same shape as detreassort but also names a produit2
 * and carries an int ordree. GetInfo projects a caller's query into new objects. It reads
 * taillelibelle and couleurlibelle through produit2's taille and couleur, and copies stockexpmin,
 * which is not stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model;


public class detreassorttc {

    /// <summary>
    /// Both labels come from produit2, not from produit, so they describe the produit2 line even
    /// though produit is copied as well. No order is applied, and callers must handle a null
    /// return.
    /// </summary>
    public static IQueryable<detreassorttc> GetInfo(IQueryable<detreassorttc> query)
    {
        try
        {
            var result = from x in query

                         select new detreassorttc()
                         {
                             detreassorttcid = x.detreassorttcid,
                             reassortid=x.reassortid,
                             reassort=x.reassort,
                             produitid = x.produitid,
                             produit = x.produit,
                             produit2=x.produit2,
                             produit2id=x.produit2id,
                             taillelibelle = x.produit2.taille.taillelibelle,
                             couleurlibelle = x.produit2.couleur.couleurlibelle,
                             qtetrans = x.qtetrans,
                             siteexp=x.siteexp,
                             qteentree=x.qteentree,
                             qtesortie=x.qtesortie,
                             qtestockdest=x.qtestockdest,
                             qtestockexp=x.qtestockexp,
                             sitedest=x.sitedest,
                             sitedestid=x.sitedestid,
                             siteexpid=x.siteexpid,
                             ordree=x.ordree,
                             stockexpmin=x.stockexpmin
           
                         };
            return result  ;
        }
        catch (Exception)
        {

            return null;
        }
    }
    public long detreassorttcid { get; set; }
    public long reassortid { get; set; }
    public virtual reassort reassort { get; set; }

    public int siteexpid { get; set; }
    public virtual site siteexp { get; set; }
    public int sitedestid { get; set; }
    public virtual site sitedest { get; set; }


    public long produitid { get; set; }
    public virtual produit produit { get; set; }

    /// <summary>
    /// produit2id is a non-nullable long, so every line must name a produit2 next to its produitid.
    /// </summary>
    public long produit2id { get; set; }

    public virtual produit2 produit2 { get; set; }

    public decimal qtestockexp { get; set; }

    public decimal qtestockdest { get; set; }

    public decimal qtetrans { get; set; }
    public decimal qteentree { get; set; }
    public decimal qtesortie { get; set; }

    /// <summary>
    /// GetInfo stores and copies ordree, but nothing in this class sorts by it.
    /// </summary>
    public int ordree { get; set; }

    /// <summary>
    /// Not stored; GetInfo copies it in the same way as the mapped columns.
    /// </summary>
    [NotMapped]
    public decimal stockexpmin { get; set; }

    /// <summary>
    /// Not stored; set by GetInfo from the variant, for the size/colour pivot of reassordetttcView.
    /// </summary>
    [NotMapped]
    public string taillelibelle { get; set; }
    /// <summary>
    /// Filled in the same way as taillelibelle, from produit2.couleur.couleurlibelle.
    /// </summary>
    [NotMapped]
    public string couleurlibelle { get; set; }

}
