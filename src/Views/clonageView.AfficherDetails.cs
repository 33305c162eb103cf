/*
 * Builds the detail grid's rows from the documents selected in `griddoc`, for either of two
 * families of detail tables chosen by `ComboAV`. For each selected document, a switch on its
 * `typedoc` text picks the matching detail set. Each line in that set is turned into a
 * `MyDocumentInfodet` row in `lstMyDocumentInfodet`. When `Ischecked` is set, lines that share a
 * `produitid` are folded into one row. That row's quantity is summed, and its totals are
 * recomputed from the first row's price, taxes and discount. The method rebuilds the list from
 * scratch on each call, then notifies bindings and refreshes `gridprod`.
 */
using DevExpress.Mvvm.Internal;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Galvalia.Views
{
    public partial class clonageView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Takes no arguments and returns nothing. Its whole result is left in
        /// `lstMyDocumentInfodet`, and it reads shared window state: `Ischecked`, `griddoc`,
        /// `ComboAV` and `mycontext`. Rows come out in selection order and, within a document, in
        /// `ordre` order. In merge mode, a merged row is moved to the end of the list. Every detail
        /// line must carry a non-null `produit`, because both the duplicate lookup and the label
        /// read it before anything else.
        /// </summary>
        public void afficherdetails()
        {
            // Reads `Ischecked` once into `B50`, so the merge mode stays fixed for the whole run
            // even if the checkbox changes while documents are being read. `B50` true means one
            // row per `produitid`. False means one row per detail line, duplicates included.
            Boolean B50 = Ischecked;
            // `SelectedItems` is used through the non-generic `IList`, which is why the loop below
            // walks it with a bare enumerator and casts each item.
            IList SelectedDocs = this.griddoc.SelectedItems;

            // A fresh list replaces whatever the previous call built, so rows never carry over
            // between calls. The same rule means an empty selection leaves the grid with no rows
            // rather than stale ones.
            lstMyDocumentInfodet = new List<MyDocumentInfodet>();

            // Covers both a null selection and an empty one. In that case only the empty list is
            // published. `gridprod.RefreshData` at the end is not reached on this path.
            if (SelectedDocs == null || SelectedDocs.Count == 0)
            {
                // Notifies bindings that the property now holds the new, empty list before
                // returning early.
                RaisePropertyChanged("lstMyDocumentInfodet");
                return;
            }

            // Declared without a value. Every branch that adds a row assigns it first, from either
            // the product label or the line description.
            String TaxeFamille;

            // Walks the selection by hand instead of with `foreach`. The `finally` below then
            // disposes the enumerator only if it implements `IDisposable`, since the non-generic
            // `IEnumerator` does not require it.
            var enumerator = SelectedDocs.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    // Each selected item must be a `MyDocumentInfo`. Any other item makes this
                    // cast throw `InvalidCastException`, which leaves the `try` after the
                    // `finally` has run.
                    var doc = (MyDocumentInfo)enumerator.Current;

                    // Index 1 selects the first family of detail tables (`detffactures`, `detfbls`
                    // and so on). Any other index, including -1 when nothing is chosen, falls to
                    // the second family (`detcfactures`, `detcbls` and so on) in the `else`
                    // branch.
                    if (ComboAV.SelectedIndex == 1)
                    {
                        // Matches `typedoc` against exact, case-sensitive strings. A document
                        // whose text differs in any way, even by case or spacing, reaches
                        // `default` and adds no rows.
                        switch (doc.typedoc)
                        {
                            case "Facture":
                                // Filters the detail set to this document's id and passes the
                                // query to `GetProduitInfo`, which yields lines exposing
                                // `produit`, `ordre` and the amount fields. `ToList` runs the
                                // whole chain before the loop starts, so rows added to
                                // `lstMyDocumentInfodet` inside the loop cannot disturb the
                                // sequence being walked.
                                foreach (var fdetail in detffacture.GetProduitInfo(mycontext.detffactures.Where(x => x.ffactureid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Looks for an existing row with the same `produitid` anywhere
                                    // in the list, not just among this document's rows. Two
                                    // selected documents that share a product therefore merge into
                                    // one row, even across different `typedoc` values.
                                    // `Where(...).FirstOrDefault()` returns the first match, as
                                    // `Find` does in the other cases.
                                    MyDocumentInfodet edti = lstMyDocumentInfodet.Where(x => x.produitid == fdetail.produit.produitid).FirstOrDefault();

                                    // True when merging is off, whatever the lookup found, or when
                                    // merging is on and the product has no row yet. For example,
                                    // with `B50` false, a product seen twice gives two rows. With
                                    // `B50` true, it gives one row, and the second line goes to
                                    // the `else` branch.
                                    if ((!B50) || (B50 && edti is null))
                                    {
                                        // Only an empty or null label falls back to the line's
                                        // description. A label made only of spaces is neither, so
                                        // it is kept as the row's label.
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            // The line's own description becomes the row label
                                            // when the product has none.
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            // The product's label takes priority over the line
                                            // description whenever it has any text.
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // Copies the stored line values as they are. `ht`, `ttc`,
                                        // both totals, the two discounts, the four taxes with
                                        // their `v` amounts, `tva`, `vtva` and the net totals are
                                        // taken without recomputation. `numero` and `tiers` come
                                        // from the parent document, and `typedoc` is set to this
                                        // case's literal text.
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detffactureid, ordre = fdetail.ordre, typedoc = "Facture", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet ,description = fdetail.description });

                                    }
                                    else
                                    {
                                        // Reached only when `B50` is true and the product already
                                        // has a row. The row found by the lookup is updated in
                                        // place, and no new row is added.
                                        if (B50)
                                        {
                                            // Worked example: the existing row has ht 10, qte 2
                                            // and remise 10, with taxe1 + taxe2 = 2 and tva 19. A
                                            // new line of qte 3 gives qte 5, totalht 50, totalttc
                                            // 50 × 1.02 × 1.19 = 60.69, and totalhtnet 45. Only
                                            // the new line's quantity is used; its price, discount
                                            // and taxes are ignored.
                                            edti.qte = edti.qte + fdetail.qte;
                                            // The total is rebuilt from the first row's unit price
                                            // times the summed quantity, rather than by adding the
                                            // lines' stored totals. A later line at a different
                                            // price is therefore valued at the first row's price.
                                            edti.totalht = edti.ht * edti.qte;
                                            // Only `taxe1`, `taxe2` and `tva` enter the gross
                                            // total. `taxe3`, `taxe4`, the `v` tax amounts and
                                            // `vtva` keep the first row's stored values and are
                                            // not updated on merge.
                                            edti.totalttc = edti.totalht * (1 + (edti.taxe1 + edti.taxe2) / 100) * (1 + edti.tva / 100);
                                            // Applies `remise` only. `remise2` is left out of the
                                            // recomputed net total, although the row still carries
                                            // the first line's value for it.
                                            edti.totalhtnet = edti.totalht * (1 - edti.remise / 100);
                                            // As written, the example gives 45 × 1.02 × 1.19
                                            // ≈ 54.62.
                                            edti.totalttcnet = edti.totalhtnet * (1 + (edti.taxe1 + edti.taxe2) / 100) * (1 + edti.tva / 100);
                                            // Taking the row out and appending it again moves a
                                            // merged row behind every row added since it first
                                            // appeared. The grid order then reflects the most
                                            // recent merge, not the first occurrence.
                                            lstMyDocumentInfodet.Remove(edti);
                                            // The same object goes back in, so its `id`, `ordre`,
                                            // `numero`, `typedoc` and `tiers` stay those of the
                                            // first line that created it.
                                            lstMyDocumentInfodet.Add(edti);
                                            // `List<T>` does not override `ToString`, so this
                                            // writes the list's type name to the console, not its
                                            // contents.
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            // Raised after every merge. The property still refers
                                            // to the same list object built at the top of the
                                            // method.
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }

                                }
                                // Ends this document type. Control returns to the enumerator for
                                // the next selected document.
                                break;

                            // Same pattern as the first case, using the `detfbls` set filtered by
                            // `fblid`.
                            case "Bon de Livraison":
                                // Lines come from `detfbl.GetProduitInfo` and are ordered by
                                // `ordre`, so merge targets are found in that order within the
                                // document.
                                foreach (var fdetail in detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // `Find` returns the first row with this `produitid`, or null.
                                    // This is the same lookup as in the first case, run over the
                                    // whole accumulated list.
                                    MyDocumentInfodet bbpc = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    // A row is added when merging is off or when the product is
                                    // new to the list. Otherwise control drops to the merge below.
                                    if ((!B50) || (B50 && bbpc is null))
                                    {
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // The row's `id` comes from `detfblid` and its `typedoc`
                                        // is fixed to "Bon de Livraison", whichever document the
                                        // first occurrence came from.
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detfblid, ordre = fdetail.ordre, typedoc = "Bon de Livraison", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Sums the quantity into the row that first held this
                                            // product, which may belong to an earlier document or
                                            // another document type.
                                            bbpc.qte = bbpc.qte + fdetail.qte;
                                            // Uses the stored `ht` of the row being merged into,
                                            // as in the first case.
                                            bbpc.totalht = bbpc.ht * bbpc.qte;
                                            bbpc.totalttc = bbpc.totalht * (1 + (bbpc.taxe1 + bbpc.taxe2) / 100) * (1 + bbpc.tva / 100);
                                            // The net total depends only on `remise`, so a merged
                                            // row whose first line had no discount stays
                                            // undiscounted even if later lines had one.
                                            bbpc.totalhtnet = bbpc.totalht * (1 - bbpc.remise / 100);
                                            bbpc.totalttcnet = bbpc.totalhtnet * (1 + (bbpc.taxe1 + bbpc.taxe2) / 100) * (1 + bbpc.tva / 100);
                                            // Moves the merged row to the end of the list, as in
                                            // the first case.
                                            lstMyDocumentInfodet.Remove(bbpc);
                                            lstMyDocumentInfodet.Add(bbpc);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;

                            // Same pattern, reading `detfdeviss` filtered by `fdevisid`.
                            case "Devis":
                                // `ToList` runs the filtered and ordered query once for this
                                // document before its lines are walked.
                                foreach (var fdetail in detfdevis.GetProduitInfo(mycontext.detfdeviss.Where(x => x.fdevisid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Returns an existing row for the product from any document
                                    // read so far, or null.
                                    MyDocumentInfodet bbpc = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && bbpc is null))
                                    {
                                        // An empty or null product label makes the line
                                        // description the shown label.
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // Takes the row `id` from `detfdevisid` and tags the row
                                        // with the literal "Devis".
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detfdevisid, ordre = fdetail.ordre, typedoc = "Devis", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Adds only the quantity. The new line's price and
                                            // taxes are not used in the recomputation that
                                            // follows.
                                            bbpc.qte = bbpc.qte + fdetail.qte;
                                            bbpc.totalht = bbpc.ht * bbpc.qte;
                                            bbpc.totalttc = bbpc.totalht * (1 + (bbpc.taxe1 + bbpc.taxe2) / 100) * (1 + bbpc.tva / 100);
                                            // For example, totalht 50 with remise 10 gives
                                            // totalhtnet 50 × 0.9 = 45.
                                            bbpc.totalhtnet = bbpc.totalht * (1 - bbpc.remise / 100);
                                            bbpc.totalttcnet = bbpc.totalhtnet * (1 + (bbpc.taxe1 + bbpc.taxe2) / 100) * (1 + bbpc.tva / 100);
                                            // Re-appends the merged row at the end of the list.
                                            lstMyDocumentInfodet.Remove(bbpc);
                                            lstMyDocumentInfodet.Add(bbpc);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;

                            // Same pattern, reading `detfcs` filtered by `fcommandeid`.
                            case "Bon de commande":
                                // Lines from `detfc.GetProduitInfo` are ordered by `ordre` before
                                // rows are built.
                                foreach (var fdetail in detfc.GetProduitInfo(mycontext.detfcs.Where(x => x.fcommandeid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Looks up an existing row for this product across everything
                                    // accumulated so far, including rows from other document
                                    // types.
                                    MyDocumentInfodet fcmd = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && fcmd is null))
                                    {
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // The row `id` comes from `detfcid` and its `typedoc` is
                                        // "Bon de commande".
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detfcid, ordre = fdetail.ordre, typedoc = "Bon de commande", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Merges by quantity only, into the row created by the
                                            // first occurrence of this product.
                                            fcmd.qte = fcmd.qte + fdetail.qte;
                                            fcmd.totalht = fcmd.ht * fcmd.qte;
                                            // The gross total uses `taxe1`, `taxe2` and `tva` from
                                            // the row being merged into.
                                            fcmd.totalttc = fcmd.totalht * (1 + (fcmd.taxe1 + fcmd.taxe2) / 100) * (1 + fcmd.tva / 100);
                                            fcmd.totalhtnet = fcmd.totalht * (1 - fcmd.remise / 100);
                                            fcmd.totalttcnet = fcmd.totalhtnet * (1 + (fcmd.taxe1 + fcmd.taxe2) / 100) * (1 + fcmd.tva / 100);
                                            // Removes and re-appends, so the row moves to the end
                                            // of the list.
                                            lstMyDocumentInfodet.Remove(fcmd);
                                            lstMyDocumentInfodet.Add(fcmd);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;

                            // Only the first family has this document type. In the second family,
                            // "Bon Transfert" reaches `default` and adds nothing.
                            case "Bon Transfert":
                                // Reads `detbontransferts` filtered by `bontransfertid` and orders
                                // the lines by `ordre`.
                                foreach (var fdetail in detbontransfert.GetProduitInfo(mycontext.detbontransferts.Where(x => x.bontransfertid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Finds the first existing row with the same `produitid`, or
                                    // null.
                                    MyDocumentInfodet fdt = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && fdt is null))
                                    {
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // The row `id` comes from `detbontransfertid` and its
                                        // `typedoc` is "Bon Transfert".
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detbontransfertid, ordre = fdetail.ordre, typedoc = "Bon Transfert", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // The quantity is summed into the existing row, and
                                            // the totals below are rebuilt from that row's own
                                            // fields.
                                            fdt.qte = fdt.qte + fdetail.qte;
                                            fdt.totalht = fdt.ht * fdt.qte;
                                            fdt.totalttc = fdt.totalht * (1 + (fdt.taxe1 + fdt.taxe2) / 100) * (1 + fdt.tva / 100);
                                            fdt.totalhtnet = fdt.totalht * (1 - fdt.remise / 100);
                                            fdt.totalttcnet = fdt.totalhtnet * (1 + (fdt.taxe1 + fdt.taxe2) / 100) * (1 + fdt.tva / 100);
                                            // Moves the merged row to the end of the list.
                                            lstMyDocumentInfodet.Remove(fdt);
                                            lstMyDocumentInfodet.Add(fdt);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;

                            // Same pattern, reading `detfbrs` filtered by `fbrid`.
                            case "Retour":
                                // The quantities are added as stored, with no sign change for this
                                // type. Any sign a line carries passes straight into the merged
                                // sum.
                                foreach (var fdetail in detfbr.GetProduitInfo(mycontext.detfbrs.Where(x => x.fbrid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Any earlier row for the product, from whatever document
                                    // type, becomes the merge target.
                                    MyDocumentInfodet fbr = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && fbr is null))
                                    {
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // Takes the row `id` from `detfbrid` and tags the row with
                                        // "Retour".
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detfbrid, ordre = fdetail.ordre, typedoc = "Retour", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Adds this line's quantity into the target row. A
                                            // negative stored quantity would reduce the merged
                                            // total.
                                            fbr.qte = fbr.qte + fdetail.qte;
                                            fbr.totalht = fbr.ht * fbr.qte;
                                            fbr.totalttc = fbr.totalht * (1 + (fbr.taxe1 + fbr.taxe2) / 100) * (1 + fbr.tva / 100);
                                            fbr.totalhtnet = fbr.totalht * (1 - fbr.remise / 100);
                                            fbr.totalttcnet = fbr.totalhtnet * (1 + (fbr.taxe1 + fbr.taxe2) / 100) * (1 + fbr.tva / 100);
                                            // Re-appends the merged row at the end of the list.
                                            lstMyDocumentInfodet.Remove(fbr);
                                            lstMyDocumentInfodet.Add(fbr);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;

                            // Same pattern, reading `detfavoirs` filtered by `favoirid`.
                            case "Avoir":
                                // As with "Retour", quantities and amounts are copied with the
                                // signs they have in storage.
                                foreach (var fdetail in detfavoir.GetProduitInfo(mycontext.detfavoirs.Where(x => x.favoirid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Returns the first row with this product anywhere in the
                                    // list, or null.
                                    MyDocumentInfodet favoir = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && favoir is null))
                                    {
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // The row `id` comes from `detfavoirid` and its `typedoc`
                                        // is "Avoir".
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detfavoirid, ordre = fdetail.ordre, typedoc = "Avoir", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Sums the quantity into the row that first held this
                                            // product.
                                            favoir.qte = favoir.qte + fdetail.qte;
                                            favoir.totalht = favoir.ht * favoir.qte;
                                            favoir.totalttc = favoir.totalht * (1 + (favoir.taxe1 + favoir.taxe2) / 100) * (1 + favoir.tva / 100);
                                            favoir.totalhtnet = favoir.totalht * (1 - favoir.remise / 100);
                                            favoir.totalttcnet = favoir.totalhtnet * (1 + (favoir.taxe1 + favoir.taxe2) / 100) * (1 + favoir.tva / 100);
                                            // Moves the merged row to the end of the list.
                                            lstMyDocumentInfodet.Remove(favoir);
                                            lstMyDocumentInfodet.Add(favoir);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;

                            // Types with no case here, such as "BL Transport" in this family,
                            // contribute no rows and raise no error.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Second family of detail tables, used for every `ComboAV` index other
                        // than 1. It has "BL Transport" where the first family has "Bon
                        // Transfert", and the same other six types.
                        switch (doc.typedoc)
                        {
                            case "Facture":
                                // Reads `detcfactures` filtered by `cfactureid`. The rows it
                                // builds carry the same "Facture" text as the first family, so
                                // `typedoc` alone does not show which family a row came from.
                                foreach (var fdetail in detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.cfactureid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Finds an existing row for the product across the whole list,
                                    // or null.
                                    MyDocumentInfodet cfacture = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && cfacture is null))
                                    {
                                        // An empty or null product label makes the line
                                        // description the row label.
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // The row `id` comes from `detcfactureid`. All other
                                        // fields are copied as in the first family.
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detcfactureid, ordre = fdetail.ordre, typedoc = "Facture", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Merges by quantity into the existing row. The totals
                                            // that follow use that row's price, discount and
                                            // taxes.
                                            cfacture.qte = cfacture.qte + fdetail.qte;
                                            cfacture.totalht = cfacture.ht * cfacture.qte;
                                            cfacture.totalttc = cfacture.totalht * (1 + (cfacture.taxe1 + cfacture.taxe2) / 100) * (1 + cfacture.tva / 100);
                                            cfacture.totalhtnet = cfacture.totalht * (1 - cfacture.remise / 100);
                                            cfacture.totalttcnet = cfacture.totalhtnet * (1 + (cfacture.taxe1 + cfacture.taxe2) / 100) * (1 + cfacture.tva / 100);
                                            // Moves the merged row to the end of the list.
                                            lstMyDocumentInfodet.Remove(cfacture);
                                            lstMyDocumentInfodet.Add(cfacture);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;

                            case "Bon de Livraison":
                                // Reads `detcbls` filtered by `cblid` and orders the lines by
                                // `ordre`.
                                foreach (var fdetail in detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.cblid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Any earlier row with this `produitid` becomes the merge
                                    // target.
                                    MyDocumentInfodet cbl = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && cbl is null))
                                    {
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // The row `id` comes from `detcblid` and its `typedoc` is
                                        // "Bon de Livraison".
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detcblid, ordre = fdetail.ordre, typedoc = "Bon de Livraison", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Sums the quantity, then rebuilds the totals from the
                                            // target row's stored rates.
                                            cbl.qte = cbl.qte + fdetail.qte;
                                            cbl.totalht = cbl.ht * cbl.qte;
                                            cbl.totalttc = cbl.totalht * (1 + (cbl.taxe1 + cbl.taxe2) / 100) * (1 + cbl.tva / 100);
                                            cbl.totalhtnet = cbl.totalht * (1 - cbl.remise / 100);
                                            cbl.totalttcnet = cbl.totalhtnet * (1 + (cbl.taxe1 + cbl.taxe2) / 100) * (1 + cbl.tva / 100);
                                            // Re-appends the merged row at the end of the list.
                                            lstMyDocumentInfodet.Remove(cbl);
                                            lstMyDocumentInfodet.Add(cbl);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;
                            // Same pattern, reading `detcdeviss` filtered by `cdevisid`. The local
                            // name `cbl` is reused here for the lookup result.
                            case "Devis":
                                foreach (var fdetail in detcdevis.GetProduitInfo(mycontext.detcdeviss.Where(x => x.cdevisid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Returns the first row for the product, or null.
                                    MyDocumentInfodet cbl = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && cbl is null))
                                    {
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // The row `id` comes from `detcdevisid` and its `typedoc`
                                        // is "Devis".
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detcdevisid, ordre = fdetail.ordre, typedoc = "Devis", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Merges by quantity only; this line's price and taxes
                                            // do not enter the recomputed totals.
                                            cbl.qte = cbl.qte + fdetail.qte;
                                            cbl.totalht = cbl.ht * cbl.qte;
                                            cbl.totalttc = cbl.totalht * (1 + (cbl.taxe1 + cbl.taxe2) / 100) * (1 + cbl.tva / 100);
                                            cbl.totalhtnet = cbl.totalht * (1 - cbl.remise / 100);
                                            cbl.totalttcnet = cbl.totalhtnet * (1 + (cbl.taxe1 + cbl.taxe2) / 100) * (1 + cbl.tva / 100);
                                            // Moves the merged row to the end of the list.
                                            lstMyDocumentInfodet.Remove(cbl);
                                            lstMyDocumentInfodet.Add(cbl);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;

                            // Same pattern, reading `detccs` filtered by `ccommandeid`.
                            case "Bon de commande":
                                foreach (var fdetail in detcc.GetProduitInfo(mycontext.detccs.Where(x => x.ccommandeid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Looks for the product among all rows built so far.
                                    MyDocumentInfodet cblc = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && cblc is null))
                                    {
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // The row `id` comes from `detccid` and its `typedoc` is
                                        // "Bon de commande".
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detccid, ordre = fdetail.ordre, typedoc = "Bon de commande", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Sums the quantity into the existing row.
                                            cblc.qte = cblc.qte + fdetail.qte;
                                            cblc.totalht = cblc.ht * cblc.qte;
                                            cblc.totalttc = cblc.totalht * (1 + (cblc.taxe1 + cblc.taxe2) / 100) * (1 + cblc.tva / 100);
                                            cblc.totalhtnet = cblc.totalht * (1 - cblc.remise / 100);
                                            cblc.totalttcnet = cblc.totalhtnet * (1 + (cblc.taxe1 + cblc.taxe2) / 100) * (1 + cblc.tva / 100);
                                            // Re-appends the merged row at the end of the list.
                                            lstMyDocumentInfodet.Remove(cblc);
                                            lstMyDocumentInfodet.Add(cblc);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");

                                        }
                                    }
                                }
                                break;

                            // Only the second family has this document type. In the first family
                            // it reaches `default`.
                            case "BL Transport":
                                // Reads `detcblts` filtered by `cbltid` and orders the lines by
                                // `ordre`.
                                foreach (var fdetail in detcblt.GetProduitInfo(mycontext.detcblts.Where(x => x.cbltid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Returns the first existing row for this product, or null.
                                    MyDocumentInfodet cblt = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && cblt is null))
                                    {
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // Tags the row with "BL Transport". All other fields are
                                        // copied from the line and the document as in the other
                                        // cases.
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.cbltid, ordre = fdetail.ordre, typedoc = "BL Transport", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Sums the quantity, and the totals below are rebuilt
                                            // from the target row's fields.
                                            cblt.qte = cblt.qte + fdetail.qte;
                                            cblt.totalht = cblt.ht * cblt.qte;
                                            cblt.totalttc = cblt.totalht * (1 + (cblt.taxe1 + cblt.taxe2) / 100) * (1 + cblt.tva / 100);
                                            cblt.totalhtnet = cblt.totalht * (1 - cblt.remise / 100);
                                            cblt.totalttcnet = cblt.totalhtnet * (1 + (cblt.taxe1 + cblt.taxe2) / 100) * (1 + cblt.tva / 100);
                                            // Moves the merged row to the end of the list.
                                            lstMyDocumentInfodet.Remove(cblt);
                                            lstMyDocumentInfodet.Add(cblt);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;
                            // Same pattern, reading `detcbrs` filtered by `cbrid`.
                            case "Retour":
                                foreach (var fdetail in detcbr.GetProduitInfo(mycontext.detcbrs.Where(x => x.cbrid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Any earlier row for the product, from any document type, is
                                    // the merge target.
                                    MyDocumentInfodet cbr = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && cbr is null))
                                    {
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // The row `id` comes from `detcbrid` and its `typedoc` is
                                        // "Retour".
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detcbrid, ordre = fdetail.ordre, typedoc = "Retour", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Adds the quantity with whatever sign it has in
                                            // storage.
                                            cbr.qte = cbr.qte + fdetail.qte;
                                            cbr.totalht = cbr.ht * cbr.qte;
                                            cbr.totalttc = cbr.totalht * (1 + (cbr.taxe1 + cbr.taxe2) / 100) * (1 + cbr.tva / 100);
                                            cbr.totalhtnet = cbr.totalht * (1 - cbr.remise / 100);
                                            cbr.totalttcnet = cbr.totalhtnet * (1 + (cbr.taxe1 + cbr.taxe2) / 100) * (1 + cbr.tva / 100);
                                            // Re-appends the merged row at the end of the list.
                                            lstMyDocumentInfodet.Remove(cbr);
                                            lstMyDocumentInfodet.Add(cbr);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;

                            // Same pattern, reading `detcavoirs` filtered by `cavoirid`.
                            case "Avoir":
                                foreach (var fdetail in detcavoir.GetProduitInfo(mycontext.detcavoirs.Where(x => x.cavoirid == doc.id)).OrderBy(x => x.ordre).ToList())
                                {
                                    // Returns the first row with this `produitid`, or null.
                                    MyDocumentInfodet cavoir = lstMyDocumentInfodet.Find(x => x.produitid == fdetail.produit.produitid);
                                    if ((!B50) || (B50 && cavoir is null))
                                    {
                                        if ((fdetail.produit.produitlibelle == "") || (fdetail.produit.produitlibelle == null))
                                        {
                                            TaxeFamille = fdetail.description;
                                        }
                                        else
                                        {
                                            TaxeFamille = fdetail.produit.produitlibelle;
                                        }
                                        // The row `id` comes from `detcavoirid` and its `typedoc`
                                        // is "Avoir".
                                        lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fdetail.detcavoirid, ordre = fdetail.ordre, typedoc = "Avoir", numero = doc.numero, produitcode = fdetail.produit.produitcode, reference = fdetail.produit.reference, qte = fdetail.qte, ht = fdetail.ht, ttc = fdetail.ttc, totalht = fdetail.totalht, totalttc = fdetail.totalttc, tiers = doc.tiers, produitid = fdetail.produit.produitid, produitlibelle = TaxeFamille, taxefamille = fdetail.taxefamilleid, remise = fdetail.remise, remise2 = fdetail.remise2, taxe1 = fdetail.taxe1, vtaxe1 = fdetail.vtaxe1, taxe2 = fdetail.taxe2, vtaxe2 = fdetail.vtaxe2, taxe3 = fdetail.taxe3, vtaxe3 = fdetail.vtaxe3, taxe4 = fdetail.taxe4, vtaxe4 = fdetail.vtaxe4, tva = fdetail.tva, vtva = fdetail.vtva, totalhtnet = fdetail.totalhtnet, totalttcnet = fdetail.totalttcnet, description = fdetail.description });

                                    }
                                    else
                                    {
                                        if (B50)
                                        {
                                            // Sums the quantity into the row that first held this
                                            // product.
                                            cavoir.qte = cavoir.qte + fdetail.qte;
                                            cavoir.totalht = cavoir.ht * cavoir.qte;
                                            cavoir.totalttc = cavoir.totalht * (1 + (cavoir.taxe1 + cavoir.taxe2) / 100) * (1 + cavoir.tva / 100);
                                            cavoir.totalhtnet = cavoir.totalht * (1 - cavoir.remise / 100);
                                            cavoir.totalttcnet = cavoir.totalhtnet * (1 + (cavoir.taxe1 + cavoir.taxe2) / 100) * (1 + cavoir.tva / 100);
                                            // Moves the merged row to the end of the list.
                                            lstMyDocumentInfodet.Remove(cavoir);
                                            lstMyDocumentInfodet.Add(cavoir);
                                            Console.WriteLine(lstMyDocumentInfodet);
                                            RaisePropertyChanged("lstMyDocumentInfodet");
                                        }
                                    }
                                }
                                break;

                            // An unmatched `typedoc` in the second family adds nothing, just as in
                            // the first.
                            default:
                                break;
                        }
                    }
                }
            }
            finally
            {
                // Disposes the enumerator whether the loop ended normally or through an exception,
                // such as a failed cast or a missing `produit`.
                var disp = enumerator as IDisposable;
                if (disp != null) disp.Dispose();
            }

            // The rows were added to the list the grid already holds: a List raises nothing, and a
            // raise under the same reference changes no binding, so the grid re-reads the list once
            // every document has been read.
            RaisePropertyChanged("lstMyDocumentInfodet");
            // Refreshes `gridprod` only on the non-empty path. An empty selection returns earlier,
            // after publishing the empty list.
            gridprod.RefreshData();

        }

    }
}
