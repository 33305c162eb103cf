/*
 * Defines the expense record and a flattened read-only copy of it. The constructor fills in
 * defaults for a new record: the current time for its three dates, id 1 for its lookups, and the
 * site and agency of the current session read from mydbinit. GetfichesuivedetInfo takes an
 * existing query, optionally keeps only the rows tied to one cbrid, and projects each row into a
 * new depense. In that projection an empty label is replaced by the label of its expense family.
 * depensesview keeps the same ids but holds related names as plain strings instead of linked
 * objects.
 */
using System;
using System.Linq;
using System.Windows;
using System.Drawing.Printing;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Galvalia.Model
{
    /// <summary>
    /// Each foreign-key id is paired with a virtual navigation property of the matching type, for
    /// example siteid with site and cbrid with cbr.
    /// </summary>
    public class depense
    {




        /// <summary>
        /// A new expense is ready to save without further input, because every non-nullable id gets
        /// a value here. It depends on mydbinit.mysite and mydbinit.CurrentUser being set before
        /// any depense is created. DateTime.Now is read separately for each of the three dates, so
        /// they can differ by a few ticks.
        /// </summary>
        public depense()
        {
            date = DateTime.Now;
            datecreation = DateTime.Now;
            echeance = DateTime.Now;
            modereglementid = 1;
            siteid = mydbinit.mysite.siteid;
            statusreglementid = 1;
            // A user whose agencebid is 5 gives 5. A user with no agencebid falls back to agency
            // 1.
            agencebid = mydbinit.CurrentUser.agencebid.HasValue ? mydbinit.CurrentUser.agencebid.Value : 1;
            familledepenseid = 1;
        }
        /// <summary>
        /// Returns a new query built on the one passed in, with the optional filter and projection
        /// added. Nothing runs until the caller enumerates the result. Every column and navigation
        /// listed below is copied across, but caisseid and caisse are not assigned, so they keep
        /// their default null on the projected items.
        /// </summary>
        public static IQueryable<depense> GetfichesuivedetInfo(IQueryable<depense> query, long? mycbrid = null)
        {
            try
            {
                // When mycbrid is null the predicate is true for every row, so nothing is
                // filtered. With mycbrid = 7, only rows whose cbrid equals 7 are kept, and rows
                // with a null cbrid drop out. In the projection, a row with libelle "" or null
                // gets familledepense.libelle instead, while a row with libelle "Loyer" keeps
                // "Loyer".
                return query.Where(x => mycbrid != null ? x.cbrid == mycbrid : true).Select(x => new depense
                {
                    depenseid = x.depenseid,
                    familledepenseid = x.familledepenseid,
                    familledepense = x.familledepense,
                    siteid = x.siteid,
                    libelle = string.IsNullOrEmpty(x.libelle) ? x.familledepense.libelle : x.libelle,
                    montant = x.montant,
                    date = x.date,
                    echeance = x.echeance,
                    modereglementid = x.modereglementid,
                    modereglement = x.modereglement,
                    statusreglement = x.statusreglement,
                    statusreglementid = x.statusreglementid,
                    agencebid = x.agencebid,
                    agenceb = x.agenceb,
                    datecreation = x.datecreation,
                    numero = x.numero,
                    observation = x.observation,
                    description = x.description,
                    fchequeid = x.fchequeid,
                    ismultiple = x.ismultiple,
                    benificiaire = x.benificiaire,
                    nbrmultiple = x.nbrmultiple,
                    multipleid=x.multipleid,
                    cbrid = x.cbrid,
                    cbr = x.cbr,
                    clientid = x.clientid,
                    client = x.client,
                    employeeid = x.employeeid,
                    employee = x.employee,
                    cticketid = x.cticketid,
                    cticket = x.cticket,
                    journalcaisseid = x.journalcaisseid,
                    journalcaisse = x.journalcaisse
                    
                });
            }
            catch (Exception)
            {
                // If building the query throws, the caller gets null instead of a query, so
                // callers need to check for null.
                return null;
            }
        }



        public long depenseid { get; set; }

        public int siteid { get; set; }

        public virtual site site { get; set; }

         


        public string libelle { get; set; }

        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime echeance { get; set; }
        public decimal montant { get; set; }

        public int modereglementid { get; set; }

        public virtual modereglement modereglement { get; set; }

        public int statusreglementid { get; set; }


        public virtual statusreglement statusreglement { get; set; }

        public int agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }
        public int familledepenseid { get; set; }
        public virtual familledepense familledepense { get; set; }
        public string numero { get; set; }
        public string description { get; set; }
        public string observation { get; set; }
        public int? fchequeid { get; set; }
        public string benificiaire { get; set; }
        public bool ismultiple { get; set; }
        public int nbrmultiple { get; set; }
        public long multipleid { get; set; }

        /// <summary>
        /// Nullable link to cbr; this is the column that the optional filter in
        /// GetfichesuivedetInfo compares against.
        /// </summary>
        public long? cbrid { get; set; }

        public virtual cbr cbr { get; set; }

        public long? clientid { get; set; }
        public virtual client client { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }


        public long? cticketid { get; set; }
        public virtual cticket cticket { get; set; }


        public long? journalcaisseid { get; set; }
        public virtual journalcaisse journalcaisse { get; set; }

        public int? caisseid { get; set; }
        public virtual caisse caisse { get; set; }      





    }


    /// <summary>
    /// Flat counterpart of depense for display. Where depense has a navigation object, this class
    /// holds a string instead: site, modereglement, statusreglement, agence, famille, client and
    /// employee. cbr, cticket and journalcaisse are kept only as their ids. Nothing in this file
    /// fills it.
    /// </summary>
    public  class depensesview
    {
        public long depenseid { get; set; }

        public int siteid { get; set; }
        public string site { get; set; }

        public string libelle { get; set; }

        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime echeance { get; set; }
        public decimal montant { get; set; }

        public int modereglementid { get; set; }

        public string modereglement { get; set; }

        public int statusreglementid { get; set; }


        public string statusreglement { get; set; }

        public int agencebid { get; set; }
        public string agence { get; set; }
        public int familledepenseid { get; set; }
        public string famille { get; set; }
        public string numero { get; set; }
        public string description { get; set; }
        public string observation { get; set; }
        public int? fchequeid { get; set; }
        public string benificiaire { get; set; }
        public bool ismultiple { get; set; }
        public int nbrmultiple { get; set; }
        public long multipleid { get; set; }

        public long? cbrid { get; set; }  

        public long? clientid { get; set; }
        public string client { get; set; }
        public int? employeeid { get; set; }
        public string employee { get; set; }


        public long? cticketid { get; set; }

        public long? journalcaisseid { get; set; }

        public int? caisseid { get; set; }


    }
}
