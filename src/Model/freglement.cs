/*
 * Defines a stored payment record for a fournisseur, with static helpers that shape queries over
 * it. getinfo and GetfichesuivedetInfo take an existing IQueryable and add a projection, so
 * filtering and execution stay with the caller. GetInfoRetenue and GetInfoRetenue2 open their own
 * departmentContext. They first collect invoice labels, a rate and a gross total from ffactures,
 * going through freglementdet lines when the payment has no single documentid, and then attach
 * those values to the matching payment. The constructor reads mydbinit.mysite and
 * mydbinit.CurrentUser, so both must be set before an instance is created.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Editors;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Galvalia.ViewModels;
using System.Dynamic;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Model
{
    /// <summary>
    /// Properties marked NotMapped are not columns: they are filled in memory by the projections
    /// below or by callers. typeid decides how the reported amount and documenttype are derived.
    /// </summary>
    public class freglement
    {

        /// <summary>
        /// agencebid falls back to 1 when the current user has no agency, because the property is a
        /// non-nullable int.
        /// </summary>
        public freglement()
        {
            date = DateTime.Now;
            datecreation  = DateTime.Now;
            echeance = DateTime.Now;
            modereglementid = 1;
            siteid= mydbinit.mysite.siteid;
            statusreglementid = 2;
            userid = mydbinit.CurrentUser.userid;
            agencebid = mydbinit.CurrentUser.agencebid.HasValue ? mydbinit.CurrentUser.agencebid.Value : 1;
            typeid = 0;
        }

        /// <summary>
        /// Maps each payment to an rreglement row without running the query. The amount depends on
        /// typeid: from 5 upward montant takes ristourne, otherwise montantnet. So a row with
        /// typeid 5, ristourne 20 and montantnet 100 yields montant 20. banqueid carries agencebid
        /// and banque carries agencereglement.
        /// </summary>
        public static IQueryable<rreglement> getinfo(IQueryable<freglement> query)
        {
            // The catch only covers building the expression; errors raised while the returned
            // query is enumerated reach the caller, and a null return must be checked.
            try
            {
                return query.Select(x => new rreglement
                {
                    id = x.freglementid,
                    fournisseurid = x.fournisseurid,

                    montant = x.typeid >= 5 ? x.ristourne : x.montantnet,
                    montantrs = x.montantrs,
                    date = x.date,
                    echeance = x.echeance,
                    modeid = x.modereglementid,
                    statusid = x.statusreglementid,
                    banqueid = x.agencebid,
                    numero = x.numero,
                    raison = x.raisonreglement,
                    tel = x.telreglement,
                    banque = x.agencereglement,
                    description = x.description,
                    documentid = x.documentid,
                    typeid = x.typeid,
                    multipleid = x.multipleid,
                });

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the stored members into a fresh freglement per row and fills the computed ones.
        /// docmultiple is true only when typeid is not 4 and documentid is 0. rsaffecte receives
        /// montantrs, and montantaffecte, resteimpaye and acompteimpaye pass through unchanged.
        /// </summary>
        public static IQueryable<freglement> GetfichesuivedetInfo(IQueryable<freglement> query)
        {
            try
            {
                // documenttype maps typeid 0 to Facture, 2 to BL and 3 to Commande; every other
                // value, including 1, 4 and 5, becomes Acompte.
                return query.Select(x => new freglement
                {
                    freglementid = x.freglementid,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    siteid = x.siteid,
                    montant = x.montant,
                    montantnet = x.montantnet,
                    montantrs = x.montantrs,
                    date = x.date,
                    echeance = x.echeance,
                    modereglementid = x.modereglementid,
                    modereglement = x.modereglement,
                    statusreglement = x.statusreglement,
                    statusreglementid = x.statusreglementid,
                    agenceb = x.agenceb,
                    agencebid = x.agencebid,
                    datecreation = x.datecreation,                  
                    numero = x.numero,
                    raisonreglement = x.raisonreglement,
                    telreglement = x.telreglement,
                    agencereglement = x.agencereglement,
                    observation = x.observation,
                    description = x.description,
                    documentid = x.documentid,
                    typeid = x.typeid,
                    documentavid = x.documentavid,
                    montantav = x.montantav,
                    fchequeid = x.fchequeid,
                    ismultiple =x.ismultiple,
                    nbrmultiple = x.nbrmultiple,
                    multipleid = x.multipleid,
                    userid = x.userid,
                    user = x.user,
                    docmultiple = x.typeid != 4 && x.documentid == 0,
                    documenttype =  x.typeid == 0 ? "Facture" : (x.typeid == 2 ? "BL" : (x.typeid == 3 ? "Commande" : "Acompte")),
                    documentnumero = x.documentnumero,
                    reglementcltid = x.reglementcltid,
                    nonaffecte = x.nonaffecte,
                    docnd = x.docnd,
                    fpointageid = x.fpointageid,
                    fpointage = x.fpointage,
                    deviseid = x.deviseid,
                    devise = x.devise,
                    ristourne = x.ristourne,
                    montantaffecte = x.montantaffecte,
                    rsaffecte = x.montantrs,
                    resteimpaye = x.resteimpaye,
                    acompteimpaye =x.acompteimpaye
                });

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns one freglement carrying the invoices it touches: list_fact_retenue lists each
        /// invoice label with its short date, tauxrs holds a rate, and montantbrut_retenue holds
        /// the summed totalttc. Only query.freglementid and query.documentid are read. The result
        /// is null when no payment has that id or when any step throws.
        /// </summary>
        public static freglement GetInfoRetenue(freglement query)
        {
            try
            {
                var ctx = new departmentContext();
                string listfact = "";
                decimal taux = 0,
               brut = 0;


                // When documentid is 0, invoices are found through this payment's freglementdets
                // whose montantrs is positive. Lines with zero montantrs add nothing to the list,
                // the rate or the gross total.
                if (query.documentid == 0)
                {

                    // mydet stays a query and is used as a subquery by Contains, so the invoice
                    // lookup runs in the database. Distinct keeps an invoice with several lines
                    // from being listed or summed twice.
                    var mydet = ctx.freglementdets.Where(x => x.freglementid == query.freglementid && x.montantrs > 0).Select(x => x.documentid).Distinct();
                    var listdoc = ctx.ffactures.Where(x => mydet.Contains(x.ffactureid));
                    // Sum and the foreach below each execute the invoice query separately.
                    brut = listdoc.Sum(x => x.totalttc);
                    foreach (var fac in listdoc)
                    {

                        // The two-character separator "\n\r" is added only before the second and
                        // later invoices, so a single invoice gives one line with no separator.
                        if (listfact != "") { listfact += "\n\r"; }
                        // numerointerne is preferred; ffacturenumero is used only when
                        // numerointerne is null or empty. Each label is followed by three spaces
                        // and the date in the current culture's short format.
                        if (String.IsNullOrEmpty(fac.numerointerne))
                        {
                            listfact += $"{fac.ffacturenumero}   {fac.ffacturedate.ToShortDateString()}";
                        }
                        else
                        {
                            listfact += $"{fac.numerointerne}   {fac.ffacturedate.ToShortDateString()}";
                        }

                        // Only positive rates replace taux, so the result is the rate of the last
                        // such invoice in the order the database returns them, which the query
                        // does not fix. For example, rates 7, 0, 1.5 in that order give 1.5.
                        if (fac.tauxrs > 0)
                        {
                            taux = fac.tauxrs;
                        }
                    }
                
                }
                else
                {

                    // If no invoice has this documentid, the label stays empty and rate and gross
                    // total stay 0, but the payment itself is still returned.
                    var fac = ctx.ffactures.Where(x => x.ffactureid == query.documentid).FirstOrDefault();
                    if (fac != null)
                    {

                        if (String.IsNullOrEmpty(fac.numerointerne))
                        {
                            listfact += $"{fac.ffacturenumero}   {fac.ffacturedate.ToShortDateString()}";
                        }
                        else
                        {
                            listfact += $"{fac.numerointerne}   {fac.ffacturedate.ToShortDateString()}";
                        }

                        // Unlike the multi-invoice branch, the rate is copied even when it is 0.
                        taux = fac.tauxrs;
                        brut = fac.totalttc;
                    }
                  
                }

                // listfact, taux and brut are local values captured by the projection, so every
                // projected row gets the same values; the Where on freglementid then narrows the
                // result to the requested payment. docmultiple here is true when typeid is 4 or
                // documentid is 0. A typeid 4 payment with documentid 9 therefore counts as
                // multiple here but not in GetfichesuivedetInfo. Members not listed, such as
                // echeance and statusreglementid, are not copied from the stored row.
                return ctx.freglements.Select(x => new freglement
                {
                    freglementid = x.freglementid,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    montant = x.montant,
                    montantnet = x.montantnet,
                    montantrs = x.montantrs,
                    date = x.date,
                    numero = x.numero,
                    documentid = x.documentid,
                    typeid = x.typeid,
                    list_fact_retenue = listfact,
                    tauxrs = taux,
                    montantbrut_retenue = brut,
                    agencebid = x.agencebid,
                    agenceb = x.agenceb,
                    documentavid = x.documentavid,
                    montantav = x.montantav,
                    fchequeid = x.fchequeid,
                    ismultiple = x.ismultiple,
                    nbrmultiple = x.nbrmultiple,
                    multipleid = x.multipleid,
                    userid = x.userid,
                    user = x.user,
                    docmultiple = x.typeid == 4 || (x.typeid != 4 && x.documentid == 0) ? true : false,
                    documenttype = x.typeid == 0 ? "Facture" : (x.typeid == 2 ? "BL" : (x.typeid == 3 ? "Commande" : "Acompte")),
                    documentnumero = x.documentnumero,
                    nonaffecte = x.nonaffecte,
                    docnd = x.docnd,
                    fpointageid = x.fpointageid,
                    fpointage = x.fpointage,
                    deviseid = x.deviseid,
                    devise = x.devise,
                    resteimpaye = x.resteimpaye,
                    acompteimpaye = x.acompteimpaye,

                }).Where(x => x.freglementid == query.freglementid).FirstOrDefault();

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Performs the same lookup as GetInfoRetenue, with three differences. Invoices are always
        /// labelled by ffacturenumero, ignoring numerointerne. modereglementid and echeance are
        /// copied too. The result is a collection of every match, empty when none matches and null
        /// only when an exception is caught.
        /// </summary>
        public static ObservableCollection<freglement> GetInfoRetenue2(freglement query)
        {
            try
            {
                var ctx = new departmentContext();
                string listfact = "";
                decimal taux = 0,
               brut = 0;


                if (query.documentid == 0)
                {

                    var mydet = ctx.freglementdets.Where(x => x.freglementid == query.freglementid && x.montantrs > 0).Select(x => x.documentid).Distinct();
                    var listdoc = ctx.ffactures.Where(x => mydet.Contains(x.ffactureid));
                    brut = listdoc.Sum(x => x.totalttc);
                    foreach (var fac in listdoc)
                    {

                        if (listfact != "") { listfact += "\n\r"; }

                        listfact += $"{fac.ffacturenumero}   {fac.ffacturedate.ToShortDateString()}";

                        if (fac.tauxrs > 0)
                        {
                            taux = fac.tauxrs;
                        }
                    }
                    
                }
                else
                {

                    var fac = ctx.ffactures.Where(x => x.ffactureid == query.documentid).FirstOrDefault();
                    if (fac != null)
                    {

                        listfact += $"{fac.ffacturenumero}   {fac.ffacturedate.ToShortDateString()}";
                        taux = fac.tauxrs;
                        brut = fac.totalttc;
                    }
                   
                }

                // The ObservableCollection constructor enumerates the query at once, so all
                // database work finishes inside the try.
                return new ObservableCollection<freglement>(ctx.freglements.Select(x => new freglement
                {
                    freglementid = x.freglementid,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    modereglementid = x.modereglementid,
                    montant = x.montant,
                    montantnet = x.montantnet,
                    montantrs = x.montantrs,
                    date = x.date,
                    echeance = x.echeance,
                    numero = x.numero,
                    documentid = x.documentid,
                    typeid = x.typeid,
                    list_fact_retenue = listfact,
                    tauxrs = taux,
                    montantbrut_retenue = brut,
                    agencebid = x.agencebid,
                    agenceb = x.agenceb,
                    documentavid = x.documentavid,
                    montantav = x.montantav,
                    fchequeid = x.fchequeid,
                    ismultiple = x.ismultiple,
                    nbrmultiple = x.nbrmultiple,
                    multipleid = x.multipleid,
                    userid = x.userid,
                    user = x.user,
                    docmultiple = x.typeid == 4 || (x.typeid != 4 && x.documentid == 0) ? true : false,
                    documenttype = x.typeid == 0 ? "Facture" : (x.typeid == 2 ? "BL" : (x.typeid == 3 ? "Commande" : "Acompte")),
                    documentnumero = x.documentnumero,
                    nonaffecte = x.nonaffecte,
                    docnd = x.docnd,
                    fpointageid = x.fpointageid,
                    fpointage = x.fpointage,
                    deviseid = x.deviseid,
                    devise = x.devise,
                    resteimpaye = x.resteimpaye,
                    acompteimpaye = x.acompteimpaye
                }).Where(x => x.freglementid == query.freglementid));

            }
            catch (Exception)
            {
                return null;
            }
        }


        public long freglementid { get; set; }
        public long fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }

        public int siteid { get; set; }
        public virtual site site { get; set; }

        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }

        public DateTime echeance { get; set; }

        /// <summary>
        /// getinfo reports montantnet, or ristourne for typeid 5 and up, instead of montant.
        /// </summary>
        public decimal montant { get; set; }
        public decimal montantnet { get; set; }
        public decimal montantrs { get; set; }
        /// <summary>
        /// GetInfoRetenue and GetInfoRetenue2 fill this in their result with the rate taken from
        /// the invoices, not the stored value.
        /// </summary>
        public decimal tauxrs { get; set; }

        public int modereglementid { get; set; }
        public virtual modereglement modereglement { get; set; }

        public int statusreglementid { get; set; }
        public virtual statusreglement statusreglement { get; set; }

        public int agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }
        public int? deviseid { get; set; }
        public virtual devise devise { get; set; }


        /// <summary>
        /// A value of 0 makes GetInfoRetenue look for invoices through freglementdet lines; any
        /// other value is read as an ffacture id.
        /// </summary>
        public long documentid { get; set; }

        public long documentavid { get; set; }

        public decimal montantav { get; set; }


        /// <summary>
        /// The constructor defaults this to 0, which documenttype reports as Facture.
        /// </summary>
        public int typeid { get; set; }

        public string numero { get; set; }
        public string description { get; set; }
        public string raisonreglement { get; set; }
        public string agencereglement { get; set; }
        public string identitereglement { get; set; }
        public string telreglement { get; set; }

        public string observation { get; set; }

        public int? fchequeid { get; set; }

        /// <summary>
        /// Filled only by GetInfoRetenue and GetInfoRetenue2 with the invoice labels;
        /// montantbrut_retenue receives the summed invoice totalttc.
        /// </summary>
        [NotMapped]
        public string list_fact_retenue { get; set; }
        [NotMapped]
        public decimal montantbrut_retenue { get; set; }

        public bool ismultiple { get; set; }
        public int nbrmultiple { get; set; }
        public long multipleid { get; set; }

        public int? userid { get; set; }

        public virtual user user { get; set; }

        public decimal resteimpaye { get; set; }
        public decimal acompteimpaye { get; set; }

        /// <summary>
        /// Computed in projections from typeid and documentid, never stored.
        /// </summary>
        [NotMapped]
        public string documenttype { get; set; }
        [NotMapped]
        public bool docmultiple { get; set; }
        [NotMapped]
        public string documentnumero { get; set; }

        [NotMapped]
        public string docnd { get; set; }

        public decimal nonaffecte { get; set; }

        /// <summary>
        /// None of the methods shown fill this collection.
        /// </summary>
        [NotMapped]
        public ObservableCollection<creglementdet> reglementdets { get; set; }

        public long reglementcltid { get; set; }

        public long? fpointageid { get; set; }
        public virtual fpointage fpointage { get; set; }
        /// <summary>
        /// getinfo reports this as the amount when typeid is 5 or more.
        /// </summary>
        public decimal ristourne { get; set; }

        [NotMapped]
        public long detid { get; set; }
        /// <summary>
        /// Filled by GetfichesuivedetInfo; rsaffecte receives montantrs there.
        /// </summary>
        [NotMapped]
        public decimal montantaffecte { get; set; }
        [NotMapped]
        public decimal rsaffecte { get; set; }
    }
}
