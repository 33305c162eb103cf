/*
 * Rebuilds a product's stock movement journal at the selected site and returns the date and
 * running quantity of its last movement. calculdepart takes the latest validated inventory inside
 * the optional window as the starting stock. It then gathers sales, returns, tickets, invoices,
 * credit notes, later inventories, costing outputs, transformations and the rows from getachat2
 * into journalproduit entries, reading some sources only when the matching mydbinit flags allow.
 * The entries are sorted by date and walked once: inventory entries reset the running quantity,
 * and every other entry adds qte and subtracts qte2.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Galvalia.Model;

namespace Galvalia.Views
{
    public partial class verifstockViewModel : ViewModelBase
    {
        /// <summary>
        /// Returns the last journal entry's date paired with its running stock; datedebut and
        /// datefin are optional bounds, and either can be null to leave that side of the window
        /// open.
        /// </summary>
        KeyValuePair<DateTime, decimal> calculdepart(DateTime? datedebut, DateTime? datefin)
        {
            // Stays at its default (DateTime.MinValue, 0) when no site or product is selected,
            // when no entry is found, or when an exception is caught.
            var resultat = new KeyValuePair<DateTime, decimal>();
            try
            {

                // Set only when datedebut is given; the filters below then ignore the start
                // inventory date, so the window alone bounds every source.
                var isinterval = false;
                var lselect = new List<journalproduit> { };
                // Nothing is computed unless both a site and a product are selected; otherwise the
                // default pair is returned at the end.
                if (Mysiteid != 0 && Myproduitid > 0)
                {
                    DateTime? datedepart = null;
                    // Takes the latest validated inventory line for the product in the window,
                    // with datedebut inclusive and datefin exclusive; rows are loaded first, then
                    // ordered in memory by date and time, descending.
                    var idepart = detinventaire.GetdetinventaireInfo(mycontext.detinventaires.AsNoTracking()
                    .Where(x => x.siteid == Mysiteid && x.validee == true && x.produitid == Myproduitid
                    && (datedebut.HasValue ? x.dateaffectaion >= datedebut : true) && (datefin.HasValue ? x.dateaffectaion < datefin : true)))
                    .ToList().OrderByDescending(x => x.dateaffectaion.Date).ThenByDescending(x => x.dateaffectaion.TimeOfDay).FirstOrDefault();
                    if (idepart != null)
                    {
                        datedepart = idepart.dateaffectaion;
                        // typeid 99 marks the starting point: its stockreel becomes the opening
                        // running quantity in the loop below.
                        lselect.Add(new journalproduit
                        {
                            qte = idepart.stockreel,
                            date = idepart.dateaffectaion,
                            typeid = 99,
                            doclibelle = "Stock Départ",
                            doctype = "Stock",
                            docnumero = idepart.inventaire.inventairenumero,
                        });
                    }
                    if (datedebut != null)
                    {
                        isinterval = true;
                    }
                    // Loads every sale document row once, then splits the rows by modedocid in
                    // memory. Without datedebut, rows start at the start inventory date,
                    // inclusive. Here datefin is inclusive, while the inventory, costing and
                    // transformation filters below treat it as exclusive. produit2id is matched
                    // only when Myproduit2id is set.
                    var myrecords = mycontext.vdetventeachats.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid
                    && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                    && (!isinterval && datedepart != null ? x.datedocument >= datedepart : true)
                    && (datedebut != null ? x.datedocument >= datedebut : true)
                    && (datefin != null ? x.datedocument <= datefin : true)).ToList();
                    //Bon Livraison
                    var l1 = (from l in myrecords.Where(x => x.modedocid == 2)
                              select new journalproduit
                              {
                                  // Delivery quantities go into qte2, so the running total
                                  // subtracts them.
                                  qte2 = l.qte,
                                  date = l.datedocument,
                                  totalttcnet = l.totalttcnet,
                                  typeid = 2,
                                  doclibelle = "BL Vente",
                                  doctype = "Vente",
                                  docnumero = l.documentnumero,
                                  tiers = l.clientlibelle,

                              }).ToList();
                    lselect.AddRange(l1);
                    //Retour Bon Livraison
                    var l2 = (from l in myrecords.Where(x => x.modedocid == 3)
                              select new journalproduit
                              {
                                  // Return rows store the negated quantity in qte, and the loop
                                  // adds that value to the stock.
                                  qte = -l.qte,
                                  date = l.datedocument,
                                  totalttcnet = l.totalttcnet,
                                  typeid = 5,
                                  doclibelle = "Retour Vente",
                                  doctype = "Vente",
                                  docnumero = l.documentnumero,
                                  tiers = l.clientlibelle,

                              }).ToList();
                    lselect.AddRange(l2);

                    // Till tickets (modedocid 0) and their returns (modedocid 1) are skipped
                    // entirely when ignoreticket is set.
                    if (!mydbinit.ignoreticket)
                    {

                        //Ticket de caisse
                        var l3 = (from l in myrecords.Where(x => x.modedocid == 0)
                                  select new journalproduit
                                  {
                                      // typeid only labels the entry here; the loop handles every
                                      // typeid other than 99 and 98 in the same way.
                                      qte2 = l.qte,
                                      date = l.datedocument,
                                      totalttcnet = l.totalttcnet,
                                      typeid = 4,
                                      doclibelle = "Ticket Vente",
                                      doctype = "Vente",
                                      docnumero = l.documentnumero,
                                      tiers = l.clientlibelle,
                                  }).ToList();
                        lselect.AddRange(l3);
                        //Retour ticket
                        var l4 = (from l in myrecords.Where(x => x.modedocid == 1)
                                  select new journalproduit
                                  {
                                      // As with delivery returns, the negated quantity goes into
                                      // qte and is added by the loop.
                                      qte = -l.qte,
                                      date = l.datedocument,
                                      totalttcnet = l.totalttcnet,
                                      typeid = 4,
                                      doclibelle = "Retour TK Vente",
                                      doctype = "Vente",
                                      docnumero = l.documentnumero,
                                      tiers = l.clientlibelle,
                                  }).ToList();
                        lselect.AddRange(l4);
                    }
                    // Invoices (modedocid 4) and credit notes (modedocid 5) are read only when
                    // ignorecfacture is not set.
                    if (!mydbinit.ignorecfacture)
                    {
                        //Facture

                        var l5 = (from l in myrecords.Where(x => x.modedocid == 4)
                                  select new journalproduit
                                  {
                                      // Invoiced quantities leave stock through qte2.
                                      qte2 = l.qte,
                                      date = l.datedocument,
                                      totalttcnet = l.totalttcnet,
                                      typeid = 3,
                                      doclibelle = "Facture Vente",
                                      doctype = "Vente",
                                      docnumero = l.documentnumero,
                                      tiers = l.clientlibelle,


                                  }).ToList();

                        lselect.AddRange(l5);

                        //----------------Avoir 

                        var l6 = (from l in myrecords.Where(x => x.modedocid == 5)
                                  select new journalproduit
                                  {
                                      // Credit notes use the same negated qte as the other
                                      // returns.
                                      qte = -l.qte,
                                      date = l.datedocument,
                                      totalttcnet = l.totalttcnet,
                                      typeid = 5,
                                      doclibelle = "Avoir Vente",
                                      doctype = "Vente",
                                      docnumero = l.documentnumero,
                                      tiers = l.clientlibelle,


                                  }).ToList();

                        lselect.AddRange(l6);
                    }
                    //-------------------Inventaire----
                    var l7 = (from l in detinventaire.GetdetinventaireInfo(mycontext.detinventaires.AsNoTracking()).Where(x => x.siteid == Mysiteid
                              && x.validee == true
                              && x.produitid == Myproduitid
                              && (!isinterval && datedepart != null ? x.dateaffectaion > datedepart : true)
                              && (datedebut != null ? x.dateaffectaion >= datedebut : true)
                              && (datefin != null ? x.dateaffectaion < datefin : true)).ToList()
                              select new journalproduit
                              {
                                  // Later inventories carry typeid 98 and reset the running
                                  // quantity to stockreel; the loop ignores the ecart value stored
                                  // in qte2 on a reset. Without datedebut, only inventories
                                  // strictly after the start date are taken, so the start
                                  // inventory is not added twice. With datedebut, the start
                                  // inventory also matches here, but it resets the stock to the
                                  // same stockreel.
                                  qte = l.stockreel,
                                  qte2 = l.ecart,
                                  date = l.dateaffectaion,
                                  totalttcnet = l.valeurstockttc,
                                  typeid = 98,
                                  doclibelle = "Inventaire",
                                  doctype = "Stock",
                                  docnumero = l.inventaire.inventairenumero
                              }).ToList();

                    lselect.AddRange(l7);

                    //------Traitement chiffrage--------------

                    if (mydbinit.ischiffrage)
                    {
                        //------Sortie Chiffrage
                        var c1 = (from l in mycontext.vdetficheprodchiffrages.AsNoTracking().Where(x => x.siteid == Mysiteid
                                  && x.qteprod > 0
                                  && x.produitcmpid == Myproduitid
                                  && (!isinterval && datedepart != null ? x.datesortie >= datedepart : true)
                                  && (datedebut != null ? x.datesortie >= datedebut : true)
                                  && (datefin != null ? x.datesortie < datefin : true))
                                      .ToList()
                                  select new journalproduit
                                  {
                                      // Only states 1 and 6 put qteprod into qte, while qte2
                                      // always holds qteprod. For those two states the net effect
                                      // on stock is zero; for any other state it is -qteprod.
                                      qte = l.etatficheprodid == 1 || l.etatficheprodid == 6 ? l.qteprod : 0,
                                      qte2 = l.qteprod,
                                      date = l.datesortie,
                                      totalttcnet = 0,
                                      typeid = 44,
                                      doclibelle = "Sortie Chiffrage " + l.etatproductionlibelle,
                                      doctype = "Chiffrage",
                                      docnumero = l.chiffragenumero,
                                      tiers = l.affairelibelle + "-" + l.produitlibelle,

                                  }).ToList();
                        lselect.AddRange(c1);
                    }

                    // Transformations are read only when modetransformation is positive; the same
                    // table is queried twice, once with the product as source and once as target.
                    if (mydbinit.modetransformation > 0)
                    {
                        //Sortie
                        var i1 = (from l in mycontext.bontransformations.AsNoTracking().Where(x => x.siteid == Mysiteid
                                  && x.qtesource > 0
                                  && x.produitsourceid == Myproduitid
                                  && (!isinterval && datedepart != null ? x.datetransformation >= datedepart : true)
                                  && (datedebut != null ? x.datetransformation >= datedebut : true)
                                  && (datefin != null ? x.datetransformation < datefin : true)).ToList()
                                  select new journalproduit
                                  {
                                      // When the product is the source, its quantity leaves stock
                                      // through qte2.
                                      qte2 = l.qtesource,
                                      date = l.datetransformation,
                                      totalttcnet = 0,
                                      typeid = 7878,
                                      doclibelle = "Sortie Transformation " + l.transformationnumero.ToString(),
                                      doctype = "Transformation",
                                      docnumero = l.transformationnumero,
                                  }).ToList();
                        lselect.AddRange(i1);

                        //Entree
                        var i2 = (from l in mycontext.bontransformations.AsNoTracking().Where(x => x.siteid == Mysiteid
                                  && x.qtecible > 0
                                  && x.produitcibleid == Myproduitid
                                  && (!isinterval && datedepart != null ? x.datetransformation >= datedepart : true)
                                  && (datedebut != null ? x.datetransformation >= datedebut : true)
                                  && (datefin != null ? x.datetransformation < datefin : true)).ToList()
                                  select new journalproduit
                                  {
                                      // When the product is the target, its quantity enters stock
                                      // through qte.
                                      qte = l.qtecible,
                                      date = l.datetransformation,
                                      totalttcnet = 0,
                                      typeid = 7878,
                                      doclibelle = "Entrée Transformation " + l.transformationnumero.ToString(),
                                      doctype = "Transformation",
                                      docnumero = l.transformationnumero,
                                  }).ToList();
                        lselect.AddRange(i2);

                    }
                    //------achat 2

                    var l8 = getachat2(datedepart, null, datefin, isinterval, myrecords);

                    // getachat2 receives the start date, a null in place of datedebut, datefin,
                    // the interval flag and the sale rows already loaded; its entries are added
                    // only when the result is not null.
                    if (l8 != null)
                    {
                        lselect.AddRange(l8);
                    }
                    //--------
                    var liste = new ObservableCollection<journalproduit>(lselect
                        .OrderBy(x => x.date.Date)
                        .ThenBy(y => y.date.TimeOfDay));


                    // The sort above orders by date, then time of day, which is the full
                    // timestamp. OrderBy is stable, so entries with the same timestamp keep their
                    // insertion order: the start inventory comes first, and later inventories come
                    // after the sales added before them.
                    var qtestock = 0.0m;
                    foreach (var item in liste)
                    {
                        // Example: a start inventory of 100 gives 100, a delivery with qte2 30
                        // gives 70, a transformation entry with qte 20 gives 90, and an inventory
                        // with stockreel 85 then resets the stock to 85 whatever came before.
                        if (item.typeid == 99 || item.typeid == 98 )
                        {
                            qtestock = item.qte; //Inventaire ou qte stock valeur départ
                            item.qtestock = qtestock;
                        }
                        else
                        {
                            // Each entry's own running value is stored on it, so the journal rows
                            // also show the stock after each movement.
                            qtestock = qtestock + item.qte - item.qte2;
                            item.qtestock = qtestock;

                        }
                    }
                    // The last entry in date order supplies the result, so the returned date is
                    // that of the latest movement, not datefin.
                    var li = liste.LastOrDefault();
                    if (li != null)
                    {
                        resultat = new KeyValuePair<DateTime, decimal>(li.date, li.qtestock);
                    }
                    return resultat;

                }
            }
            catch (Exception e)
            {
                // Any failure is shown to the user, and the default pair is returned instead of
                // the exception being rethrown.
                DXMessageBox.Show(e.Message);
            }
            return resultat;
        }
    }
}
