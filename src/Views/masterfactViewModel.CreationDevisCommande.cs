/*
 * Turns one document into the next one in the chain: createcdevis builds a quote (cdevis) from a
 * chiffrage, and createcommande builds a customer order (ccommande) from the quote lines held in
 * Detaildevis. The validerremise command picks which conversion runs from Mytypetransfertid and
 * Mytypeid. Both create methods look up the modepiece chosen by Mymodeid, and its istaxe and istva
 * flags decide which rates apply to each line. Each method writes on its own departmentContext
 * inside one transaction. It saves the header first so its generated key can be set on the lines,
 * then opens the new document in a tab and closes this window.
 */
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Windows.Controls;
using System.IO;
using DevExpress.Xpf.Core.Native;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Galvalia.Views
{
    public partial class masterfactViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Builds a quote from the chiffrage Mydocumentid. It takes a new number, copies the
        /// chiffrage header and then, line by line, works out the totals for the chosen mode. It
        /// saves each line and copies that line's components. If the chiffrage has no lines it
        /// returns early, and the window stays open.
        /// </summary>
        private void createcdevis()
        {
            try
            {



                // If no modepiece matches Mymodeid this returns null, and the first flag access
                // throws; the outer catch shows the message and nothing is written.
                modepiece mymodepiece = mycontext.modepieces.Where(x => x.modepieceid == Mymodeid).FirstOrDefault();

                if (mymodepiece.istimbre == false)
                {
                    decimal droittimbre = mydbinit.mysociete.droittimbre;
                }
                if (Mytypecommandeid > 0)
                {
                    int inttype = Mytypecommandeid;
                }

                long nb = 0;
                long key = 0;

                // The quote number is read through mydbinit's context with no tracking, outside
                // the transaction opened below; besides being stored on the header, it is used in
                // the tab title.
                nb = cdevis.Getnumber(mydbinit.mycontext.cdeviss.AsNoTracking(),DateTime.Now.Year,0);


                // If the chiffrage is not found, fact is null and the next line throws into the
                // outer catch before any write.
                var fact = chiffrage.GetInfo(mycontext.chiffrages.Where(x => x.chiffrageid == Mydocumentid)).FirstOrDefault();

              


               // initmode keeps the source document's mode; createcommande compares it with
               // Mymodeid to decide whether line rates are replaced.
               initmode = fact.modepieceid;

                

                // Lines are taken in their ordre so the quote lines are inserted in the same
                // sequence.
                var myfactdet = mycontext.detchiffrages.Where(x => x.chiffrageid == Mydocumentid).OrderBy(x => x.ordre).ToList();
                if (myfactdet == null)
                {
                    return;
                }

                // An empty chiffrage ends here before any transaction, so no quote header is
                // created and CloseWindow is not reached.
                if (myfactdet.Any() == false)
                {
                    return;
                }

               
                // A fresh context, separate from mycontext, so the inserts below share one
                // transaction and are disposed with it.
                using (var itemcontext = new departmentContext())
                {
                    try
                    {
                        // Every SaveChanges below (header, each line, the final one) runs inside
                        // this transaction, so the rollback in the catch undoes all of them
                        // together.
                        itemcontext.Database.BeginTransaction();
                        // The header totals are copied from the chiffrage as they stand, not
                        // recomputed from the line amounts calculated below; the quote starts in
                        // etatdevisid 1 with today's date.
                        cdevis ccd = new cdevis();
                        ccd.cdevisnumero = nb;
                        ccd.cdevisdate = DateTime.Now.Date;
                        ccd.datecreation = DateTime.Now.Date;
                        ccd.clientid = fact.clientid;
                        ccd.etatdevisid = 1;
                        ccd.modepieceid = fact.modepieceid;
                        ccd.chiffrageid = fact.chiffrageid;
                        ccd.siteid = fact.siteid;
                        ccd.totalbrutht = fact.totalbrutht;
                        ccd.totalnetht = fact.totalnetht;
                        ccd.remise = fact.remise;
                        ccd.totalqte = fact.totalqte;

                        ccd.vremise = fact.vremise;
                        ccd.totalttc = fact.totalttc;
                        ccd.totaltva = fact.totaltva;
                        ccd.droittimbre = fact.droittimbre;
                        ccd.raison = fact.raison;
                        ccd.employeeid = fact.employeeid;
                        ccd.modalitereglementid = fact.modalitereglementid;
                        ccd.affaireid = fact.affaireid;
                        ccd.nomaffaire = fact.nomaffaire;
                        ccd.description = fact.description;
                        itemcontext.cdeviss.Add(ccd);
                        // Saving now makes the database assign cdevisid, which is read into key
                        // and used as the foreign key on every line and component.
                        itemcontext.SaveChanges();
                        key = ccd.cdevisid;


                        foreach (var item in myfactdet)
                        {
                           


                            // All amounts are reset for each line, so a rate or amount left over
                            // from the previous line's branch never carries over.
                            decimal taxe1 = 0, taxe2 = 0, vtaxe1 = 0, vtaxe2 = 0,totalhtnet= 0,totalttcnet=0,totalhtnetfodec=0,totalfodec=0,totalttcnetfodec=0,totaltva2=0;
                            decimal tva = 0, vtva = 0, totalttc = 0;



                            // Mode with both istaxe and istva set: no rate is applied. Example: ht
                            // 10, qte 3, remise 10 gives totalhtnet = 10*3*0.9 = 27, totalttcnet =
                            // 27, and totalttc = 30, the gross amount before discount.
                            if (mymodepiece.istaxe == true && mymodepiece.istva == true)
                            {
                                taxe1 = 0;
                                taxe2 = 0;
                                tva = 0;

                                totalhtnet = item.ht * item.qte * (1 - (item.remise / 100));
                                totalttcnet = totalhtnet;
                                totalttc = item.ht * item.qte;
                                vtva = 0;

                                // Line record for this mode; totalht is the gross ht*qte, and all
                                // rate and tax fields stay at zero.
                                var tcd = new detcdevis()
                                {
                                    cdevisid = key,
                                    produitid = item.produitid,

                                    taxefamilleid = item.taxefamilleid,
                                    qte =item.qte,
                                    ht = item.ht,
                                    ttc =item. ttc,
                                    totalht = item.ht * item.qte,
                                    totalhtnet = totalhtnet,
                                    totalttc = totalttc,
                                    totalttcnet = totalttcnet,
                                    remise = item.remise,
                                    remise2 = item.remise2,
                                    tva = tva,
                                    vtva = vtva,
                                    taxe1 = taxe1,
                                    vtaxe1 = vtaxe1,
                                    taxe2 = taxe2,
                                    vtaxe2 = vtaxe2,
                                    detchiffrageid = item.detchiffrageid,
                                    date = Mydate,
                                    ordre =item.ordre,
                                    description = item.description,
                                    htachat =item. htachat,
                                    ttcachat =item. ttcachat,
                                    produit2id = item.produit2id,
                                    descriptiontechnique = item.descriptiontechnique,
                                    uniteventeid =item. uniteventeid
                                };

                              // Add returns the entry and SaveChanges fills in detcdevisid on
                              // mycd.Entity, which each component below needs as its parent key.
                              var mycd=  itemcontext.detcdeviss.Add(tcd);
                                itemcontext.SaveChanges();

                                // Components belong to the chiffrage line matched on both
                                // chiffrageid and detchiffrageid, and are read through the same
                                // transactional context.
                                var mycompochiff = itemcontext.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid);
                                foreach (var cmp in mycompochiff)
                                {
                                    var mycompocd = new composantcdevis()
                                    {
                                        cdevisid = key,
                                        detcdevisid = mycd.Entity.detcdevisid,
                                        produitid = cmp.produitid,
                                        produitcmpid = cmp.produitcmpid,
                                        qte = cmp.qte,
                                        priorite = cmp.priorite,
                                        prixuht = cmp.prixuht,
                                        prixuvht = cmp.prixuvht,
                                        prixuvttc = cmp.prixuvttc,
                                        coutht = cmp.coutht
                                    };
                                    // Components are only added here; they are written by the next
                                    // SaveChanges, either the next line's or the final one after
                                    // the loop.
                                    itemcontext.composantcdevis.Add(mycompocd);
                                }



                            }
                            else
                            {
                                // Mode with only istva set: the product's dcvente and fodecvente
                                // rates are applied one after the other on the discounted base,
                                // and no tva is applied.
                                if (mymodepiece.istva == true)
                                {

                                    // The product is read without tracking; if it is missing,
                                    // myprod is null, the rate access throws, and the inner catch
                                    // rolls back the whole quote.
                                    var myprod = itemcontext.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();



                                    taxe1 = myprod.dcvente;
                                    taxe2 = myprod.fodecvente;



                                   
                                    totalttcnetfodec = item.ht * item.qte * (1 - (item.remise / 100));
                                    // totalfodec holds the taxe1 amount, and totalttcnetfodec is
                                    // then raised by it so that taxe2 is charged on a base that
                                    // already includes taxe1.
                                    totalfodec = totalttcnetfodec * taxe1 / 100;

                                    totalttcnetfodec = totalttcnetfodec * (1 + (taxe1 / 100));

                                    // totalhtnetfodec holds the taxe2 amount. Example: base 100,
                                    // taxe1 1, taxe2 2 gives totalfodec 1, base 101,
                                    // totalhtnetfodec 2.02 and totalttcnetfodec 103.02.
                                    totalhtnetfodec = totalttcnetfodec * taxe2 / 100;
                                    totalttcnetfodec = totalttcnetfodec * (1 + (taxe2 / 100));

                                    totalhtnet = item.ht * item.qte * (1 - (item.remise / 100));
                                    totalttcnet =totalttcnetfodec;

                                    // totalttc adds the two tax amounts, computed on the
                                    // discounted base, to the gross ht*qte; with remise 0 it
                                    // equals totalttcnet (103.02 in the example above).
                                    totalttc = item.ht * item.qte + totalfodec + totalhtnetfodec;


                                    // tva and vtva stay zero here; vtaxe1 and vtaxe2 take the two
                                    // amounts computed above.
                                    var tcd = new detcdevis()
                                    {
                                        cdevisid = key,
                                        produitid = item.produitid,

                                        taxefamilleid = item.taxefamilleid,
                                        qte = item.qte,
                                        ht = item.ht,
                                        ttc = item.ttc,
                                        totalht = item.ht * item.qte,
                                        totalhtnet = totalhtnet,
                                        totalttc = totalttc,
                                        totalttcnet = totalttcnet,
                                        remise = item.remise,
                                        remise2 = item.remise2,
                                        tva = tva,
                                        vtva = vtva,
                                        taxe1 = taxe1,
                                        vtaxe1 = totalfodec,
                                        taxe2 = taxe2,
                                        vtaxe2 = totalhtnetfodec,
                                        detchiffrageid = item.detchiffrageid,
                                        date = Mydate,
                                        ordre = item.ordre,
                                        description = item.description,
                                        htachat = item.htachat,
                                        ttcachat = item.ttcachat,
                                        produit2id = item.produit2id,
                                        descriptiontechnique = item.descriptiontechnique,
                                        uniteventeid = item.uniteventeid
                                    };


                                   // The save here gives the line its detcdevisid before its
                                   // components are copied.
                                   var mycd=itemcontext.detcdeviss.Add(tcd);

                                    itemcontext.SaveChanges();

                                    // Same component copy as in the first branch, keyed on the new
                                    // quote line.
                                    var mycompochiff = itemcontext.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid);
                                    foreach (var cmp in mycompochiff)
                                    {
                                        var mycompocd = new composantcdevis()
                                        {
                                            cdevisid = key,
                                            detcdevisid = mycd.Entity.detcdevisid,
                                            produitid = cmp.produitid,
                                            produitcmpid = cmp.produitcmpid,
                                            qte = cmp.qte,
                                            priorite = cmp.priorite,
                                            prixuht = cmp.prixuht,
                                            prixuvht = cmp.prixuvht,
                                            prixuvttc = cmp.prixuvttc,
                                            coutht = cmp.coutht
                                        };
                                        itemcontext.composantcdevis.Add(mycompocd);
                                    }



                                }
                                else
                                {
                                    // Mode with only istaxe set: taxe1 and taxe2 are zero and only
                                    // the product's tvavente applies.
                                    if (mymodepiece.istaxe == true)
                                    {

                                        var myprod = itemcontext.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        taxe1 = 0;
                                        taxe2 = 0;
                                        vtaxe1 = 0;
                                        vtaxe2 = 0;
                                         totalttcnetfodec = item.ht * item.qte * (1 - (item.remise / 100));
                                        tva = myprod.tvavente;

                                         // Example: ht 10, qte 3, remise 10 gives base 27; with
                                         // tva 19, totaltva2 = 5.13, totalttcnet = 32.13, and
                                         // totalttc = 30 + 5.13 = 35.13.
                                         totaltva2 = totalttcnetfodec * tva / 100;
                                        totalttcnetfodec = totalttcnetfodec * (1 + (tva / 100));

                                        totalhtnet = item.ht * item.qte * (1 - (item.remise / 100));
                                        totalttcnet = totalttcnetfodec;

                                        totalttc = item.ht * item.qte + totaltva2;

                                        // This branch stamps the line with the chiffrage's date
                                        // (fact.chiffragedate), whereas the other three branches
                                        // use Mydate.
                                        var tcd = new detcdevis()
                                        {
                                            cdevisid = key,
                                            produitid = item.produitid,

                                            taxefamilleid = item.taxefamilleid,
                                            qte = item.qte,
                                            ht = item.ht,
                                            ttc = item.ttc,
                                            totalht = item.ht * item.qte,
                                            totalhtnet = totalhtnet,
                                            totalttc = totalttc,
                                            totalttcnet = totalttcnet,
                                            remise = item.remise,
                                            remise2 = item.remise2,
                                            tva = tva,
                                            vtva = totaltva2,
                                            taxe1 = taxe1,
                                            vtaxe1 = vtaxe1,
                                            taxe2 = taxe2,
                                            vtaxe2 = vtaxe2,
                                            detchiffrageid = item.detchiffrageid,
                                            date = fact.chiffragedate,
                                            ordre = item.ordre,
                                            description = item.description,
                                            htachat = item.htachat,
                                            ttcachat = item.ttcachat,
                                            produit2id = item.produit2id,
                                            descriptiontechnique = item.descriptiontechnique,
                                            uniteventeid = item.uniteventeid
                                        };

                                       // Saved at once so detcdevisid exists for the components.
                                       var mycd=      itemcontext.detcdeviss.Add(tcd);
                                        itemcontext.SaveChanges();

                                        // Components copied for this line as in the other
                                        // branches.
                                        var mycompochiff = itemcontext.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid);
                                        foreach (var cmp in mycompochiff)
                                        {
                                            var mycompocd = new composantcdevis()
                                            {
                                                cdevisid = key,
                                                detcdevisid = mycd.Entity.detcdevisid,
                                                produitid = cmp.produitid,
                                                produitcmpid = cmp.produitcmpid,
                                                qte = cmp.qte,
                                                priorite = cmp.priorite,
                                                prixuht = cmp.prixuht,
                                                prixuvht = cmp.prixuvht,
                                                prixuvttc = cmp.prixuvttc,
                                                coutht = cmp.coutht
                                            };
                                            itemcontext.composantcdevis.Add(mycompocd);
                                        }



                                    }
                                    else
                                    {
                                        // Mode with neither flag set: taxe1, then taxe2, then tva
                                        // are applied one after the other, each on the running
                                        // total.
                                        var myprod = itemcontext.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        taxe1 = myprod.dcvente;
                                        taxe2 = myprod.fodecvente;

                                        totalttcnetfodec = item.ht * item.qte * (1 - (item.remise / 100));
                                        totalfodec = totalttcnetfodec * taxe1 / 100;

                                        totalttcnetfodec = totalttcnetfodec * (1 + (taxe1 / 100));

                                        // Continuing the example base 100, taxe1 1, taxe2 2: after
                                        // taxe1 the base is 101, taxe2 adds 2.02, giving 103.02.
                                        totalhtnetfodec = totalttcnetfodec * taxe2 / 100;
                                        totalttcnetfodec = totalttcnetfodec * (1 + (taxe2 / 100));

                                        tva = myprod.tvavente;

                                        // tva is charged on the base that already includes both
                                        // taxes: with tva 19, 103.02*0.19 = 19.5738, so
                                        // totalttcnet = 122.5938.
                                        totaltva2 = totalttcnetfodec * tva / 100;
                                        totalttcnetfodec = totalttcnetfodec * (1 + (tva / 100));

                                        totalhtnet = item.ht * item.qte * (1 - (item.remise / 100));
                                        totalttcnet = totalttcnetfodec;

                                        // With remise 0, totalttc = 100 + 1 + 2.02 + 19.5738 =
                                        // 122.5938, the same as totalttcnet; a discount makes them
                                        // differ, since the gross part is undiscounted.
                                        totalttc = item.ht * item.qte + totalfodec + totalhtnetfodec + totaltva2;


                                        var tcd = new detcdevis()
                                        {
                                            cdevisid = key,
                                            produitid = item.produitid,

                                            taxefamilleid = item.taxefamilleid,
                                            qte = item.qte,
                                            ht = item.ht,
                                            ttc = item.ttc,
                                            totalht = item.ht * item.qte,
                                            totalhtnet = totalhtnet,
                                            totalttc = totalttc,
                                            totalttcnet = totalttcnet,
                                            remise = item.remise,
                                            remise2 = item.remise2,
                                            tva = tva,
                                            vtva = totaltva2,
                                            taxe1 = taxe1,
                                            vtaxe1 = totalfodec,
                                            taxe2 = taxe2,
                                            vtaxe2 = totalhtnetfodec,
                                            detchiffrageid = item.detchiffrageid,
                                            date = Mydate,
                                            ordre = item.ordre,
                                            description = item.description,
                                            htachat = item.htachat,
                                            ttcachat = item.ttcachat,
                                            produit2id = item.produit2id,
                                            descriptiontechnique = item.descriptiontechnique,
                                            uniteventeid = item.uniteventeid
                                        };

                                       // The save here provides detcdevisid for the component
                                       // rows.
                                       var mycd= itemcontext.detcdeviss.Add(tcd);
                                        itemcontext.SaveChanges();

                                        // Component copy for this branch, as in the others.
                                        var mycompochiff = itemcontext.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid);
                                        foreach (var cmp in mycompochiff)
                                        {
                                            var mycompocd = new composantcdevis()
                                            {
                                                cdevisid = key,
                                                detcdevisid = mycd.Entity.detcdevisid,
                                                produitid = cmp.produitid,
                                                produitcmpid = cmp.produitcmpid,
                                                qte = cmp.qte,
                                                priorite = cmp.priorite,
                                                prixuht = cmp.prixuht,
                                                prixuvht = cmp.prixuvht,
                                                prixuvttc = cmp.prixuvttc,
                                                coutht = cmp.coutht
                                            };
                                            itemcontext.composantcdevis.Add(mycompocd);
                                        }




                                    }
                                }

                            }


                        }

                        // Writes the components of the last line, which no later per-line save
                        // would persist, before the commit.
                        itemcontext.SaveChanges();
                        itemcontext.Database.CommitTransaction();
                    }
                    catch (Exception ex1)
                    {

                        // On any failure inside the transaction, every insert is undone and key is
                        // set to 0, so no tab opens; the method still goes on to CloseWindow.
                        itemcontext.Database.RollbackTransaction();
                        key = 0;
                        System.Windows.MessageBox.Show(ex1.Message);
                    }


                }
                // key is positive only when the commit succeeded.
                if (key > 0)
                {
                    string name = string.Format("Devis {0}", key);

                    // The view model loads the new quote by its primary key; the tab uses the
                    // database key in its name and the quote number in its caption.
                    var viewmodel = cdevisViewModel.Create(null, new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Default,
                        PrimaryKey = key,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    }, name);


                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdeviswindowView(viewmodel) { DataContext = viewmodel },
                          string.Format("Devis CLient {0}", nb), name));



                }

               


               
                // Reached after success and after a rolled-back transaction, but not after the
                // early returns or an exception caught by the outer handler.
                CloseWindow();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds a customer order from the quote Mydocumentid using the Detaildevis rows that
        /// still have a quantity to transfer. Each row is changed in place: qte becomes qtereste,
        /// its rates are replaced when the mode changed, and its totals are recomputed. The row is
        /// then copied into a detcc line.
        /// </summary>
        private void createcommande()
        {
            try
            {



                modepiece mymodepiece = mycontext.modepieces.Where(x => x.modepieceid == Mymodeid).FirstOrDefault();

                if (mymodepiece.istimbre == false)
                {
                    decimal droittimbre = mydbinit.mysociete.droittimbre;
                }
                // Stays null when no order type is chosen, so the order is stored with a null
                // typecommandeid.
                int? inttype = null;
                if (Mytypecommandeid > 0)
                {
                    inttype = Mytypecommandeid;
                }

                long nb = 0;
                long key = 0;
                // Numbering depends on the year, the order type and Mysiteid; if the type is not
                // found in Lookuptypecommande, null is passed as the type.
                if (Mytypecommandeid>0)
                {
                    typecommande mytypecomm = Lookuptypecommande.Where(x => x.typecommandeid == Mytypecommandeid).FirstOrDefault();

                    nb = ccommande.Getnumber(mydbinit.mycontext.ccommandes.AsNoTracking(), DateTime.Now.Year, mytypecomm, Mysiteid);
                }
                else
                {
                    nb = ccommande.Getnumber(mydbinit.mycontext.ccommandes.AsNoTracking(), DateTime.Now.Year, null, Mysiteid);
                }
                    

              
                // If the quote is not found, fact is null and the next line throws into the outer
                // catch before any write.
                var fact = cdevis.GetdevisInfo(mycontext.cdeviss.Where(x => x.cdevisid == Mydocumentid)).FirstOrDefault();

                initmode = fact.modepieceid;

                // Refuses the whole order when any row asks for more than is left on the quote.
                // Example: qte 10, qtetrans 4, qtereste 7 gives 6 < 7, so the message is shown and
                // nothing is written; the window stays open.
                if (Detaildevis.FirstOrDefault(x => x.qtereste > 0 && (x.qte - x.qtetrans) < x.qtereste) != null)
                {
                    DXMessageBox.Show("Attention Qte Commande Supérieur à Qte Devis");
                    return;
                }

                // The test is the complement of the guard above, so once the guard passes, every
                // row with qtereste > 0 is kept and rows with qtereste 0 are left out.
                var myfactdet = Detaildevis.Where(x => x.qtereste > 0 && (x.qte - x.qtetrans) >= x.qtereste).OrderBy(x => x.ordre).ToList();
                if (myfactdet == null)
                {
                    return;
                }

                // No remaining quantity on any row ends here before a header is created.
                if (myfactdet.Any() == false)
                {
                    return;
                }

               
                using (var itemcontext = new departmentContext())
                {
                    try
                    {
                        itemcontext.Database.BeginTransaction();
                        // Header fields and totals come from the quote header as they stand, not
                        // from the possibly partial quantities of the rows; netapayer is set to
                        // the quote's totalttc.
                        ccommande ccd = new ccommande();
                        ccd.ccommandenumero = nb;
                        ccd.typecommandeid = inttype;
                        ccd.ccommandedate = DateTime.Now.Date;
                        ccd.datecreation = DateTime.Now.Date;
                        ccd.clientid = fact.clientid;
                        ccd.etatcommandeid = 1;
                        ccd.modepieceid = fact.modepieceid;
                        ccd.cdevisid = fact.cdevisid;
                        ccd.siteid = fact.siteid;
                        ccd.totalbrutht = fact.totalbrutht;
                        ccd.totalnetht = fact.totalnetht;
                        ccd.remise = fact.remise;
                        ccd.totalqte = fact.totalqte;

                        ccd.vremise = fact.vremise;
                        ccd.totalttc = fact.totalttc;
                        ccd.totaltva = fact.totaltva;
                        ccd.netapayer = fact.totalttc;
                      
                        ccd.raison = fact.raison;
                        ccd.employeeid = fact.employeeid;
                        ccd.modalitereglementid = fact.modalitereglementid;
                        ccd.vehiculeid = fact.vehiculeid;
                        ccd.chauffeurid = fact.chauffeurid;
                        ccd.description = fact.description;
                        ccd.mfclient = fact.mfclient;
                        ccd.adresseclient = fact.adresseclient;
                        ccd.vehiculelibelle = fact.vehiculelibelle;
                        ccd.chauffeurlibelle = fact.chauffeurlibelle;
                        ccd.trajet = fact.trajet;
                        itemcontext.ccommandes.Add(ccd);
                        // Saving now gives ccommandeid, which every detcc line below takes as its
                        // foreign key.
                        itemcontext.SaveChanges();
                        key = ccd.ccommandeid;

                        foreach (var item in myfactdet)
                        {
                            // The Detaildevis row itself is changed, so the new qte and the
                            // amounts below stay on the in-memory row even if the transaction
                            // later rolls back.
                            item.qte = item.qtereste;

                            // Rates are replaced only when the chosen mode differs from the
                            // quote's mode; otherwise the row keeps the quote's taxe1, taxe2 and
                            // tva.
                            if (this.initmode != this.Mymodeid)
                            {
                                // Same mapping of mode flags to rates as in createcdevis: both
                                // flags give no rate, istva alone gives dcvente and fodecvente,
                                // istaxe alone gives tvavente, and neither flag gives all three.
                                if (mymodepiece.istaxe == true && mymodepiece.istva == true)
                                {
                                    item.taxe1 = 0;
                                    item.taxe2 = 0;
                                    item.tva = 0;
                                }
                                else
                                {
                                    if (mymodepiece.istva == true)
                                    {
                                        // A missing product leaves produitinfo null, so the rate
                                        // access throws and the inner catch rolls back the order.
                                        var produitinfo = itemcontext.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        item.taxe1 = produitinfo.dcvente;
                                        item.taxe2 = produitinfo.fodecvente;
                                        item.tva = 0;
                                    }
                                    else
                                    {
                                        if (mymodepiece.istaxe == true)
                                        {
                                            var produitinfo = itemcontext.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                            item.taxe1 = 0;
                                            item.taxe2 = 0;
                                            item.tva = produitinfo.tvavente;
                                        }
                                        else
                                        {
                                            var produitinfo = itemcontext.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                            item.taxe1 = produitinfo.dcvente;
                                            item.taxe2 = produitinfo.fodecvente;
                                            item.tva = produitinfo.tvavente;
                                        }
                                    }
                                }
                            }

                            // Totals are rebuilt from the row's quantity and rates. Example: ht
                            // 10, qte 3, remise 10, taxe1 1, taxe2 2, tva 19 gives totalht 30,
                            // totalhtnet 27, vtaxe1 0.27 and vtaxe2 0.54.
                            item.totalht = item.ht * item.qte;
                            item.totalhtnet = item.ht * item.qte * (1 - (item.remise / 100));
                            item.vtaxe1 = item.totalhtnet * item.taxe1 / 100;
                            item.vtaxe2 = item.totalhtnet * item.taxe2 / 100;
                            // Here taxe1 and taxe2 are added together rather than compounded as in
                            // createcdevis; in the example, vtva = 27*1.03*0.19 = 5.2839.
                            item.vtva = item.totalhtnet * (1 + (item.taxe1 + item.taxe2) / 100) * item.tva / 100;
                            // Continuing the example: ttc = 10*1.03*1.19 = 12.257, totalttc =
                            // 30*1.03*1.19 = 36.771, and totalttcnet = 27*1.03*1.19 = 33.0939.
                            item.ttc = item.ht * (1 + (item.taxe1 + item.taxe2) / 100) * (1 + (item.tva / 100));
                            item.totalttc = item.totalht * (1 + (item.taxe1 + item.taxe2) / 100) * (1 + (item.tva / 100));
                            item.totalttcnet = item.totalhtnet * (1 + (item.taxe1 + item.taxe2) / 100) * (1 + (item.tva / 100));
                            // The order line keeps detcdevisid to point back to its quote line,
                            // and takes its siteid from the quote header.
                            var tcd = new detcc()
                            {
                                ccommandeid = key,
                                produitid = item.produitid,

                                taxefamilleid = item.taxefamilleid,
                                qte = item.qte,
                                ht = item.ht,
                                ttc = item.ttc,
                                totalht = item.totalht,
                                totalhtnet = item.totalhtnet,
                                totalttc = item.totalttc,
                                totalttcnet = item.totalttcnet,
                                remise = item.remise,
                                remise2 = item.remise2,
                                tva = item.tva,
                                vtva = item.vtva,
                                taxe1 = item.taxe1,
                                vtaxe1 = item.vtaxe1,
                                taxe2 = item.taxe2,
                                vtaxe2 = item.vtaxe2,
                                detcdevisid = item.detcdevisid,
                                siteid =fact.siteid,
                                date = Mydate,
                                ordre = item.ordre,
                                description = item.description,
                                htachat = item.htachat,
                                ttcachat = item.ttcachat,
                                produit2id = item.produit2id,
                                descriptiontechnique = item.descriptiontechnique,
                                uniteventeid = item.uniteventeid
                            };
                            // Lines are only added here, because no child row needs their key;
                            // they are all written by the SaveChanges after the loop.
                            itemcontext.detccs.Add(tcd);

                        }

                        itemcontext.SaveChanges();
                        itemcontext.Database.CommitTransaction();
                    }
                    catch (Exception ex1)
                    {

                        // Undoes the header insert and key is set to 0 so no tab opens; the row
                        // changes made above stay in memory.
                        itemcontext.Database.RollbackTransaction();
                        key = 0;
                        System.Windows.MessageBox.Show(ex1.Message);
                    }


                }


                if (key > 0)
                {
                    string name = string.Format("Bon de commande{0}", key);

                    var viewmodel = ccommandeViewModel.Create(null, new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Default,
                        PrimaryKey = key,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    }, name);
                    // mydbinit.saisiegridrow chooses which of the two order views hosts the new
                    // order.
                    if (mydbinit.saisiegridrow == true)
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new ccommandewindowView(viewmodel) { DataContext = viewmodel },
                        string.Format("Bon de commande N° {0}", nb), name));
                    }
                    else
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new ccommandeView() { DataContext = viewmodel },
                        string.Format("Bon de commande N° {0}", nb), name));
                    }


                }


                
               
                // Reached after success and after a rolled-back transaction, but not after the
                // early returns or an exception caught by the outer handler.
                CloseWindow();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Dispatches on Mytypetransfertid: 2, 3, 6 and 1 call createbl, createfacture, createavoir
        /// and createcommande. 9 calls createtransfert once a receiving site is chosen, and 0 calls
        /// createcdevis only when Mytypeid is 100. Any other value does nothing, and an exception
        /// that escapes a create method ends in the empty catch with no message.
        /// </summary>
        [Command]
        public void validerremise(object objj)
        {
            try
            {

                if (Mytypetransfertid == 2)
                {
                    createbl();
                    return;
                }
                if (Mytypetransfertid == 3)
                {
                    createfacture();
                    return;
                }
                if (Mytypetransfertid == 6)
                {
                    createavoir();
                    return;
                }

                if (Mytypetransfertid == 1)
                {
                    createcommande();
                    return;
                }
                if(Mytypetransfertid == 9)
                {
                    // A transfer needs a receiving site; without Mysite2id > 0 only the message is
                    // shown and nothing is created.
                    if (Mysite2id <= 0)
                    {
                        DXMessageBox.Show("recepeteur non valide");

                        return;
                    }
                    createtransfert();
                    return;
                }

                if (Mytypetransfertid == 0)
                {
                    // With no transfer type, only Mytypeid 100 leads to a quote; other values
                    // return without action.
                    if(Mytypeid == 100)
                    {
                        createcdevis();
                        return;
                    }
                   

                }

            }
            catch (Exception)
            {
                
            }

        }

        [Command]
        public void MyClose(object obj)
        {
        }

        private void CustomMethod(string Data)
        {
            try
            {

                if (Data == null) return;
                else { if (Data == "MyTitle") { } }

            }
            catch (Exception)
            {
            }
        }

    }
}
