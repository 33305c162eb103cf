/*
 * Turns sales-invoice lines and delivery lines into journalproduit queries for a product journal.
 * Invoice lines map one-to-one and are tagged as a sale invoice, with the invoice's date, client,
 * number and salesperson. Delivery lines collapse into per-product totals. Both queries are
 * deferred and run only when the caller enumerates them.
 */
using System;
using System.Linq;
using Galvalia.Model;
using System.Collections.ObjectModel;

namespace Galvalia.Model
{	
	public partial class journalproduit
	{
        /// <summary>
        /// tiers is looked up in cc by clientid; a null cc or no matching client gives an empty
        /// string.
        /// </summary>
        public static IQueryable<journalproduit> GetProduitcfacture(IQueryable<Model.detcfacture> query, ObservableCollection<client> cc)
        {
            try
            {
                // ttcnet is the taxed net unit price: totalttcnet 10 over qte 3 gives 3.333, and
                // qte 0 gives 0 instead of a division by zero. Without a produit, the family ids
                // are 0; without a produit2id, size and colour are null.
                var lst = query.Select(x => new journalproduit
                {
                    detid = x.detcfactureid,
                    produitid = x.produitid,
                    description = x.description,
                    ht = x.ht,
                    qte = x.qte,
                    qtetrans = x.qtetrans,
                    transfere = true,
                    totalht = x.totalht,
                    ttc = x.ttc,
                    ttcnet = x.qte == 0 ? 0 : Math.Round((x.totalttcnet / x.qte), 3),
                    remise = x.remise,
                    totalhtnet = x.totalhtnet,
                    totalttc = x.totalttcnet,
                    tva = x.vtva,
                    date = x.cfacture.cfacturedate,                   
                    typeid = (int)Galvalia.Common.Typedocuments.Facture,
                    clientid = x.cfacture.clientid,
                    siteid = x.siteid,
                    familleid = x.produit == null ? 0 : x.produit.familleid,
                    sousfamilleid = x.produit == null ? 0 : x.produit.sousfamilleid,
                    tiers = cc == null ? "" : cc.Where(v => v.clientid == x.cfacture.clientid).Select(v => v.nom).FirstOrDefault() ?? "",

                    docid = x.cfactureid,
                    docnumero = x.cfacture.cfacturenumero,
                    commercial = x.cfacture.employee.name,
                    doclibelle = "Facture",
                    doctype = "Vente",
                    piecetype = x.cfacture.typefacture.libelle,
                    produit2id=x.produit2id,
                    Taille = x.produit2id!=null?x.produit2.taille.taillelibelle:null,
                    Couleur = x.produit2id!=null ? x.produit2.couleur.couleurlibelle:null,

                 }
                );

                // Null comes back only if building the query throws, because the query itself runs
                // later.
                return lst;
            }
            catch (Exception)
            {
                return null;
            }
        }


        public static IQueryable<journalproduit> GetProduitcblgroup(IQueryable<Model.detcbl> query,ObservableCollection<client> cc)
        {
            try
            {
                // Lines that share a produitid merge into one row, so quantities 2 and 3 give qte
                // 5. Fields other than the three sums keep their default values.
                var lst = query.GroupBy(mykeys => mykeys.produitid).Select(x => new journalproduit
                {
                    produitid = x.Key,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                });
                return lst;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
