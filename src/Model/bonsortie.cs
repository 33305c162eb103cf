/*
 * Holds one bonsortie with its client, ccommande, site, driver, vehicle, period and totals, plus
 * helpers to number, find and project records. Getnumber and Getbonsortie read only what the
 * passed query holds. GetbonsortieInfo copies the scalar fields and the navigations, and also the
 * unmapped detbonsorties collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
namespace Galvalia.Model
{
    public class bonsortie
    {
        /// <summary>
        /// All four dates start at the construction time, so datedebut and datefin give an empty
        /// period until set. siteid comes from mydbinit.mysite.
        /// </summary>
        public bonsortie()
        {
            bonsortiedate = DateTime.Now;
            datecreation = DateTime.Now;
            datedebut = DateTime.Now;
            datefin = DateTime.Now;
            siteid=mydbinit.mysite.siteid;
        }
        public static long Getnumber(IQueryable<bonsortie> query, int year)
        {
            // Filters on the year of bonsortiedate and takes the highest number in the query; no
            // site filter is applied.
            var b = query
               .Select(x => new bonsortie {bonsortienumero = x.bonsortienumero, bonsortiedate = x.bonsortiedate })
               .Where(x => x.bonsortiedate.Year == year).OrderByDescending(x => x.bonsortienumero).FirstOrDefault();
            if (b != null)
            {
                return b.bonsortienumero + 1;
            }
            // The first number of a year is the last two year digits plus 0001, so a year ending
            // in 24 gives 240001, then 240002 and so on. Substring(2,2) needs at least four
            // characters, so shorter years throw ArgumentOutOfRangeException.
            return Convert.ToInt64(year.ToString().Substring(2,2) + "0001");
        }
        public static bonsortie Getbonsortie(IQueryable<bonsortie> query, long numm)
        {
            var b = query
               .Select(x => new bonsortie { bonsortieid = x.bonsortieid, bonsortienumero = x.bonsortienumero })
               .Where(x => x.bonsortienumero == numm).FirstOrDefault();
            // Only bonsortieid and bonsortienumero are set; the result is null when no row has
            // that number.
            return b;
        }
        public long bonsortieid { get; set; }
        public long? clientid { get; set; }
        public virtual client client { get; set; }
        public long? ccommandeid { get; set; }
        public virtual ccommande ccommande { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public long bonsortienumero { get; set; }
        public string numerointerne { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime bonsortiedate { get; set; }
        public string description { get; set; }
        public DateTime datedebut { get; set; }
        public DateTime datefin { get; set; }
        /// <summary>
        /// chauffeurlibelle and vehiculelibelle are separate text fields next to chauffeurid and
        /// vehiculeid. GetbonsortieInfo copies the ids, the text and the related objects.
        /// </summary>
        public string chauffeurlibelle { get; set; }
        public string vehiculelibelle { get; set; }
        public string trajet { get; set; }
        public int? vehiculeid { get; set; }
        public virtual vehicule vehicule { get; set; }
        public int? chauffeurid { get; set; }
        public virtual employee chauffeur { get; set; }
        public decimal totalht { get; set; }
        public decimal totalttc { get; set; }
        [NotMapped]
        public ObservableCollection<detbonsortie> detbonsorties { get; set; }
        public static IQueryable<bonsortie> GetbonsortieInfo(IQueryable<bonsortie> query)
        {
            return query.Select(x => new bonsortie()
            {
                bonsortieid = x.bonsortieid,
                clientid = x.clientid,
                client = x.client,
                siteid = x.siteid,
                site = x.site,
                bonsortienumero = x.bonsortienumero,
                bonsortiedate = x.bonsortiedate,
                numerointerne = x.numerointerne,
                datecreation = x.datecreation,
                description = x.description,
                detbonsorties = x.detbonsorties,
                datedebut = x.datedebut,
                datefin = x.datefin,
                chauffeurid = x.chauffeurid,
                chauffeurlibelle = x.chauffeurlibelle,
                vehiculeid = x.vehiculeid,
                vehiculelibelle = x.vehiculelibelle,
                chauffeur = x.chauffeur,
                vehicule = x.vehicule,
                ccommandeid = x.ccommandeid,
                ccommande = x.ccommande,
                totalht=x.totalht,
                totalttc=x.totalttc,
            }
               );
        }
    }
}
