/*
 * Models one detplanningprod row, which places a detcc on a planningprod date. Each row has
 * heuredebut and heurefin values, their reel counterparts, a qte, a priorite and confirme and
 * valide flags. GetdetplanningprodInfo wraps a caller's query in a projection that copies these
 * members, including the unmapped description and lot. It also fixes the order of the result, so
 * lists built from it come back sorted by id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model;


public class detplanningprod {
    /// <summary>
    /// planningproddate and datecreation both start at the local time of construction, so a caller
    /// who sets neither still gets a dated row.
    /// </summary>
    public detplanningprod() {
        planningproddate = DateTime.Now;
        datecreation = DateTime.Now;
        lot = null;
    }
    public static IQueryable<detplanningprod> GetdetplanningprodInfo(IQueryable<detplanningprod> query) {
        try {
            var result = from x in query

                         select new detplanningprod() {
                             detplanningprodid = x.detplanningprodid,
                             planningprodid = x.planningprodid,
                             planningprod = x.planningprod,
                             detccid = x.detccid,
                             detcc = x.detcc,
                             confirme = x.confirme,
                             valide = x.valide,
                             planningproddate = x.planningproddate,
                             heuredebut = x.heuredebut,
                             heurefin = x.heurefin,
                             heuredebutreel = x.heuredebutreel,
                             heurefinreel = x.heurefinreel,
                             datecreation = x.datecreation,
                             qte = x.qte,
                             observation = x.observation,
                             description = x.description,
                             lot = x.lot,
                             priorite = x.priorite
                         };
            // Sorting by id ascending gives a stable order: ids 7, 3 and 5 come back as 3, 5 and
            // 7. Callers must check for the null that the catch returns.
            return result.OrderBy(x => x.detplanningprodid);
        }
        catch (Exception) {

            return null;
        }
    }

    public long detplanningprodid { get; set; }


    public long planningprodid { get; set; }
    public planningprod planningprod { get; set; }


    public long detccid { get; set; }
    public detcc detcc { get; set; }

    public bool confirme { get; set; }

    public bool valide { get; set; }

    public DateTime planningproddate { get; set; }

    public TimeSpan heuredebut { get; set; }

    public TimeSpan heurefin { get; set; }

    /// <summary>
    /// heuredebutreel and heurefinreel are separate TimeSpan columns, and nothing in this class
    /// keeps them in step with heuredebut and heurefin.
    /// </summary>
    public TimeSpan heuredebutreel { get; set; }

    public TimeSpan heurefinreel { get; set; }

    public DateTime datecreation { get; set; }

    public decimal qte { get; set; }

    public string observation { get; set; }
    [NotMapped]
    public string description { get; set; }
    [NotMapped]
    public int? lot { get; set; }

    public int priorite { get; set; }
}
