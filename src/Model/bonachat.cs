/*
 * Holds one bonachat record with its client, site, cashier, employee, user and state links, plus
 * helpers that run against a query the caller supplies. Getnumber gives the next yearly bonachat
 * number, Getfbonachat finds a record by that number, and GetbonachatInfo projects full rows with
 * their navigation properties. The numbering helpers only read, so the caller must save the new
 * record itself. Their results depend on which rows the passed query already contains.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class bonachat
    {
        /// <summary>
        /// Both dates start at the local time of construction, so callers that need another date
        /// must overwrite them.
        /// </summary>
        public bonachat()
        {
            bonachatdate = DateTime.Now;
            datecreation = DateTime.Now;
        }
        public static long Getnumber(IQueryable<bonachat> query, int year)
        {
            // Keeps only the number and date, filters on the calendar year of bonachatdate and
            // takes the highest number. No site filter is applied here, so the query passed in
            // decides which sites count.
            var b = query
               .Select(x => new bonachat { bonachatnumero = x.bonachatnumero, bonachatdate = x.bonachatdate })
               .Where(x => x.bonachatdate.Date.Year == year).OrderByDescending(x => x.bonachatnumero).FirstOrDefault();
            if (b != null)
            {
                // The next number is the previous maximum plus one, so the counter continues
                // within whatever prefix the existing numbers carry.
                return b.bonachatnumero + 1;
            }
            // The first number of a year is the year digits, then the current site id from
            // mydbinit.mysite, then 00001. With site id 3 it reads as the year followed by 300001.
            return Convert.ToInt64(string.Concat(year, mydbinit.mysite.siteid, "00001"));
        }
        public static bonachat Getfbonachat(IQueryable<bonachat> query, long numm)
        {
            var b = query
               .Select(x => new bonachat { bonachatid = x.bonachatid, bonachatnumero = x.bonachatnumero })
               .Where(x => x.bonachatnumero == numm).FirstOrDefault();
            // Only bonachatid and bonachatnumero are filled; the result is null when no row has
            // that number.
            return b;
        }
        public long bonachatid { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public long bonachatnumero { get; set; }
        public string numerointerne { get; set; }
        public int modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }
        public int etatfactureid { get; set; }
        public virtual etatfacture etatfacture { get; set; }
        public bool cloture { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime bonachatdate { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal acompte { get; set; }
        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }
        public string description { get; set; }
        public long? contrebonid { get; set; }
        public decimal montantinit { get; set; }
        public int caissierid { get; set; }
        public virtual employee caissier { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public int? userid { get; set; }
        public virtual user user { get; set; }
        public virtual Boolean iscontrebon { get; set; }
        public long? initialbonachatid { get; set; }
        public virtual bonachat initialbonachat { get; set; }
        public virtual Boolean bloque { get; set; }
        /// <summary>
        /// DefaultValue is metadata only; a new object starts at zero because that is the decimal
        /// default.
        /// </summary>
        [DefaultValue(0)]
        public decimal totalfidelite { get; set; }
        public static IQueryable<bonachat> GetbonachatInfo(IQueryable<bonachat> query)
        {
            // The try covers only building the expression. Failures during enumeration reach the
            // caller, and null is returned only if building throws.
            try
            {
                return query.Select(x => new bonachat()
                {
                    bonachatid = x.bonachatid,
                    clientid = x.clientid,
                    client = x.client,
                    siteid = x.siteid,
                    site = x.site,
                    bonachatnumero = x.bonachatnumero,
                    bonachatdate = x.bonachatdate,
                    numerointerne = x.numerointerne,
                    modepieceid = x.modepieceid,
                    modepiece = x.modepiece,
                    etatfactureid = x.etatfactureid,
                    etatfacture = x.etatfacture,
                    cloture = x.cloture,
                    datecreation = x.datecreation,
                    totalttc = x.totalttc,
                    acompte = x.acompte,
                    netapayer = x.netapayer,
                    totalfidelite = x.totalfidelite,
                    description = x.description,
                    contrebonid = x.contrebonid,
                    montantinit = x.montantinit,
                    initialbonachatid = x.initialbonachatid,
                    initialbonachat = x.initialbonachat,
                    caissierid = x.caissierid,
                    caissier = x.caissier,
                    bloque = x.bloque,
                    userid = x.userid,
                    user = x.user,
                    iscontrebon = x.iscontrebon,

                }
          );
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
