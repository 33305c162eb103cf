/*
 * Models one detreassort line of a reassort: a produit moving between the site in siteexpid and
 * the site in sitedestid. Each line carries qtestockexp and qtestockdest figures plus qtetrans,
 * qteentree and qtesortie. GetInfo maps a caller's query onto new detreassort objects that carry
 * these values and their navigations.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model;


public class detreassort {

    /// <summary>
    /// The result has no order and runs only when it is enumerated. Callers must handle a null
    /// return from the catch.
    /// </summary>
    public static IQueryable<detreassort> GetInfo(IQueryable<detreassort> query)
    {
        try
        {
            var result = from x in query

                         select new detreassort()
                         {
                             reassortid=x.reassortid,
                             produitid = x.produitid,
                             produit = x.produit,
                             detreassortid = x.detreassortid,
                             qtetrans = x.qtetrans,
                             reassort=x.reassort,
                             siteexp=x.siteexp,
                             qteentree=x.qteentree,
                             qtesortie=x.qtesortie,
                             qtestockdest=x.qtestockdest,
                             qtestockexp=x.qtestockexp,
                             sitedest=x.sitedest,
                             sitedestid=x.sitedestid,
                             siteexpid=x.siteexpid
                             
                         };
            return result  ;
        }
        catch (Exception)
        {

            return null;
        }
    }


    [Key]
    public long detreassortid { get; set; }
    public long reassortid { get; set; }
    public virtual reassort reassort { get; set; }

    /// <summary>
    /// These are two distinct references to site: siteexp is keyed by siteexpid and sitedest by
    /// sitedestid, so each one needs its own foreign key.
    /// </summary>
    public int siteexpid { get; set; }
    public virtual site siteexp { get; set; }

    public int sitedestid { get; set; }
    public virtual site sitedest { get; set; }


    public long produitid { get; set; }
    public virtual produit produit { get; set; }

    public decimal qtestockexp { get; set; }

    public decimal qtestockdest { get; set; }

    public decimal qtetrans { get; set; }
    public decimal qteentree { get; set; }
    public decimal qtesortie { get; set; }
}
