/*
 * Turns purchase-order detail rows into a query of journal entries tagged as a purchase order of
 * type 13. The supplier name is looked up in a separate in-memory list.
 */
using Dapper;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        public static IQueryable<journalproduit> GetProduitfc(IQueryable<detfc> query, ObservableCollection<fournisseur> cc)
        {
            try
            {
                // Unit net price is the total net price including tax divided by quantity, rounded
                // to three decimals: 10 over 3 gives 3.333, and zero quantity gives 0. With no
                // list, tiers is a single space. Size and colour stay null unless a variant is
                // set.
                IQueryable<journalproduit> _query = query.Select(x => new journalproduit { detid = x.detfcid, produitid = x.produitid, ht = x.ht, qte = x.qte, qtetrans = x.qtetrans, totalht = x.totalht, ttc = x.ttc, ttcnet = x.qte == 0 ? 0 : Math.Round((x.totalttcnet / x.qte), 3), remise = x.remise, totalhtnet = x.totalhtnet, totalttc = x.totalttcnet,  tva = x.vtva, date = x.fcommande.fcommandedate, typeid = 13, siteid = x.siteid, fournisseurid = x.fcommande.fournisseurid, tiers = cc == null ? " " : cc.Where(v => v.fournisseurid == x.fcommande.fournisseurid).Select(v => v.nom).FirstOrDefault(), docid = x.fcommandeid, docnumero = x.fcommande.fcommandenumero, doclibelle = "Commande", doctype = "Achat",produit2id=x.produit2id,Taille= x.produit2id!=null? x.produit2.taille.taillelibelle:null,Couleur=x.produit2id!=null? x.produit2.couleur.couleurlibelle : null});
                return _query;
            }
            catch (Exception ex)
            {
                // Null comes back only if building the projection throws, since the query runs
                // later when enumerated.
                return null;
            }

        }
    }
}
