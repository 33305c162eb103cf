/*
 * Builds per-product purchase journals by reading document detail lines through Entity Framework
 * Core, turning each document group into a journalproduit row and merging rows that share a
 * produitid. ListeCommande starts from the class's ListeReceptiondevis rows and adds quote and
 * order detail rows, merging them. It then merges in delivery note detail rows.
 * ListeReceptionavoir merges delivery note rows with ffacture detail rows. Each source follows the
 * same path: a detail-to-produit join grouped by document id, a header table grouped by the same
 * id from a separate context, and header lookups done in memory for each field.
 */
using DevExpress.Mvvm;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore.Update;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using System.Windows.Controls;
using DsxGridCtrl;

namespace Galvalia.ViewModels
{
    public partial class journalventenegatifViewModel : ViewModelBase
    {
        /// <summary>
        /// Merged order totals per product. Quote receptions, quote details and order details are
        /// summed first, then delivery note details are added.
        /// </summary>
        public List<journalproduit> ListeCommande
        {

            // Runs three merge stages: ListeReceptiondevis rows alone, then those rows plus quote
            // and order detail rows, then that result plus delivery note detail rows. Grouping
            // happens in memory on lists that are already loaded, so a product's totals are the
            // plain sum of every row that reaches each stage.
            get
            {
                var cde = ListeReceptioncommande.GroupBy(x => x.produitid).ToList();
                // Only these quote groups feed list2, and grouping by produitid means list2 holds
                // at most one row per product.
                var dev = ListeReceptiondevis.GroupBy(x => x.produitid).ToList();

                var list2 = dev.Select(x => new journalproduit() { produitid = x.Key, produit = x.Select(j => j.produit).FirstOrDefault(), ht = x.Select(j => j.ht).FirstOrDefault(), qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), qtetrans = x.Sum(j => j.qtetrans), totalht = x.Sum(j => j.totalht), ttc = x.Select(j => j.ttc).FirstOrDefault(), tva = x.Select(j => j.tva).FirstOrDefault(), typeid = x.Select(j => j.typeid).FirstOrDefault(), fournisseurid = x.Select(j => j.fournisseurid).FirstOrDefault(), siteid = x.Select(j => j.siteid).FirstOrDefault(), sitelibelle = x.Select(j => j.sitelibelle).FirstOrDefault(), familleid = x.Select(j => j.familleid).FirstOrDefault(), sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(), categoryid = x.Select(j => j.categoryid).FirstOrDefault(), docid = x.Select(j => j.docid).FirstOrDefault(), docnumero = x.Select(j => j.docnumero).FirstOrDefault(), date = x.Select(j => j.date).FirstOrDefault(), doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(), doctype = x.Select(j => j.doctype).FirstOrDefault() }).ToList();

                // Each detail query and its product join share one DatabaseContext, since a query
                // may not span two contexts; the header queries open their own. ToList runs each
                // query at once, and every read of this property queries the database again.
                var context = new DatabaseContext();
                // The inner join keeps only detail lines whose produitid matches a produit row, so
                // lines pointing at a product with no produit row are left out of every total.
                var jointure2 = (from l1 in context.detfdevis
                                join l2 in context.produit
                                on l1.produitid equals l2.produitid
                                select new { l1, l2 }).GroupBy(a => a.l1.fdevisid).ToList();
                // Loads every fdevis header, not only those with detail lines. Grouping by
                // fdevisid turns it into a keyed list that list4 searches with each detail group's
                // key.
                var jointure4 = (from l3 in new DatabaseContext().fdevis
                                 select l3).GroupBy(a => a.fdevisid).ToList();
                // Each quote group becomes a single row built from its first detail line. A quote
                // with lines for product 5 at qte 2 and product 7 at qte 3 yields one row for
                // product 5 with qte 2. Header fields come from scanning jointure4 for the
                // matching key, once per field, and a quote with no header gets default values.
                // totalttc, totalhtnet and qtetrans are left unset, so these rows add nothing to
                // those sums later.
                var list4 = (from a in jointure2
                             select new journalproduit
                             {

                                 // GroupBy never produces an empty group, so these FirstOrDefault
                                 // calls return the first line's value rather than a default.
                                 produitid = a.Select(a => a.l1.produitid).FirstOrDefault(),
                                 qte = a.Select(a => a.l1.qte).FirstOrDefault(),

                                 totalht = a.Select(a => a.l1.totalht).FirstOrDefault(),
                                 ht = a.Select(a => a.l1.prix).FirstOrDefault(),
                                 tva = a.Select(a => a.l1.tva).FirstOrDefault(),
                                 todo = "production",
                                 typeid = jointure4.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.typeid).FirstOrDefault()).FirstOrDefault(),
                                 fournisseurid = jointure4.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseurid).FirstOrDefault()).FirstOrDefault(),
                                 docid = jointure4.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fdevisid).FirstOrDefault()).FirstOrDefault(),
                                 docnumero = jointure4.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.numero).FirstOrDefault()).FirstOrDefault(),
                                 date = jointure4.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.date).FirstOrDefault()).FirstOrDefault(),
                                 produit = a.Select(U => U.l2).FirstOrDefault(),
                                 doclibelle = jointure4.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseur.libelle).FirstOrDefault()).FirstOrDefault(),
                                 fbltype = jointure4.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.type.libelle).FirstOrDefault()).FirstOrDefault()

                             }).ToList();

                // Uses the same join and grouping as the quote query, applied to order detail
                // lines grouped by fcommandeid.
                var jointure46 = (from l1 in context.detfc
                                 join l2 in context.produit
                                 on l1.produitid equals l2.produitid
                                 select new { l1, l2 }).GroupBy(a => a.l1.fcommandeid).ToList();
                // Loads all order headers from their own context, grouped by fcommandeid for the
                // in-memory lookups in list5.
                var jointure45 = (from l3 in new DatabaseContext().fcommande
                                  select l3).GroupBy(a => a.fcommandeid).ToList();
                // Mapped like list4: one row per order, built from its first detail line. Header
                // fields are found by matching the group key, and an order with no header gets
                // defaults.
                var list5 = (from a in jointure46
                             select new journalproduit
                             {

                                 produitid = a.Select(a => a.l1.produitid).FirstOrDefault(),
                                 qte = a.Select(a => a.l1.qte).FirstOrDefault(),

                                 totalht = a.Select(a => a.l1.totalht).FirstOrDefault(),
                                 ht = a.Select(a => a.l1.prix).FirstOrDefault(),
                                 tva = a.Select(a => a.l1.tva).FirstOrDefault(),
                                 todo = "production",
                                 typeid = jointure45.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.typeid).FirstOrDefault()).FirstOrDefault(),
                                 fournisseurid = jointure45.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseurid).FirstOrDefault()).FirstOrDefault(),
                                 docid = jointure45.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fcommandeid).FirstOrDefault()).FirstOrDefault(),
                                 docnumero = jointure45.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.numero).FirstOrDefault()).FirstOrDefault(),
                                 date = jointure45.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.date).FirstOrDefault()).FirstOrDefault(),
                                 produit = a.Select(U => U.l2).FirstOrDefault(),
                                 doclibelle = jointure45.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseur.libelle).FirstOrDefault()).FirstOrDefault(),
                                 fbltype = jointure45.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.type.libelle).FirstOrDefault()).FirstOrDefault()

                             }).ToList();
                // Insertion order matters here. list2 goes first, so for any product it covers,
                // its prices and document fields win the FirstOrDefault picks in list22, ahead of
                // quote rows and then order rows.
                var list3 = new List<journalproduit>();
                list3.AddRange(list2);
                list3.AddRange(list4);
                list3.AddRange(list5);
                var list32 = list3.GroupBy(x => x.produitid).ToList();
                // Example: product 5 with qte 10 in list2, 2 in list4 and 3 in list5 gives qte 15
                // here. A product found only in list5 keeps that order row's ht, tva and doc
                // fields.
                var list22 = list32.Select(x => new journalproduit() { produitid = x.Key, produit = x.Select(j => j.produit).FirstOrDefault(), ht = x.Select(j => j.ht).FirstOrDefault(), qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), qtetrans = x.Sum(j => j.qtetrans), totalht = x.Sum(j => j.totalht), ttc = x.Select(j => j.ttc).FirstOrDefault(), tva = x.Select(j => j.tva).FirstOrDefault(), typeid = x.Select(j => j.typeid).FirstOrDefault(), fournisseurid = x.Select(j => j.fournisseurid).FirstOrDefault(), siteid = x.Select(j => j.siteid).FirstOrDefault(), sitelibelle = x.Select(j => j.sitelibelle).FirstOrDefault(), familleid = x.Select(j => j.familleid).FirstOrDefault(), sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(), categoryid = x.Select(j => j.categoryid).FirstOrDefault(), docid = x.Select(j => j.docid).FirstOrDefault(), docnumero = x.Select(j => j.docnumero).FirstOrDefault(), date = x.Select(j => j.date).FirstOrDefault(), doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(), doctype = x.Select(j => j.doctype).FirstOrDefault() }).ToList();


                // This is the same order query as jointure46, built again; its
                // rows are already in list22, so they are not added to the merged totals again.
                var jointure412 = (from l1 in context.detfc
                                   join l2 in context.produit
                                   on l1.produitid equals l2.produitid
                                   select new { l1, l2 }).GroupBy(a => a.l1.fcommandeid).ToList();
                var jointure413 = (from l3 in new DatabaseContext().fcommande
                                   select l3).GroupBy(a => a.fcommandeid).ToList();
                var list4s = (from a in jointure412
                              select new journalproduit
                              {

                                  produitid = a.Select(a => a.l1.produitid).FirstOrDefault(),
                                  qte = a.Select(a => a.l1.qte).FirstOrDefault(),

                                  totalht = a.Select(a => a.l1.totalht).FirstOrDefault(),
                                  ht = a.Select(a => a.l1.prix).FirstOrDefault(),
                                  tva = a.Select(a => a.l1.tva).FirstOrDefault(),
                                  todo = "production",
                                  typeid = jointure413.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.typeid).FirstOrDefault()).FirstOrDefault(),
                                  fournisseurid = jointure413.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseurid).FirstOrDefault()).FirstOrDefault(),
                                  docid = jointure413.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fcommandeid).FirstOrDefault()).FirstOrDefault(),
                                  docnumero = jointure413.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.numero).FirstOrDefault()).FirstOrDefault(),
                                  date = jointure413.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.date).FirstOrDefault()).FirstOrDefault(),
                                  produit = a.Select(U => U.l2).FirstOrDefault(),
                                  doclibelle = jointure413.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseur.libelle).FirstOrDefault()).FirstOrDefault(),
                                  fbltype = jointure413.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.type.libelle).FirstOrDefault()).FirstOrDefault()

                              }).ToList();
                // Delivery note detail lines are joined to produit and grouped by fblid. These
                // rows reach only the final merge stage.
                var jointure422 = (from l1 in context.detfbl
                                   join l2 in context.produit
                                   on l1.produitid equals l2.produitid
                                   select new { l1, l2 }).GroupBy(a => a.l1.fblid).ToList();
                // Loads every fbl header from a separate context, keyed by fblid for the lookups
                // in list8s.
                var jointure411 = (from l3 in new DatabaseContext().fbl
                                   select l3).GroupBy(a => a.fblid).ToList();
                // Builds one row per delivery note from its first detail line. The header type
                // libelle goes into fbltype, which the final merge does not copy.
                var list8s = (from a in jointure422
                              select new journalproduit
                              {

                                  produitid = a.Select(a => a.l1.produitid).FirstOrDefault(),
                                  qte = a.Select(a => a.l1.qte).FirstOrDefault(),

                                  totalht = a.Select(a => a.l1.totalht).FirstOrDefault(),

                                  ht = a.Select(a => a.l1.prix).FirstOrDefault(),
                                  tva = a.Select(a => a.l1.tva).FirstOrDefault(),
                                  todo = "production",
                                  typeid = jointure411.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.typeid).FirstOrDefault()).FirstOrDefault(),
                                  fournisseurid = jointure411.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseurid).FirstOrDefault()).FirstOrDefault(),
                                  docid = jointure411.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fblid).FirstOrDefault()).FirstOrDefault(),
                                  docnumero = jointure411.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.numero).FirstOrDefault()).FirstOrDefault(),
                                  date = jointure411.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.date).FirstOrDefault()).FirstOrDefault(),
                                  produit = a.Select(U => U.l2).FirstOrDefault(),
                                  doclibelle = jointure411.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseur.libelle).FirstOrDefault()).FirstOrDefault(),
                                  fbltype = jointure411.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.type.libelle).FirstOrDefault()).FirstOrDefault()

                              }).ToList();
                // list22 is already one row per product, so it goes first. Its header fields take
                // priority over the delivery note rows in the final FirstOrDefault.
                var list6s = new List<journalproduit>();
                list6s.AddRange(list22);
                list6s.AddRange(list8s);
                var list66s = list6s.GroupBy(x => x.produitid).ToList();
                // Adds delivery note quantities and amounts to the earlier totals. Product 5 with
                // qte 15 from list22 and 4 from list8s ends at qte 19 and keeps list22's ht. A
                // product found only in delivery notes appears with the values of its first
                // delivery note row.
                var list62s = list66s.Select(x => new journalproduit() { produitid = x.Key, produit = x.Select(j => j.produit).FirstOrDefault(), ht = x.Select(j => j.ht).FirstOrDefault(), qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), qtetrans = x.Sum(j => j.qtetrans), totalht = x.Sum(j => j.totalht), ttc = x.Select(j => j.ttc).FirstOrDefault(), tva = x.Select(j => j.tva).FirstOrDefault(), typeid = x.Select(j => j.typeid).FirstOrDefault(), fournisseurid = x.Select(j => j.fournisseurid).FirstOrDefault(), siteid = x.Select(j => j.siteid).FirstOrDefault(), sitelibelle = x.Select(j => j.sitelibelle).FirstOrDefault(), familleid = x.Select(j => j.familleid).FirstOrDefault(), sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(), categoryid = x.Select(j => j.categoryid).FirstOrDefault(), docid = x.Select(j => j.docid).FirstOrDefault(), docnumero = x.Select(j => j.docnumero).FirstOrDefault(), date = x.Select(j => j.date).FirstOrDefault(), doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(), doctype = x.Select(j => j.doctype).FirstOrDefault() }).ToList();



                // The getter builds these rows on each read, so edits to the returned rows do not
                // survive the next read.
                return list62s;

            }

        }

        /// <summary>
        /// Per-product totals that combine delivery note detail rows with ffacture detail rows.
        /// They follow the same group-then-merge path as ListeCommande but use no quote or order
        /// data.
        /// </summary>
        public List<journalproduit> ListeReceptionavoir
        {

            // Runs two sources and a single merge stage. Nothing is cached, so each read queries
            // the database again.
            get
            {
                // The detail queries and their product joins share one context, as in ListeCommande.
                var context = new DatabaseContext();
                // Same delivery note detail query as the final stage of ListeCommande, grouped by
                // fblid.
                var jointure42 = (from l1 in context.detfbl
                                  join l2 in context.produit
                                  on l1.produitid equals l2.produitid
                                  select new { l1, l2 }).GroupBy(a => a.l1.fblid).ToList();
                // Loads all fbl headers, keyed by fblid for the in-memory header lookups in list8.
                var jointure41 = (from l3 in new DatabaseContext().fbl
                                  select l3).GroupBy(a => a.fblid).ToList();
                // Builds one row per delivery note from its first detail line. Unlike list8s, the
                // header type libelle goes into doctype, which the merge below copies, so it
                // reaches the returned rows.
                var list8 = (from a in jointure42
                             select new journalproduit
                             {

                                 produitid = a.Select(a => a.l1.produitid).FirstOrDefault(),
                                 qte = a.Select(a => a.l1.qte).FirstOrDefault(),

                                 totalht = a.Select(a => a.l1.totalht).FirstOrDefault(),
                                 ht = a.Select(a => a.l1.prix).FirstOrDefault(),
                                 tva = a.Select(a => a.l1.tva).FirstOrDefault(),
                                 todo = "production",
                                 typeid = jointure41.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.typeid).FirstOrDefault()).FirstOrDefault(),
                                 fournisseurid = jointure41.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseurid).FirstOrDefault()).FirstOrDefault(),
                                 docid = jointure41.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fblid).FirstOrDefault()).FirstOrDefault(),
                                 docnumero = jointure41.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.numero).FirstOrDefault()).FirstOrDefault(),
                                 date = jointure41.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.date).FirstOrDefault()).FirstOrDefault(),
                                 produit = a.Select(U => U.l2).FirstOrDefault(),
                                 doclibelle = jointure41.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseur.libelle).FirstOrDefault()).FirstOrDefault(),
                                 doctype = jointure41.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.type.libelle).FirstOrDefault()).FirstOrDefault()

                             }).ToList();
                // ffacture detail lines are joined to produit and grouped by ffactureid. The inner
                // join drops lines with no matching product.
                var jointure40 = (from l1 in context.detffacture
                                 join l2 in context.produit
                                 on l1.produitid equals l2.produitid
                                 select new { l1, l2 }).GroupBy(a => a.l1.ffactureid).ToList();
                // Loads every ffacture header from its own context, keyed by ffactureid for the
                // lookups in list7.
                var jointure39 = (from l3 in new DatabaseContext().ffacture
                                  select l3).GroupBy(a => a.ffactureid).ToList();
                var list7 = (from a in jointure40
                             select new journalproduit
                             {

                                 // As in the other sources, ht takes the detail line's prix, and
                                 // only the group's first line is read.
                                 produitid = a.Select(a => a.l1.produitid).FirstOrDefault(),
                                 qte = a.Select(a => a.l1.qte).FirstOrDefault(),

                                 totalht = a.Select(a => a.l1.totalht).FirstOrDefault(),
                                 ht = a.Select(a => a.l1.prix).FirstOrDefault(),
                                 tva = a.Select(a => a.l1.tva).FirstOrDefault(),
                                 typeid = jointure39.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.typeid).FirstOrDefault()).FirstOrDefault(),
                                 fournisseurid = jointure39.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseurid).FirstOrDefault()).FirstOrDefault(),
                                 docid = jointure39.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.ffactureid).FirstOrDefault()).FirstOrDefault(),
                                 docnumero = jointure39.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.numero).FirstOrDefault()).FirstOrDefault(),
                                 date = jointure39.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.date).FirstOrDefault()).FirstOrDefault(),
                                 produit = a.Select(U => U.l2).FirstOrDefault(),
                                 doclibelle = jointure39.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.fournisseur.libelle).FirstOrDefault()).FirstOrDefault(),
                                 fbltype = jointure39.Where(c => c.Key == a.Key).Select(c => c.Select(a => a.type.libelle).FirstOrDefault()).FirstOrDefault()

                             }).ToList();
                // list8 goes first, so a product with both kinds of rows takes its ht, tva and
                // header fields from its first delivery note row.
                var list6 = new List<journalproduit>();
                list6.AddRange(list8);
                list6.AddRange(list7);
                var list66 = list6.GroupBy(x => x.produitid).ToList();
                // Example: product 9 with qte 3 from a delivery note and qte 2 from an ffacture
                // gives qte 5 and the delivery note's doctype. A product found only in ffacture
                // rows leaves doctype at its default, because list7 never sets it.
                var list62 = list66.Select(x => new journalproduit() { produitid = x.Key, produit = x.Select(j => j.produit).FirstOrDefault(), ht = x.Select(j => j.ht).FirstOrDefault(), qte = x.Sum(j => j.qte), totalttc = x.Sum(j => j.totalttc), totalhtnet = x.Sum(j => j.totalhtnet), qtetrans = x.Sum(j => j.qtetrans), totalht = x.Sum(j => j.totalht), ttc = x.Select(j => j.ttc).FirstOrDefault(), tva = x.Select(j => j.tva).FirstOrDefault(), typeid = x.Select(j => j.typeid).FirstOrDefault(), fournisseurid = x.Select(j => j.fournisseurid).FirstOrDefault(), siteid = x.Select(j => j.siteid).FirstOrDefault(), sitelibelle = x.Select(j => j.sitelibelle).FirstOrDefault(), familleid = x.Select(j => j.familleid).FirstOrDefault(), sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(), categoryid = x.Select(j => j.categoryid).FirstOrDefault(), docid = x.Select(j => j.docid).FirstOrDefault(), docnumero = x.Select(j => j.docnumero).FirstOrDefault(), date = x.Select(j => j.date).FirstOrDefault(), doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(), doctype = x.Select(j => j.doctype).FirstOrDefault() }).ToList();

                // As with ListeCommande, each read rebuilds the list and returns it with new
                // journalproduit objects.
                return list62;

            }

        }
    }
}
