/*
 * Builds a sales commission sheet for the invoices in a date range and passes it to a report
 * viewer. Two queries run over invoice lines joined to their products and invoices, using the same
 * filters. The first groups lines per product, discount and invoice, and supplies the invoice
 * count and the net total. The second keeps one row per line, adds a commission rate read from the
 * database, and becomes the report's data. Each of the site, client, zone, commercial and
 * product-reference filters applies only when its flag is true.
 */
using System.Collections.Generic;
using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class produitcommissionViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// With isclient true, the invoice client ids are matched against disttfactiid. With
        /// istouslesproduits false, a product passes when tab contains its trimmed reference as a
        /// substring, so a short reference that appears inside a longer entry in tab also matches.
        /// </summary>
        public virtual void feuilllecommission(System.DateTime datedeb, System.DateTime datefin, System.Collections.Generic.List<int> distsiteid, System.Collections.Generic.List<long> disttfactiid, System.Collections.Generic.List<int> distzoneid, string tab, bool istouslesproduits, System.Collections.Generic.List<long> clients, System.Collections.Generic.List<long> commerciaux, bool isclient, bool iscommercial, bool iszone, bool issite, int ftype, System.Collections.Generic.List<int> dmotifs, System.Collections.Generic.List<int> defigure)
        {
            // Both queries are materialized with ToList inside this block, so neither is
            // enumerated after the context is disposed.
            using (Galvaliacontext db = new Galvaliacontext())
            {
                // The start bound is midnight of datedeb, so any time part of the argument is
                // dropped.
                System.DateTime? datedepart = datedeb.Date;
                // The end bound is the last millisecond of datefin's day. For example, datefin at
                // 15:30 becomes 23:59:59.999 of that day, so the inclusive comparison covers the
                // whole final day.
                System.DateTime? mydatefin = datefin.Date.AddDays(1).AddMilliseconds(-1);
                
                // Only lines of invoices typed "Facture de vente" inside the range are kept. Each
                // line is joined back to its invoice for its number, date, client and employee.
                // The rows are then grouped on produitid, remise and docid, so lines for the same
                // product at the same discount in one invoice merge into one row. For example, two
                // lines of that product with qte 2 and 3 give one row with qte 5 and summed
                // totals. Unit values such as ht, ttc and tva come from the first line of the
                // group.
                var fac = (from l1 in db.detcfacture
                           join l2 in db.produit on l1.produitid equals l2.produitid
                           where l1.cfacture.date >= datedepart && l1.cfacture.date <= mydatefin && l1.cfacture.typedoc == "Facture de vente"
                           && ((istouslesproduits == true) || (istouslesproduits == false && tab.Contains(l2.reference.Trim())))
                           && ((issite == true && distsiteid.Contains(l1.siteid)) || (issite == false))
                           && ((isclient == true && disttfactiid.Contains(l1.cfacture.clientid)) || (isclient == false))
                           && ((iszone == true && distzoneid.Contains(l1.cfacture.client.zoneid)) || (iszone == false))
                           && ((iscommercial == true && l1.cfacture.commercialid != null && commerciaux.Contains(l1.cfacture.commercialid.Value)) || (iscommercial == false))
                           select new cp<Galvalia.Model.detcfacture, Galvalia.Model.produit>(l1, l2)).Join(db.cfacture, a => a.l1.cfactureid, l3 => l3.cfactureid, (a, l3) =>
                    new Galvalia.Model.journalproduit
                    {
                        // One journalproduit is built per invoice line, with fixed typeid 3 and
                        // fixed labels. The commercial field falls back to an empty string when
                        // the invoice has no employee.
                        produitid = a.l1.produitid,
                        produit = a.l2,
                        docnumero = l3.cfacturenumero,
                        description = a.l1.description,
                        docid = l3.cfactureid,
                        detid = a.l1.detcfactureid,
                        clientid = l3.clientid,
                        familleid = a.l2.familleid,
                        sousfamilleid = a.l2.sousfamilleid,
                        categoryid = a.l2.categoryid,
                        qte = a.l1.qte,
                        qtetrans = a.l1.qtetrans,
                        transfere = false,
                        totalht = a.l1.totalht,
                        ht = a.l1.ht,
                        ttc = a.l1.ttc,
                        remise = a.l1.remise,
                        totalhtnet = a.l1.totalhtnet,
                        totalttc = a.l1.totalttcnet,
                        tva = a.l1.vtva,
                        siteid = a.l1.siteid,
                        date = l3.cfacturedate,
                        totalttcnet = a.l1.totalttcnet,
                        typeid = 3,
                        doclibelle = "Facture",
                        doctype = "Vente",
                        tiers = l3.client.nom,
                        commercial = l3.employee != null ? l3.employee.name : ""
                    })
                          .GroupBy(v => new { v.produitid, v.remise, v.docid })
                          .Select(x => new Galvalia.Model.journalproduit
                          {
                              produitid = x.Key.produitid,
                              remise = x.Key.remise,
                              produit = x.Select(j => j.produit).FirstOrDefault(),
                              ht = x.Select(j => j.ht).FirstOrDefault(),
                              qte = x.Sum(j => j.qte),
                              totalttc = x.Sum(j => j.totalttc),
                              totalttcnet = x.Sum(j => j.totalttcnet),
                              totalhtnet = x.Sum(j => j.totalhtnet),
                              qtetrans = x.Sum(j => j.qtetrans),
                              totalht = x.Sum(j => j.totalht),
                              ttc = x.Select(j => j.ttc).FirstOrDefault(),
                              tva = x.Select(j => j.tva).FirstOrDefault(),
                              typeid = x.Select(j => j.typeid).FirstOrDefault(),
                              clientid = x.Select(j => j.clientid).FirstOrDefault(),
                              siteid = x.Select(j => j.siteid).FirstOrDefault(),
                              familleid = x.Select(j => j.familleid).FirstOrDefault(),
                              sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(),
                              categoryid = x.Select(j => j.categoryid).FirstOrDefault(),
                              docid = x.Key.docid,
                              docnumero = x.Select(j => j.docnumero).FirstOrDefault(),
                              date = x.Select(j => j.date).FirstOrDefault(),
                              doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(),
                              doctype = x.Select(j => j.doctype).FirstOrDefault(),
                          })
                          .OrderByDescending(v => v.date)
                          .ThenByDescending(v => v.date)
                          .ToList();

                // The rate comes from the categorie row with categoryid 1. The isnull makes it 0
                // when that row is missing, and FirstOrDefault also gives 0 if no result comes
                // back, so the commission then comes out as zero rather than throwing.
                decimal tauxcommission = ExecSqlreqsql<Galvalia.Views.report.paraCommission>("select isnull((select TOP 1 taux from categorie where categoryid=1),0) as taux ", null).Select(x => x.taux).FirstOrDefault();

                // This query repeats the first query's filters so that the detail rows cover the
                // same lines as the header totals. It is not grouped and is not executed until
                // ToList below.
                var datasource = (from l1 in db.detcfacture
                                  join l2 in db.produit on l1.produitid equals l2.produitid
                                  where l1.cfacture.date >= datedepart && l1.cfacture.date <= mydatefin && l1.cfacture.typedoc == "Facture de vente"
                                  && ((istouslesproduits == true) || (istouslesproduits == false && tab.Contains(l2.reference.Trim())))
                                  && ((issite == true && distsiteid.Contains(l1.siteid)) || (issite == false))
                                  && ((isclient == true && disttfactiid.Contains(l1.cfacture.clientid)) || (isclient == false))
                                  && ((iszone == true && distzoneid.Contains(l1.cfacture.client.zoneid)) || (iszone == false))
                                  && ((iscommercial == true && l1.cfacture.commercialid != null && commerciaux.Contains(l1.cfacture.commercialid.Value)) || (iscommercial == false))
                                  select new cp<Galvalia.Model.detcfacture, Galvalia.Model.produit>(l1, l2)).Join(db.cfacture, a => a.l1.cfactureid, l3 => l3.cfactureid, (a, l3) =>
                                              new Galvalia.Model.journalproduit
                                              {
                                                  // The commission is the net line total times the
                                                  // rate over 100. For example, totalhtnet 250 with a
                                                  // rate of 4 gives valcommission 10.
                                                  produitid = a.l1.produitid,
                                                  produit = a.l2,
                                                  docnumero = l3.cfacturenumero,
                                                  description = a.l1.description,
                                                  docid = l3.cfactureid,
                                                  detid = a.l1.detcfactureid,
                                                  clientid = l3.clientid,
                                                  familleid = a.l2.familleid,
                                                  sousfamilleid = a.l2.sousfamilleid,
                                                  categoryid = a.l2.categoryid,
                                                  qte = a.l1.qte,
                                                  qtetrans = a.l1.qtetrans,
                                                  transfere = false,
                                                  totalht = a.l1.totalht,
                                                  ht = a.l1.ht,
                                                  ttc = a.l1.ttc,
                                                  remise = a.l1.remise,
                                                  totalhtnet = a.l1.totalhtnet,
                                                  totalttc = a.l1.totalttcnet,
                                                  tva = a.l1.vtva,
                                                  siteid = a.l1.siteid,
                                                  date = l3.cfacturedate,
                                                  totalttcnet = a.l1.totalttcnet,
                                                  typeid = 3,
                                                  doclibelle = "Facture",
                                                  doctype = "Vente",
                                                  tiers = l3.client.nom,
                                                  commercial = l3.employee != null ? l3.employee.name : "",
                                                  tauxcommission = tauxcommission,
                                                  valcommission = a.l1.totalhtnet * tauxcommission / 100
                                              });

                // This object carries the header values, the template path and the detail rows
                // that the report viewer consumes.
                Galvalia.Model.fichecommission ff = new Galvalia.Model.fichecommission();

                // The grouping key keeps docid, so counting distinct docid over the grouped rows
                // gives the number of distinct matched invoices. The count is 0 when nothing
                // matches.
                ff.nbrelivraison = fac.Select(x => x.docid).Distinct().Count();
                // Grouping sums totalhtnet within each group, so this equals the net total of
                // every matching line. The value is stored in the totalttc field.
                ff.totalttc = fac.Select(x => x.totalhtnet).Sum();
                // Both dates are formatted with the default DateTime string of the current
                // culture. The start shows midnight, while the end shows datefin as passed rather
                // than the adjusted end bound.
                ff.periode = "PERIODE DU " + datedepart + " <> AU " + datefin;
                // This fixed path is the report template location passed to the viewer.
                ff.root = "F:\\THEBEST_PRD\\Essai\\THEBest\\fichecommission.frx";
                // Running the detail query here, while the context is still open, is what fills
                // the report's rows.
                ff.data = datasource.ToList<Galvalia.Model.journalproduit>();
                Galvalia.Views.frmgenericreportview report = new Galvalia.Views.frmgenericreportview();
                // The report is generated from the filled model after all of its data has been
                // loaded.
                report.generereport(ff);
            }
        }
    }
}
