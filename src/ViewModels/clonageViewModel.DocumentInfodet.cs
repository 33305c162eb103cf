/*
 * Builds a flat list of product lines for the documents picked in a grid, reading each document's
 * detail rows from the database context. One command method walks the selection and picks one of
 * two families of detail tables by the value of comboAVitem. Inside that family it picks one table
 * per document type string and copies each detail row into a MyDocumentInfodet. When Ischecked is
 * on, rows with the same produitid are folded into the first such row. The quantity is summed and
 * the totals are recomputed from that row's price, taxes and discount. The finished list is
 * wrapped in an observable collection for the bound views.
 */
using ClosedXML.Excel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using FastReport;
using Galvalia.Services;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using MimeKit.Tnef;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.ScrollAxis;
using Syncfusion.XlsIO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Mime;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Policy;
using System.ServiceProcess;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Data.SqlClient;
using System.Windows.Forms;
using Syncfusion.UI.Xaml.Grid.Helpers;
using QRCoder;
using System.Windows.Controls.Ribbon.Primitives;
using Org.BouncyCastle.Crypto.Generators;
using System.Collections.Generic;
using Galvalia.Model;

namespace Galvalia.ViewModels
{
	public partial class clonageViewModel : ViewModelBase
	{

		/// <summary>
		/// Called with the document grid's selected items. It rebuilds lstMyDocumentInfodet from every selected
		/// MyDocumentInfo by reading each document's product lines through mycontext. When
		/// Ischecked is set, lines with the same produitid are merged into one row. Otherwise every
		/// line is listed as it is. The list is rebuilt from scratch on each call, so nothing from
		/// an earlier selection survives.
		/// </summary>
		[Command]
		public  void gridSelectionChanged(IList rowHandles)
		{
            // Ischecked is read once into ok, so every document in this call is handled in the
            // same mode even if the flag changes while the loop runs. When ok is true, lines are
            // merged by product. When it is false, each detail line gets its own row.
            bool ok = Ischecked;

            

            // Documents are visited in selection order, and that order decides which document's
            // line a merged product keeps. An empty selection leaves an empty list, which the
            // final notification still publishes.
            // The list is replaced rather than cleared, so lines from documents no longer selected
            // drop out. The new instance reaches the view through the notifications below.
            lstMyDocumentInfodet = new List<MyDocumentInfodet>();
            // The foreach casts each element to MyDocumentInfo, so a selection holding any other
            // type throws InvalidCastException, and a null rowHandles throws before any row is
            // read. Each doc supplies id for the detail query, and numero and tiers for the copied
            // rows. Its typedoc only chooses the case.
            foreach (MyDocumentInfo doc in rowHandles)

			{
                // des holds the label written to produitlibelle. Every path that adds a row
                // assigns it first, and it is reused for each detail line, so no value carries
                // over from one line to the next.
                string des;
                // comboAVitem picks the family of detail sets for the whole selection. The exact
                // string "Achat" reads the f-prefixed sets of mycontext. Any other value, null
                // included, reads the c-prefixed sets. The == comparison on strings is ordinal and
                // case sensitive.
                if (comboAVitem == "Achat")
                {
                    // typedoc must equal one of the literal case names exactly. A document whose
                    // type is not listed falls to default and adds nothing, so it can also never
                    // be merged into.
                    switch (doc.typedoc)
                    {
                        case "Facture":
                            // Facture lines are the detffactures rows whose ffactureid equals
                            // doc.id, expanded by detffacture.GetProduitInfo. ToList materializes
                            // them, so the query has run before any row is added. Each item must
                            // expose produit, because the code reads produitid and produitlibelle
                            // through it.
                            var articles = detffacture.GetProduitInfo(mycontext.detffactures.Where(x => x.ffactureid == doc.id)).ToList();
                            // Each detail line either becomes a new row or, in merge mode, is
                            // folded into a row already present for the same product.
                            foreach (var art in articles)
                            {
                                
                                // Find scans the whole list, which holds rows from every document
                                // already processed in this call, whatever their type. It returns
                                // the first row with this produitid, or null. So in merge mode a
                                // product first seen on a Facture also absorbs the same product
                                // from a later Devis in the selection.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == art.produit.produitid);
                                // && binds tighter than ||, so this reads (ok && findarticle ==
                                // null) || !ok. Without merge, every line is added. With merge,
                                // only a product not yet in the list is added. The else branch is
                                // reached only when ok is true and a match exists.
                                if (ok && findarticle == null || !ok)
                                {
                                    // The catalogue label wins when it is non-empty. An empty or
                                    // null label falls back to the text on the detail line, so
                                    // free-text lines still show a name in produitlibelle.
                                    if (art.produit.produitlibelle == "" || art.produit.produitlibelle == null)
                                    {
                                        des = art.description;
                                    }
                                    else
                                    {
                                        des = art.produit.produitlibelle;
                                    }
                                    // The new row copies quantity, prices, taxes, discounts and
                                    // totals as stored on the detail line. typedoc is fixed to the
                                    // case name, and numero and tiers come from the parent
                                    // document. id is the detail row's own key, narrowed by an
                                    // explicit int cast, so ids from different detail tables can
                                    // coincide in the list. description always comes from the
                                    // product, while produitlibelle may come from the line.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)art.detffactureid, typedoc = "Facture", numero = doc.numero, produitcode = art.produit.produitcode, reference = art.produit.reference, qte = art.qte, ht = art.ht, ttc = art.ttc, totalht = art.totalht, totalttc = art.totalttc, tiers = doc.tiers, produitid = art.produit.produitid, produitlibelle = des, taxefamille = art.taxefamilleid, remise = art.remise, remise2 = art.remise2, taxe1 = art.taxe1, vtaxe1 = art.vtaxe1, taxe2 = art.taxe2, vtaxe2 = art.vtaxe2, taxe3 = art.taxe3, vtaxe3 = art.vtaxe3, taxe4 = art.taxe4, vtaxe4 = art.vtaxe4, tva = art.tva, vtva = art.vtva ,totalhtnet = art.totalhtnet, totalttcnet= art.totalttcnet,description=art.produit.description});
                                }
                                else if (ok)
                                {
                                    // The kept row's quantity grows by this line's qte. This
                                    // line's own price, taxes and discount are not used further,
                                    // so the merged row is priced with the first occurrence's ht,
                                    // taxe1, taxe2, tva and remise.
                                    findarticle.qte += art.qte;
                                    // The total is recomputed from the summed quantity rather than
                                    // added line by line. Example: with ht 10 and quantities 2
                                    // then 3, qte becomes 5 and totalht becomes 50.
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    // totalttc applies taxe1 plus taxe2 as one percentage and then
                                    // tva on top. With decimal values taxe1 1, taxe2 0 and tva 19:
                                    // 50 × 1.01 × 1.19 = 60.095. taxe3 and taxe4 stay on the row
                                    // but do not enter this total.
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    // Only remise reduces the net base; remise2 is kept on the row
                                    // but not applied here. Continuing the example with remise 10:
                                    // 50 × 0.90 = 45.
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    // The net TTC applies the same tax chain to the discounted
                                    // base: 45 × 1.01 × 1.19 = 54.0855. vtaxe1 to vtaxe4 and vtva
                                    // are not recomputed and keep the values copied from the first
                                    // line.
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Removing and re-adding the row moves it to the end of the
                                    // list as it stands now. Rows for products first met later are
                                    // still appended after it. With no merges, rows keep document
                                    // order and then line order.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    // For a List<T>, Console.WriteLine prints the object's type
                                    // name, not its rows, so this output shows no line data.
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    // This notice is raised after every merge, before the
                                    // remaining lines and documents are read. A view bound to the
                                    // list can therefore be notified several times within one
                                    // call.
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }

                            }
                            // break leaves the switch for this document, and the outer loop moves
                            // on to the next selected document.
                            break;
                        case "Bon de Livraison":
                            // Bon de Livraison lines are the detfbls rows whose fblid equals
                            // doc.id, expanded by detfbl.GetProduitInfo and materialized before
                            // the loop.
                            var bls = detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == doc.id)).ToList();
                            foreach (var bl in bls)
                            {
                                // The lookup ignores typedoc, so a delivery line can merge into a
                                // row created by a Facture or any other document handled earlier
                                // in this call.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == bl.produit.produitid);
                                // Same add-or-merge rule as the Facture case: a line is added
                                // unless merge mode is on and its product is already listed.
                                if (ok && findarticle == null || !ok)
                                {
                                    // Falls back to the line's own description when the product
                                    // label is empty or null.
                                    if (bl.produit.produitlibelle == "" || bl.produit.produitlibelle == null)
                                    {
                                        des = bl.description;
                                    }
                                    else
                                    {
                                        des = bl.produit.produitlibelle;
                                    }
                                    // The row is tagged "Bon de Livraison" and takes its id from
                                    // detfblid. The other fields are copied field for field, as in
                                    // the Facture case.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)bl.detfblid, typedoc = "Bon de Livraison", numero = doc.numero, produitcode = bl.produit.produitcode, reference = bl.produit.reference, qte = bl.qte, ht = bl.ht, ttc = bl.ttc, totalht = bl.totalht, totalttc = bl.totalttc, tiers = doc.tiers, produitid = bl.produit.produitid, produitlibelle = des, taxefamille = bl.taxefamilleid, remise = bl.remise, remise2 = bl.remise2, taxe1 = bl.taxe1, vtaxe1 = bl.vtaxe1, taxe2 = bl.taxe2, vtaxe2 = bl.vtaxe2, taxe3 = bl.taxe3, vtaxe3 = bl.vtaxe3, taxe4 = bl.taxe4, vtaxe4 = bl.vtaxe4, tva = bl.tva, vtva = bl.vtva, totalhtnet = bl.totalhtnet, totalttcnet = bl.totalttcnet, description = bl.produit.description });
                                }
                                else if (ok)
                                {
                                    // When merging, the delivery quantity joins the kept row,
                                    // which keeps the typedoc, numero, id and prices of the row
                                    // first added for this product.
                                    findarticle.qte += bl.qte;
                                    // Totals follow the same chain as in the Facture case: ht ×
                                    // summed qte, then the taxe1 + taxe2 percentage, then tva,
                                    // with only remise for the net figures.
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // The merged row is moved to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    // Per-merge notification, as in the Facture case.
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }

                            }
                            // Leaves the switch once every delivery line has been handled.
                            break;
                        case "Devis":
                            // Devis lines are the detfdeviss rows whose fdevisid equals doc.id,
                            // read through detfdevis.GetProduitInfo.
                            var idevs = detfdevis.GetProduitInfo(mycontext.detfdeviss.Where(x => x.fdevisid == doc.id)).ToList();
                            foreach (var dev in idevs)
                            {
                                // Matches by product across every row already in the list, not
                                // only rows from other quotes.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == dev.produit.produitid);
                                if (ok && findarticle == null || !ok)
                                {
                                    // Label choice: the product label if it has text, otherwise
                                    // the line description.
                                    if (dev.produit.produitlibelle == "" || dev.produit.produitlibelle == null)
                                    {
                                        des = dev.description;
                                    }
                                    else
                                    {
                                        des = dev.produit.produitlibelle;
                                    }
                                    // The row is tagged "Devis" and takes its id from detfdevisid.
                                    // Totals are copied as stored, not recomputed, when the line
                                    // is added.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)dev.detfdevisid, typedoc = "Devis", numero = doc.numero, produitcode = dev.produit.produitcode, reference = dev.produit.reference, qte = dev.qte, ht = dev.ht, ttc = dev.ttc, totalht = dev.totalht, totalttc = dev.totalttc, tiers = doc.tiers, produitid = dev.produit.produitid, produitlibelle = des, taxefamille = dev.taxefamilleid, remise = dev.remise, remise2 = dev.remise2, taxe1 = dev.taxe1, vtaxe1 = dev.vtaxe1, taxe2 = dev.taxe2, vtaxe2 = dev.vtaxe2, taxe3 = dev.taxe3, vtaxe3 = dev.vtaxe3, taxe4 = dev.taxe4, vtaxe4 = dev.vtaxe4, tva = dev.tva, vtva = dev.vtva, totalhtnet = dev.totalhtnet, totalttcnet = dev.totalttcnet, description = dev.produit.description });
                                }
                                else if (ok)
                                {
                                    // Merging a quote line sums only the quantity; the quote's own
                                    // ht, taxes and remise are not used.
                                    findarticle.qte += dev.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    // Same two-step tax factor on the recomputed totalht, with
                                    // taxe1 and taxe2 added before dividing by 100.
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }

                            }
                            // End of the Devis case.
                            break;
                        case "Bon de commande":
                            // Bon de commande lines are the detfcs rows whose fcommandeid equals
                            // doc.id, read through detfc.GetProduitInfo.
                            var fcs = detfc.GetProduitInfo(mycontext.detfcs.Where(x => x.fcommandeid == doc.id)).ToList();
                            foreach (var fc in fcs)
                            {
                                // A product already listed from any earlier document catches this
                                // order line when merge mode is on.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == fc.produit.produitid);
                                if (ok && findarticle == null || !ok)
                                {
                                    // Chooses the product label, or the line description when the
                                    // label is empty or null.
                                    if (fc.produit.produitlibelle == "" || fc.produit.produitlibelle == null)
                                    {
                                        des = fc.description;
                                    }
                                    else
                                    {
                                        des = fc.produit.produitlibelle;
                                    }
                                    // The row is tagged "Bon de commande" and takes its id from
                                    // detfcid.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fc.detfcid, typedoc = "Bon de commande", numero = doc.numero, produitcode = fc.produit.produitcode, reference = fc.produit.reference, qte = fc.qte, ht = fc.ht, ttc = fc.ttc, totalht = fc.totalht, totalttc = fc.totalttc, tiers = doc.tiers, produitid = fc.produit.produitid, produitlibelle = des, taxefamille = fc.taxefamilleid, remise = fc.remise, remise2 = fc.remise2, taxe1 = fc.taxe1, vtaxe1 = fc.vtaxe1, taxe2 = fc.taxe2, vtaxe2 = fc.vtaxe2, taxe3 = fc.taxe3, vtaxe3 = fc.vtaxe3, taxe4 = fc.taxe4, vtaxe4 = fc.vtaxe4, tva = fc.tva, vtva = fc.vtva, totalhtnet = fc.totalhtnet, totalttcnet = fc.totalttcnet, description = fc.produit.description });
                                }
                                else if (ok)
                                {
                                    // Adds the order quantity to the kept row and recomputes its
                                    // four totals from that row's unit price and rates.
                                    findarticle.qte += fc.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }
                            }
                            // End of the Bon de commande case.
                            break;
                        // "Bon Transfert" is handled only in the "Achat" family. In the other
                        // family a document with this typedoc reaches default and adds no rows.
                        case "Bon Transfert":
                            // Transfer lines are the detbontransferts rows whose bontransfertid
                            // equals doc.id. Unlike the other cases,
                            // detbontransfert.GetProduitInfo takes a second argument, passed here
                            // as null.
                            var fbts = detbontransfert.GetProduitInfo(mycontext.detbontransferts.Where(x =>x.bontransfertid == doc.id), null).ToList();
                            foreach (var fbt in fbts)
                            {
                                // Transfer lines merge by produitid like every other type,
                                // including into rows from other documents.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == fbt.produit.produitid);
                                if (ok && findarticle == null || !ok)
                                {
                                    // Uses the line's own description when the product has no
                                    // label text.
                                    if (fbt.produit.produitlibelle == "" || fbt.produit.produitlibelle == null)
                                    {
                                        des = fbt.description;
                                    }
                                    else
                                    {
                                        des = fbt.produit.produitlibelle;
                                    }
                                    // The row is tagged "Bon Transfert" and takes its id from
                                    // detbontransfertid. All tax and total fields are copied as
                                    // they come from GetProduitInfo.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fbt.detbontransfertid, typedoc = "Bon Transfert", numero = doc.numero, produitcode = fbt.produit.produitcode, reference = fbt.produit.reference, qte = fbt.qte, ht = fbt.ht, ttc = fbt.ttc, totalht = fbt.totalht, totalttc = fbt.totalttc, tiers = doc.tiers, produitid = fbt.produit.produitid, produitlibelle = des, taxefamille = fbt.taxefamilleid, remise = fbt.remise, remise2 = fbt.remise2, taxe1 = fbt.taxe1, vtaxe1 = fbt.vtaxe1, taxe2 = fbt.taxe2, vtaxe2 = fbt.vtaxe2, taxe3 = fbt.taxe3, vtaxe3 = fbt.vtaxe3, taxe4 = fbt.taxe4, vtaxe4 = fbt.vtaxe4, tva = fbt.tva, vtva = fbt.vtva, totalhtnet = fbt.totalhtnet, totalttcnet = fbt.totalttcnet, description = fbt.produit.description });
                                }
                                else if (ok)
                                {
                                    // Adds the transfer quantity to the kept row. Totals are then
                                    // rebuilt from that row's ht, taxe1, taxe2, tva and remise.
                                    findarticle.qte += fbt.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }
                            }
                            // End of the Bon Transfert case.
                            break;
                        case "Retour":
                            // Retour lines are the detfbrs rows whose fbrid equals doc.id, read
                            // through detfbr.GetProduitInfo.
                            var fbrs = detfbr.GetProduitInfo(mycontext.detfbrs.Where(x => x.fbrid == doc.id)).ToList();
                            foreach (var fbr in fbrs)
                            {
                                // Return lines share the produitid lookup with every other type,
                                // so in merge mode they fold into a row of any document type.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == fbr.produit.produitid);
                                if (ok && findarticle == null || !ok)
                                {
                                    // Label fallback as in the other cases.
                                    if (fbr.produit.produitlibelle == "" || fbr.produit.produitlibelle == null)
                                    {
                                        des = fbr.description;
                                    }
                                    else
                                    {
                                        des = fbr.produit.produitlibelle;
                                    }
                                    // The row is tagged "Retour" and takes its id from detfbrid.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fbr.detfbrid, typedoc = "Retour", numero = doc.numero, produitcode = fbr.produit.produitcode, reference = fbr.produit.reference, qte = fbr.qte, ht = fbr.ht, ttc = fbr.ttc, totalht = fbr.totalht, totalttc = fbr.totalttc, tiers = doc.tiers, produitid = fbr.produit.produitid, produitlibelle = des, taxefamille = fbr.taxefamilleid, remise = fbr.remise, remise2 = fbr.remise2, taxe1 = fbr.taxe1, vtaxe1 = fbr.vtaxe1, taxe2 = fbr.taxe2, vtaxe2 = fbr.vtaxe2, taxe3 = fbr.taxe3, vtaxe3 = fbr.vtaxe3, taxe4 = fbr.taxe4, vtaxe4 = fbr.vtaxe4, tva = fbr.tva, vtva = fbr.vtva, totalhtnet = fbr.totalhtnet, totalttcnet = fbr.totalttcnet, description = fbr.produit.description });
                                }
                                else if (ok)
                                {
                                    // The return line's qte is summed as stored, with no sign
                                    // change, into the kept row's quantity. The merged totals
                                    // therefore follow whatever sign the stored quantities have.
                                    findarticle.qte += fbr.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");
                                }
                            }
                            // End of the Retour case.
                            break;
                        case "Avoir":
                            // Avoir lines are the detfavoirs rows whose favoirid equals doc.id,
                            // read through detfavoir.GetProduitInfo.
                            var favoirs = detfavoir.GetProduitInfo(mycontext.detfavoirs.Where(x =>x.favoirid == doc.id)).ToList();
                            foreach (var favoir in favoirs)
                            {
                                // Credit lines join the same product lookup as every other
                                // document type.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == favoir.produit.produitid);
                                if (ok && findarticle == null || !ok)
                                {
                                    // Label fallback as in the other cases.
                                    if (favoir.produit.produitlibelle == "" || favoir.produit.produitlibelle == null)
                                    {
                                        des = favoir.description;
                                    }
                                    else
                                    {
                                        des = favoir.produit.produitlibelle;
                                    }
                                    // The row is tagged "Avoir" and takes its id from detfavoirid.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)favoir.detfavoirid, typedoc = "Avoir", numero = doc.numero, produitcode = favoir.produit.produitcode, reference = favoir.produit.reference, qte = favoir.qte, ht = favoir.ht, ttc = favoir.ttc, totalht = favoir.totalht, totalttc = favoir.totalttc, tiers = doc.tiers, produitid = favoir.produit.produitid, produitlibelle = des, taxefamille = favoir.taxefamilleid, remise = favoir.remise, remise2 = favoir.remise2, taxe1 = favoir.taxe1, vtaxe1 = favoir.vtaxe1, taxe2 = favoir.taxe2, vtaxe2 = favoir.vtaxe2, taxe3 = favoir.taxe3, vtaxe3 = favoir.vtaxe3, taxe4 = favoir.taxe4, vtaxe4 = favoir.vtaxe4, tva = favoir.tva, vtva = favoir.vtva, totalhtnet = favoir.totalhtnet, totalttcnet = favoir.totalttcnet, description = favoir.produit.description });
                                }
                                else if (ok)
                                {
                                    // Like Retour, the credit quantity is added as stored to the
                                    // kept row, and the totals are then recomputed from the summed
                                    // quantity.
                                    findarticle.qte += favoir.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }
                            }
                            break;
                        // Any other typedoc in this family contributes no rows and leaves the list
                        // as it is.
                        default:
                            break;
                    }
                    
                }
                else
                {
                    // This family mirrors the one above with the c-prefixed sets. It handles "BL
                    // Transport" instead of "Bon Transfert". Rows still carry the same typedoc
                    // names, so the list does not show which family they came from.
                    switch (doc.typedoc)
                    {
                        case "Facture":
                            // Facture lines here are the detcfactures rows whose cfactureid equals
                            // doc.id, expanded by detcfacture.GetProduitInfo.
                            var articles = detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.cfactureid == doc.id)).ToList();
                            foreach (var art in articles)
                            {

                                // In this family too, Find returns the first listed row with the
                                // same product, whatever document it came from.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == art.produit.produitid);
                                // Same add-or-merge rule: always add without merge, add only a new
                                // product with merge.
                                if (ok && findarticle == null || !ok)
                                {
                                    // The product label is used when it has text; otherwise the
                                    // line description is used.
                                    if (art.produit.produitlibelle == "" || art.produit.produitlibelle == null)
                                    {
                                        des = art.description;
                                    }
                                    else
                                    {
                                        des = art.produit.produitlibelle;
                                    }
                                    // The row is tagged "Facture" and takes its id from
                                    // detcfactureid.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)art.detcfactureid, typedoc = "Facture", numero = doc.numero, produitcode = art.produit.produitcode, reference = art.produit.reference, qte = art.qte, ht = art.ht, ttc = art.ttc, totalht = art.totalht, totalttc = art.totalttc, tiers = doc.tiers, produitid = art.produit.produitid, produitlibelle = des, taxefamille = art.taxefamilleid, remise = art.remise, remise2 = art.remise2, taxe1 = art.taxe1, vtaxe1 = art.vtaxe1, taxe2 = art.taxe2, vtaxe2 = art.vtaxe2, taxe3 = art.taxe3, vtaxe3 = art.vtaxe3, taxe4 = art.taxe4, vtaxe4 = art.vtaxe4, tva = art.tva, vtva = art.vtva, totalhtnet = art.totalhtnet, totalttcnet = art.totalttcnet, description = art.produit.description });
                                }
                                else if (ok)
                                {
                                    // Merging sums quantities and keeps the first row's price and
                                    // rates for the recomputed totals.
                                    findarticle.qte += art.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    // With ht 10, summed qte 5, taxe1 + taxe2 equal to 1 and tva
                                    // 19, this gives 60.095, as in the "Achat" Facture example.
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }

                            }
                            // End of this family's Facture case.
                            break;
                        case "Bon de Livraison":
                            // Delivery lines here are the detcbls rows whose cblid equals doc.id,
                            // read through detcbl.GetProduitInfo.
                            var bls = detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.cblid == doc.id)).ToList();
                            foreach (var bl in bls)
                            {
                                // Looks up an existing row for the product across the whole list.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == bl.produit.produitid);
                                if (ok && findarticle == null || !ok)
                                {
                                    // Label fallback to the line description.
                                    if (bl.produit.produitlibelle == "" || bl.produit.produitlibelle == null)
                                    {
                                        des = bl.description;
                                    }
                                    else
                                    {
                                        des = bl.produit.produitlibelle;
                                    }
                                    // The row is tagged "Bon de Livraison" and takes its id from
                                    // detcblid.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)bl.detcblid, typedoc = "Bon de Livraison", numero = doc.numero, produitcode = bl.produit.produitcode, reference = bl.produit.reference, qte = bl.qte, ht = bl.ht, ttc = bl.ttc, totalht = bl.totalht, totalttc = bl.totalttc, tiers = doc.tiers, produitid = bl.produit.produitid, produitlibelle = des, taxefamille = bl.taxefamilleid, remise = bl.remise, remise2 = bl.remise2, taxe1 = bl.taxe1, vtaxe1 = bl.vtaxe1, taxe2 = bl.taxe2, vtaxe2 = bl.vtaxe2, taxe3 = bl.taxe3, vtaxe3 = bl.vtaxe3, taxe4 = bl.taxe4, vtaxe4 = bl.vtaxe4, tva = bl.tva, vtva = bl.vtva, totalhtnet = bl.totalhtnet, totalttcnet = bl.totalttcnet, description = bl.produit.description });
                                }
                                else if (ok)
                                {
                                    // Adds the delivery quantity to the kept row before its totals
                                    // are rebuilt.
                                    findarticle.qte += bl.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }

                            }
                            // End of this family's delivery case.
                            break;
                        case "Devis":
                            // Quote lines here are the detcdeviss rows whose cdevisid equals
                            // doc.id, read through detcdevis.GetProduitInfo.
                            var idevs = detcdevis.GetProduitInfo(mycontext.detcdeviss.Where(x => x.cdevisid == doc.id)).ToList();
                            foreach (var dev in idevs)
                            {
                                // Finds an existing row for the product, or null.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == dev.produit.produitid);
                                if (ok && findarticle == null || !ok)
                                {
                                    // Label fallback to the line description.
                                    if (dev.produit.produitlibelle == "" || dev.produit.produitlibelle == null)
                                    {
                                        des = dev.description;
                                    }
                                    else
                                    {
                                        des = dev.produit.produitlibelle;
                                    }
                                    // The row is tagged "Devis" and takes its id from detcdevisid.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)dev.detcdevisid, typedoc = "Devis", numero = doc.numero, produitcode = dev.produit.produitcode, reference = dev.produit.reference, qte = dev.qte, ht = dev.ht, ttc = dev.ttc, totalht = dev.totalht, totalttc = dev.totalttc, tiers = doc.tiers, produitid = dev.produit.produitid, produitlibelle = des, taxefamille = dev.taxefamilleid, remise = dev.remise, remise2 = dev.remise2, taxe1 = dev.taxe1, vtaxe1 = dev.vtaxe1, taxe2 = dev.taxe2, vtaxe2 = dev.vtaxe2, taxe3 = dev.taxe3, vtaxe3 = dev.vtaxe3, taxe4 = dev.taxe4, vtaxe4 = dev.vtaxe4, tva = dev.tva, vtva = dev.vtva,totalhtnet = dev.totalhtnet, totalttcnet = dev.totalttcnet, description = dev.produit.description});
                                }
                                else if (ok)
                                {
                                    // Adds the quote quantity to the kept row. Its remise, not
                                    // this line's, sets the net totals below.
                                    findarticle.qte += dev.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }

                            }
                            // End of this family's Devis case.
                            break;
                        case "Bon de commande":
                            // Order lines here are the detccs rows whose ccommandeid equals
                            // doc.id, read through detcc.GetProduitInfo.
                            var fcs = detcc.GetProduitInfo(mycontext.detccs.Where(x => x.ccommandeid == doc.id)).ToList();
                            foreach (var fc in fcs)
                            {
                                // Finds an existing row for the product across every document read
                                // so far.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == fc.produit.produitid);
                                if (ok && findarticle == null || !ok)
                                {
                                    // Label fallback to the line description.
                                    if (fc.produit.produitlibelle == "" || fc.produit.produitlibelle == null)
                                    {
                                        des = fc.description;
                                    }
                                    else
                                    {
                                        des = fc.produit.produitlibelle;
                                    }
                                    // The row is tagged "Bon de commande" and takes its id from
                                    // detccid.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fc.detccid, typedoc = "Bon de commande", numero = doc.numero, produitcode = fc.produit.produitcode, reference = fc.produit.reference, qte = fc.qte, ht = fc.ht, ttc = fc.ttc, totalht = fc.totalht, totalttc = fc.totalttc, tiers = doc.tiers, produitid = fc.produit.produitid, produitlibelle = des, taxefamille = fc.taxefamilleid, remise = fc.remise, remise2 = fc.remise2, taxe1 = fc.taxe1, vtaxe1 = fc.vtaxe1, taxe2 = fc.taxe2, vtaxe2 = fc.vtaxe2, taxe3 = fc.taxe3, vtaxe3 = fc.vtaxe3, taxe4 = fc.taxe4, vtaxe4 = fc.vtaxe4, tva = fc.tva, vtva = fc.vtva, totalhtnet = fc.totalhtnet, totalttcnet = fc.totalttcnet, description = fc.produit.description });
                                }
                                else if (ok)
                                {
                                    // Adds the order quantity to the kept row and recomputes its
                                    // totals from that row's rates.
                                    findarticle.qte += fc.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }
                            }
                            // End of this family's order case.
                            break;
                        // "BL Transport" exists only in this family; in the "Achat" family such a
                        // document reaches default.
                        case "BL Transport":
                            // Lines are the detcblts rows whose cbltid equals doc.id. Here
                            // GetProduitInfo takes one argument, unlike the transfer call in the
                            // "Achat" family.
                            var fbts = detcblt.GetProduitInfo(mycontext.detcblts.Where(x => x.cbltid ==doc.id)).ToList();
                            foreach (var fbt in fbts)
                            {
                                // Transport lines merge by product like every other type.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == fbt.produit.produitid);
                                if (ok && findarticle == null || !ok)
                                {
                                    // Label fallback to the line description.
                                    if (fbt.produit.produitlibelle == "" || fbt.produit.produitlibelle == null)
                                    {
                                        des = fbt.description;
                                    }
                                    else
                                    {
                                        des = fbt.produit.produitlibelle;
                                    }
                                    // The row is tagged "BL Transport" and takes its id from
                                    // detcbltid.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fbt.detcbltid, typedoc = "BL Transport", numero = doc.numero, produitcode = fbt.produit.produitcode, reference = fbt.produit.reference, qte = fbt.qte, ht = fbt.ht, ttc = fbt.ttc, totalht = fbt.totalht, totalttc = fbt.totalttc, tiers = doc.tiers, produitid = fbt.produit.produitid, produitlibelle = des, taxefamille = fbt.taxefamilleid, remise = fbt.remise, remise2 = fbt.remise2, taxe1 = fbt.taxe1, vtaxe1 = fbt.vtaxe1, taxe2 = fbt.taxe2, vtaxe2 = fbt.vtaxe2, taxe3 = fbt.taxe3, vtaxe3 = fbt.vtaxe3, taxe4 = fbt.taxe4, vtaxe4 = fbt.vtaxe4, tva = fbt.tva, vtva = fbt.vtva, totalhtnet = fbt.totalhtnet, totalttcnet = fbt.totalttcnet, description = fbt.produit.description });
                                }
                                else if (ok)
                                {
                                    // Adds the transport line's quantity to the kept row.
                                    findarticle.qte += fbt.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }
                            }
                            // End of the BL Transport case.
                            break;
                        case "Retour":
                            // Return lines here are the detcbrs rows whose cbrid equals doc.id,
                            // read through detcbr.GetProduitInfo.
                            var fbrs = detcbr.GetProduitInfo(mycontext.detcbrs.Where(x => x.cbrid == doc.id)).ToList();
                            foreach (var fbr in fbrs)
                            {
                                // Finds an existing row for the product, or null.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == fbr.produit.produitid);
                                if (ok && findarticle == null || !ok)
                                {
                                    // Label fallback to the line description.
                                    if (fbr.produit.produitlibelle == "" || fbr.produit.produitlibelle == null)
                                    {
                                        des = fbr.description;
                                    }
                                    else
                                    {
                                        des = fbr.produit.produitlibelle;
                                    }
                                    // The row is tagged "Retour" and takes its id from detcbrid.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)fbr.detcbrid, typedoc = "Retour", numero = doc.numero, produitcode = fbr.produit.produitcode, reference = fbr.produit.reference, qte = fbr.qte, ht = fbr.ht, ttc = fbr.ttc, totalht = fbr.totalht, totalttc = fbr.totalttc, tiers = doc.tiers, produitid = fbr.produit.produitid, produitlibelle = des, taxefamille = fbr.taxefamilleid, remise = fbr.remise, remise2 = fbr.remise2, taxe1 = fbr.taxe1, vtaxe1 = fbr.vtaxe1, taxe2 = fbr.taxe2, vtaxe2 = fbr.vtaxe2, taxe3 = fbr.taxe3, vtaxe3 = fbr.vtaxe3, taxe4 = fbr.taxe4, vtaxe4 = fbr.vtaxe4, tva = fbr.tva, vtva = fbr.vtva, totalhtnet = fbr.totalhtnet, totalttcnet = fbr.totalttcnet, description = fbr.produit.description });
                                }
                                else if (ok)
                                {
                                    // The return quantity is added as stored to the kept row, with
                                    // no sign change.
                                    findarticle.qte += fbr.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");
                                }
                            }
                            // End of this family's Retour case.
                            break;
                        case "Avoir":
                            // Credit lines here are the detcavoirs rows whose cavoirid equals
                            // doc.id, read through detcavoir.GetProduitInfo.
                            var favoirs = detcavoir.GetProduitInfo(mycontext.detcavoirs.Where(x => x.cavoirid == doc.id)).ToList();
                            foreach (var favoir in favoirs)
                            {
                                // Finds an existing row for the product, or null.
                                var findarticle = lstMyDocumentInfodet.Find(x => x.produitid == favoir.produit.produitid);
                                if (ok && findarticle == null || !ok)
                                {
                                    // Label fallback to the line description.
                                    if (favoir.produit.produitlibelle == "" || favoir.produit.produitlibelle == null)
                                    {
                                        des = favoir.description;
                                    }
                                    else
                                    {
                                        des = favoir.produit.produitlibelle;
                                    }
                                    // The row is tagged "Avoir" and takes its id from detcavoirid.
                                    lstMyDocumentInfodet.Add(new MyDocumentInfodet { id = (int)favoir.detcavoirid, typedoc = "Avoir", numero = doc.numero, produitcode = favoir.produit.produitcode, reference = favoir.produit.reference, qte = favoir.qte, ht = favoir.ht, ttc = favoir.ttc, totalht = favoir.totalht, totalttc = favoir.totalttc, tiers = doc.tiers, produitid = favoir.produit.produitid, produitlibelle = des, taxefamille = favoir.taxefamilleid, remise = favoir.remise, remise2 = favoir.remise2, taxe1 = favoir.taxe1, vtaxe1 = favoir.vtaxe1, taxe2 = favoir.taxe2, vtaxe2 = favoir.vtaxe2, taxe3 = favoir.taxe3, vtaxe3 = favoir.vtaxe3, taxe4 = favoir.taxe4, vtaxe4 = favoir.vtaxe4, tva = favoir.tva, vtva = favoir.vtva,totalhtnet = favoir.totalhtnet, totalttcnet = favoir.totalttcnet,description=favoir.produit.description });
                                }
                                else if (ok)
                                {
                                    // The credit quantity is added as stored to the kept row,
                                    // whose totals are then recomputed.
                                    findarticle.qte += favoir.qte;
                                    findarticle.totalht = findarticle.ht * findarticle.qte;
                                    findarticle.totalttc = (findarticle.totalht * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100));
                                    findarticle.totalhtnet = (findarticle.totalht) * (1 - findarticle.remise / 100);
                                    findarticle.totalttcnet = findarticle.totalhtnet * (1 + (findarticle.taxe1 + findarticle.taxe2) / 100) * (1 + findarticle.tva / 100);
                                    // Moves the merged row to the end of the list.
                                    lstMyDocumentInfodet.Remove(findarticle);
                                    lstMyDocumentInfodet.Add(findarticle);
                                    Console.WriteLine(lstMyDocumentInfodet);
                                    RaisePropertiesChanged("lstMyDocumentInfodet");

                                }
                            }
                            break;
                        // Any other typedoc in this family contributes no rows.
                        default:
                            break;
                    }
                }

            }
            // This notice is raised once after every selected document has been read, even when
            // the selection was empty or no document type matched. The view then sees the finished
            // list, including any rows moved to the end by merges.
            RaisePropertiesChanged("lstMyDocumentInfodet");
            // The lines grid and MyPrint read itemDocumentInfodet.
            itemDocumentInfodet = new System.Collections.ObjectModel.ObservableCollection<MyDocumentInfodet>(lstMyDocumentInfodet);

        }
    }
}
