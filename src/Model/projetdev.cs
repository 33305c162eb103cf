/*
 * Describes a product development project for either a client or a prospect, with packaging,
 * benchmark, trial and conclusion notes and flags for blocked, confirmed, sent and archived. The
 * constructor stamps dates and takes the user and employee from mydbinit, so that state must be
 * ready first. Getnumber and Getnextnumero compute the next project number; when no project is
 * found, both start a year at its two-digit year followed by 0001. GetprojetdevInfo projects rows
 * and fills the unmapped client label, phone, address and type.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Model
{
    public class projetdev
    {
        /// <summary>
        /// typecltprospectid starts at 0, which GetprojetdevInfo labels as Client.
        /// </summary>
        public projetdev()
        {
            datemodification = DateTime.Now;
            datecreation = DateTime.Now;
            projetdevdate=DateTime.Now;
            userid = mydbinit.userid;
            employeeid = mydbinit.CurrentUser.employeeid;
            typecltprospectid = 0;
        }
        public long projetdevid { get; set; }
        public DateTime projetdevdate { get; set; }
        public int typecltprospectid { get; set; }
        public int projetdevnumero { get; set; }
        public int projetdevsequence { get; set; }
        public string projetdevcode { get; set; }
        public string descriptionproduit { get; set; }
        public string exigenceconditionnement { get; set; }
        public int? typeemballageid { get; set; }
        public virtual typeemballage? typeemballage { get; set; }
        public string benchmark { get; set; }
        public string observation { get; set; }
        public string suiviessai { get; set; }
        public string conclusion { get; set; }
        public decimal qteminorder { get; set; }

        public bool bloque { get; set; }
        public bool confirme { get; set; }
        public bool envoye { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime? dateenvoi { get; set; }
        public DateTime datemodification { get; set; }
        public int? employeeid { get; set; }
        public virtual employee? employee { get; set; }
        public long? clientid { get; set; }
        public virtual client client { get; set; }
        public long? prospectid { get; set; }
        public virtual prospect prospect { get; set; }
        public int? modelivraisonid { get; set; }
        public virtual modelivraison modelivraison { get; set; }
        public int userid { get; set; }
        public virtual user user { get; set; }

        public int nbressai { get; set; }
        /// <summary>
        /// Looks across all stored projects for the one dated in the given year with the highest
        /// projetdevnumero, and returns that number plus one. With none found, 2024 gives "24" +
        /// "0001" = 240001. Any exception returns 1, including a year of fewer than four digits
        /// that makes Substring fail.
        /// </summary>
        public static int Getnumber(int year)
        {
            try
            {
                // AsNoTracking keeps this read out of the shared context's change tracker.
                var x = mydbinit.mycontext.projetdevs.AsNoTracking().Where(x => x.projetdevdate.Year == year).OrderByDescending(x => x.projetdevnumero).FirstOrDefault();
                if (x != null) { return x.projetdevnumero + 1; } else
                {return Convert.ToInt32(year.ToString().Substring(2, 2) +"0001"); }

            }
            catch (Exception es) { return 1; }
        }

        public bool archive { get; set; }
        /// <summary>
        /// Not stored; GetprojetdevInfo fills these four from the client, the prospect and
        /// typecltprospectid.
        /// </summary>
        [NotMapped]  public string libelleclient { get; set; }
        [NotMapped]  public string telclient { get; set; }
        [NotMapped]  public string adresseclient { get; set; }
        [NotMapped]  public string libelletype { get; set; }

        /// <summary>
        /// Properties not listed here, such as exigenceconditionnement, keep their constructor
        /// values in each result.
        /// </summary>
        public static IQueryable<projetdev> GetprojetdevInfo(System.Linq.IQueryable<projetdev> query)
        {
            // libelleclient, telclient and adresseclient prefer the client, fall back to the
            // prospect, and become an empty string when neither is linked. Any nonzero
            // typecltprospectid is labelled Prospect.
            return query.Select(x => new projetdev
            {
                projetdevid = x.projetdevid,
                projetdevcode = x.projetdevcode,
                projetdevnumero = x.projetdevnumero,
                projetdevdate = x.projetdevdate,
                descriptionproduit = x.descriptionproduit,
                observation = x.observation,
                bloque = x.bloque,
                datecreation = x.datecreation,
                employeeid = x.employeeid,
                employee = x.employee,
                datemodification = x.datemodification,
                libelleclient =x.client!=null?x.client.nom: x.prospect!=null?x.prospect.libelle:"",
                telclient = x.client != null ? x.client.tel : x.prospect != null ? x.prospect.tel : "",
                adresseclient = x.client != null ? x.client.adressefacturation : x.prospect != null ? x.prospect.adresse : "",
                confirme = x.confirme,
                userid = x.userid,
                user = x.user,
                clientid = x.clientid,
                client = x.client,
                prospectid = x.prospectid,
                prospect = x.prospect,
                dateenvoi = x.dateenvoi,
                modelivraisonid = x.modelivraisonid,
                modelivraison = x.modelivraison,
                typeemballageid=x.typeemballageid,
                typeemballage=x.typeemballage,

                envoye=x.envoye,
                benchmark=x.benchmark,
                qteminorder=x.qteminorder,
                nbressai=x.nbressai,
                libelletype = x.typecltprospectid==0?"Client":"Prospect",
                projetdevsequence = x.projetdevsequence,
                typecltprospectid=x.typecltprospectid,
                suiviessai = x.suiviessai,
                conclusion = x.conclusion,
                archive = x.archive

            });
        }


        /// <summary>
        /// Unlike Getnumber, this applies no year filter; the caller's query sets the scope. It
        /// orders by code length first, so the top number is taken among the longest codes: a code
        /// of length 8 beats one of length 7 even if its number is lower. An empty query yields the
        /// yearly start, so 2025 gives 250001.
        /// </summary>
        public static int Getnextnumero(IQueryable<projetdev> query, int year)
        {
            try
            {
                var detail = query.OrderByDescending(x=>x.projetdevcode.Length).ThenByDescending(x => x.projetdevnumero).FirstOrDefault();
                if (detail != null) { return detail.projetdevnumero + 1; } else { return Convert.ToInt32(year.ToString().Substring(2, 2) + "0001"); }
            }

            catch (Exception)
            {  
                
                // In the catch, a four-digit year still yields its yearly start, and a year of at
                // most two digits yields 0.
                if(year.ToString().Length > 2 )
                {
                    return Convert.ToInt32(year.ToString().Substring(2, 2) + "0001");
                }
                else
                {
                    return 0; 
                }
                 
            }

        }
    }
}
