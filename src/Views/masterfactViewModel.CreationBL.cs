/*
 * Builds a new cbl record from either a devis or a commande, chosen by Mytypeid, and then opens it
 * in a "BL Vente" tab. The cbl number is read first, from the shared mycontext. A separate
 * departmentContext then writes the header and saves it to get its cblid, and adds one detcbl per
 * source line that still has qtereste above zero, all inside one database transaction. Line
 * amounts are recomputed, and the rates are re-read from the product when the target modepiece
 * differs from the source's. For a commande, linked reglements can also be moved onto the new cbl.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Galvalia.Views
{
    public partial class masterfactViewModel: ViewModelBase
    {
        /// <summary>
        /// Reads Mytypeid, Mydocumentid, Mymodeid, Mysiteid and Mydate, plus the line collections
        /// Detaildevis or Detailbls, which must already be loaded for the chosen type. A type other
        /// than 0 or 1 writes nothing, but the window is still closed.
        /// </summary>
        private void createbl()
        {
            try
            {

                // md is only used when the target mode differs from the source's. If no modepiece
                // matches, md is null and the first such line throws inside the transaction, which
                // rolls the whole cbl back.
                var md = mycontext.modepieces.Where(x => x.modepieceid == Mymodeid).FirstOrDefault();
                long doc = 0;
                long bn = 0;
                
                
                // The number is taken before any transaction, from a no-tracking query on
                // mycontext, per current year and site. Nothing here reserves it, so it stays free
                // until the header is saved below.
                bn = cbl.Getnumber(mycontext.cbls.AsNoTracking(), DateTime.Now.Year, Mysiteid);
                
                List<Model.detcdevis>? detcdev;
                List<detcc>? temdetb1;
                switch (Mytypeid)
                {
                    case 0: //from devis
                        // The result is dynamic. If no devis has this id, dev is null and the next
                        // line throws a binder exception that reaches the outer catch, so the
                        // window stays open.
                        dynamic dev = cdevis.GetdevisInfo(mycontext.cdeviss.Where(x => x.cdevisid == Mydocumentid)).FirstOrDefault();
                        // initmode keeps the source document's mode; comparing it with Mymodeid
                        // later decides whether line rates must be refreshed.
                        initmode = dev.modepieceid;
                        // Only lines with quantity left to deliver are copied, kept in their
                        // display order. The list is new, but its items are the same objects as in
                        // Detaildevis, so the changes made below show in that collection too.
                        detcdev = Detaildevis.Where(x => x.qtereste > 0).OrderBy(x => x.ordre).ToList(); 
                        
                        // An empty selection returns before CloseWindow, so the window stays open
                        // and nothing is written.
                        if (detcdev == null) return;
                        if (detcdev.Any() == false) return;
                        // A fresh context keeps these inserts and their transaction apart from
                        // mycontext and its tracked entities.
                        using (var dcx = new departmentContext())
                        {
                            try
                            {
                                dcx.Database.BeginTransaction();
                                //master 
                                cbl temp = new cbl();
                                temp.cblnumero = bn;
                                temp.cbldate = Mydate;
                                // datecreation is the day the record is made, while cbldate is the
                                // user-chosen Mydate.
                                temp.datecreation = DateTime.Now.Date;
                                temp.clientid = dev.clientid;
                                temp.etatblid = 1;
                                temp.numerointerne = dev.cdevisnumero.ToString();
                                temp.modepieceid = Mymodeid;
                                temp.cdevisid = dev.cdevisid;
                                temp.siteid = dev.siteid;
                                // The header totals are copied from the devis as they are; they
                                // are not rebuilt from the detail lines computed below.
                                temp.totalbrutht = dev.totalbrutht;
                                temp.totalnetht= dev.totalnetht;
                                temp.remise = dev.remise;
                                temp.totalqte = dev.totalqte;
                                temp.vremise = dev.vremise;
                                temp.totalttc = dev.totalttc;
                                temp.totaltva = dev.totaltva;
                                // netapayer starts equal to the source's totalttc.
                                temp.netapayer= dev.totalttc;
                                temp.deviseid = dev.deviseid;
                                temp.raison = dev.raison;
                                temp.employeeid = dev.employeeid;
                                temp.modalitereglementid = dev.modalitereglementid;
                                temp.vehiculeid = dev.vehiculeid;
                                temp.chauffeurid=dev.chauffeurid;
                                temp.description = dev.description;
                                temp.mfclient= dev.mfclient;
                                temp.adresseclient = dev.adresseclient;
                                temp.vehiculelibelle = dev.vehiculelibelle;
                                temp.chauffeurlibelle = dev.chauffeurlibelle;
                                temp.trajet = dev.trajet;
                                dcx.cbls.Add(temp);
                                // This first save assigns temp.cblid, which every detail row below
                                // needs for its foreign key.
                                dcx.SaveChanges();
                                foreach (var dd in detcdev)
                                {

                                    // The delivered quantity is the whole remaining quantity, so a
                                    // devis with qte 10 and qtereste 4 yields a line of 4.
                                    dd.qte = dd.qtereste;
                                    //verify taxe and tva
                                    if (initmode!=Mymodeid)
                                    {
                                        // With both md flags set, all three rates are cleared. The
                                        // branches below clear only tva (istva), only the two
                                        // taxes (istaxe), or nothing, re-reading the product's
                                        // sale rates for the rest.
                                        if(md.istaxe && md.istva)
                                        {
                                            dd.taxe1 = 0;
                                            dd.taxe2 = 0;
                                            dd.tva = 0;
                                        }
                                        else if (md.istva)
                                        {
                                            //fodec
                                            var pp = dcx.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            // A missing product makes pp null, which throws here
                                            // and rolls the whole cbl back.
                                            dd.taxe1 = pp.dcvente; 
                                            dd.taxe2 = pp.fodecvente;
                                            dd.tva = 0;
                                        }
                                        else if (md.istaxe)
                                        {
                                            var pp = dcx.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            dd.taxe1 = 0;
                                            dd.taxe2 = 0;
                                            dd.tva = pp.tvavente;
                                        }
                                        else
                                        {
                                            var pp = dcx.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            dd.taxe1 = pp.dcvente;
                                            dd.taxe2 = pp.fodecvente;
                                            dd.tva = pp.tvavente;
                                        }
                                    }
                                    // Amounts are rebuilt from ht, qte and the rates. Example: ht
                                    // 100, qte 2, remise 10, taxe1 1, taxe2 1, tva 19 gives
                                    // totalht 200 and totalhtnet 180.
                                    dd.totalht = dd.ht * dd.qte;
                                    // remise is a percentage applied to the gross line amount: 200
                                    // × (1 − 10/100) = 180.
                                    dd.totalhtnet = dd.ht * dd.qte * (1 - (dd.remise / 100));
                                    dd.vtaxe1 = (dd.totalhtnet) * dd.taxe1/100;
                                    dd.vtaxe2= (dd.totalhtnet) * dd.taxe2/100;
                                    // tva is charged on the net amount after taxe1 and taxe2 are
                                    // added: 180 × 1.02 × 0.19 = 34.884.
                                    dd.vtva = (dd.totalhtnet) * (1 + (dd.taxe1 + dd.taxe2) / 100) * dd.tva / 100;
                                    // The unit ttc carries no discount: 100 × 1.02 × 1.19 =
                                    // 121.38. In the same example, totalttc is 242.76 and
                                    // totalttcnet is 218.484.
                                    dd.ttc = (dd.ht * (1 + (dd.taxe1 + dd.taxe2) / 100) * (1 + dd.tva / 100));
                                    dd.totalttc = dd.totalht * (1 + (dd.taxe1 + dd.taxe2) / 100) * (1 + dd.tva / 100);
                                    dd.totalttcnet = dd.totalhtnet * (1 + (dd.taxe1 + dd.taxe2) / 100) * (1 + dd.tva / 100);

                                    var fac =  dcx.detcbls;
                                    // detcdevisid links each new row back to its devis line.
                                    // taxe3, taxe4 and their amounts are copied unchanged from the
                                    // source line, not recomputed.
                                    var fax = new detcbl()
                                    {
                                        cblid = temp.cblid,
                                        detcdevisid = dd.detcdevisid,
                                        produitid = dd.produitid,
                                        produit2id = dd.produit2id,
                                        taxefamilleid = dd.taxefamilleid,
                                        qte = dd.qte,
                                        ht = dd.ht,
                                        ttc = dd.ttc,
                                        totalht = dd.totalht,
                                        totalhtnet = dd.totalhtnet,
                                        totalttc = dd.totalttc,
                                        totalttcnet = dd.totalttcnet,
                                        remise = dd.remise,
                                        remise2 = dd.remise2,
                                        tva = dd.tva,
                                        vtva = dd.vtva,
                                        taxe1 = dd.taxe1,
                                        vtaxe1 = dd.vtaxe1,
                                        taxe2 = dd.taxe2,
                                        vtaxe2 = dd.vtaxe2,
                                        taxe3 = dd.taxe3,
                                        vtaxe3 = dd.vtaxe3,
                                        taxe4 = dd.taxe4,
                                        vtaxe4 = dd.vtaxe4,
                                        siteid= dev.siteid

                                    };
                                    // Every detail row takes the header's date rather than the
                                    // source line's.
                                    fax.date = temp.cbldate;
                                    fax.ordre = dd.ordre;
                                    fax.description = dd.description;
                                    fax.htachat = dd.htachat;
                                    fax.ttcachat = dd.ttcachat;
                                    fax.uniteventeid = dd.uniteventeid;
                                    fac.Add(fax);
                                }
                                // A single save inserts all detail rows; it still runs inside the
                                // open transaction.
                                dcx.SaveChanges();
                                // A non-zero doc after this point is the only signal that a tab
                                // should be opened.
                                doc = temp.cblid;
                                // bn is read back from the saved header so the tab title matches
                                // what was stored.
                                bn=temp.cblnumero;
                                // The commit happens only after both saves. Any exception before
                                // this line leaves neither the header nor the lines in the
                                // database.
                                dcx.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {

                                // After a rollback doc stays 0, so no tab opens, but CloseWindow
                                // still runs once the switch ends.
                                dcx.Database.RollbackTransaction();
                                MessageBox.Show(ex.Message);
                            }
                        }
                        break;
                    case 1: //from bc
                        // Same flow as the devis branch, using the commande's header and the lines
                        // in Detailbls.
                        dynamic bc = ccommande.GetcommandeInfo(mycontext.ccommandes.Where(x => x.ccommandeid == Mydocumentid)).FirstOrDefault();
                        initmode = bc.modepieceid;
                        // The same rules as for Detaildevis apply here: only lines with quantity
                        // left, kept in order, and the collection's own objects are changed.
                        temdetb1 = Detailbls.Where(x => x.qtereste > 0).OrderBy(x => x.ordre).ToList();
                        
                        if (temdetb1 == null) return;
                        if (temdetb1.Any() == false) return;
                        using (var dcx = new departmentContext())
                        {
                            try
                            {
                                dcx.Database.BeginTransaction();
                                //master 
                                cbl temp = new cbl();
                                temp.cblnumero = bn;
                                temp.cbldate = Mydate;
                                temp.datecreation = DateTime.Now.Date;
                                temp.clientid = bc.clientid;
                                temp.etatblid = 1;
                                temp.numerointerne = bc.ccommandenumero.ToString();
                                temp.modepieceid = Mymodeid;
                                // This branch fills ccommandeid and modestock, and leaves unset
                                // the devise, client tax id, address and vehicle or driver labels
                                // that the devis branch copies.
                                temp.ccommandeid = bc.ccommandeid;
                                temp.siteid = bc.siteid;
                                temp.totalbrutht= bc.totalbrutht;
                                temp.totalnetht = bc.totalnetht;
                                temp.remise = bc.remise;
                                temp.totalqte = bc.totalqte;
                                temp.vremise = bc.vremise;
                                temp.totalttc = bc.totalttc;
                                temp.totaltva = bc.totaltva;
                                temp.netapayer = bc.totalttc;
                                temp.raison = bc.raison;
                                temp.employeeid = bc.employeeid;
                                temp.modalitereglementid = bc.modalitereglementid;
                                temp.vehiculeid = bc.vehiculeid;
                                temp.chauffeurid = bc.chauffeurid;
                                temp.trajet = bc.trajet;
                                temp.modestock = bc.modestock;
                                temp.description= bc.description;

                                dcx.cbls.Add(temp);
                                // Saving here gives temp.cblid before the lines and the reglement
                                // updates use it.
                                dcx.SaveChanges();
                                foreach (var dd in temdetb1)
                                {

                                    // The quantity and rate rules match the devis branch: the full
                                    // qtereste is delivered, and rates are refreshed only on a
                                    // mode change.
                                    dd.qte = dd.qtereste;
                                    //verify taxe and tva
                                    if (initmode != Mymodeid)
                                    {
                                        // With both flags set, all rates are cleared; the
                                        // following branches keep the same pattern as the devis
                                        // branch.
                                        if (md.istaxe && md.istva)
                                        {
                                            dd.taxe1 = 0;
                                            dd.taxe2 = 0;
                                            dd.tva = 0;
                                        }
                                        else if (md.istva)
                                        {
                                            //fodec
                                            var pp = dcx.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            dd.taxe1 = pp.dcvente;
                                            dd.taxe2 = pp.fodecvente;
                                            dd.tva = 0;
                                        }
                                        else if (md.istaxe)
                                        {
                                            var pp = dcx.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            dd.taxe1 = 0;
                                            dd.taxe2 = 0;
                                            dd.tva = pp.tvavente;
                                        }
                                        else
                                        {
                                            var pp = dcx.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            dd.taxe1 = pp.dcvente;
                                            dd.taxe2 = pp.fodecvente;
                                            dd.tva = pp.tvavente;
                                        }
                                    }
                                    // The same formulas as the devis branch, so the same example
                                    // gives the same figures.
                                    dd.totalht = dd.ht * dd.qte;
                                    dd.totalhtnet = dd.ht * dd.qte * (1 - (dd.remise / 100));
                                    dd.vtaxe1 = (dd.totalhtnet) * dd.taxe1 / 100;
                                    dd.vtaxe2 = (dd.totalhtnet) * dd.taxe2 / 100;
                                    dd.vtva = (dd.totalhtnet) * (1 + (dd.taxe1 + dd.taxe2) / 100) * dd.tva / 100;
                                    dd.ttc = (dd.ht * (1 + (dd.taxe1 + dd.taxe2) / 100) * (1 + dd.tva / 100));
                                    dd.totalttc = dd.totalht * (1 + (dd.taxe1 + dd.taxe2) / 100) * (1 + dd.tva / 100);
                                    dd.totalttcnet = dd.totalhtnet * (1 + (dd.taxe1 + dd.taxe2) / 100) * (1 + dd.tva / 100);

                                    var fac = dcx.detcbls;
                                    // detccid links each row back to its commande line. Unlike the
                                    // devis branch, taxe3 and taxe4 are not copied.
                                    var fax = new detcbl()
                                    {
                                        cblid = temp.cblid,
                                        produitid = dd.produitid,
                                        produit2id = dd.produit2id,
                                        taxefamilleid = dd.taxefamilleid,
                                        qte = dd.qte,
                                        ht = dd.ht,
                                        ttc = dd.ttc,
                                        totalht = dd.totalht,
                                        totalhtnet = dd.totalhtnet,
                                        totalttc = dd.totalttc,
                                        totalttcnet = dd.totalttcnet,
                                        remise = dd.remise,
                                        remise2 = dd.remise2,
                                        tva = dd.tva,
                                        vtva = dd.vtva,
                                        taxe1 = dd.taxe1,
                                        vtaxe1 = dd.vtaxe1,
                                        taxe2 = dd.taxe2,
                                        vtaxe2 = dd.vtaxe2,
                                        detccid = dd.detccid,
                                        siteid=bc.siteid
                                    };
                                    fax.date = temp.cbldate;
                                    fax.ordre = dd.ordre;
                                    fax.description = dd.description;
                                    fax.htachat = dd.htachat;
                                    fax.ttcachat = dd.ttcachat;
                                    fax.uniteventeid = dd.uniteventeid;
                                    fac.Add(fax);
                                }
                                // The detail rows are saved before the raw SQL below, and
                                // everything stays inside the same transaction.
                                dcx.SaveChanges();
                                doc = temp.cblid;
                                bn = temp.cblnumero;
                                //Mise a jour des paiements
                                //update reglements
                                if (mydbinit.transfertreglementauto)
                                {
                                    // Reglements whose header points at the commande (typeid 3)
                                    // are moved to typeid 2 with the new cblid as their document.
                                    dcx.Database.ExecuteSqlRaw("update creglements set typeid=2,documentid={0} where typeid=3 and documentid={1}", temp.cblid, Mydocumentid);
                                    // Headers with documentid 0 are matched through their detail
                                    // rows. This must run before the next statement, which
                                    // rewrites those rows so that typeid 3 with this commande's id
                                    // no longer matches.
                                    dcx.Database.ExecuteSqlRaw("update creglements set typeid=2 where typeid=3 and documentid=0 " +
                                                                  "and creglementid in(select creglementid from creglementdets " +
                                                                  "where typeid=3 and documentid={0})", Mydocumentid);
                                    // The reglement detail rows are moved from the commande to the
                                    // new cbl as well.
                                    dcx.Database.ExecuteSqlRaw("update creglementdets set typeid=2,documentid={0} where typeid=3 and documentid={1}", temp.cblid, Mydocumentid);
                                    // The commande's acompte is reset because its payments now
                                    // belong to the cbl.
                                    dcx.Database.ExecuteSqlRaw("update ccommandes set acompte=0 where ccommandeid={0}", Mydocumentid);

                                }
                                // The commit covers the header, the lines and, when enabled, all
                                // four raw updates together.
                                dcx.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {

                                // A rollback also undoes any reglement transfer that was already
                                // executed.
                                dcx.Database.RollbackTransaction();
                                MessageBox.Show(ex.Message);
                            }
                        }
                        break;
                }
                // doc is still 0 when either branch returned early, failed and rolled back, or
                // Mytypeid matched neither case.
                if (doc > 0)
                {
                    
                    // The tab key uses the database id, while the visible title uses the cbl
                    // number.
                    var param = $"BL Vente {doc}";
                    // PrimaryKey makes the new view model load the record just committed.
                    var initparamscfac = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseLinkedOrCreateNew, PrimaryKey = doc, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    var dext = cblViewModel.Create(null, initparamscfac, param, 0);
                    dext.ParentViewModel = this;
                    // mydbinit.saisiegridrow chooses between cblwindowView, which also receives
                    // the view model, and cblView; both bind to the same view model.
                    if (mydbinit.saisiegridrow)

                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cblwindowView(dext) { DataContext = dext }, $"BL Vente N° {bn}", param, null));
                    
                    else

                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cblView() { DataContext = dext }, $"BL Vente N° {bn}", param, null));
                }
                // Reached after a successful creation and also after a rolled-back transaction;
                // the early returns skip it.
                CloseWindow();
            }
            catch (Exception ex)
            {
                // Failures outside the transactions, such as a null source document, end here
                // without closing the window.
                DXMessageBox.Show(ex.Message);
            }

        }
    }
}
