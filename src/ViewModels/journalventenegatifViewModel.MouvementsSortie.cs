/*
 * Builds one list of product movements for a date range from the detail lines of four kinds of
 * documents: ffactures, favoirs, fbrs and bonsorties. Each line is joined to its product and to
 * its header document, then projected into a journalproduit with a negated quantity, negated line
 * totals and a movementtypeid that tells which table it came from. The fields datedebut, datefin
 * and codesite must be set before the call. The two dates bound the header date at both ends, and
 * a non-null codesite switches to a second set of queries that also join clients and keep only
 * headers of that site. In each branch the four queries are chained with Concat and loaded in one
 * ToList call, so the list keeps the concatenation order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Controls.Grid;
using System.Windows.Controls;
using System.Windows.Threading;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Windows.Controls;
using System.Windows;
using DevExpress.Mvvm;

namespace Galvalia.ViewModels
{
    public partial class journalventenegatifViewModel : ViewModelBase
    {
        /// <summary>
        /// Reads datedebut, datefin and codesite at call time and returns a fully loaded list,
        /// never null. The list is empty when no line falls in the range, which includes the case
        /// where datedebut is later than datefin. No sorting is done here, so rows come grouped by
        /// source table in the order of the Concat calls, not by date.
        /// </summary>
        public IEnumerable<journalproduit> GetData()
        {
            // Each call opens its own context and queries the database afresh, so nothing is
            // cached between calls and later changes show up on the next call.
            GalvaliaCntext db = new GalvaliaCntext();
            // Starts empty and is then replaced by the ToList result of whichever branch runs. The
            // returned list is therefore empty only when the chosen queries match no line.
            var movements = new List<journalproduit>();
            // A null codesite means every site. This branch has no join to clients, so a header
            // whose clientid matches no client still yields rows. siteid and sitelibelle are never
            // assigned in this branch.
            if (this.codesite == null)
            {
                // Facture lines, tagged movementtypeid 3. The where keeps headers whose date lies
                // in the closed range from datedebut to datefin, with both ends included. ttc is
                // prixpublic plus prixpublic * tva, so tva acts as a rate: prixpublic 10 and tva
                // 0.2 give ht 10.00 and ttc 12.00. With a stored qte of 3, the row gets qte -3,
                // totalht -30.00 and totalttc -36.00.
                IEnumerable<journalproduit> reslts = (from l1 in db.detffactures
                              join l2 in db.produits
                              on l1.produitid equals l2.produitid
                              join l3 in db.ffactures
                              on l1.ffactureid equals l3.ffactureid
                              where l3.date >= datedebut && l3.date <= datefin
                              let totalht = Math.Round((decimal)(l1.qte * l1.prixpublic), 2)
                              let ht = Math.Round((decimal)(l1.prixpublic), 2)
                              let tva = Math.Round((decimal)(l1.prixpublic * l2.tva), 2)
                              let ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2)
                              let totalttc = Math.Round((decimal)(l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2)
                              let totalhtnet = 0
                              let qtetrans = 0
                              let categoryid = l2.categoryid
                              let category = db.categorys.FirstOrDefault(a => a.categoryid == categoryid)
                              let familleid = l2.familleid
                              let sousfamilleid = l2.sousfamilleid
                              let famille = db.familles.FirstOrDefault(a => a.familleid == familleid)
                              let sousfamille = db.sousfamilles.FirstOrDefault(a => a.familleid == familleid && a.sousfamilleid == sousfamilleid)
                              select new journalproduit()
                              {
                                  // date and timestamp come from the header, so every line of one
                                  // document shares them. Totals are computed from the unrounded
                                  // price, so they can differ from qte times the rounded ht:
                                  // prixpublic 1.114 with qte 10 gives ht 1.11 but totalht -11.14,
                                  // not -11.10. In this branch only these facture rows set
                                  // categoryid, and they set no document fields.
                                  date = l3.date,
                                  timestamp = l3.timestamp,
                                  produitid = l2.produitid,
                                  produit = l2,
                                  qte = -l1.qte,
                                  ht = Math.Round((decimal)(l1.prixpublic), 2),
                                  tva = l2.tva,
                                  ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2),
                                  totalht = Math.Round((decimal)(-l1.qte * l1.prixpublic), 2),
                                  totalttc = Math.Round((decimal)(-l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2),
                                  movementtypeid = 3,
                                  totalhtnet = 0,
                                  qtetrans = 0,
                                  categoryid = l2.categoryid,
                              });

                // Avoir lines, tagged movementtypeid 5, with the same date filter and the same
                // price arithmetic as the facture part.
                var reslts2 = (from l1 in db.detfavoirs
                               join l2 in db.produits
                               on l1.produitid equals l2.produitid
                               join l3 in db.favoirs
                               on l1.favoirid equals l3.favoirid
                               where l3.date >= datedebut && l3.date <= datefin
                               let totalht = Math.Round((decimal)(l1.qte * l1.prixpublic), 2)
                               let ht = Math.Round((decimal)(l1.prixpublic), 2)
                               let tva = Math.Round((decimal)(l1.prixpublic * l2.tva), 2)
                               let ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2)
                               let totalttc = Math.Round((decimal)(l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2)
                               let totalhtnet = 0
                               let qtetrans = 0
                               let categoryid = l2.categoryid
                               let category = db.categorys.FirstOrDefault(a => a.categoryid == categoryid)
                               let familleid = l2.familleid
                               let sousfamilleid = l2.sousfamilleid
                               let famille = db.familles.FirstOrDefault(a => a.familleid == familleid)
                               let sousfamille = db.sousfamilles.FirstOrDefault(a => a.familleid == familleid && a.sousfamilleid == sousfamilleid)
                               select new journalproduit()
                               {

                                   // The quantity is negated here as in every part, so a stored
                                   // qte of 4 becomes -4 and a stored -4 becomes 4. These rows set
                                   // neither categoryid nor any docid, doc, doctype, docnumero or
                                   // doclibelle value.
                                   date = l3.date,
                                   timestamp = l3.timestamp,
                                   produitid = l2.produitid,
                                   produit = l2,
                                   qte = -l1.qte,
                                   ht = Math.Round((decimal)(l1.prixpublic), 2),
                                   tva = l2.tva,
                                   ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2),
                                   totalht = Math.Round((decimal)(-l1.qte * l1.prixpublic), 2),
                                   totalttc = Math.Round((decimal)(-l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2),
                                   movementtypeid = 5,
                                   totalhtnet = 0,
                                   qtetrans = 0,
                               });
                // Concat only composes the parts. Nothing runs until ToList, and then the database
                // executes each part on its own.
                reslts = reslts.Concat(reslts2);
                // fbrs lines, tagged movementtypeid 4. The join and the arithmetic match the
                // facture part, with fbrid linking each line to its header.
                var reslts3 = (from l1 in db.detfbrs
                               join l2 in db.produits
                               on l1.produitid equals l2.produitid
                               join l3 in db.fbrs
                               on l1.fbrid equals l3.fbrid
                               where l3.date >= datedebut && l3.date <= datefin
                               let totalht = Math.Round((decimal)(l1.qte * l1.prixpublic), 2)
                               let ht = Math.Round((decimal)(l1.prixpublic), 2)
                               let tva = Math.Round((decimal)(l1.prixpublic * l2.tva), 2)
                               let ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2)
                               let totalttc = Math.Round((decimal)(l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2)
                               let totalhtnet = 0
                               let qtetrans = 0
                               let categoryid = l2.categoryid
                               let category = db.categorys.FirstOrDefault(a => a.categoryid == categoryid)
                               let familleid = l2.familleid
                               let sousfamilleid = l2.sousfamilleid
                               let famille = db.familles.FirstOrDefault(a => a.familleid == familleid)
                               let sousfamille = db.sousfamilles.FirstOrDefault(a => a.familleid == familleid && a.sousfamilleid == sousfamilleid)
                               select new journalproduit()
                               {
                                   // Like the avoir rows, these rows carry no document fields and
                                   // no categoryid in this branch. totalhtnet and qtetrans are
                                   // fixed at 0.
                                   date = l3.date,
                                   timestamp = l3.timestamp,
                                   produitid = l2.produitid,
                                   produit = l2,
                                   qte = -l1.qte,
                                   ht = Math.Round((decimal)(l1.prixpublic), 2),
                                   tva = l2.tva,
                                   ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2),
                                   totalht = Math.Round((decimal)(-l1.qte * l1.prixpublic), 2),
                                   totalttc = Math.Round((decimal)(-l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2),
                                   movementtypeid = 4,
                                   totalhtnet = 0,
                                   qtetrans = 0,
                               });
                // In this branch the order is facture rows, then avoir rows, then fbrs rows, then
                // bonsortie rows. The site branch appends fbrs before avoirs.
                reslts = reslts.Concat(reslts3);
                // Bonsortie lines, tagged movementtypeid 14. This is the only part of this branch
                // that fills remise, a computed totalhtnet and the document fields. remise is read
                // from the header l3, so every line of the same bon sortie subtracts the same full
                // header remise from its own total.
                var reslts4 = (from l1 in db.detbonsorties
                               join l2 in db.produits
                               on l1.produitid equals l2.produitid
                               join l3 in db.bonsorties
                               on l1.bonsortieid equals l3.bonsortieid
                               where l3.date >= datedebut && l3.date <= datefin
                               let totalht = Math.Round((decimal)(l1.qte * l1.prixpublic), 2)
                               let ht = Math.Round((decimal)(l1.prixpublic), 2)
                               let tva = Math.Round((decimal)(l1.prixpublic * l2.tva), 2)
                               let ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2)
                               let totalttc = Math.Round((decimal)(l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2)
                               let remise = Math.Round((decimal)(l3.remise), 2)
                               let totalhtnet = (totalht - remise)
                               let qtetrans = 0
                               let categoryid = l2.categoryid
                               let category = db.categorys.FirstOrDefault(a => a.categoryid == categoryid)
                               let familleid = l2.familleid
                               let sousfamilleid = l2.sousfamilleid
                               let famille = db.familles.FirstOrDefault(a => a.familleid == familleid)
                               let sousfamille = db.sousfamilles.FirstOrDefault(a => a.familleid == familleid && a.sousfamilleid == sousfamilleid)
                               select new journalproduit()
                               {
                                   // doclibelle is "N°:" followed by the document number, then "
                                   // Du " and the header date as dd-MM-yyyy, with a two-digit day
                                   // and month and a four-digit year. For totalhtnet, qte 2,
                                   // prixpublic 12.50 and remise 0 give totalht -25.00 and
                                   // totalhtnet -25.00. A remise of 30 gives -(25 - 30) = 5.00, so
                                   // the sign flips when the remise exceeds the line total.
                                   date = l3.date,
                                   timestamp = l3.timestamp,
                                   produitid = l2.produitid,
                                   produit = l2,
                                   qte = -l1.qte,
                                   docid = l3.bonsortieid,
                                   doc = "Bon Sortie",
                                   doctype = "BS",
                                   docnumero = l3.bonsortienumero,
                                   doclibelle = "N°:" + l3.bonsortienumero + " Du " + l3.date.ToString("dd-MM-yyyy"),
                                   ht = Math.Round((decimal)(l1.prixpublic), 2),
                                   tva = l2.tva,
                                   ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2),
                                   totalht = Math.Round((decimal)(-l1.qte * l1.prixpublic), 2),
                                   totalttc = Math.Round((decimal)(-l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2),
                                   movementtypeid = 14,
                                   remise = Math.Round((decimal)(l3.remise), 2),
                                   totalhtnet = Math.Round((decimal)(-(totalht - remise)), 2),
                                   qtetrans = 0,
                               });
                // Appends the last part. All four queries stay unexecuted until the next line.
                reslts = reslts.Concat(reslts4);
                // Runs each composed part against the database and copies the rows into one list.
                // There is no catch here, so a translation or database error reaches the caller.
                movements = reslts.ToList();
            }
            else
            {
                // Site branch. Facture lines are also inner-joined to clients on the header
                // clientid, so headers without a matching client are dropped. The header siteid is
                // compared with codesite cast to int, which is safe here because this branch runs
                // only when codesite is not null.
                IEnumerable<journalproduit> reslts = (from l1 in db.detffactures
                              join l2 in db.produits
                              on l1.produitid equals l2.produitid
                              join l3 in db.ffactures
                              on l1.ffactureid equals l3.ffactureid
                              join c in db.clients
                              on l3.clientid equals c.clientid
                              where l3.date >= datedebut && l3.date <= datefin && l3.siteid == (int)codesite
                              let totalht = Math.Round((decimal)(l1.qte * l1.prixpublic), 2)
                              let ht = Math.Round((decimal)(l1.prixpublic), 2)
                              let tva = Math.Round((decimal)(l1.prixpublic * l2.tva), 2)
                              let ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2)
                              let totalttc = Math.Round((decimal)(l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2)
                              let totalhtnet = 0
                              let qtetrans = 0
                              let categoryid = l2.categoryid
                              let category = db.categorys.FirstOrDefault(a => a.categoryid == categoryid)
                              let familleid = l2.familleid
                              let sousfamilleid = l2.sousfamilleid
                              let famille = db.familles.FirstOrDefault(a => a.familleid == familleid)
                              let sousfamille = db.sousfamilles.FirstOrDefault(a => a.familleid == familleid && a.sousfamilleid == sousfamilleid)
                              select new journalproduit()
                              {

                                  // siteid and sitelibelle come from the joined client, not from
                                  // the header whose siteid was filtered. If the two differ, a row
                                  // can show a site other than codesite. Unlike the all-sites
                                  // branch, facture rows here get docid, "Facture", "FA",
                                  // docnumero and doclibelle, but no categoryid.
                                  siteid = c.siteid,
                                  sitelibelle = c.site,
                                  date = l3.date,
                                  timestamp = l3.timestamp,
                                  produitid = l2.produitid,
                                  produit = l2,
                                  qte = -l1.qte,
                                  docid = l3.ffactureid,
                                  doc = "Facture",
                                  doctype = "FA",
                                  docnumero = l3.ffacturenumero,
                                  doclibelle = "N°:" + l3.ffacturenumero + " Du " + l3.date.ToString("dd-MM-yyyy"),
                                  ht = Math.Round((decimal)(l1.prixpublic), 2),
                                  tva = l2.tva,
                                  ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2),
                                  totalht = Math.Round((decimal)(-l1.qte * l1.prixpublic), 2),
                                  totalttc = Math.Round((decimal)(-l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2),
                                  movementtypeid = 3,
                                  totalhtnet = 0,
                                  qtetrans = 0,

                              });
                // fbrs lines for the chosen site, tagged movementtypeid 4. They use the same
                // client join and site filter as the facture part, so fbrs headers without a
                // matching client are dropped too.
                var reslts3 = (from l1 in db.detfbrs
                               join l2 in db.produits
                               on l1.produitid equals l2.produitid
                               join l3 in db.fbrs
                               on l1.fbrid equals l3.fbrid
                               join c in db.clients
                               on l3.clientid equals c.clientid
                               where l3.date >= datedebut && l3.date <= datefin && l3.siteid == (int)codesite
                               let totalht = Math.Round((decimal)(l1.qte * l1.prixpublic), 2)
                               let ht = Math.Round((decimal)(l1.prixpublic), 2)
                               let tva = Math.Round((decimal)(l1.prixpublic * l2.tva), 2)
                               let ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2)
                               let totalttc = Math.Round((decimal)(l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2)
                               let totalhtnet = 0
                               let qtetrans = 0
                               let categoryid = l2.categoryid
                               let category = db.categorys.FirstOrDefault(a => a.categoryid == categoryid)
                               let familleid = l2.familleid
                               let sousfamilleid = l2.sousfamilleid
                               let famille = db.familles.FirstOrDefault(a => a.familleid == familleid)
                               let sousfamille = db.sousfamilles.FirstOrDefault(a => a.familleid == familleid && a.sousfamilleid == sousfamilleid)
                               select new journalproduit()
                               {
                                   // Tagged with doc "Retour sur facture" and doctype "RS". docid
                                   // and docnumero come from the fbrs header, and doclibelle uses
                                   // the same "N°:… Du dd-MM-yyyy" pattern.
                                   siteid = c.siteid,
                                   sitelibelle = c.site,
                                   date = l3.date,
                                   timestamp = l3.timestamp,
                                   produitid = l2.produitid,
                                   produit = l2,
                                   qte = -l1.qte,
                                   docid = l3.fbrid,
                                   doc = "Retour sur facture",
                                   doctype = "RS",
                                   docnumero = l3.fbrnumero,
                                   doclibelle = "N°:" + l3.fbrnumero + " Du " + l3.date.ToString("dd-MM-yyyy"),
                                   ht = Math.Round((decimal)(l1.prixpublic), 2),
                                   tva = l2.tva,
                                   ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2),
                                   totalht = Math.Round((decimal)(-l1.qte * l1.prixpublic), 2),
                                   totalttc = Math.Round((decimal)(-l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2),
                                   movementtypeid = 4,
                                   totalhtnet = 0,
                                   qtetrans = 0,
                               });
                // Here fbrs rows come directly after facture rows, which differs from the order
                // used when codesite is null.
                reslts = reslts.Concat(reslts3);
                // Avoir lines for the chosen site, tagged movementtypeid 5. They go through the
                // same client join and site filter as the parts above.
                var reslts2 = (from l1 in db.detfavoirs
                               join l2 in db.produits
                               on l1.produitid equals l2.produitid
                               join l3 in db.favoirs
                               on l1.favoirid equals l3.favoirid
                               join c in db.clients
                               on l3.clientid equals c.clientid
                               where l3.date >= datedebut && l3.date <= datefin && l3.siteid == (int)codesite
                               let totalht = Math.Round((decimal)(l1.qte * l1.prixpublic), 2)
                               let ht = Math.Round((decimal)(l1.prixpublic), 2)
                               let tva = Math.Round((decimal)(l1.prixpublic * l2.tva), 2)
                               let ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2)
                               let totalttc = Math.Round((decimal)(l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2)
                               let totalhtnet = 0
                               let qtetrans = 0
                               let categoryid = l2.categoryid
                               let category = db.categorys.FirstOrDefault(a => a.categoryid == categoryid)
                               let familleid = l2.familleid
                               let sousfamilleid = l2.sousfamilleid
                               let famille = db.familles.FirstOrDefault(a => a.familleid == familleid)
                               let sousfamille = db.sousfamilles.FirstOrDefault(a => a.familleid == familleid && a.sousfamilleid == sousfamilleid)
                               select new journalproduit()
                               {

                                   // These rows set docid, docnumero and doclibelle but leave doc
                                   // and doctype unassigned, unlike the facture, fbrs and
                                   // bonsortie rows of this branch.
                                   siteid = c.siteid,
                                   sitelibelle = c.site,
                                   date = l3.date,
                                   timestamp = l3.timestamp,
                                   produitid = l2.produitid,
                                   produit = l2,
                                   qte = -l1.qte,
                                   docid = l3.favoirid,
                                   docnumero = l3.favoirnumero,
                                   doclibelle = "N°:" + l3.favoirnumero + " Du " + l3.date.ToString("dd-MM-yyyy"),
                                   ht = Math.Round((decimal)(l1.prixpublic), 2),
                                   tva = l2.tva,
                                   ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2),
                                   totalht = Math.Round((decimal)(-l1.qte * l1.prixpublic), 2),
                                   totalttc = Math.Round((decimal)(-l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2),
                                   movementtypeid = 5,
                                   totalhtnet = 0,
                                   qtetrans = 0,

                               });
                // Appends the avoir rows after the fbrs rows.
                reslts = reslts.Concat(reslts2);
                // Bonsortie lines for the chosen site, tagged movementtypeid 14. As in the
                // all-sites branch, remise comes from the header and is subtracted in full from
                // each line's positive totalht before negation.
                var reslts4 = (from l1 in db.detbonsorties
                               join l2 in db.produits
                               on l1.produitid equals l2.produitid
                               join l3 in db.bonsorties
                               on l1.bonsortieid equals l3.bonsortieid
                               join c in db.clients
                               on l3.clientid equals c.clientid
                               where l3.date >= datedebut && l3.date <= datefin && l3.siteid == (int)codesite
                               let totalht = Math.Round((decimal)(l1.qte * l1.prixpublic), 2)
                               let ht = Math.Round((decimal)(l1.prixpublic), 2)
                               let tva = Math.Round((decimal)(l1.prixpublic * l2.tva), 2)
                               let ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2)
                               let totalttc = Math.Round((decimal)(l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2)
                               let remise = Math.Round((decimal)(l3.remise), 2)
                               let totalhtnet = (totalht - remise)
                               let qtetrans = 0
                               let categoryid = l2.categoryid
                               let category = db.categorys.FirstOrDefault(a => a.categoryid == categoryid)
                               let familleid = l2.familleid
                               let sousfamilleid = l2.sousfamilleid
                               let famille = db.familles.FirstOrDefault(a => a.familleid == familleid)
                               let sousfamille = db.sousfamilles.FirstOrDefault(a => a.familleid == familleid && a.sousfamilleid == sousfamilleid)
                               select new journalproduit()
                               {
                                   // totalhtnet is built from the let value totalht, which uses
                                   // the quantity before negation, and is then negated like the
                                   // totalht field. For example, qte 3, prixpublic 10 and remise 5 give
                                   // totalht -30.00 and totalhtnet -(30 - 5) = -25.00.
                                   siteid = c.siteid,
                                   sitelibelle = c.site,
                                   date = l3.date,
                                   timestamp = l3.timestamp,
                                   produitid = l2.produitid,
                                   produit = l2,
                                   qte = -l1.qte,
                                   docid = l3.bonsortieid,
                                   doc = "Bon Sortie",
                                   doctype = "BS",
                                   docnumero = l3.bonsortienumero,
                                   doclibelle = "N°:" + l3.bonsortienumero + " Du " + l3.date.ToString("dd-MM-yyyy"),
                                   ht = Math.Round((decimal)(l1.prixpublic), 2),
                                   tva = l2.tva,
                                   ttc = Math.Round((decimal)(l1.prixpublic + l1.prixpublic * l2.tva), 2),
                                   totalht = Math.Round((decimal)(-l1.qte * l1.prixpublic), 2),
                                   totalttc = Math.Round((decimal)(-l1.qte * (l1.prixpublic + l1.prixpublic * l2.tva)), 2),
                                   movementtypeid = 14,
                                   remise = Math.Round((decimal)(l3.remise), 2),
                                   totalhtnet = Math.Round((decimal)(-(totalht - remise)), 2),
                                   qtetrans = 0,
                               });
                // Appends the last part, giving the final order facture, fbrs, avoir, bonsortie
                // for this branch.
                reslts = reslts.Concat(reslts4);
                // The parts of this branch are queried here, each on its own.
                movements = reslts.ToList();
            }
            // Returns the already loaded list, so enumerating the result again does not query the
            // database.
            return movements;
        }
    }
}
