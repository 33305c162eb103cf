/*
 * Finds the report layouts (masterreport rows) used to print sales and purchase documents, and
 * loads single documents together with their client and lines so they can be printed. Each report
 * property looks up the first row whose libelle equals a matching mynameetat… name on first read
 * and keeps it in a static backing field; its setter can replace or clear that value. Apart from
 * myetatcfacture, which searches mymasterreports, every lookup and every loader queries the shared
 * mycontext, which is created on first use and replaced by GetblInfoToPrint. Loaders use only the
 * ids carried by the object they receive, and they return null when anything throws, including
 * when the document is missing. arrondi005 rounds prices to steps of 0.05.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Galvalia
{
    public static partial class mycalcul
    {

        /// <summary>
        /// Unlike the other report properties, this one filters mymasterreports rather than
        /// querying mycontext.masterreports. A null result is never stored as a hit, so the search
        /// runs again on every read until a row with a matching libelle exists.
        /// </summary>
        public static masterreport myetatcfacture
        {
            get
            {
                try
                {
                    if (_myetatcfacture == null)
                    {
                        _myetatcfacture = mymasterreports.Where(x => x.libelle == mynameetatcfacture).FirstOrDefault();
                    }

                    return _myetatcfacture;
                }
                catch (Exception)
                {

                    // Any failure during the lookup yields null and leaves the backing field
                    // unchanged, so the next read tries again.
                    return null;
                }
            }
            // Assigning null clears the cached report and makes the next read search again, for
            // example after the configured name has changed.
            set { _myetatcfacture = value; }
        }

        /// <summary>
        /// Same lazy lookup, but it queries the masterreports set of the shared context. The first
        /// match by libelle is cached until the setter replaces it.
        /// </summary>
        public static masterreport myetatcbl
        {
            get
            {
                try
                {
                    if (_myetatcbl == null)
                    {

                        // The result comes from whichever context mycontext holds at the first
                        // successful read. A context swap made later by GetblInfoToPrint does not
                        // refresh this cached value.
                        _myetatcbl = mycontext.masterreports.Where(x => x.libelle == mynameetatcbl).FirstOrDefault(); ;
                    }
                    return _myetatcbl;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatcbl = value; }
        }
        /// <summary>
        /// This variant matches the name mynameetatcblsansprix, which is kept separate from
        /// mynameetatcbl so each can point at its own row.
        /// </summary>
        public static masterreport myetatcblsansprix
        {
            get
            {
                try
                {
                    if (_myetatcblsansprix == null)
                    {
                        _myetatcblsansprix = mycontext.masterreports.Where(x => x.libelle == mynameetatcblsansprix).FirstOrDefault();
                    }
                    return _myetatcblsansprix;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatcblsansprix = value; }
        }
        /// <summary>
        /// Quotation report lookup. It follows the same pattern: the value is loaded once and
        /// cached, null is returned on exception, and a missing row is searched for again on each
        /// read.
        /// </summary>
        public static masterreport myetatcdevis
        {
            get
            {
                try
                {
                    if (_myetatcdevis == null)
                    {
                        _myetatcdevis = mycontext.masterreports.Where(x => x.libelle == mynameetatcdevis).FirstOrDefault(); ;
                    }
                    return _myetatcdevis;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatcdevis = value; }
        }

        /// <summary>
        /// Order report lookup. If several rows share the libelle, FirstOrDefault keeps whichever
        /// one the database returns first.
        /// </summary>
        public static masterreport myetatccommande
        {
            get
            {
                try
                {
                    if (_myetatccommande == null)
                    {
                        _myetatccommande = mycontext.masterreports.Where(x => x.libelle == mynameetatccommande).FirstOrDefault(); ;
                    }
                    return _myetatccommande;
                }
                catch (Exception)
                {

                    return null;
                }

            }
            set { _myetatccommande = value; }
        }

        public static masterreport myetatcavoir
        {
            get
            {
                try
                {
                    if (_myetatcavoir == null)
                    {
                        _myetatcavoir = mycontext.masterreports.Where(x => x.libelle == mynameetatcavoir).FirstOrDefault(); ;
                    }
                    return _myetatcavoir;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatcavoir = value; }
        }

        /// <summary>
        /// Ticket report lookup. It pairs with myetatcticketsansprix, which reads its own name so
        /// the two can resolve to different rows.
        /// </summary>
        public static masterreport myetatcticket
        {
            get
            {
                try
                {
                    if (_myetatcticket == null)
                    {
                        _myetatcticket = mycontext.masterreports.Where(x => x.libelle == mynameetatcticket).FirstOrDefault();
                    }
                    return _myetatcticket;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatcticket = value; }
        }

        public static masterreport myetatcticketsansprix
        {
            get
            {
                try
                {
                    if (_myetatcticketsansprix == null)
                    {
                        _myetatcticketsansprix = mycontext.masterreports.Where(x => x.libelle == mynameetatcticketsansprix).FirstOrDefault();
                    }
                    return _myetatcticketsansprix;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatcticketsansprix = value; }
        }

        /// <summary>
        /// Lookup by mynameetatcbr. It is cached like the others and refreshed only through the
        /// setter.
        /// </summary>
        public static masterreport myetatcbr
        {
            get
            {
                try
                {
                    if (_myetatcbr == null)
                    {
                        _myetatcbr = mycontext.masterreports.Where(x => x.libelle == mynameetatcbr).FirstOrDefault();
                    }
                    return _myetatcbr;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatcbr = value; }
        }

        public static masterreport myetatcbrsansprix
        {
            get
            {
                try
                {
                    if (_myetatcbrsansprix == null)
                    {
                        _myetatcbrsansprix = mycontext.masterreports.Where(x => x.libelle == mynameetatcbrsansprix).FirstOrDefault();
                    }
                    return _myetatcbrsansprix;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatcbrsansprix = value; }
        }

        /// <summary>
        /// The supplier-side report properties from here to myetatfcommande are private, so only
        /// members of mycalcul can read or replace them. The lookup logic is the same as in the
        /// public ones.
        /// </summary>
        private static masterreport myetatfbr
        {
            get
            {
                try
                {
                    if (_myetatfbr == null)
                    {
                        _myetatfbr = mycontext.masterreports.Where(x => x.libelle == mynameetatfbr).FirstOrDefault(); ;
                    }
                    return _myetatfbr;
                }
                catch (Exception)
                {

                    return null;
                }

            }
            set { _myetatfbr = value; }
        }

        private static masterreport myetatfavoir
        {
            get
            {
                try
                {
                    if (_myetatfavoir == null)
                    {
                        _myetatfavoir = mycontext.masterreports.Where(x => x.libelle == mynameetatfavoir).FirstOrDefault(); ;
                    }
                    return _myetatfavoir;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatfavoir = value; }
        }

        private static masterreport myetatfbl
        {
            get
            {
                try
                {
                    if (_myetatfbl == null)
                    {
                        _myetatfbl = mycontext.masterreports.Where(x => x.libelle == mynameetatfbl).FirstOrDefault(); ;
                    }
                    return _myetatfbl;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatfbl = value; }
        }

        /// <summary>
        /// Private lookup by mynameetatffacture, using the same cache-or-query steps.
        /// </summary>
        private static masterreport myetatffacture
        {
            get
            {
                try
                {
                    if (_myetatffacture == null)
                    {
                        _myetatffacture = mycontext.masterreports.Where(x => x.libelle == mynameetatffacture).FirstOrDefault(); ;
                    }
                    return _myetatffacture;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatffacture = value; }
        }

        private static masterreport myetatfdevis
        {
            get
            {
                try
                {
                    if (_myetatfdevis == null)
                    {
                        _myetatfdevis = mycontext.masterreports.Where(x => x.libelle == mynameetatfdevis).FirstOrDefault(); ;
                    }
                    return _myetatfdevis;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatfdevis = value; }
        }



        /// <summary>
        /// Last of the supplier-side lookups. It returns null both when no row matches and when the
        /// query throws.
        /// </summary>
        private static masterreport myetatfcommande
        {
            get
            {
                try
                {
                    if (_myetatfcommande == null)
                    {
                        _myetatfcommande = mycontext.masterreports.Where(x => x.libelle == mynameetatfcommande).FirstOrDefault(); ;
                    }
                    return _myetatfcommande;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            set { _myetatfcommande = value; }
        }

        /// <summary>
        /// The single context shared by every query in this class. All report lookups except
        /// myetatcfacture, and all loaders, go through it.
        /// </summary>
        public static departmentContext mycontext
        {
            get
            {
                // The context is created lazily on the first read, so nothing connects until some
                // member needs data.
                if (_context == null) { _context = new departmentContext(); }
                return _context;
            }
            // Replacing the context affects every later query in the class. This setter does not
            // dispose the previous instance.
            set { _context = value; }
        }
        /// <summary>
        /// Builds a customer invoice ready to print: the header and its client are loaded
        /// separately through the model helpers, then joined in memory.
        /// </summary>
        public static cfacture GetcfactureInfoToPrint(cfacture obj)
        {
            try
            {

                // AsNoTracking keeps these read-only rows out of the shared context's change
                // tracker, so printing leaves no pending entities behind.
                var clt = client.GetclientInfo(mycontext.clients.AsNoTracking().Where(x => x.clientid == obj.clientid)).FirstOrDefault();
                var facture = cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x => x.cfactureid == obj.cfactureid)).FirstOrDefault();
                // If no invoice matches, facture is null and this assignment throws. The catch
                // then turns that into a null result. A missing client only leaves client set to
                // null.
                facture.client = clt;

                return facture;

            }
            catch (Exception)
            {

                return null;
            }

        }
        /// <summary>
        /// Loads a supplier quotation header by id. The fields are copied into a new fdevis through
        /// a projection, and the navigations are kept as entities of the shared context.
        /// </summary>
        public static fdevis GetfdevisInfoToPrint(fdevis obj)
        {
            try
            {

                var frs = fournisseur.GetfournisseurInfo(mycontext.fournisseurs).Where(x => x.fournisseurid == obj.fournisseurid).FirstOrDefault();
                // This only composes the query. Nothing reaches the database until FirstOrDefault
                // runs on the filtered query below.
                var devis2 = mycontext.fdeviss.Select(x => new fdevis()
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
                    totaltva = x.totaltva,
                    totalttc = x.totalttc,
                    totalqte = x.totalqte,
                    droittimbre = x.droittimbre,
                    user = x.user,
                    userid = x.userid

                });
                // The id filter is applied after the projection. Because the projection keeps
                // fdevisid, the filter still narrows to the single requested row, and null is
                // returned when none exists.
                var dev = devis2.Where(x => x.fdevisid == obj.fdevisid).FirstOrDefault();

                return dev;

            }
            catch (Exception)
            {

                return null;
            }

        }
        /// <summary>
        /// Loads a customer credit note for printing. The client is resolved first so it can be set
        /// directly on the projected object.
        /// </summary>
        public static cavoir GetcavoirInfoToPrint(cavoir obj)
        {
            try
            {

                // The client is read before the credit note query because clt is captured by the
                // projection below. Every projected cavoir receives this same client instance.
                var clt = client.GetclientInfo(mycontext.clients).Where(x => x.clientid == obj.clientid).FirstOrDefault();
                var avoir = mycontext.cavoirs.Select(x => new cavoir()
                {
                    cavoirid = x.cavoirid,
                    clientid = x.clientid,
                    client = clt,
                    siteid = x.siteid,
                    site = x.site,
                    cavoirnumero = x.cavoirnumero,
                    cavoirdate = x.cavoirdate,
                    numerointerne = x.numerointerne,
                    modepieceid = x.modepieceid,
                    modepiece = x.modepiece,
                    etatfactureid = x.etatfactureid,
                    etatfacture = x.etatfacture,
                    cloture = x.cloture,
                    datecreation = x.datecreation,
                    totalbrutht = x.totalbrutht,
                    remise = x.remise,
                    vremise = x.vremise,
                    totalnetht = x.totalnetht,
                    totaltva = x.totaltva,
                    droittimbre = x.droittimbre,
                    totalttc = x.totalttc,
                    acompte = x.acompte,
                    netapayer = x.netapayer,

                    totalqte = x.totalqte,

                    totalrs = x.totalrs,
                    rspaye = x.rspaye,
                    tauxrs = x.tauxrs,
                    cfactureid = x.cfactureid,
                    cfacture = x.cfacture,
                    description = x.description,
                    user = x.user,
                    userid = x.userid

                }).Where(x => x.cavoirid == obj.cavoirid).FirstOrDefault();

                // Returns null when no credit note has the requested cavoirid. In that case the
                // client lookup above has run for nothing.
                return avoir;

            }
            catch (Exception)
            {

                return null;
            }

        }


        /// <summary>
        /// Supplier invoice loader. It copies the header fields and navigations into a new ffacture
        /// and then filters by ffactureid.
        /// </summary>
        public static ffacture GetffacturesInfoToPrint(ffacture obj)
        {
            try
            {

                var frs = fournisseur.GetfournisseurInfo(mycontext.fournisseurs).Where(x => x.fournisseurid == obj.fournisseurid).FirstOrDefault();
                var fact2 = mycontext.ffactures.Select(x => new ffacture()
                {
                    ffactureid = x.ffactureid,
                    fdevisid = x.fdevisid,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    siteid = x.siteid,
                    site = x.site,
                    ffacturenumero = x.ffacturenumero,
                    ffacturedate = x.ffacturedate,
                    numerointerne = x.numerointerne,
                    modepieceid = x.modepieceid,
                    modepiece = x.modepiece,

                    etatfacture = x.etatfacture,
                    etatfactureid = x.etatfactureid,

                    datecreation = x.datecreation,
                    totalbrutht = x.totalbrutht,
                    remise = x.remise,
                    vremise = x.vremise,
                    totalnetht = x.totalnetht,
                    totaltva = x.totaltva,
                    totalttc = x.totalttc,
                    totalqte = x.totalqte,
                    droittimbre = x.droittimbre,
                    user = x.user,
                    userid = x.userid

                });
                // The projection ends up with fournisseur and site set from the context's
                // navigations, and FirstOrDefault returns null when the id is absent.
                var fact = fact2.Where(x => x.ffactureid == obj.ffactureid).FirstOrDefault();

                return fact;

            }
            catch (Exception)
            {

                return null;
            }

        }

        /// <summary>
        /// Supplier order loader. The projection also carries devise and description, which the
        /// supplier invoice projection leaves out.
        /// </summary>
        public static fcommande GetfcommandesInfoToPrint(fcommande obj)
        {
            try
            {

                var frs = fournisseur.GetfournisseurInfo(mycontext.fournisseurs).Where(x => x.fournisseurid == obj.fournisseurid).FirstOrDefault();
                var cmd2 = mycontext.fcommandes.Select(x => new fcommande()
                {
                    fcommandeid = x.fcommandeid,
                    fdevisid = x.fdevisid,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    siteid = x.siteid,
                    site = x.site,
                    fcommandenumero = x.fcommandenumero,
                    fcommandedate = x.fcommandedate,
                    numerointerne = x.numerointerne,
                    modepieceid = x.modepieceid,
                    modepiece = x.modepiece,
                    etatcommande = x.etatcommande,
                    etatcommandeid = x.etatcommandeid,
                    transfere = x.transfere,
                    datecreation = x.datecreation,
                    totalbrutht = x.totalbrutht,
                    remise = x.remise,
                    vremise = x.vremise,
                    totalnetht = x.totalnetht,
                    totaltva = x.totaltva,
                    totalttc = x.totalttc,
                    totalqte = x.totalqte,
                    deviseid = x.deviseid,
                    devise = x.devise,
                    user = x.user,
                    userid = x.userid,
                    description = x.description
                });
                // Filtering on fcommandeid after projecting works because the projected object
                // keeps that id. Only the first match is returned.
                var cmd = cmd2.Where(x => x.fcommandeid == obj.fcommandeid).FirstOrDefault();

                return cmd;

            }
            catch (Exception)
            {

                return null;
            }

        }


        /// <summary>
        /// Loads a customer order with its client and detail lines. The three pieces come from
        /// separate untracked queries and are joined in memory.
        /// </summary>
        public static ccommande GetcommandeInfo(ccommande obj)
        {
            try
            {
                var cmd = ccommande.GetcommandeInfo(mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == obj.ccommandeid)).FirstOrDefault();
                // client
                var clt = client.GetclientInfo(mycontext.clients.AsNoTracking().Where(x => x.clientid == obj.clientid)).FirstOrDefault();
                // The lines are queried by ccommandeid and wrapped in an ObservableCollection. If
                // cmd is null this line throws, and the method returns null.
                cmd.ccommandedets = new ObservableCollection<detcc>(detcc.GetProduitInfo(mycontext.detccs.AsNoTracking().Where(x => x.ccommandeid == obj.ccommandeid)));
                cmd.client = clt;
                return cmd;

            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Loads a costing sheet for printing. When lsprod is supplied, those lines are printed
        /// instead of the stored ones, so a caller can print lines it has not saved yet.
        /// </summary>
        public static chiffrage GetchiffrageInfoToPrint(chiffrage obj, List<detchiffrage> lsprod = null)
        {
            try
            {
                // client
                var clt = client.GetclientInfo(mycontext.clients.AsNoTracking().Where(x => x.clientid == obj.clientid)).FirstOrDefault();
                var facture = chiffrage.GetInfo(mycontext.chiffrages.AsNoTracking().Where(x => x.chiffrageid == obj.chiffrageid)).FirstOrDefault();
                // detail of produits
                if (lsprod == null)
                {
                    // With no list supplied, the stored detail lines are read without tracking and
                    // materialised before being wrapped.
                    var prods = detchiffrage.GetProduitInfo(mycontext.detchiffrages.AsNoTracking().Where(x => x.chiffrageid == obj.chiffrageid)).ToList();
                    facture.detchiffrages = new ObservableCollection<detchiffrage>(prods);
                }
                else
                {
                    // The supplied list is copied into a new ObservableCollection, so later
                    // changes to the caller's list do not alter what is printed.
                    facture.detchiffrages = new ObservableCollection<detchiffrage>(lsprod);
                }
                facture.client = clt;

                return facture;

            }
            catch (Exception)
            {

                return null;
            }

        }
        /// <summary>
        /// Loads a customer quotation with its client and lines. The lines are queried before the
        /// header, so they are read even when the header turns out to be missing.
        /// </summary>
        public static cdevis GetdevisInfoToPrint(cdevis obj)
        {
            try
            {

                // client
                var clt = client.GetclientInfo(mycontext.clients.AsNoTracking().Where(x => x.clientid == obj.clientid)).FirstOrDefault();
                // detail devis
                var prod = detcdevis.GetProduitInfo(mycontext.detcdeviss.AsNoTracking().Where(x => x.cdevisid == obj.cdevisid)).ToList();
                // devis
                var facture = cdevis.GetdevisInfo(mycontext.cdeviss.AsNoTracking().Where(x => x.cdevisid == obj.cdevisid)).FirstOrDefault();
                // A missing header leaves facture null, and this line throws. The catch then
                // returns null and the lines already read are discarded.
                facture.cdevisdets = new ObservableCollection<detcdevis>(prod);
                facture.client = clt;
                return facture;

            }
            catch (Exception)
            {

                return null;
            }

        }

        /// <summary>
        /// Loads a delivery note for printing. It first swaps the shared context for a fresh one,
        /// and the rest of the class uses the new context afterwards.
        /// </summary>
        public static cblt GetblInfoToPrint(cblt obj)
        {

            try
            {
                // A new context starts with an empty change tracker, so site, devise and user come
                // straight from the database instead of from instances the previous context was
                // already tracking.
                mycontext = new departmentContext();
                var clt = client.GetclientInfo(mycontext.clients).Where(x => x.clientid == obj.clientid).FirstOrDefault();

                // The client loaded above is captured into the projection. The filter on cbltid
                // then selects one note, and null is returned when none matches.
                var bl2 = mycontext.cblts.Select(x => new cblt()
                {
                    cbltid = x.cbltid,
                    clientid = x.clientid,
                    client = clt,
                    siteid = x.siteid,
                    site = x.site,
                    cbltnumero = x.cbltnumero,
                    cbltdate = x.cbltdate,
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
                    totaltva = x.totaltva,
                    totalttc = x.totalttc,
                    acompte = x.acompte,
                    netapayer = x.netapayer,
                    totalqte = x.totalqte,
                    description = x.description,
                    deviseid = x.deviseid,
                    devise = x.devise,
                    raison = x.raison,

                    userid = x.userid,
                    user = x.user

                }).Where(x => x.cbltid == obj.cbltid).FirstOrDefault();
                return bl2;

            }
            catch (Exception)
            {

                return null;
            }
        }

        /// <summary>
        /// Rounds a TTC price to a multiple of 0.05 (products flagged prixarrondi): the multiple at
        /// or below the price, plus 0.05 when the remainder is above 0.026. Example: 12.34 gives
        /// 246 steps = 12.30, remainder 0.04 > 0.026, so the result is 12.35; 12.32 gives 12.30.
        /// </summary>
        public static decimal arrondi005(decimal prix)
        {
            // The explicit cast to int throws OverflowException once prix divided by 0.05 exceeds
            // int.MaxValue, which happens for prices above about 107 million.
            int nbpas = (int)Math.Floor(prix / 0.05m);
            decimal multiple = 0.05m * nbpas;
            // Remainders of exactly 0.026 round down: 12.326 gives 12.30, while 12.327 gives
            // 12.35. For a negative price such as -0.01, Floor gives -1 step, or -0.05, and the
            // remainder -0.01 keeps that multiple.
            return prix % 0.05m <= 0.026m ? multiple : multiple + 0.05m;
        }



    }



}
