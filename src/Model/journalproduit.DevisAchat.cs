/*
 * Maps purchase-quote detail lines to journal product rows, so quote lines take the shape of other
 * product journal entries. The result stays a query over the given source. The supplier name comes
 * from an optional in-memory supplier list, matched on the quote's supplier id.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        public static IQueryable<journalproduit>? GetProduitfdevis(IQueryable<detfdevis> query, System.Collections.ObjectModel.ObservableCollection<fournisseur>? cc)
        {
            try
            {
                // A line is marked transfere when all of its quantity has been transferred. ttcnet
                // is the net total per unit, rounded to three decimals: totalttcnet 10 over qte 3
                // gives 3.333, and qte 0 gives 0 instead of a division by zero. Without a supplier
                // list, tiers is empty; lines without a product get family ids of 0.
                return query.Select(x => new journalproduit
                {
                    detid = x.detfdevisid,
                    produitid = x.produitid,
                    description = x.description,
                    ht = x.ht,
                    qte = x.qte,
                    qtetrans = x.qtetrans,
                    transfere = x.qte == x.qtetrans,
                    totalht = x.totalht,
                    ttc = x.ttc,
                    ttcnet = x.qte == 0 ? 0 : Math.Round(x.totalttcnet / x.qte, 3),
                    remise = x.remise,
                    totalhtnet = x.totalhtnet,
                    totalttc = x.totalttcnet,
                    tva = x.vtva,
                    date = x.fdevis.fdevisdate,
                    typeid = 12,
                    fournisseurid = x!.fdevis.fournisseurid,
                    familleid = x.produit == null ? 0 : x.produit.familleid,
                    sousfamilleid = x.produit == null ? 0 : x.produit.sousfamilleid,
                    tiers = cc == null ? "" : cc.Where(v => v.fournisseurid == x!.fdevis.fournisseurid).Select(v => v.nom).FirstOrDefault(),

                    docid = x.fdevisid,
                    docnumero = x.fdevis.fdevisnumero,
                    doclibelle = "Devis",
                    doctype = "Achat",
                    produit2id = x.produit2id,
                    Taille = x.produit2id != null ? x.produit2.taille.taillelibelle : null,
                    Couleur = x.produit2id != null ? x.produit2.couleur.couleurlibelle : null

                });
            }
            catch (Exception)
            {
                // Callers get null rather than an empty query when building the projection throws.
                return null;
            }
        }
    }
}
