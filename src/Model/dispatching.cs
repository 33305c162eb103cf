/*
 * Models a dispatching header that runs from the siteid site to the siterecepteurid site, with a
 * yearly number, a state, dates and totals, plus static helpers. Getnumber finds the next number
 * within a year. GetPending reuses or creates the state-0 record of a type between two sites.
 * Getdispatching and Getbl2 look up one record by number or by id, and GetdispatchingInfo projects
 * a query with a state label. Every construction, including the ones inside these projections,
 * reads mydbinit.mysite, so it must be set first.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;


namespace Galvalia.Model;


public class dispatching {
    /// <summary>
    /// A new object starts in state 0, with all dates at the local time of construction and siteid
    /// copied from mydbinit.mysite. If mysite is null, the constructor throws a
    /// NullReferenceException.
    /// </summary>
    public dispatching()
    {

        dispatchingdate = DateTime.Now;
        datecreation = DateTime.Now;
        siteid = mydbinit.mysite.siteid;
        etatdispatchingid = 0;
        datedebut = DateTime.Now;
        datefin = DateTime.Now;

    }
    /// <summary>
    /// Takes the highest dispatchingnumero among rows dated in the given year and adds one. If
    /// there is none, it builds the first number from the year's last two digits: 2024 gives "24" +
    /// "0001", which is 240001. If the top number for 2024 is 240037, the method returns 240038.
    /// year needs at least four digits, or Substring throws.
    /// </summary>
    public static long Getnumber(IQueryable<dispatching> query, int year)
    {
        var count = query.Select(x => new dispatching()
        {
            dispatchingnumero = x.dispatchingnumero,
            dispatchingdate = x.dispatchingdate,
        }).Where(x => x.dispatchingdate.Date.Year == year).OrderByDescending(x => x.dispatchingnumero).FirstOrDefault();
        return count != null ? count.dispatchingnumero + 1 : Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
    }

    /// <summary>
    /// The pending order (state 0) of this type from siteid to siterecepteurid; when none is pending a
    /// new one is added and saved at once, so its id can be used for the lines.
    /// </summary>
    public static dispatching GetPending(departmentContext db, int typeid, int siteid, int siterecepteurid)
    {
        // If several state-0 rows match, FirstOrDefault returns whichever row the database yields
        // first.
        dispatching pending = db.dispatchings.Where(x => x.etatdispatchingid == 0 && x.typeid == typeid && x.siteid == siteid && x.siterecepteurid == siterecepteurid).FirstOrDefault();
        if (pending == null)
        {
            // The initializer replaces the siteid that the constructor set, while
            // etatdispatchingid 0 and the dates come from the constructor. As a result, the new
            // row matches this same filter on the next call.
            pending = db.dispatchings.Add(new dispatching { siteid = siteid, siterecepteurid = siterecepteurid, typeid = typeid }).Entity;
            db.SaveChanges();
        }
        return pending;
    }

    /// <summary>
    /// Copies only dispatchingid and dispatchingnumero; the other members keep the constructor's
    /// values. Returns null when no row has that number.
    /// </summary>
    public static dispatching Getdispatching(IQueryable<dispatching> query, long numm)
    {
        var result = from x in query
                     select new dispatching()
                     {
                         dispatchingid = x.dispatchingid,
                         dispatchingnumero = x.dispatchingnumero
                     };

        return result.Where(x=>x.dispatchingnumero==numm).FirstOrDefault();
    }

    /// <summary>
    /// Works like Getdispatching, but matches on dispatchingid and also copies dispatchingdate.
    /// </summary>
    public static dispatching Getbl2(IQueryable<dispatching> query, long myblid)
    {
        var result = from x in query
                     select new dispatching()
                     {
                         dispatchingid = x.dispatchingid,
                         dispatchingnumero = x.dispatchingnumero,
                         dispatchingdate = x.dispatchingdate

                     };
        return result.Where(x => x.dispatchingid == myblid).FirstOrDefault();
    }
    /// <summary>
    /// etatdispatchinglibelle reads "En cours" for state 0 and "Validé" for any other value, so
    /// states 1 and 2 both show "Validé".
    /// </summary>
    public static IQueryable<dispatching> GetdispatchingInfo(IQueryable<dispatching> query)
    {
        var result = from x in query
                     select new dispatching()
                     {
                         dispatchingid = x.dispatchingid,
                         siteid = x.siteid,
                         siterecepteurid = x.siterecepteurid,
                         site = x.site,
                         siterecepteur = x.siterecepteur,
                         dispatchingnumero = x.dispatchingnumero,
                         dispatchingdate = x.dispatchingdate,
                         numerointerne = x.numerointerne,
                         confirmer = x.confirmer,
                         datecreation = x.datecreation,
                         totalqte = x.totalqte,
                         description = x.description,
                         trajet = x.trajet,
                         datedebut = x.datedebut,
                         datefin = x.datefin,
                         etatdispatchingid = x.etatdispatchingid,
                         etatdispatchinglibelle = x.etatdispatchingid == 0 ? "En cours" : "Validé",
                         typeid=x.typeid
                     };
        return result;
    }

    public long dispatchingid { get; set; }

    public int siteid { get; set; }
    public virtual site site { get; set; }

    /// <summary>
    /// GetPending treats 0 as the open state, and GetdispatchingInfo labels every non-zero value
    /// the same way.
    /// </summary>
    public int etatdispatchingid { get; set; }

    public int siterecepteurid { get; set; }
    public virtual site siterecepteur { get; set; }

    public long dispatchingnumero { get; set; }

    public string numerointerne { get; set; }

    public bool confirmer { get; set; }

    public DateTime datecreation { get; set; }
    public DateTime dispatchingdate { get; set; }

    [DataType(DataType.Currency)]
    public decimal totalqte { get; set; }
    public string trajet { get; set; }
    public string description { get; set;}
    public DateTime datedebut { get; set; }

    public DateTime datefin { get; set; }
    [NotMapped]
    public string etatdispatchinglibelle { get; set; }
    public int typeid { get; set; }
}
