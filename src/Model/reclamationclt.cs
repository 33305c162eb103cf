/*
 * Tracks a client reclamation that may point at a cdevis, ccommande, detcc, cbl, cfacture or
 * product, along with its state, site, user and employee. New instances start in state 1 with the
 * current date, user, site and employee from mydbinit. GetInfo projects rows, fills the unmapped
 * chauffeur, vehicule and zone labels from the order and client, and then narrows the result by
 * optional ids.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class reclamationclt
    {
        /// <summary>
        /// mydbinit.CurrentUser and mydbinit.mysite must both be set. Every new record starts with
        /// etatreclamationcltid 1.
        /// </summary>
        public reclamationclt()
        {
            date = DateTime.Now;
            userid = mydbinit.CurrentUser.userid;
            siteid = mydbinit.mysite.siteid;
            etatreclamationcltid = 1;
            employeeid = mydbinit.CurrentUser.employeeid;
        }
        public long reclamationcltid { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        /// <summary>
        /// Every link except the client is nullable, so a reclamation needs a client but any of the
        /// documents may be absent.
        /// </summary>
        public long? ccommandeid { get; set; }
        public virtual ccommande ccommande { get; set; }
        public long? detccid { get; set; }
        public virtual detcc detcc { get; set; }
        public long? produitid { get; set; }
        public virtual produit produit { get; set; }
        public long? cblid { get; set; }
        public virtual cbl cbl { get; set; }
        public long? cfactureid { get; set; }
        public virtual cfacture cfacture { get; set; }
        public long? cdevisid { get; set; }
        public virtual cdevis cdevis { get; set; }
        public int userid { get; set; }
        public virtual user user { get; set; }
        public int siteid {  get; set; }
        public virtual site site { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public int etatreclamationcltid { get; set; }
        public virtual etatreclamationclt etatreclamationclt { get; set; }
        public string titre { get; set; }
        public DateTime date { get; set; }
        public DateTime? datelivraison { get; set; }
        public string description { get; set; }
        public string? observation { get; set; }

        /// <summary>
        /// Not stored; GetInfo fills these three, using an empty string when the order or the
        /// client is missing.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string chauffeurlib { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string vehiculelib { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string zonelib { get; set; }

        /// <summary>
        /// Each id filter is off at its default of 0 and on when positive. clientid 5 with the
        /// others at 0 keeps only rows whose clientid is 5, while ccommandeid 7 and cblid 3
        /// together keep only rows that match both. The filters run after the projection, on the
        /// copied ids.
        /// </summary>
        public static IQueryable<reclamationclt> GetInfo(IQueryable<reclamationclt> query, long clientid = 0, long ccommandeid = 0, long cblid = 0)
        {
            try
            {
                // Select and Where only compose the query, which runs when the caller enumerates
                // it. The catch covers building the query and returns null in that case.
                return query.
            Select(x => new reclamationclt
            {
                reclamationcltid = x.reclamationcltid,
                userid=x.userid,
                user = x.user,
                siteid = x.siteid,
                site = x.site,
                etatreclamationcltid = x.etatreclamationcltid,
                etatreclamationclt = x.etatreclamationclt,
                clientid = x.clientid,
                client = x.client,
                date = x.date,
                datelivraison = x.datelivraison,
                cdevisid = x.cdevisid,
                cdevis = x.cdevis,
                ccommandeid = x.ccommandeid,
                ccommande = x.ccommande,
                cblid = x.cblid,
                cbl = x.cbl ,
                cfactureid = x.cfactureid,
                cfacture = x.cfacture,
                titre = x.titre,
                observation = x.observation,
                description = x.description,
                employeeid = x.employeeid,
                employee = x.employee,
                produitid = x.produitid,
                produit = x.produit,
                detccid = x.detccid,
                detcc=x.detcc,

                chauffeurlib = x.ccommande != null ? x.ccommande.chauffeur.name : "",
                vehiculelib = x.ccommande != null ? x.ccommande.vehicule.matricule : "",
                zonelib = x.client != null ? x.client.clientcategorie2.libelle : "",

            }).Where(x=>1==1
            && ((clientid>0)?x.clientid==clientid:true)
            && ((ccommandeid>0)?x.ccommandeid == ccommandeid:true)
            && ((cblid>0)? x.cblid == cblid:true)
);
            }
            catch (Exception) { return null; }
        }
    }
}
