/*
 * Describes an fbl record and supplies static helpers that run against a caller-supplied
 * IQueryable<fbl>. The constructor stamps defaults from the clock and from the static mydbinit
 * state (current user and site), so that state must be ready before an instance is built.
 * Getnumber and Getnumber2 compute the next yearly fblnumero, split by modereceptionid. Getbl does
 * a lookup by number, and GetblInfo builds a list projection. Nothing here saves or reserves a
 * number, so the caller persists the numbered row.
 */
using System;
using System.Data;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class fbl
    {
        /// <summary>
        /// Both dates take the local time at construction, not at save time. etatblid, modepieceid
        /// and modalitereglementid start at 1 and modestock at 0 unless the caller overwrites them.
        /// If mydbinit.mysite is null, reading its siteid throws a NullReferenceException.
        /// </summary>
        public fbl()
        {
            this.fbldate = DateTime.Now;
            this.datecreation = DateTime.Now;
            this.etatblid = 1;
            this.modepieceid = 1;
            this.userid = mydbinit.userid;
            this.siteid = mydbinit.mysite.siteid;
            this.modestock = 0;
            this.modalitereglementid = 1;
        }
        /// <summary>
        /// Returns the highest fblnumero among rows dated in the given year, plus one. Any site
        /// scope comes only from the query the caller passes. When mydbinit.isstockbybobine is set,
        /// only modereceptionid 0 rows count, which leaves mode 1 to Getnumber2. Otherwise every
        /// mode shares one sequence.
        /// </summary>
        public static long Getnumber(IQueryable<fbl> query, int year, int siteid = 0)
        {
            if (siteid == 0)
                siteid = mydbinit.mysite.siteid;
            var numm = query.Where(x => (mydbinit.isstockbybobine ? x.modereceptionid == 0 : true) && x.fbldate.Date.Year == year).OrderByDescending(x => x.fblnumero).FirstOrDefault();
            if (numm != null)
                return numm.fblnumero + 1;
            // Seed for a year with no rows: the last two digits of the year followed by 0001. For
            // example, 2024 gives "24" + "0001" = 240001. A year below 1000 has fewer than four
            // characters, so Substring throws ArgumentOutOfRangeException.
            return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");

        }
        /// <summary>
        /// Same as Getnumber, but it counts only modereceptionid 1 rows whatever isstockbybobine
        /// is, so mode 1 gets its own yearly sequence from the same yy0001 seed.
        /// </summary>
        public static long Getnumber2(IQueryable<fbl> query, int year, int siteid = 0)
        {
            if (siteid == 0)
                siteid = mydbinit.mysite.siteid;
            var numm = query.Where(x => x.modereceptionid == 1 && x.fbldate.Date.Year == year).OrderByDescending(x => x.fblnumero).FirstOrDefault();
            if (numm != null)
                return numm.fblnumero + 1;
            return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");

        }

        /// <summary>
        /// Returns an object holding only fblid and fblnumero, or null when nothing matches. No
        /// site filter or ordering is applied, so if several rows share the number, which one comes
        /// back is not fixed.
        /// </summary>
        public static fbl Getbl(IQueryable<fbl> query, long numm)
        {
            return query.Select(x => new fbl
            {
                fblid = x.fblid,
                fblnumero = x.fblnumero,
            })
                                .Where(x => x.fblnumero == numm).FirstOrDefault();
        }

        /// <summary>
        /// Keeps rows whose modereceptionid equals the argument (0 by default) and copies fields
        /// and navigations one by one. fcommandeid, fdevisid and their navigations are not copied,
        /// so they stay null in the results.
        /// </summary>
        public static IQueryable<fbl> GetblInfo(IQueryable<fbl> query, int modereceptionid = 0)
            {

                // Site restriction applies only when mydbinit.siteclientobligatoire is set and the
                // current user's docventebysite right is true. Otherwise the ternary yields true
                // and rows from all sites pass.
                return query.Where(x => x.modereceptionid == modereceptionid && ((mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite == true ) ? x.siteid == mydbinit.mysite.siteid : true)

                        )
                    .Select(x => new fbl
                    {
                        fblid = x.fblid,
                        fournisseurid = x.fournisseurid,
                        fournisseur = x.fournisseur,
                        siteid = x.siteid,
                        site = x.site,
                        fblnumero = x.fblnumero,
                        fbldate = x.fbldate,
                        numerointerne = x.numerointerne,
                        modepieceid = x.modepieceid,
                        modepiece = x.modepiece,
                        etatblid = x.etatblid,
                        etatbl = x.etatbl,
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
                        acompte = x.acompte,
                        netapayer = x.netapayer,
                        totalqte = x.totalqte,
                        description = x.description,
                        userid = x.userid,
                        user = x.user,
                        correction = x.correction,
                        raison = x.raison,
                        modestock = x.modestock,
                        notelibelle = x.notelibelle,
                        modalitereglementid = x.modalitereglementid,
                        modalitereglement = x.modalitereglement,
                        fabriquantid = x.fabriquantid,
                        fabriquant = x.fabriquant,
                        modereceptionid = x.modereceptionid,
                        valodelai = x.valodelai,
                        valomoyenne = x.valomoyenne,
                        valoqte = x.valoqte,
                        valoqualite = x.valoqualite

                    });

            }

        public long fblid { get; set; }
        public long fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }

        public int siteid { get; set; }

        public virtual site site { get; set; }

        public long fblnumero { get; set; }

        public string numerointerne { get; set; }

        public int modepieceid { get; set; }

        public virtual modepiece modepiece { get; set; }

        public int etatblid { get; set; }

        public virtual etatbl etatbl { get; set; }

        public bool transfere { get; set; }

        public System.DateTime datecreation { get; set; }

        public System.DateTime fbldate { get; set; }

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
        public decimal acompte { get; set; }

        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }
        public long? fcommandeid { get; set; }

        public virtual fcommande fcommande { get; set; }

        public long? fdevisid { get; set; }


        public virtual fdevis fdevis { get; set; }

        public string description { get; set; }

        public int? userid { get; set; }

        public virtual user user { get; set; }

        [DataType(DataType.Currency)]
        public decimal correction { get; set; }


        public string raison { get; set; }

        public int modestock { get; set; }

        public string notelibelle { get; set; }

        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }

        public int? fabriquantid { get; set; }
        public virtual fabriquant fabriquant { get; set; }
        /// <summary>
        /// Chooses the numbering sequence (Getnumber for 0 under isstockbybobine, Getnumber2 for 1)
        /// and the subset GetblInfo lists.
        /// </summary>
        public int modereceptionid { get; set; }
        public decimal valodelai { get; set; }
        public decimal valoqte { get; set; }
        public decimal valoqualite { get; set; }
        public decimal valomoyenne { get; set; }  

    }
}
