/*
 * Builds commission journal rows from the site's sales documents. PrintingRights picks one of two
 * variants: BC/VP documents, or BL/FACTURE/FACTUREX/FACTUREA/VI documents with one row per member
 * of the seller's team. The documents are taken either for one chosen employee within a date
 * range, or for all employees over a calendar month derived from settings.dtfin. Their stored
 * journalproduit rows are deleted, and then each line with positive quantity gets a commission
 * rate from its product's RolesPrSs, a row in commissions and an entry in detcbls capped by
 * tracked stock. Per-product, per-document totals are then appended to commissions.
 */
using DevExpress.Mvvm;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using System.Windows.Ink;
using DevExpress.Xpf.Grid;

namespace Galvalia.ViewModels
{
    public partial class produitcommissionViewModel : ViewModelBase
    {
        /// <summary>
        /// The constructor does all the work, so reading the documents and deleting their stored
        /// rows happen each time the view model is created.
        /// </summary>
        public produitcommissionViewModel()
        {
            // detcbls starts empty on each instance, so the stock-cap sums below only see lines
            // added during this run.
            detcbls = new ObservableCollection<detcbl>();
            // The rate is reset to 0 for every line, so a line with no matching rule gets rate 0
            // and valcommission 0.
            decimal tauxcommission = 0;
            // For any other PrintingRights value neither branch runs, and only the empty detcbls
            // is set up.
            if (PrintingRights == PrintingRights.ProductByEmployee)
            {

                // TimeIntervals supplies the range unless hlprt.donotdependoninterval is true, in
                // which case settings.dtdeb and settings.dtfin are used as they are.
                var interval = TimeIntervals();
                var dtdeb = settings.dtdeb;
                var dtfin = settings.dtfin;
                if (hlprt.donotdependoninterval == false)
                {
                    dtdeb = interval.start;
                    dtfin = interval.end;
                }

                employee emp;

                List<Model.cbl> lstcbl;

                if (hlprt.filteronemployee)
                {
                    // The first combo item's code is cast to employee, so cmbitems must hold at
                    // least one item whose code is an employee; otherwise indexing or the cast
                    // throws.
                    emp = (employee)hlprt.cmbitems[0].code;
                    // Only VALIDE or CLOTURE documents of type BC or VP for this employee and site
                    // are read, with both date bounds inclusive.
                    lstcbl = datasource.ListSQL<Model.cbl>("select * from CBLs where (cblstatus='VALIDE' or cblstatus='CLOTURE') and (cbltype='BC' or cbltype='VP') and siteid=@x1 and employeeid=@x0 and cbldate>=@x2 and cbldate<=@x3", new SqlParameter("@x0", emp.employeeid), new SqlParameter("@x1", settings.siteid), new SqlParameter("@x2", dtdeb), new SqlParameter("@x3", dtfin));
                }
                else
                {
                    // Adding 1 day, or 2 when dtfin is a Tuesday, selects the month. If dtfin is
                    // the last day of a month, the result falls in the next month and that whole
                    // month is taken. A Tuesday one day before the month's end also rolls over.
                    int index = settings.dtfin.DayOfWeek == DayOfWeek.Tuesday ? 2 : 1;
                    var month = settings.dtfin.AddDays(index).Month;
                    var year = settings.dtfin.AddDays(index).Year;
                    // dtdebut is day 1 of the chosen month, and dtfinn is its last day: day 30 for
                    // a 30-day month.
                    var dtdebut = new DateTime(year, month, 1);
                    var dtfinn = dtdebut.AddMonths(1).AddDays(-1);
                    index = dtfinn.DayOfWeek == DayOfWeek.Tuesday ? 1 : 1;
                    // Both bounds are inclusive, so the upper bound is the day after the month's
                    // last day. This period ignores dtdeb and dtfin.
                    dtfinn = dtfinn.AddDays(index);
                    // Without an employee filter only VALIDE documents count, while the
                    // employee-filtered query also accepts CLOTURE.
                    lstcbl = datasource.ListSQL<Model.cbl>("select * from CBLs where (cblstatus='VALIDE')and (cbltype='BC' or cbltype='VP') and siteid=@x0 and cbldate>=@x1 and cbldate<=@x2", new SqlParameter("@x0", settings.siteid), new SqlParameter("@x1", dtdebut), new SqlParameter("@x2", dtfinn));
                }
                // Stored rows of the documents being rebuilt are removed first, so a rerun does
                // not leave older journal rows next to the rebuilt ones.
                var docids = lstcbl.Select(c => c.cblid).ToList();
                // Unlike the delivery branch, commissions is not cleared here, so the duplicate
                // check below still matches rows already held in memory.
                datasource.DeleteWhere<journalproduit>(x => docids.Contains(x.docid));
                foreach(var l3 in lstcbl)
                {

                    // A document with no employee has no one to match rules against, so it adds
                    // neither journal rows nor detcbls entries.
                    if (l3.employee == null) continue;


                
                    // Each document's lines are read separately. Only lines of the current site
                    // with qte above 0 are kept.
                    var l2 = datasource.ListSQL<Model.detcbl>("select * from detcbls where siteid=@x0 and cblid=@x1 and qte>0" , new SqlParameter("@x0", settings.siteid), new SqlParameter("@x1", l3.cblid));
                    // This runs before produit is read. The loop below relies on produit, its
                    // RolesPrSs, detdoc with its doc, and cbl being set on every line.
                    datasource.readproduits_l2_l3(l2,l3);
                    // Each line (l1) is paired with its product (l2), so the loop can reach both
                    // without looking the product up again.
                    var l1 = l2.Select(p => new 
                    {l1=p,l2=p.produit}).ToList();

                    foreach (var a in l1)
                    {
                        
                        tauxcommission = 0;
                        // The first rule in RolesPrSs order wins if it belongs to the document's
                        // employee and matches the exact product, or the product's sousfamille
                        // with no product set, or names neither. Because of the break, list order
                        // decides rather than specificity. With a general 2% rule listed before a
                        // 5% product rule, the line gets 2%.
                        foreach (var x in a.l2.RolesPrSs)
                        {
                            if ((x.empid == l3.employee.employeeid && x.produitid == a.l1.produitid) || (x.empid == l3.employee.employeeid && x.sousfamilleid == a.l2.sousfamilleid && x.produitid == null) || (x.empid == l3.employee.employeeid && x.sousfamilleid == null && x.produitid == null))
                            {
                                tauxcommission = x.tauxcommission;
                                break;
                            }
                        }
                        // Journal rows are written only when either doscomby flag is true.
                        // Otherwise the line still goes through the stock step below.
                        if (settings.doscomby == true || hlprt.doscomby)
                        {
                                // Rows are matched on product, line, document and the line's
                                // detdoc ids. detdoc and detdoc.doc must therefore be non-null, or
                                // this lookup throws.
                                var justdoc = commissions.Where(x => x.produitid == a.l1.produitid && x.detid == a.l1.detcblid && x.docid == l3.cblid && x.stkdocid == a.l1.detdoc.doc.docid && x.docstkid == a.l1.detdoc.docid && x.docstkdetid == a.l1.detdocid).FirstOrDefault();
                                // An existing match is kept and no second row is added.
                                // valcommission is totalhtnet times the rate divided by 100: 200
                                // at 5 gives 10.
                                if(justdoc == null) 
                            commissions.Add(new journalproduit()
                            {
                                produitid = a.l1.produitid,
                                produit = a.l2,
                                docnumero = l3.cblnumero,
                                description = a.l1.description,
                                docid = l3.cblid,
                                detid = a.l1.detcblid,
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
                                date = l3.cbldate,
                                totalttcnet=a.l1.totalttcnet,
                                typeid=2,
                                doclibelle="BC",
                                doctype="Achat",
                                tiers=l3.client.nom,
                                commercial=l3.employee != null ? l3.employee.name : "",
                                tauxcommission=tauxcommission,
                                valcommission=a.l1.totalhtnet * tauxcommission / 100
                            });
                        }
                        // These are lines of the same product already collected in this run. When
                        // _rights is NotAllowed, only those of the current site are counted.
                        var lst = detcbls.Where(dd => dd.produitid == a.l1.produitid).ToList();
                        if (_rights == RightsTaken.NotAllowed)
                            lst = lst.Where(dd => dd.siteid == settings.siteid).ToList();
                        if (lst != null)
                        {
                            // x is the earlier quantities plus this line's. For example, earlier
                            // lines total 3 and this line has 2, so x is 5. With 4 units tracked,
                            // x is capped to 4 and the line's qte becomes 2 - 4 = -2.
                            var x = System.Convert.ToInt32(lst.Sum(o => o.qte) + a.l1.qte);
                            // producttrackdtos is a static list shared by every caller. With
                            // modestockages 2 only the current site's stock counts toward the cap.
                            var prdd = productstocks.CommandPattern.CommandInvoker.producttrackdtos.Where(o => o.produitid == a.l1.produitid);
                            if (settings.modestockages == 2)
                                prdd = prdd.Where(oo=>oo.siteid==settings.siteid).ToList();
                            var x2 = prdd.Sum(f => f.qte);
                            if (x > x2)
                                x = System.Convert.ToInt32(x2);

                            a.l1.qte = a.l1.qte - x;
                            // The line is stored with its reduced qte, so later lines of the same
                            // product sum that reduced value.
                            detcbls.Add(a.l1);
                            
                            // The display fields are copied from product and document. qteretour
                            // takes the already reduced qte.
                            a.l1.produit = a.l2;
                            a.l1.qteretour = a.l1.qte;
                            a.l1.cblnum = a.l1.cbl.cblnumero;
                            a.l1.prodcode = a.l1.produit.code;
                            a.l1.codebar = a.l1.produit.codebare;
                        }
                    }
                    
                }
                // Totals per product and document. The discount is recomputed from the sums:
                // totalht 100 and totalhtnet 90 give 10. It is 0 when totalht is not positive. The
                // rate used is the one of the group's own rows.
                var x1 = commissions.GroupBy(s => new { produitid = s.produitid, docid = s.docid }).Select(x => new journalproduit()
                {
                    produitid = x.Key.produitid,
                    remise = x.Sum(j => j.totalht) > 0 ? (1 - x.Sum(j => j.totalhtnet) / x.Sum(j => j.totalht)) * 100:0,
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
                    tauxcommission = x.Select(j => j.tauxcommission).FirstOrDefault(),
                    valcommission = x.Sum(j => j.totalhtnet) * x.Select(j => j.tauxcommission).FirstOrDefault() / 100
                });

                // The totals are appended after the per-line rows, so commissions then holds both
                // detail rows and one total per product and document.
                commissions.AddRange(x1);



            }
            else if (PrintingRights == PrintingRights.ProductByEmployee2)
            {

                // The date range is chosen the same way as in the order branch. It is only used
                // when filtering on one employee.
                var interval = TimeIntervals();
                var dtdeb = settings.dtdeb;
                var dtfin = settings.dtfin;
                if (hlprt.donotdependoninterval == false)
                {
                    dtdeb = interval.start;
                    dtfin = interval.end;
                }
                employee emp;

                List<Model.cbl> lstcbl;

                if (hlprt.filteronemployee)
                {
                    // As above, the first combo item must carry an employee code.
                    emp = (employee)hlprt.cmbitems[0].code;
                    lstcbl = datasource.ListSQL<Model.cbl>("select * from CBLs where (cblstatus='VALIDE' or cblstatus='CLOTURE') and (cbltype='BL' or cbltype='FACTURE' or cbltype='FACTUREX' or cbltype='FACTUREA' or cbltype='VI') and siteid=@x1 and employeeid=@x0 and cbldate>=@x2 and cbldate<=@x3", new SqlParameter("@x0", emp.employeeid), new SqlParameter("@x1", settings.siteid), new SqlParameter("@x2", dtdeb), new SqlParameter("@x3", dtfin));
                }
                else
                {
                    int index = settings.dtfin.DayOfWeek == DayOfWeek.Tuesday ? 2 : 1;
                    var month = settings.dtfin.AddDays(index).Month;
                    var year = settings.dtfin.AddDays(index).Year;
                    var dtdebut = new DateTime(year, month, 1);
                    var dtfinn = dtdebut.AddMonths(1).AddDays(-1);
                    index = dtfinn.DayOfWeek == DayOfWeek.Tuesday ? 1 : 1;
                    dtfinn = dtfinn.AddDays(index);
                    // Here the month query accepts both VALIDE and CLOTURE and covers the delivery
                    // and invoice types.
                    lstcbl = datasource.ListSQL<Model.cbl>("select * from CBLs where (cblstatus='VALIDE' or cblstatus='CLOTURE') and (cbltype='BL' or cbltype='FACTURE' or cbltype='FACTUREX' or cbltype='FACTUREA' or cbltype='VI') and siteid=@x0 and cbldate>=@x1 and cbldate<=@x2", new SqlParameter("@x0", settings.siteid), new SqlParameter("@x1", dtdebut), new SqlParameter("@x2", dtfinn));
                }
                // The in-memory list is cleared for the same documents as the stored rows, so the
                // duplicate check below does not skip lines that were just deleted.
                var docids = lstcbl.Select(c => c.cblid).ToList();
                commissions.RemoveRange(commissions.Where(x => docids.Contains(x.docid)));
                // The stored rows are deleted after the in-memory ones, for the same document ids.
                datasource.DeleteWhere<journalproduit>(x => docids.Contains(x.docid));
                foreach (var l3 in lstcbl)
                {
                

                    // Without an employee there is no rule owner and no team, so the document is
                    // skipped.
                    if (l3.employee == null) continue;

                    // As before, only this document's lines at the current site with qte above 0
                    // are read.
                    var l2 = datasource.ListSQL<Model.detcbl>("select * from detcbls where siteid=@x0 and cblid=@x1 and qte>0", new SqlParameter("@x0", settings.siteid), new SqlParameter("@x1", l3.cblid));
                    datasource.readproduits_l2_l3(l2, l3);
                    var l1 = l2.Select(p => new
                    { l1 = p, l2 = p.produit }).ToList();
                    foreach (var a in l1)
                    {
                        
                        tauxcommission = 0;
                        // The rate is looked up the same way as in the order branch: first match
                        // in list order, for the document's own employee.
                        foreach (var x in a.l2.RolesPrSs)
                        {
                            if ((x.empid == l3.employee.employeeid && x.produitid == a.l1.produitid) || (x.empid == l3.employee.employeeid && x.sousfamilleid == a.l2.sousfamilleid && x.produitid == null) || (x.empid == l3.employee.employeeid && x.sousfamilleid == null && x.produitid == null))
                            {
                                tauxcommission = x.tauxcommission;
                                break;
                            }
                        }
                        // Each member of the document employee's teammember list gets its own row
                        // carrying the same rate, amounts and commercial name, with employeeid set
                        // to the member. An empty team adds no rows for the line and skips the
                        // stock step.
                        foreach (var membre in l3.employee.teammember)
                        {
                            // The duplicate key adds employeeid, so the same line can hold one row
                            // per member but never two for one member.
                            var sousorddet = commissions.Where(x => x.produitid == a.l1.produitid && x.detid == a.l1.detcblid && x.docid == l3.cblid && x.stkdocid == a.l1.detdoc.doc.docid && x.docstkid == a.l1.detdoc.docid && x.docstkdetid == a.l1.detdocid && x.employeeid == membre.employeeid).FirstOrDefault();
                            if (sousorddet == null)
                                commissions.Add(new journalproduit()
                                {
                                    produitid = a.l1.produitid,
                                    produit = a.l2,
                                    docnumero = l3.cblnumero,
                                    description = a.l1.description,
                                    docid = l3.cblid,
                                    detid = a.l1.detcblid,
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
                                    date = l3.cbldate,
                                    totalttcnet = a.l1.totalttcnet,
                                    typeid = 2,
                                    doclibelle = "BL",
                                    doctype = "Vente",
                                    tiers = l3.client.nom,
                                    commercial = l3.employee != null ? l3.employee.name : "",
                                    tauxcommission = tauxcommission,
                                    valcommission = a.l1.totalhtnet * tauxcommission / 100,
                                    employeeid = membre.employeeid
                                });
                            emp = membre;
                            // These are lines of the same product already collected in this run,
                            // limited to the current site when _rights is NotAllowed.
                            var lst = detcbls.Where(dd => dd.produitid == a.l1.produitid).ToList();
                            if (_rights == RightsTaken.NotAllowed)
                                lst = lst.Where(dd => dd.siteid == settings.siteid).ToList();
                            if (lst != null && !detcbls.Contains(a.l1))
                            {
                                // The stock check runs once per line, on the first team member;
                                // later passes skip a line already in detcbls.
                                var x = System.Convert.ToInt32(lst.Sum(o => o.qte) + a.l1.qte);
                                // The cap uses the same static stock list and the same site filter
                                // as the order branch.
                                var prdd = productstocks.CommandPattern.CommandInvoker.producttrackdtos.Where(o => o.produitid == a.l1.produitid);
                                if (settings.modestockages == 2)
                                    prdd = prdd.Where(oo => oo.siteid == settings.siteid).ToList();
                                var x2 = prdd.Sum(f => f.qte);
                                if (x > x2)
                                    x = System.Convert.ToInt32(x2);


                                // The qte reduction works as in the order branch: 2 units with a
                                // capped x of 4 leave -2.
                                a.l1.qte = a.l1.qte - x;
                                detcbls.Add(a.l1);
                                
                                a.l1.produit = a.l2;
                                a.l1.qteretour = a.l1.qte;
                                a.l1.cblnum = a.l1.cbl.cblnumero;
                                a.l1.prodcode = a.l1.produit.code;
                                a.l1.codebar = a.l1.produit.codebare;

                            }
                        }


                    }
                    
                }
                // Same per-product, per-document totals as the order branch, with the rate of the
                // group's own rows.
                var x1 = commissions.GroupBy(s => new { produitid = s.produitid, docid = s.docid }).Select(x => new journalproduit()
                {
                    produitid = x.Key.produitid,
                    remise = x.Sum(j => j.totalht) > 0 ? (1 - x.Sum(j => j.totalhtnet) / x.Sum(j => j.totalht)) * 100 : 0,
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
                    tauxcommission = x.Select(j => j.tauxcommission).FirstOrDefault(),
                    valcommission = x.Sum(j => j.totalhtnet) * x.Select(j => j.tauxcommission).FirstOrDefault() / 100
                });
                // Groups are per product and document, not per member. Two member rows with qte 3
                // each give one total with qte 6, and its valcommission is computed on the summed
                // totalhtnet.
                commissions.AddRange(x1);
            }
        }

    }
}
