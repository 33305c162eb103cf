/*
 * Turns purchase-invoice detail rows into journalproduit entries and returns them as a deferred
 * query, so nothing runs until the caller enumerates it. Each entry also takes data from the
 * invoice header, the product and the size and colour variant, and gets its supplier name from the
 * given collection.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Data;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Linq.Expressions;
using DevExpress.Data.Filtering;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        /// <summary>
        /// Passing a null cc leaves every tiers as an empty string.
        /// </summary>
        public static IQueryable<journalproduit> GetProduitffacture(IQueryable<detffacture> query, ObservableCollection<fournisseur> cc)
        {
            // Only errors raised while the query is being built are caught here; errors during
            // enumeration reach the caller.
            try
            {
                // ttcnet is the net unit price, for example totalttcnet 30 and qte 4 give 7.5, and
                // qte 0 gives 0 instead of dividing. A supplier missing from cc gives a null
                // tiers.
                return query.Select(x => new journalproduit
                {
                    detid = x.detffactureid,
                    produitid = x.produitid,
                    description = x.description,
                    ht = x.ht,
                    qte = x.qte,
                    qtetrans = x.qtetrans,
                    transfere = true,
                    totalht = x.totalht,
                    ttc = x.ttc,
                    ttcnet = x.qte == 0 ? 0 : Math.Round(x.totalttcnet / x.qte, 3),
                    remise = x.remise,
                    totalhtnet = x.totalhtnet,
                    totalttc = x.totalttcnet,
                    tva = x.vtva,
                    date = x.ffacture.ffacturedate,
                    typeid = 16,
                    siteid = x.siteid,
                    fournisseurid = x.ffacture.fournisseurid,
                    familleid = x.produit == null ? 0 : x.produit.familleid,
                    sousfamilleid = x.produit == null ? 0 : x.produit.sousfamilleid,
                    tiers = cc == null ? "" : cc.Where(v => v.fournisseurid == x.ffacture.fournisseurid).Select(v => v.nom).FirstOrDefault(),
                    docid = x.ffactureid,
                    docnumero = x.ffacture.ffacturenumero,
                    doclibelle = "Facture",
                    doctype = "Achat",
                    piecetype = x.ffacture.typefacture.libelle,
                    produit2id = x.produit2id,
                    Taille = x.produit2id != null ? x.produit2.taille.taillelibelle : null,
                    Couleur = x.produit2id != null ? x.produit2.couleur.couleurlibelle : null
                });
            }
            catch (Exception e)
            {
                // Callers must check for null before enumerating the result.
                return null;
            }
        }
    }

}
