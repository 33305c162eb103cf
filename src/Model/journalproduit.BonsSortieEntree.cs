/*
 * Turns stock slip detail lines into journalproduit rows for a product journal, with one method
 * for exit slips and one for entry slips. Each takes an IQueryable of detail rows and returns a
 * projected IQueryable, so nothing runs until the caller enumerates it. Both fill the same
 * document fields, so rows from either source can be listed together, with typeid 7 marking exits
 * and 8 marking entries.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        /// <summary>
        /// Exit slips carry an optional client, and cc is an in-memory client list used only to
        /// look up the client name for tiers.
        /// </summary>
        public static IQueryable<journalproduit> GetProduitbonsortie(IQueryable<detbonsortie> query,
            ObservableCollection<client> cc)
        {
            try
            {
                return from x in query
                    select new journalproduit()
                    {
                        // Prices are copied without tax: tva is 0, and ttc and totalttc repeat ht
                        // and totalht.
                        detid = x.detbonsortieid,
                        produitid = x.produitid,
                        description = x.description,
                        ht = x.ht,
                        tva = 0,
                        qte = x.qte,
                        qtetrans = 0,
                        transfere = false,
                        totalht = x.totalht,
                        ttc = x.ht,
                        totalhtnet = x.totalht,
                        totalttc = x.totalht,
                        typeid = 7,
                        siteid = x.siteid,
                        date = x.bonsortie.bonsortiedate,
                        clientid = (x.bonsortie.clientid != null) ? (long)x.bonsortie.clientid : 0,
                        tiers = ((x.bonsortie.clientid != null)
                            ? (cc == null ? "" : cc.Where(v => v.clientid == x.bonsortie.clientid).Select(v => v.nom).FirstOrDefault())
                            : ""),
                        docid=x.bonsortieid,
                        docnumero=x.bonsortie.bonsortienumero,
                        doclibelle="Sortie",
                        doctype="Stock"
                    };
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static IQueryable<journalproduit> GetProduitbonentree(IQueryable<detbonentree> query)
        {
            try
            {
                // Entry slips have no client, so tva, clientid and tiers are not set here and keep
                // whatever journalproduit gives them by default.
                var resultat = from x in query
                    select new journalproduit()
                    {
                        detid = x.detbonentreeid,
                        produitid = x.produitid,
                        description = x.description,
                        ht = x.ht,
                        qte = x.qte,
                        qtetrans = 0,
                        transfere = false,
                        totalht = x.totalht,
                        ttc = x.ht,
                        totalhtnet = x.totalht,
                        totalttc = x.totalht,
                        typeid = 8,
                        date = x.bonentree.bonentreedate,
                        siteid = x.siteid,
                        
                        docid=x.bonentreeid,
                        docnumero=x.bonentree.bonentreenumero,
                        doclibelle="Entree",
                        doctype="Stock"
                        
                    };
                return resultat;
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
