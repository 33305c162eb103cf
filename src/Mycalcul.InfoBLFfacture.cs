/*
 * Builds fully loaded objects for printing: a cbl with its client and detail lines, and an
 * ffacture with its fournisseur and detail lines. It also builds a query that copies detcfacture
 * rows and attaches the matching detcbl to each. Both print methods query through the shared
 * mycontext field, and GetffactureInfoToPrint first replaces that field with a new
 * departmentContext, so later users of mycontext get the new one. Both print methods catch every
 * exception and return null.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Loads the cbl whose cblid matches obj untracked, then sets its client from obj.clientid
        /// rather than from the loaded record, and its detcbl lines from a separate query.
        /// </summary>
        public static Galvalia.Model.cbl GetblInfoToPrint(Galvalia.Model.cbl obj)
        {
            try
            {
                // When no cbl matches, myCBL is null, the assignment to detcbls throws, and the
                // catch returns null.
                var myCBL = Galvalia.Model.cbl.GetblInfo(mycontext.cbls.AsNoTracking().Where(x => x.cblid == obj.cblid)).FirstOrDefault();

                var myClient = Galvalia.Model.client.GetclientInfo(mycontext.clients.AsNoTracking(), false).Where(x => x.clientid == obj.clientid).FirstOrDefault();

                // The lines are sorted by ordre and copied into a new collection, which replaces
                // whatever detcbls the loaded cbl held.
                var mydet = new ObservableCollection<Galvalia.Model.detcbl>(Galvalia.Model.detcbl.GetProduitInfo(mycontext.detcbls.AsNoTracking().Where(x => x.cblid == obj.cblid)).OrderBy(x => x.ordre));

                myCBL.detcbls = mydet;
                myCBL.client = myClient;

                return myCBL;

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The result is still an IQueryable, so nothing runs until it is enumerated. The
        /// projection copies each field into a new detcfacture and looks up the row's detcbl in the
        /// enriched mydetcbl query by detcblid.
        /// </summary>
        public static IQueryable<detcfacture> GetProduitInfo3(IQueryable<detcfacture> query, IQueryable<detcbl> mydetcbl)
        {
            // The parameter is replaced by its GetProduitInfo projection, so the detcbl attached
            // to each row is the enriched one.
            mydetcbl = Galvalia.Model.detcbl.GetProduitInfo(mydetcbl);

            return query.Select(x => new Galvalia.Model.detcfacture()
            {
                detcfactureid = x.detcfactureid,
                produitid = x.produitid,
                produit = x.produit,
                cfactureid = x.cfactureid,
                ht = x.ht, 
                qte = x.qte,
                qtetrans = x.qtetrans,
                totalht = x.totalht,
                totalhtnet = x.totalhtnet,
                ttc = x.ttc, 
                remise = x.remise,
                remise2 = x.remise2,
                totalttc = x.totalttc,
                totalttcnet = x.totalttcnet,
                taxe1 = x.taxe1, 
                taxe2 = x.taxe2,
                taxe3 = x.taxe3, 
                taxe4 = x.taxe4, 
                tva = x.tva, 
                vtaxe1 = x.vtaxe1,
                vtaxe2 = x.vtaxe2,
                vtaxe3 = x.vtaxe3,
                vtaxe4 = x.vtaxe4, 
                vtva = x.vtva, 
                detcblid = x.detcblid, 
                detcbl = mydetcbl.Where(v => v.detcblid == x.detcblid).FirstOrDefault(),
                siteid = x.siteid,
                site = x.site,
                date = x.date,
                longueur = x.longueur,
                largeur = x.largeur,
                surface = x.surface,
                cblnumero = x.detcbl.cbl.cblnumero.ToString(),
                description = x.description

            });
        }

        /// <summary>
        /// Loads the supplier and the detail lines with separate queries first, then projects the
        /// ffacture with those already-loaded objects placed into it.
        /// </summary>
        public static Galvalia.Model.ffacture GetffactureInfoToPrint(Galvalia.Model.ffacture obj)
        {
            try
            {
                // Resets the shared mycontext field, so every query in this method and any later
                // use of mycontext go through this new context.
                mycontext = new Galvalia.Model.departmentContext();

                var frs = Galvalia.Model.fournisseur.GetfournisseurInfo(mycontext.fournisseurs).Where(x => x.fournisseurid == obj.fournisseurid).FirstOrDefault();

                // Copies the lines into a collection before the main query runs, so the projection
                // below assigns that collection as it is.
                var mydet = new ObservableCollection<Galvalia.Model.detffacture>(Galvalia.Model.detffacture.GetProduitInfo(mycontext.detffactures).Where(x => x.ffactureid == obj.ffactureid));

                var myffacture = mycontext.ffactures
                  .Select(x => new Galvalia.Model.ffacture()
                  {
                      ffactureid = x.ffactureid,
                      fournisseurid = x.fournisseurid,
                      fournisseur = frs,
                      siteid = x.siteid,
                      site = x.site,
                      ffacturenumero = x.ffacturenumero,
                      ffacturedate = x.ffacturedate,
                      numerointerne = x.numerointerne,
                      modepieceid = x.modepieceid,
                      modepiece = x.modepiece,
                      etatfactureid = x.etatfactureid,
                      etatfacture = x.etatfacture,
                      cloture = x.cloture,
                      datecreation = x.datecreation,
                      totalbrutht = x.totalbrutht,
                      remise = x.remise,
                      vremise = x.vremise,
                      totalnetht = x.totalnetht,
                      totaltva = x.totaltva,
                      droittimbre = x.droittimbre,
                      totalttc = x.totalttc,
                      acompte = x.acompte,
                      netapayer = x.netapayer,
                      totalqte = x.totalqte,
                      detffactures = mydet,
                      totalrs = x.totalrs                   
                   }).Where(x => x.ffactureid == obj.ffactureid).FirstOrDefault();
                 

                // Null when no ffacture has obj.ffactureid.
                return myffacture;
            }
            catch (Exception ex)
            {
                // Callers get null for both a missing invoice and any query failure, and cannot
                // tell the two apart.
                return null;
            }

        }

    }
}
