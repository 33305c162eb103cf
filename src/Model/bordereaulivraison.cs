/*
 * Holds a numbered, dated record with route, timing, fuel and cost values, a user and a site, plus
 * static helpers that number, look up and project these records. Numbering and the lookup by
 * number are limited to the current site in mydbinit; the lookup by id is not. The constructor
 * takes the user from mydbinit, so that state must be set first. getnote reads a related note text
 * from the shared context, and GetblInfo returns a query that copies most mapped fields.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;


namespace Galvalia.Model
{
    public class bordereaulivraison
    {
        /// <summary>
        /// Both dates start at the current local time. siteid is not set here and stays 0 until the
        /// caller assigns it.
        /// </summary>
        public bordereaulivraison()
        {
            
            date = System.DateTime.Now;
            datecreation = System.DateTime.Now;
            userid = mydbinit.userid;
        }
        [System.ComponentModel.DataAnnotations.Key]
        public System.Int64 bordereaulivraisonid { get; set; }
        
        public System.Int32 siteid { get; set; }

        public virtual site site { get; set; }

        public System.Int64 bordereaulivraisonnumero { get; set; }
        public System.DateTime datecreation { get; set; }
        public System.DateTime date { get; set; }

        public System.DateTime datedebut { get; set; }
        public System.DateTime datefin { get; set; }

        public System.String camion { get; set; }
        public System.Decimal distance { get; set; }
        public System.String duree { get; set; }
        public System.TimeSpan heure { get; set; }
        public System.String villedepart { get; set; }
        public System.String villearrive { get; set; }
        public System.Decimal carbl { get; set; }
        public System.Decimal carbdt { get; set; }
        public System.Decimal frais { get; set; }
        public System.Decimal consmoy { get; set; }
        public System.Decimal compteur { get; set; }

        public System.Int32 userid { get; set; }

        public virtual user user { get; set; }    

        /// <summary>
        /// Has no column and is not filled by GetblInfo, so it stays null unless the caller sets
        /// it.
        /// </summary>
        [NotMapped]
        public ObservableCollection<detbordereaulivraison> detbordereaulivraisons { get; set; }

        public System.String chauffeur { get; set; }
        
        public string description { get; set; }
        [DataType(DataType.Currency)]
        public decimal nbrcolis { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal poids { get; set; }
        public string chauffeurcin { get; set; }
        /// <summary>
        /// Numbers are counted per year at the current site. Example: a highest of 240015 dated
        /// 2024 at this site gives 240016; no such row gives "24" + "0001" = 240001.
        /// </summary>
        public static long Getnumber(IQueryable<bordereaulivraison> query, int year)
        {
            var bc = query.Where(x => x.date.Date.Year == year && x.siteid == mydbinit.mysite.siteid).OrderByDescending(x => x.bordereaulivraisonnumero).FirstOrDefault();
            if (bc != null)
            {
                return bc.bordereaulivraisonnumero + 1;
            }
            else
            {
                return System.Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
            }
        }
        /// <summary>
        /// Finds a slip by number at the current site and returns only its id and number, or
        /// null when none matches.
        /// </summary>
        public static bordereaulivraison Getbl(IQueryable<bordereaulivraison> query,long numm)

        {
            // The site filter comes before the projection and the number filter after it. All of
            // it becomes one query, and the result carries only the id and the number.
            var bl = query.Where(x => x.siteid == mydbinit.mysite.siteid).Select(x=> new bordereaulivraison { bordereaulivraisonid=x.bordereaulivraisonid, bordereaulivraisonnumero=x.bordereaulivraisonnumero}).Where(x => x.bordereaulivraisonnumero == numm).FirstOrDefault();

            return bl;
        }
        /// <summary>
        /// Matches by id with no site filter. It returns only the id, number and date, or null when
        /// no row has that id.
        /// </summary>
        public static bordereaulivraison Getbl2(IQueryable<bordereaulivraison> query, long myblid)

        {
            var bl = query.Select(x => new bordereaulivraison { bordereaulivraisonid = x.bordereaulivraisonid, bordereaulivraisonnumero = x.bordereaulivraisonnumero,date=x.date }).Where(x=>x.bordereaulivraisonid== myblid).FirstOrDefault();

            return bl;
        }
        /// <summary>
        /// Looks for the first note with typeid 2 whose documentid is this id, reading without
        /// tracking. When no note exists, mynote is null and reading libelle throws, so the catch
        /// returns an empty string, as it does for any other failure.
        /// </summary>
        private static string getnote(long myblid) {

            try
            {
                var mynote = mydbinit.mycontext.notes.AsNoTracking().Where(x => x.typeid == 2 && x.documentid == myblid).FirstOrDefault();
                return mynote.libelle;
            } catch(Exception ex)
            {
                return "";
            }

        }
        /// <summary>
        /// heure, compteur, poids, chauffeurcin and detbordereaulivraisons keep their default
        /// values in each result, so code that needs them must load the entity itself.
        /// </summary>
        public static IQueryable<bordereaulivraison> GetblInfo(IQueryable<bordereaulivraison> query)
        {
            return query.Select(x => new bordereaulivraison
            {
                bordereaulivraisonid = x.bordereaulivraisonid,
                siteid = x.siteid,
                site = x.site,
                bordereaulivraisonnumero = x.bordereaulivraisonnumero,
                
                    date = x.date,
                    datecreation = x.datecreation,
                    totalttc = x.totalttc,
                description=x.description,
                userid=x.userid,
                user=x.user,
                camion=x.camion,
                carbdt=x.carbdt,
                carbl=x.carbl,
                chauffeur=x.chauffeur,
                
                consmoy=x.consmoy,
                datedebut=x.datedebut,
                datefin=x.datefin,
                duree=x.duree,
                frais=x.frais,
                nbrcolis=x.nbrcolis,
                
               distance=x.distance,
               villearrive=x.villearrive,
                villedepart=x.villedepart
                
            });
        }
    }
   
}
