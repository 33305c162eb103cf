/*
 * Builds detached, print-ready copies of invoice lines, tickets and fichesuiveuse records from the
 * shared static mycontext. Each header is projected into a new object, with its client and detail
 * lines loaded beforehand and attached as finished values. For a fichesuiveuse, the detail lines
 * are sorted by a property named at run time through a built lambda, and each line gets a lot text
 * assembled from its detlotfichesuiveuse rows. The print loaders return null when the record is
 * not found or when any step throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq.Expressions;

using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Collections;
using System.Net.Http;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Holds the enriched ticket-line query in an instance, so the projection lambda below
        /// reaches it through a member of this object.
        /// </summary>
        class tb
        {
            public IQueryable<detcticket>? mydetcticket { get; set; }


        }
        /// <summary>
        /// Copies each invoice line field by field and attaches the matching ticket line and the
        /// ticket number as text. The result is still a deferred query and nothing runs until it is
        /// enumerated. An invoice line with no ticket line sharing its detcticketid gets a null
        /// detcticket.
        /// </summary>
        public static IQueryable<detcfacture>? GetdetfactureticketInfo(IQueryable<detcfacture> query, IQueryable<detcticket> mydetcticket)
        {
            var mytb = new tb();
            mytb.mydetcticket = mydetcticket;
            // The raw argument is replaced by the query with product information, so only the
            // enriched form is used from here on.
            mytb.mydetcticket = detcticket.GetProduitInfo(mytb.mydetcticket);
            return query.Select(x => new detcfacture
            {
                detcfactureid = x.detcfactureid,
                produitid = x.produitid,
                produit = x.produit,
                cfactureid = x.cfactureid,
                ht = x.ht,
                qte = x.qte,
                qtetrans = x.qtetrans,
                totalht = x.totalht,
                totalhtnet = x.totalhtnet,
                ttc = x.ttc,
                remise = x.remise,
                remise2 = x.remise2,
                totalttc = x.totalttc,
                totalttcnet = x.totalttcnet,
                taxe1 = x.taxe1,
                taxe2 = x.taxe2,
                taxe3 = x.taxe3,
                taxe4 = x.taxe4,
                tva = x.tva,
                vtaxe1 = x.vtaxe1,
                vtaxe2 = x.vtaxe2,
                vtaxe3 = x.vtaxe3,
                vtaxe4 = x.vtaxe4,
                vtva = x.vtva,
                detcticketid = x.detcticketid,
                detcticket = mytb.mydetcticket.FirstOrDefault(v => v.detcticketid == x.detcticketid),
                siteid = x.siteid,
                site = x.site,
                date = x.date,
                cticketnumero = x.detcticket.cticket.cticketnumero.ToString(),
                description = x.description,
            }
               );
        }

        /// <summary>
        /// Loads the ticket whose id matches obj.cticketid. The client and the ticket lines are
        /// fetched first and plugged into the projected ticket as already-built values. The result
        /// is null if no ticket matches.
        /// </summary>
        public static cticket GetTicketInfoToPrint(cticket obj)
        {


            try
            {

                // Runs immediately. clt is null when no client has obj.clientid, and the ticket is
                // then returned without a client.
                client? clt = client.GetclientInfo(mycontext.clients, false).Where(x => x.clientid == obj.clientid).FirstOrDefault();
                // Materialises the ticket's lines in memory, so the projection receives a filled
                // collection rather than a query.
                var mydet = new ObservableCollection<detcticket>(detcticket.GetProduitInfo(mycontext!.detctickets).Where(x => x.cticketid == obj.cticketid));
                return mycontext.ctickets.Select(x => new cticket()
                {
                    cticketid = x.cticketid,
                    clientid = x.clientid,
                    client = clt,
                    siteid = x.siteid,
                    site = x.site,
                    cticketnumero = x.cticketnumero,
                    cticketdate = x.cticketdate,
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
                    cticketdets = mydet
                }).Where(x => x.cticketid == obj.cticketid).FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Any failure gives null, the same result as a ticket that does not exist.
                return null;
            }

        }


        /// <summary>
        /// Builds x =&gt; (object)x.name for whatever type is passed. The type parameter hides the
        /// model class of the same name. The conversion to object boxes value-type properties so
        /// one expression type fits every column, e.g. "phaseproductionid" gives x =&gt;
        /// (object)x.phaseproductionid. When name is not a property of the type,
        /// Expression.Property throws, the message is shown in a box and null is returned.
        /// </summary>
        public static Expression<Func<fichesuiveusedet, object>>? GetDefaultSortExpression<fichesuiveusedet>(string name)
        {
            Expression<Func<fichesuiveusedet, object>>? mylist = null;


            try
            {

                var parameter = System.Linq.Expressions.Expression.Parameter(typeof(fichesuiveusedet), "x");
                ParameterExpression? myparameter = null;
                if (myparameter == null)
                {
                    myparameter = parameter;

                }

                mylist = System.Linq.Expressions.Expression.Lambda<Func<fichesuiveusedet, object>>(System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(
                myparameter, name),
                typeof(object)), parameter);



            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return mylist;

        }
        public static Expression<Func<nomenclaturedet, object>>? GetDefaultSortExpression2<nomenclaturedet>(string name)
        {
            Expression<Func<nomenclaturedet, object>>? mylist = null;


            try
            {

                var parameter = System.Linq.Expressions.Expression.Parameter(typeof(Galvalia.Model.fichesuiveusedet), "x");
                ParameterExpression? myparameter = null;
                if (myparameter == null)
                {
                    myparameter = parameter;

                }
                System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(
                myparameter, name),
                typeof(object));




            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return mylist;

        }




        /// <summary>
        /// Joins the lot rows of one detail line into display text. Each row with a non-empty lot
        /// adds "N°:lot", then " DLC:" and the short date if dlc is set, then a new line
        /// "FRS:supplier" when fournisseur is not empty. Entries are separated by CRLF, e.g. lots A
        /// with a DLC and B give "N°:A DLC:date\r\nN°:B". Rows with a null or empty lot add
        /// nothing.
        /// </summary>
        static string getlotinfo(long id, IEnumerable<detlotfichesuiveuse> querylot)
        {
            var mylot = "";
            try
            {
                // Filtering happens in memory on the passed sequence, so that sequence is
                // enumerated again on every call.
                foreach (var mylt in querylot.Where(x => x.fichesuiveusedetid == id))
                {
                    if (mylt.lot != null && mylt.lot != "")
                    {
                        if (mylot != "")
                        {
                            mylot = mylot + "\r\n";
                        }
                        mylot = mylot + "N°:" + mylt.lot;
                        if (mylt.dlc != null)
                        {
                            mylot = mylot + " DLC:" + mylt.dlc.Value.ToShortDateString();
                        }
                        if (mylt.fournisseur != "")
                        {
                            mylot = mylot + "\r\nFRS:" + mylt.fournisseur;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
            }

            // Because the catch is empty, the text built before an exception is still returned.
            return mylot;
        }
        /// <summary>
        /// Loads a fichesuiveuse for printing, with its detail lines sorted by filed_name. Only the
        /// exact value "Ascending" sorts ascending; any other stort_type sorts descending. Each
        /// detail line then gets its lot text before the header is projected and filled with the
        /// client and the lines.
        /// </summary>
        public static fichesuiveuse GetfichesuiveuseInfoToPrint(fichesuiveuse obj, string filed_name, string stort_type)
        {

            try
            {

                client? clt = client.GetclientInfo(mycontext!.clients.AsNoTracking(), false).Where(x => x.clientid == obj.clientid).FirstOrDefault();
                // stort_type is forced to "Ascending" only when no field is given. A null field
                // name with a stort_type passed by the caller still sorts ascending by
                // pourcentage.
                if (filed_name == null)
                {
                    filed_name = "pourcentage";
                    stort_type = "Ascending";
                }

                ObservableCollection<fichesuiveusedet> mydet = null;
                var query_det_url = "";


                try
                {
                    // Expression.Property resolves one member only, so this dotted path cannot be
                    // used as given and is sorted by the phase id instead.
                    if (filed_name == "phaseproduction.libelle")
                    {
                        filed_name = "phaseproductionid";
                    }
                    var expression = GetDefaultSortExpression<fichesuiveusedet>(filed_name);
                    // A null expression means the builder failed and already showed its message,
                    // so the sort falls back to phaseproductionid.
                    if (expression == null)
                    {
                        expression = GetDefaultSortExpression<fichesuiveusedet>("phaseproductionid");
                    }

                    if (stort_type == "Ascending")
                    {
                        // Building the ObservableCollection runs the query. If it throws, for
                        // example because the sort cannot be translated, the catch leaves
                        // query_det_url empty.
                        mydet = new ObservableCollection<fichesuiveusedet>(fichesuiveusedet.GetfichesuivedetInfo(mycontext.fichesuiveusedets.AsNoTracking()).Where(x => x.fichesuiveuseid == obj.fichesuiveuseid).OrderBy(expression));

                    }
                    else
                    {

                        mydet = new ObservableCollection<fichesuiveusedet>(fichesuiveusedet.GetfichesuivedetInfo(mycontext.fichesuiveusedets.AsNoTracking()).Where(x => x.fichesuiveuseid == obj.fichesuiveuseid).OrderByDescending(expression));

                    }
                    // query_det_url only serves as a marker that the sorted load finished.
                    query_det_url = "fini";

                }
                catch (Exception e)
                {


                }
                if (query_det_url == "")
                {
                    // The fallback reloads the same lines unsorted.
                    mydet = new ObservableCollection<fichesuiveusedet>(fichesuiveusedet.GetfichesuivedetInfo(mycontext.fichesuiveusedets.AsNoTracking()).Where(x => x.fichesuiveuseid == obj.fichesuiveuseid));
                }
                if (mydet.FirstOrDefault() != null)
                {
                    // The lots of the whole sheet are read once, then split per detail line by
                    // fichesuiveusedetid inside getlotinfo.
                    var detlot = detlotfichesuiveuse.GetdetlotInfo(mycontext.detlotfichesuiveuses.AsNoTracking().Where(x => x.fichesuiveuseid == obj.fichesuiveuseid)).AsEnumerable();
                    foreach (var det in mydet)
                    {
                        det.lot = getlotinfo(det.fichesuiveusedetid, detlot);

                    }
                }


                // The Where runs on the projected fichesuiveuseid, which is copied straight from
                // the row. uniteproduction is read through the produit and unite navigations.
                return mycontext.fichesuiveuses.Select(x => new fichesuiveuse()
                {
                    fichesuiveuseid = x.fichesuiveuseid,
                    clientid = x.clientid,
                    client = clt,
                    produitid = x.produitid,
                    produit = x.produit,
                    nomenclatureid = x.nomenclatureid,
                    nomenclature = x.nomenclature,
                    siteid = x.siteid,
                    site = x.site,
                    fichesuiveusenumero = x.fichesuiveusenumero,
                    fichesuiveusedate = x.fichesuiveusedate,
                    numerointerne = x.numerointerne,
                    etatfichesuiveuseid = x.etatfichesuiveuseid,
                    etatfichesuiveuse = x.etatfichesuiveuse,
                    transfere = x.transfere,
                    datecreation = x.datecreation,
                    qte = x.qte,
                    cout = x.cout,
                    ccommandeid = x.ccommandeid,
                    ccommande = x.ccommande,
                    description = x.description,
                    fichesuiveuseItems = mydet,
                    uniteproduction = x.produit.unite.uniteproduction,

                    numerolot = x.numerolot,
                    modeoperatoire = x.modeoperatoire,
                    ph = x.ph,
                    phreel = x.phreel,
                    observation = x.observation
                }).Where(x => x.fichesuiveuseid == obj.fichesuiveuseid).FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Null here also covers a failure of the unsorted fallback load or of the lot
                // lookup.
                return null;
            }

        }

    }


}
