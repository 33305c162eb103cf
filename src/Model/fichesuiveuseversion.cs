/*
 * Defines a stored record linked to a client, a product and a nomenclatureessai, plus static
 * helpers that take an IQueryable of these records. Getordre and Getnumber each find the highest
 * existing value in the query and add one. GetfichesuiveuseversionInfo builds a projection that
 * copies only selected columns into new instances.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class fichesuiveuseversion
{
    /// <summary>
    /// Both timestamps start at the local current time, so a new instance never keeps
    /// DateTime.MinValue unless a caller overwrites them.
    /// </summary>
    public fichesuiveuseversion()
    {
        date = DateTime.Now;
        datecreation = DateTime.Now;
    }

    /// <summary>
    /// Only ordre is selected and sorted descending. An empty query yields null and returns 1; a
    /// highest ordre of 7 returns 8.
    /// </summary>
    public static int Getordre(IQueryable<fichesuiveuseversion> query)
    {
        var max = query.Select(x => new fichesuiveuseversion
        {
            ordre = x.ordre
        }).OrderByDescending(x => x.ordre).FirstOrDefault();

        if (max != null)
        {
            return max.ordre + 1;
        }

        return 1;
    }
    /// <summary>
    /// The year matters only when the query is empty; otherwise the largest numero plus one is
    /// returned, so 241000005 gives 241000006.
    /// </summary>
    public static int Getnumber(IQueryable<fichesuiveuseversion> query, int year)
    {
        try
        {
            var max = query.Select(x => new fichesuiveuseversion
            {
                numero = x.numero,
                date = x.date,
            }).OrderByDescending(x => x.numero).FirstOrDefault();

            if (max != null)
            {
                return max.numero + 1;
            }

            // With no existing row, the first number is the year's last two digits followed by
            // "100" and "0001", parsed as one integer (2024 gives 241000001, which fits an int).
            // Any exception during the query or the parse yields 1.
            return Convert.ToInt32(year.ToString().Substring(2, 2) + "100" + "0001");
        }
        catch (Exception)
        {

            return 1;
        }
        
    }

    /// <summary>
    /// Columns left out of the projection, such as nomenclatureid, modeoperatoire, ph, phreel and
    /// production, come back at their defaults.
    /// </summary>
    public static IQueryable<fichesuiveuseversion> GetfichesuiveuseversionInfo(IQueryable<fichesuiveuseversion> query)
    {
        var result = query.Select(x => new fichesuiveuseversion
        {
            fichesuiveuseversionid = x.fichesuiveuseversionid,
            datecreation = x.datecreation,
            date = x.date,
            produitid = x.produitid,
            produit = x.produit,
            clientid = x.clientid,
            client = x.client,
            
            qte = x.qte,
            cout = x.cout,
            confirme = x.confirme,
            numero = x.numero,
            description = x.description,
            libelle = x.libelle,

            ordre = x.ordre,
            nomenclatureessaiid = x.nomenclatureessaiid,
            nomenclatureessai = x.nomenclatureessai,


        });

        return result;
    }

    public long fichesuiveuseversionid { get; set; }

    public Nullable<long> clientid { get; set; }
    public virtual client client { get; set; }

    public Nullable<long> produitid { get; set; }
    public virtual produit produit { get; set; }

    public string libelle { get; set; }

    public Nullable<int> nomenclatureid { get; set; }

    public virtual nomenclature nomenclature { get; set; }

    public int nomenclatureessaiid { get; set; }

    public nomenclatureessai nomenclatureessai { get; set; }

    public int numero { get; set; }
    public int ordre { get; set; }
    public bool confirme { get; set; }

    public DateTime datecreation { get; set; }
    public DateTime date { get; set; }

    /// <summary>
    /// DataType.Currency is a display hint only; the value stays a plain decimal.
    /// </summary>
    [DataType(DataType.Currency)]
    public decimal qte { get; set; }

    [DataType(DataType.Currency)]
    public decimal cout { get; set; }

    public string? description { get; set; }

    public string? modeoperatoire { get; set; }

    public string? ph { get; set; }

    public string? phreel { get; set; }

    public bool production { get; set; }

    /// <summary>
    /// NotMapped keeps this value out of the database, so it exists only in memory.
    /// </summary>
    [NotMapped]
    public string? uniteproduction { get; set; }
    }
}
