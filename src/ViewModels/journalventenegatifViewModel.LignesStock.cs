/*
 * Converts stock documents (transfers, goods receipts, production tracking sheets and inventory
 * adjustments) into journalproduit rows for the product journal. Each mapper takes a detail row
 * paired with its product, or a sheet and its product, along with the header document. It copies
 * identifiers, quantities and amounts, and takes the family, subfamily and category from the
 * product. Every row gets doctype "Stock" and a typeid and doclibelle that tell the document kinds
 * apart. All the mappers read the shared sites collection to turn a site id into its label, so
 * sites must be loaded before any mapper is called; otherwise each mapper only builds and returns
 * a new object.
 */
using DevExpress.Mvvm;

using Galvalia.Model;

using System;

using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class journalventenegatifViewModel : ViewModelBase
    {
        /// <summary>
        /// Maps one transfer detail row to an outgoing journal line, tagged typeid 9
        /// "SortieTransfert". Both the sending and receiving site names are resolved, and no
        /// customer or tiers is set.
        /// </summary>
        private journalproduit MapTransfertLine(
            Tuple<detbontransfert, produit> line,
            bontransfert transfert)
        {
            // Quantity and totalht are copied unchanged from the transfer detail, with no
            // recalculation from prices. Two separate lookups in sites resolve the sending siteid
            // and the siterecepteurid, so both ids must exist there. The line gets no clientid or
            // tiers.
            return new()
            {
                produitid = line.Item1.produitid,
                produit = line.Item2,
                docnumero = transfert.bontransfertnumero,
                description = line.Item1.description,
                docid = transfert.bontransfertid,
                detid = line.Item1.detbontransfertid,
                familleid = line.Item2.familleid,
                sousfamilleid = line.Item2.sousfamilleid,
                categoryid = line.Item2.categoryid,
                qte = line.Item1.qte,
                totalht = line.Item1.totalht,
                siteid = line.Item1.siteid,
                sitelibelle = sites.Where(x => x.siteid == line.Item1.siteid).FirstOrDefault().libelle,
                siterecepteurid = line.Item1.siterecepteurid,
                siterecepteurlibelle = sites.Where(x => x.siteid == line.Item1.siterecepteurid).FirstOrDefault().libelle,
                date = transfert.bontransfertdate,
                typeid = 9,
                doclibelle = "SortieTransfert",
                doctype = "Stock"
            };
        }

        /// <summary>
        /// Maps one goods receipt row, tagged typeid 8 "Entree". It explicitly sets qtetrans to
        /// zero and transfere to false.
        /// </summary>
        private journalproduit MapEntreeLine(
            Tuple<detbonentree, produit> line,
            bonentree entree)
        {
            // A null clientid becomes 0 through Convert.ToInt64, and a client that is not loaded
            // gives an empty tiers. For example, a receipt with clientid null yields clientid 0
            // and tiers "". The classification ids come from the product (Item2), not from the
            // detail row.
            journalproduit js = new()
            {
                produitid = line.Item1.produitid,
                produit = line.Item2,
                docnumero = entree.bonentreenumero,
                description = line.Item1.description,
                docid = entree.bonentreeid,
                detid = line.Item1.detbonentreeid,
                clientid = entree.clientid != null ? Convert.ToInt64(entree.clientid) : 0,
                familleid = line.Item2.familleid,
                sousfamilleid = line.Item2.sousfamilleid,
                categoryid = line.Item2.categoryid,
                qte = line.Item1.qte,
                qtetrans = decimal.Zero,
                transfere = false,
                totalht = line.Item1.totalht,
                siteid = line.Item1.siteid,
                sitelibelle = sites.Where(x => x.siteid == line.Item1.siteid).FirstOrDefault().libelle,
                date = entree.bonentreedate,
                typeid = 8,
                doclibelle = "Entree",
                doctype = "Stock",
                tiers = entree.client != null ? entree.client.nom : ""
            };
            // Each call returns a new row and writes nothing back to the receipt, the detail or
            // sites.
            return js;
        }

        /// <summary>
        /// Maps the same receipt fields as MapEntreeLine but leaves qtetrans and transfere at their
        /// defaults.
        /// </summary>
        private journalproduit MapEntreeLineSimple(
            Tuple<detbonentree, produit> line,
            bonentree entree)
        {
            // The null handling is the same as in MapEntreeLine: a missing clientid gives 0 and a
            // missing client gives an empty tiers. Only the assignments to qtetrans and transfere
            // are absent.
            journalproduit js = new()
            {
                produitid = line.Item1.produitid,
                produit = line.Item2,
                docnumero = entree.bonentreenumero,
                description = line.Item1.description,
                docid = entree.bonentreeid,
                detid = line.Item1.detbonentreeid,
                clientid = entree.clientid != null ? Convert.ToInt64(entree.clientid) : 0,
                familleid = line.Item2.familleid,
                sousfamilleid = line.Item2.sousfamilleid,
                categoryid = line.Item2.categoryid,
                sitelibelle = sites.Where(x => x.siteid == line.Item1.siteid).FirstOrDefault().libelle,
                qte = line.Item1.qte,
                totalht = line.Item1.totalht,
                siteid = line.Item1.siteid,
                date = entree.bonentreedate,
                typeid = 8,
                doclibelle = "Entree",
                doctype = "Stock",
                tiers = entree.client != null ? entree.client.nom : ""
            };
            // The row is returned without being stored anywhere.
            return js;
        }
        /// <summary>
        /// Builds one line from a production tracking sheet (fiche suiveuse) for the finished
        /// product it produced, tagged typeid 11 "Prod.PF".
        /// </summary>
        private journalproduit MapFicheSuiveuse(
            fichesuiveuse fiche,
            produit prod)
        {
            // qte expresses the real output in units of qteunitaire when that is positive. For
            // example, qtereel 120 with qteunitaire 24 gives qte 5. A qteunitaire of 0 falls back
            // to qtereel, which avoids a decimal division by zero. ht takes the sheet cost and
            // totalht is left unset. There is no description or detid because the sheet itself is
            // the source line.
            journalproduit js = new()
            {
                produitid = fiche.produitid,
                produit = prod,
                docnumero = fiche.fichesuiveusenumero,
                docid = fiche.fichesuiveuseid,
                clientid = fiche.clientid != null ? Convert.ToInt64(fiche.clientid) : 0,
                familleid = prod.familleid,
                sousfamilleid = prod.sousfamilleid,
                categoryid = prod.categoryid,
                qte = fiche.qteunitaire > decimal.Zero ? fiche.qtereel / fiche.qteunitaire : fiche.qtereel,
                qtetrans = decimal.Zero,
                transfere = false,
                ht = fiche.cout,
                siteid = fiche.siteid,
                sitelibelle = sites.Where(x => x.siteid == fiche.siteid).FirstOrDefault().libelle,
                date = fiche.fichesuiveusedate,
                typeid = 11,
                doclibelle = "Prod.PF",
                doctype = "Stock",
                tiers = fiche.client != null ? fiche.client.nom : ""
            };
            // The finished-product row goes back to the caller, and the sheet is not modified.
            return js;
        }
        /// <summary>
        /// Produces exactly the same fields and values as MapFicheSuiveuse.
        /// </summary>
        private journalproduit MapFicheSuiveuseAlt(
            fichesuiveuse fiche,
            produit prod)
        {
            // Any qteunitaire that is not strictly positive takes the fallback. For example,
            // qteunitaire -2 with qtereel 50 gives qte 50, the same as a zero value. The cost goes
            // into ht, not totalht.
            journalproduit js = new()
            {
                produitid = fiche.produitid,
                produit = prod,
                docnumero = fiche.fichesuiveusenumero,
                docid = fiche.fichesuiveuseid,
                clientid = fiche.clientid != null ? Convert.ToInt64(fiche.clientid) : 0,
                familleid = prod.familleid,
                sousfamilleid = prod.sousfamilleid,
                categoryid = prod.categoryid,
                qte = fiche.qteunitaire > decimal.Zero ? fiche.qtereel / fiche.qteunitaire : fiche.qtereel,
                qtetrans = decimal.Zero,
                transfere = false,
                ht = fiche.cout,
                siteid = fiche.siteid,
                sitelibelle = sites.Where(x => x.siteid == fiche.siteid).FirstOrDefault().libelle,
                date = fiche.fichesuiveusedate,
                typeid = 11,
                doclibelle = "Prod.PF",
                doctype = "Stock",
                tiers = fiche.client != null ? fiche.client.nom : ""
            };
            // A new row is returned on every call.
            return js;
        }



        /// <summary>
        /// Builds one line from an inventory adjustment row, tagged typeid 10 "Inventaire".
        /// </summary>
        private journalproduit MapInventaireLine(
           Tuple<detinventaire, produit> line,
           inventaire inv)
        {
            // qte is the inventory gap (ecart), which can be negative. Every amount is ecart times
            // a sale price read through Item1.produit rather than Item2. For example, ecart -3,
            // ht_vente 10 and ttc_vente 12 give totalht -30, totalhtnet -30 and totalttc -36.
            // Because remise is zero, totalhtnet always equals totalht. The party is the supplier
            // (fournisseurid, fournisseur.nom), and the date comes from the detail's
            // dateaffectaion rather than the inventory header. categoryid is not set.
            return new()
            {
                produitid = line.Item1.produitid,
                produit = line.Item2,
                docnumero = inv.inventairenumero,
                description = line.Item1.description,
                docid = inv.inventaireid,
                detid = line.Item1.detinventaireid,
                fournisseurid = inv.fournisseurid != null ? Convert.ToInt64(inv.fournisseurid) : 0,
                familleid = line.Item2.familleid,
                sousfamilleid = line.Item2.sousfamilleid,
                ht = line.Item1.produit.ht_vente,
                qte = line.Item1.ecart,
                qtetrans = decimal.Zero,
                totalht = line.Item1.ecart * line.Item1.produit.ht_vente,
                ttc = line.Item1.produit.ttc_vente,
                remise = decimal.Zero,
                totalhtnet = line.Item1.ecart * line.Item1.produit.ht_vente,
                totalttc = line.Item1.ecart * line.Item1.produit.ttc_vente,
                tva = line.Item1.produit.tvavente,
                siteid = line.Item1.siteid,
                sitelibelle = sites.Where(x => x.siteid == line.Item1.siteid).FirstOrDefault().libelle,
                date = line.Item1.dateaffectaion,
                typeid = 10,
                doclibelle = "Inventaire",
                doctype = "Stock",
                tiers = inv.fournisseur != null ? inv.fournisseur.nom : ""
            };
        }
        /// <summary>
        /// Produces exactly the same fields and values as MapInventaireLine.
        /// </summary>
        private journalproduit MapInventaireLineAlt(
            Tuple<detinventaire, produit> line,
            inventaire inv)
        {
            // Prices come from the product navigation on the detail row (Item1.produit), so it
            // must be loaded. The family and subfamily come from Item2. A supplier id of null maps
            // to 0, and a missing supplier gives an empty tiers.
            return new()
            {
                produitid = line.Item1.produitid,
                produit = line.Item2,
                docnumero = inv.inventairenumero,
                description = line.Item1.description,
                docid = inv.inventaireid,
                detid = line.Item1.detinventaireid,
                fournisseurid = inv.fournisseurid != null ? Convert.ToInt64(inv.fournisseurid) : 0,
                familleid = line.Item2.familleid,
                sousfamilleid = line.Item2.sousfamilleid,
                ht = line.Item1.produit.ht_vente,
                qte = line.Item1.ecart,
                qtetrans = decimal.Zero,
                totalht = line.Item1.ecart * line.Item1.produit.ht_vente,
                ttc = line.Item1.produit.ttc_vente,
                remise = decimal.Zero,
                totalhtnet = line.Item1.ecart * line.Item1.produit.ht_vente,
                totalttc = line.Item1.ecart * line.Item1.produit.ttc_vente,
                tva = line.Item1.produit.tvavente,
                siteid = line.Item1.siteid,
                sitelibelle = sites.Where(x => x.siteid == line.Item1.siteid).FirstOrDefault().libelle,
                date = line.Item1.dateaffectaion,
                typeid = 10,
                doclibelle = "Inventaire",
                doctype = "Stock",
                tiers = inv.fournisseur != null ? inv.fournisseur.nom : ""
            };
        }
    }
}
