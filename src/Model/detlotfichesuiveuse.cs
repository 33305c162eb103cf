/*
 * Describes a detlotfichesuiveuse row that ties a fichesuiveuse, one of its fichesuiveusedet
 * lines, a produit and an optional site to a lot, a lotclient, a qte and a confirme flag.
 * GetdetlotInfo wraps any query over these rows in a projection. The projection copies the stored
 * columns and fills the unmapped fournisseur from the nom of the product's fournisseur.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model;


public class detlotfichesuiveuse {
    public detlotfichesuiveuse()
    {

    }
    /// <summary>
    /// The method only builds the projection, and the database is read when the caller enumerates
    /// the result. detfblid, detfbl and dlc are not copied, so they stay null in the returned
    /// objects. Callers must handle a null return from the catch.
    /// </summary>
    public static IQueryable<detlotfichesuiveuse> GetdetlotInfo(IQueryable<detlotfichesuiveuse> query)
    {
        try
        {
            var result = from x in query

                select new detlotfichesuiveuse()
                {
                    detlotfichesuiveuseid = x.detlotfichesuiveuseid,
                    fichesuiveuseid = x.fichesuiveuseid,
                    fichesuiveuse = x.fichesuiveuse,
                    fichesuiveusedetid = x.fichesuiveusedetid,
                    fichesuiveusedet = x.fichesuiveusedet,
                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    lotclient = x.lotclient,
                    confirme = x.confirme,
                    lot = x.lot,
                    siteid = x.siteid,
                    site = x.site,
                    fournisseur = x.produit.fournisseur.nom
                };
            return result;
        }
        catch (Exception)
        {

            return null;
        }
    }
    public long detlotfichesuiveuseid { get; set; }
    public long fichesuiveuseid { get; set; }
    public fichesuiveuse fichesuiveuse { get; set; }
    public long fichesuiveusedetid { get; set; }
    public fichesuiveusedet fichesuiveusedet { get; set; }
    public long produitid { get; set; }
    public produit produit { get; set; }
    [DataType(DataType.Currency)]
    public decimal qte { get; set; }

    public long? detfblid { get; set; }
    public detfbl detfbl { get; set; }
    public string lotclient { get; set; }
    public bool confirme { get; set; }
    public string lot { get; set; }

    public int? siteid { get; set; }
    public site site { get; set; }

    [NotMapped]
    public DateTime? dlc { get; set; }
    [NotMapped]
    public string fournisseur { get; set; }
}
