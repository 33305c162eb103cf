/*
 * Defines the customer invoice entity, mapped through Entity Framework Core, along with static
 * helpers that query it. A new instance takes its defaults from the shared mydbinit state (current
 * site, user, employee and the company withholding rate), so that state must be loaded before one
 * is created. Getnumber derives the next invoice number from the highest existing one in a year,
 * and Getfacture looks an invoice up by its number. GetfactureInfo limits and projects a query
 * into list-ready invoices. Unless showstatusdocid is set, it then loads them and recomputes each
 * status through getstatus, which caches the status table in mydbinit.statusfactures.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public class cfacture
    {
        /// <summary>
        /// The constructor reads mydbinit.mysociete, CurrentUser and mysite, so all three must be
        /// available before any instance is built. tauxrs is a decimal copy of the company rate at
        /// creation time, so a later change to mysociete.tauxrs does not alter an existing invoice.
        /// typefactureid and typeimpressionid stay null when the shared values are zero or less, so
        /// they never point at id 0. Every field set here is overwritten by the GetfactureInfo
        /// projection.
        /// </summary>
        public cfacture()
        {
            cfacturedate = DateTime.Now;
            datecreation= DateTime.Now;
            etatfactureid = 1;
            modepieceid = 1;
          
          tauxrs = mydbinit.mysociete.tauxrs;
           userid = mydbinit.userid;
         
            employeeid = mydbinit.CurrentUser.employeeid;
            typefactureid = mydbinit.typefactureid > 0 ? mydbinit.typefactureid : null;
            typeimpressionid = mydbinit.typeimpressionid > 0 ? mydbinit.typeimpressionid : null;
            siteid = mydbinit.mysite.siteid;
            modalitereglementid = 1;
            deviseid = 1;
        }

       

        /// <summary>
        /// Returns the next number in a sequence scoped by the year of cfacturedate. The scope also
        /// narrows to the site when ismultisite and sequencefacturebysite are both on, and to the
        /// type when typefactureid is positive. A siteid of 0 means the current site. The value is
        /// only computed and nothing is written here.
        /// </summary>
        public static long Getnumber(IQueryable<cfacture> query, int year, int typefactureid = 0, int siteid = 0)
        {
            long numero;
            try
            {
                var currsiteid = siteid;
                if (currsiteid == 0) { currsiteid = mydbinit.mysite.siteid; }
                var seqbysite = mydbinit.ismultisite && mydbinit.sequencefacturebysite;
                // The highest cfacturenumero in the scope is taken and incremented. For example,
                // 240057 gives 240058.
                var d = query.Where(x =>  x.cfacturedate.Date.Year == year 
                && (seqbysite ? x.siteid == currsiteid : true)
                && (typefactureid > 0 ? x.typefactureid == typefactureid : true)
                ).OrderByDescending(x => x.cfacturenumero).FirstOrDefault();
                if (d is not null)
                {
                    numero = d.cfacturenumero + 1;
                }
                else
                {
                    // The first number of an empty scope is the two-digit year, then the site id
                    // when sequencing by site, then 0001. For 2024 this gives 240001, or 2430001
                    // for site 3, while site 12 gives 24120001. The year needs at least four
                    // digits for Substring(2, 2).
                    var n = "";
                    if (seqbysite)
                    {
                        n = year.ToString().Substring(2, 2) +currsiteid + "0001";
                    }
                    else
                    {
                        n = year.ToString().Substring(2, 2) + "0001";
                    }
                    numero = Convert.ToInt64(n);
                }

                return numero;
            }
            catch (Exception ex)
            {
                // Any failure is passed on to the caller, so no number is handed out without
                // reading the existing invoices.
                throw;
            }
          
        }


        /// <summary>
        /// Looks up an invoice by number and returns only cfactureid and cfacturenumero. Every
        /// other field holds the constructor's defaults, not stored values. Returns null when no
        /// invoice has that number.
        /// </summary>
        public static cfacture? Getfacture(IQueryable<cfacture> query, long numm)
        {
            var r = query.Select(x => new cfacture
            {
                cfactureid = x.cfactureid,
                cfacturenumero = x.cfacturenumero
            }).Where(x => x.cfacturenumero == numm).FirstOrDefault();
            return r;

        }

        /// <summary>
        /// Works out the displayed status for one invoice, starting from its stored statusfactureid
        /// or from 1 when that is null. It returns the matching row from the cached status table.
        /// </summary>
        private static statusfacture getstatus(cfacture docc)
        {
            

            var statid = 1;
            try
            {
                // The status table is read once into mydbinit.statusfactures and reused by later
                // calls. AsNoTracking keeps those rows out of the context's change tracking.
                if(mydbinit.statusfactures is null || !mydbinit.statusfactures.Any())
                {
                    mydbinit.statusfactures = mydbinit.mycontext.statusfactures.AsNoTracking().ToList();
                }


                statid = docc.statusfactureid.HasValue ? docc.statusfactureid.Value : 1;

                // The invoice's age in days, with a future date clamped to 0 so that it never
                // counts toward the overdue rule.
                double tt = (DateTime.Now - docc.cfacturedate).TotalDays;
                if(tt <= 0)
                {
                    tt = 0;
                }
                // A stored status 6 is kept as it is. Otherwise the first rule that matches wins:
                // a positive docavoirid gives 7, netapayer under 0.1 gives 3, acompte over 0.1
                // gives 4, and an age beyond maxjourecheance gives 5. If none match, the stored
                // status stays. For example, netapayer 500, acompte 0, no docavoirid and 40 days
                // old with maxjourecheance 30 gives 5. With acompte 200 the same invoice gives 4,
                // because that rule is checked first.
                if (statid != 6)
                {

                   if(docc.docavoirid > 0)
                    {
                        statid = 7;
                    } else  if(docc.netapayer < 0.1m)
                    {
                        statid = 3;
                    }
                    else if (docc.acompte > 0.1m)
                    {
                        statid = 4;
                    }
                    else if (tt > mydbinit.maxjourecheance)
                    {
                        statid = 5;
                    }
                }

               // Returns null if the computed id has no row in the cached table. Any exception,
               // including a failed load of that table, also yields null, and GetfactureInfo then
               // uses id 1.
               var re= mydbinit.statusfactures.Where(x => x.statusfactureid== statid).FirstOrDefault();
                return re;

            }
            catch (Exception ex)
            {
                return null;
               
            }

            

        }

    

        /// <summary>
        /// When siteclientobligatoire and the current user's docventebysite right are both set,
        /// only invoices of the current site are kept. Any exception returns an empty sequence, so
        /// to the caller a failure looks the same as no results.
        /// </summary>
        public static IQueryable<cfacture> GetfactureInfo(IQueryable<cfacture> query)
        {
            try
            {
                var c = mydbinit.mycontext;

                if (mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite)
                {
                    query = query.Where(x => x.siteid == mydbinit.mysite.siteid);
                }
                // Copies the stored columns and navigations and fills the unmapped fields.
                // totalnetttc is totalttc minus totalrs, nbrjr is the age in whole days, annee,
                // mois and jour split the invoice date, and clientzone comes from the client's
                // clientcategorie2 label. The driver and vehicle labels prefer the linked record
                // and fall back to the stored text. Fields left out, such as cdevisid,
                // detcfactures, fodec and dc, stay unset.
                var r= query.Select(x => new cfacture
                {
                    cfactureid = x.cfactureid,
                    clientid = x.clientid,
                    client = x.client,
                    siteid = x.siteid,
                    site = x.site,
                    cfacturenumero = x.cfacturenumero,
                    cfacturedate = x.cfacturedate,
                    numerointerne = x.numerointerne,
                    modepieceid = x.modepieceid,
                    modepiece = x.modepiece,
                    
                    etatfactureid = x.etatfactureid,
                    etatfacture = x.etatfacture,
                    cloture = x.cloture,
                    datecreation = x.datecreation,
                    totalbrutht = x.totalbrutht,
                    remise=x.remise,
                     vremise=x.vremise,
                    totalnetht = x.totalnetht,
                    totaldc = x.totaldc,
                    totalfodec = x.totalfodec,
                    totaltva = x.totaltva,
                    droittimbre = x.droittimbre,
                    totalttc = x.totalttc,
                    acompte = x.acompte,
                    netapayer = x.netapayer,
                    totalqte=x.totalqte,
                    totalrs=x.totalrs,
                    rspaye=x.rspaye,
                    tauxrs=x.tauxrs,
                    cticketid =x.cticketid,
                    cblid =x.cblid,
                    cbl =x.cbl,
                    ccommandeid =x.ccommandeid,
                    ccommande =x.ccommande,
                    description = x.description,
                    deviseid = x.deviseid,
                    devise = x.devise,
                    libelleimport1 = x.libelleimport1,
                    libelleimport2= x.libelleimport2,
                    libelleimport3= x.libelleimport3,
                    valeurimport1=x.valeurimport1,
                    valeurimport2=x.valeurimport2,
                    valeurimport3 =x.valeurimport3,
                    totalnetttc =x.totalttc - x.totalrs,
                    retenuevalide=x.retenuevalide,
                    typefactureid  = x.typefactureid,
                    typefacture=x.typefacture,
                    employeeid=x.employeeid,
                    employee =x.employee,
                    userid=x.userid,
                    user=x.user,
                    commandevise=x.commandevise,
                    raison=x.raison,
                    retenuetva=x.retenuetva,
                    nbrjr = Convert.ToInt32((DateTime.Now - x.cfacturedate).TotalDays),
                    clientzone = x.client.clientcategorie2.libelle,
                    annee  = x.cfacturedate.Date.Year,
                    mois=x.cfacturedate.Date.Month,
                    jour=x.cfacturedate.Date.Day,
                    avimpot=x.avimpot,
                    totalavimpot=x.totalavimpot,
                    typeimpressionid=x.typeimpressionid,
                    typeimpression=x.typeimpression,
                    totalcommission=x.totalcommission,
                    dateimpression=x.dateimpression,
                    totalhtachat=x.totalhtachat,
                    totalttcachat=x.totalttcachat,
                    margeht=x.margeht,
                    margettc =x.margettc,
                    pmargeht=x.pmargeht,
                    pmargettc=x.pmargettc,
                    chauffeurid = x.chauffeurid,
                    chauffeur = x.chauffeur,
                    vehiculeid = x.vehiculeid,
                    vehicule = x.vehicule,
                    trajet=x.trajet,
                    modalitereglementid = x.modalitereglementid,
                    modalitereglement = x.modalitereglement,
                    declare=x.declare,
                    datedeclaration=x.datedeclaration,
                    remiseexcep=x.remiseexcep,
                    vremiseexcep=x.vremiseexcep,
                    modestock=x.modestock,
                    notelibelle=x.notelibelle,
                    modereglementtheo=x.modereglementtheo,
                    echeancetheo=x.echeancetheo,
                    mfclient=x.mfclient,
                    adresseclient=x.adresseclient,
                    chauffeurlibelle= x.chauffeur!=null?x.chauffeur.name:x.chauffeurlibelle,
                    vehiculelibelle= x.vehicule != null ? x.vehicule.libelle : x.vehiculelibelle,
                    telclient=x.telclient,
                    emailclient=x.emailclient,
                    agencebid =x.agencebid,
                    agenceb =x.agenceb,
                    statusfactureid =x.statusfactureid,
                    statusfacture =x.statusfacture,
                    docavoirid =x.docavoirid,
                    docavoirnumero =x.docavoirnumero,
                    langueid =x.langueid,
                    baseht0=x.baseht0,
                    tva0=x.tva0,
                    baseht1 = x.baseht1,
                    tva1 = x.tva1,
                    baseht13 = x.baseht13,
                    tva13 = x.tva13,
                    baseht7 = x.baseht7,
                    tva7 = x.tva7,

                });
                // With showstatusdocid set, the query is returned unexecuted, so statuses keep
                // their stored values and the caller can keep composing it for the database.
                if(mydbinit.showstatusdocid > 0)
                {
                    return r.AsQueryable();
                }

                // Otherwise ToList runs the query at once, and getstatus replaces each invoice's
                // status, using 1 when it returns null. The result is an in-memory list exposed as
                // IQueryable, so any further filter from the caller runs in memory, not in the
                // database.
                var res = r.ToList().Select(t1 => new ab<cfacture>(t1)).Select(x =>
                {
                    var facc = new cfacture();
                    var docc = x.myfacture;
                    var stat = getstatus(docc);
                    docc.statusfactureid = stat != null ? stat.statusfactureid : 1;
                    docc.statusfacture = stat;
                    return docc;
                }).ToList();
                    return res.AsQueryable();

            }
            catch (Exception ex)
            {
                return Enumerable.Empty<cfacture>().AsQueryable();

            }

        }






        public long cfactureid { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        /// <summary>
        /// Assigned from Getnumber, which increments the highest value found in the year, site and
        /// type scope.
        /// </summary>
        public long cfacturenumero { get; set; }
        public string numerointerne { get; set; }
        public int modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }
        /// <summary>
        /// Nullable. getstatus treats null as 1 and may replace it with a computed status.
        /// </summary>
        public int? statusfactureid {  get; set; }
        public virtual statusfacture statusfacture { get; set; }
        /// <summary>
        /// A positive value makes getstatus report status 7, ahead of every other rule except a
        /// stored 6.
        /// </summary>
        public long docavoirid { get; set; }
        public string docavoirnumero { get; set; }
        public int etatfactureid { get; set; }
        public virtual etatfacture etatfacture { get; set; }
        public int? typefactureid { get; set; }
        public virtual typefacture typefacture { get; set; }
        public int? typeimpressionid { get; set; }
        public virtual typeimpression typeimpression { get; set; }
        public bool cloture { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime cfacturedate { get; set; }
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
        public decimal droittimbre { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal acompte { get; set; }
        /// <summary>
        /// getstatus compares netapayer and acompte with 0.1, not with zero, so an amount of 0.05
        /// already counts as below the threshold.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalrs { get; set; }
        [DataType(DataType.Currency)]
        public decimal rspaye { get; set; }
        [DataType(DataType.Currency)]
        public decimal tauxrs { get; set; }
        public long? ccommandeid { get; set; }
        public virtual ccommande ccommande { get; set; }
        public long? cdevisid { get; set; }
        public virtual cdevis cdevis { get; set; }
        public long? cblid { get; set; }
        public virtual cbl cbl { get; set; }
        public long? cticketid { get; set; }
        public virtual cticket cticket { get; set; }
        public string description { get; set; }
        public int? deviseid { get; set; }
        public virtual devise devise { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public int? userid { get; set; }
        public virtual user user { get; set; }
        public string libelleimport1 { get; set; }
        public string libelleimport2 { get; set; }
        public string libelleimport3 { get; set; }
        public decimal valeurimport1 { get; set; }
        public decimal valeurimport2 { get; set; }
        public decimal valeurimport3 { get; set; }
        public bool retenuevalide { get; set; }
        public bool commandevise { get; set; }
        public decimal retenuetva { get; set; }
        public string raison { get; set; }
        public decimal avimpot { get; set; }
        public decimal totalavimpot { get; set; }
        public decimal totalcommission { get; set; }
        /// <summary>
        /// The unmapped fields are not stored. Only GetfactureInfo fills them, so invoices loaded
        /// any other way hold default values there.
        /// </summary>
        [NotMapped]
        public decimal totalnetttc { get; set; }
        [NotMapped]
        public ObservableCollection<detcfacture>? detcfactures { get; set; }
        [NotMapped]
        public int nbrjr { get; set; }
        [NotMapped]
        public string clientzone { get; set; }
         [NotMapped]
        public string fodec { get; set; }
         [NotMapped]
        public string dc { get; set; }
         [NotMapped]
        public int annee { get; set; }
         [NotMapped]
        public int mois { get; set; }
         [NotMapped]
        public int jour { get; set; }
        public decimal baseht0 { get; set;  }
        public decimal baseht1 { get; set;  }
        public decimal baseht7 { get; set;  }
        public decimal baseht13 { get; set;  }
        public decimal tva0 { get; set;  }
        public decimal tva1 { get; set;  }
        public decimal tva7 { get; set;  }
        public decimal tva13 { get; set;  }
        public DateTime? dateimpression { get; set; }
        public decimal totalhtachat { get; set; }
        public decimal totalttcachat { get; set; }
        public decimal margeht { get; set; }
        public decimal margettc { get; set; }
        public decimal pmargeht { get; set; }
        public decimal pmargettc { get; set; }
        public int? vehiculeid { get; set; }
        public virtual vehicule vehicule { get; set; }
        public string trajet { get; set; }
        public int? chauffeurid {  get; set; }
        public virtual employee chauffeur {  get; set; }
        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }
        public bool declare { get; set; }
        public DateTime? datedeclaration { get; set; }
        public decimal remiseexcep { get; set; }
        public decimal vremiseexcep { get; set; }
         public int modestock { get; set; }
        public string notelibelle {  get; set; }
         public string modereglementtheo { get; set; }
         public DateTime? echeancetheo { get; set; }
         public string mfclient { get; set; }
        public string adresseclient { get; set; }
         /// <summary>
         /// GetfactureInfo replaces these with the linked chauffeur's name or vehicle's libelle
         /// whenever that link is set.
         /// </summary>
         public string chauffeurlibelle { get; set; }
        public string vehiculelibelle { get; set; }
        public string telclient { get; set; }
        public string emailclient { get; set; }
        public int? agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }
        public int langueid { get; set; }

    }
}
