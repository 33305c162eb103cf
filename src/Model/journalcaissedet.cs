/*
 * Each journalcaissedet is one detail line under a journalcaisse, filed under a sectioncloture,
 * carrying a quantity, a value, purchase amounts and margin figures. The two static helpers take
 * an existing query and return a new query that projects each row into a fresh journalcaissedet;
 * nothing runs until the caller enumerates the result. The second helper also takes a
 * sectioncloture query and fills the two NotMapped text fields from it, which the first helper
 * leaves null.
 */
using DevExpress.Mvvm.DataAnnotations;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class journalcaissedet
    {
        public journalcaissedet() { }

        [Key]
        public long journalcaissedetid { get; set; }
        /// <summary>
        /// Holds the parent key; the journalcaisse navigation below is only populated when the
        /// query that loads the row brings it along.
        /// </summary>
        public long journalcaisseid { get; set; }
        public journalcaisse? journalcaisse { get; set; }
        public int priorite { get; set; }
        public string? libelle { get; set; }
        public Decimal valeur { get; set; }
        public int sectionclotureid { get; set; }
        public sectioncloture? sectioncloture { get; set; }
        /// <summary>
        /// Not a database column, so it can't be filtered or sorted in a database query; only
        /// GetjournalcaissedetInfo2 fills it, with the libelle of the matching sectioncloture.
        /// </summary>
        [NotMapped]
        public string? sectioncloturelibelle { get; set; }
        /// <summary>
        /// Also not stored; GetjournalcaissedetInfo2 builds it as the section id, a hyphen, then
        /// the section libelle, so id 4 with libelle "Bar" gives "4-Bar".
        /// </summary>
        [NotMapped]
        public string? mysectioncloture { get; set; }
        public bool isnotprint { get; set; }
        public decimal qte { get; set; }
        public decimal achatht { get; set; }
        public decimal achatttc { get; set; }
        public decimal margeht { get; set; }
        public decimal margettc { get; set; }
        public decimal pmarge { get; set; }
        public decimal pmargettc { get; set; }
        public bool isnotsendemail { get; set; }

        public static IQueryable<journalcaissedet> GetjournalcaissedetInfo(IQueryable<journalcaissedet> query)
        {
            // Copies every mapped column and both navigations into a new instance; the two
            // NotMapped fields stay null.
            return query
                .Select(x => new journalcaissedet
                {
                    journalcaissedetid = x.journalcaissedetid,
                    journalcaisseid = x.journalcaisseid,
                    journalcaisse = x.journalcaisse,
                    priorite = x.priorite,
                    libelle = x.libelle,
                    valeur = x.valeur,
                    achatht = x.achatht,
                    achatttc = x.achatttc,
                    margeht = x.margeht,
                    margettc = x.margettc,
                    qte = x.qte,
                    pmarge = x.pmarge,
                    pmargettc = x.pmargettc,
                    sectionclotureid = x.sectionclotureid,
                    sectioncloture = x.sectioncloture,
                    isnotprint = x.isnotprint,
                    isnotsendemail = x.isnotsendemail,
                });
        }

        /// <summary>
        /// Same projection as GetjournalcaissedetInfo, plus a lookup in query2 per row by
        /// sectionclotureid; the first matching sectioncloture supplies the libelle for both
        /// NotMapped fields.
        /// </summary>
        public static IQueryable<journalcaissedet> GetjournalcaissedetInfo2(IQueryable<journalcaissedet> query, IQueryable<sectioncloture> query2)
        {
            return query
                .Select(x => new journalcaissedet
                {
                    journalcaissedetid = x.journalcaissedetid,
                    journalcaisseid = x.journalcaisseid,
                    journalcaisse = x.journalcaisse,
                    priorite = x.priorite,
                    libelle = x.libelle,
                    valeur = x.valeur,
                    achatht = x.achatht,
                    achatttc = x.achatttc,
                    margeht = x.margeht,
                    margettc = x.margettc,
                    qte = x.qte,
                    pmarge = x.pmarge,
                    pmargettc = x.pmargettc,
                    sectionclotureid = x.sectionclotureid,
                    sectioncloture = x.sectioncloture,
                    mysectioncloture = x.sectionclotureid + "-" + query2.Where(j => j.sectionclotureid == x.sectionclotureid).FirstOrDefault().libelle,
                    sectioncloturelibelle = query2.Where(j => j.sectionclotureid == x.sectionclotureid).FirstOrDefault().libelle,
                    isnotprint = x.isnotprint,
                    isnotsendemail = x.isnotsendemail,
                });
        }
    }
}
