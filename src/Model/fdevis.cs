/*
 * Describes an fdevis record with static helpers that run against a caller-supplied
 * IQueryable<fdevis>. The constructor fills dates, state and user defaults but leaves siteid
 * unassigned, so it stays 0 until the caller sets it. Getnumber derives the next yearly
 * fdevisnumero at the current site, using the same year-plus-site seed as fcommande. Getfacture
 * finds one row by number, and GetdevisInfo builds a deferred list projection that applies no
 * filter of its own.
 */
using System;
using System.Data;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class fdevis
    {
        /// <summary>
        /// Dates take the local time at construction. etatdevisid, modepieceid and
        /// modalitereglementid start at 1, and userid is read from mydbinit.userid.
        /// </summary>
        public fdevis()
        {
            this.fdevisdate = DateTime.Now;
            this.datecreation = DateTime.Now;
            this.etatdevisid = 1;
            this.modepieceid = 1;
            this.userid = mydbinit.userid;
            this.modalitereglementid = 1;
        }
        /// <summary>
        /// Only rows whose siteid equals mydbinit.mysite.siteid are counted, and the result is
        /// their highest fdevisnumero plus one. With no rows, the seed is the year, site id and
        /// 00001 joined: 2023 at site 7 gives 2023700001.
        /// </summary>
        public static long Getnumber(IQueryable<fdevis> query, int year)
        {
            var numm = query.Where(x => x.fdevisdate.Date.Year == year && x.siteid == mydbinit.mysite.siteid).OrderByDescending(x => x.fdevisnumero).FirstOrDefault();
            if (numm != null)
                return numm.fdevisnumero + 1;
            return Convert.ToInt64(string.Concat(year, mydbinit.mysite.siteid, "00001"));

        }


        /// <summary>
        /// Returns an object holding only fdevisid and fdevisnumero, or null when no row matches.
        /// Unlike fbr.Getbl, there is no site filter, and there is no ordering, so when the number
        /// exists at several sites, which row is returned is not fixed.
        /// </summary>
        public static fdevis Getfacture(IQueryable<fdevis> query, long numm)
        {
            return query.Select(x => new fdevis
            {
                fdevisid = x.fdevisid,
                fdevisnumero = x.fdevisnumero,
            })
                                .Where(x => x.fdevisnumero == numm).FirstOrDefault();
        }

        /// <summary>
        /// Scope is whatever the caller's query already has. raison and droittimbre are not copied,
        /// so list rows show null and 0 for them.
        /// </summary>
        public static IQueryable<fdevis> GetdevisInfo(IQueryable<fdevis> query)
        {

            return query
                .Select(x => new fdevis
                {
                    fdevisid = x.fdevisid,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    siteid = x.siteid,
                    site = x.site,
                    fdevisnumero = x.fdevisnumero,
                    fdevisdate = x.fdevisdate,
                    numerointerne = x.numerointerne,
                    modepieceid = x.modepieceid,
                    modepiece = x.modepiece,
                    etatdevisid = x.etatdevisid,
                    etatdevis = x.etatdevis,
                    transfere = x.transfere,
                    datecreation = x.datecreation,
                    totalbrutht = x.totalbrutht,
                    remise = x.remise,
                    vremise = x.vremise,
                    totalnetht = x.totalnetht,
                    totaldc = x.totaldc,
                    totalfodec = x.totalfodec,
                    totaltva = x.totaltva,
                    totalttc = x.totalttc,
                    totalqte = x.totalqte,
                    description = x.description,
                    userid = x.userid,
                    user = x.user,
                    notelibelle = x.notelibelle,
                    modalitereglementid = x.modalitereglementid,
                    modalitereglement = x.modalitereglement,

                });

        }


        public long fdevisid { get; set; }
        public long fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }

        public int siteid { get; set; }

        public virtual site site { get; set; }

        public long fdevisnumero { get; set; }

        public string numerointerne { get; set; }

        public int modepieceid { get; set; }

        public virtual modepiece modepiece { get; set; }

        public int etatdevisid { get; set; }

        public virtual etatdevis etatdevis { get; set; }

        public bool transfere { get; set; }

        public System.DateTime datecreation { get; set; }

        public System.DateTime fdevisdate { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalbrutht { get; set; }

        [DataType(DataType.Currency)]
        public decimal remise { get; set; }

        [DataType(DataType.Currency)]
        public decimal vremise { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalnetht { get; set; }

        [DataType(DataType.Currency)]
        public decimal totaldc { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalfodec { get; set; }

        [DataType(DataType.Currency)]
        public decimal totaltva { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }

        /// <summary>
        /// Present on fdevis only among these records, and GetdevisInfo leaves it out.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal droittimbre { get; set; }
        public string description { get; set; }

        public int? userid { get; set; }

        public virtual user user { get; set; }



        public string raison { get; set; }

        public string notelibelle { get; set; }

        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }

    }

}
