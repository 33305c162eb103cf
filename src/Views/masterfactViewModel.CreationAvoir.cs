/*
 * Builds a sales credit note (cavoir) from either a customer invoice (Mytypeid 3) or a return
 * document (cbr, Mytypeid 5). It copies the source header, then rebuilds each chosen line's tax
 * rates and totals. Header, lines and a raw SQL update on the source all go through one
 * transaction on a fresh departmentContext: the header is saved first to get its key, the lines
 * are saved next, the source is flagged, then the transaction commits, or rolls back on failure.
 * When a key was produced, the new credit note opens in a tab and this window closes. The method
 * reads the view model's Mymodeid, Mydate, Mytypefactureid, Mydocumentid and the in-memory
 * Detailfactures or Detailcbrs lines, and writes initmode.
 */
namespace Galvalia.Views {
    using DevExpress.Mvvm;
    using DevExpress.Xpf.Core;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Galvalia.Model;
    using Galvalia.ViewModels;

    public partial class masterfactViewModel : ViewModelBase {
      
        /// <summary>
        /// Creates the credit note and opens it. When no line qualifies, it returns early, before
        /// CloseWindow, and writes nothing. A Mytypeid other than 3 or 5 creates nothing, but the
        /// window still closes.
        /// </summary>
        void createavoir() {
            try {
                // Mode chosen for the credit note. Its istimbre decides the stamp duty, and its
                // istva and istaxe decide which line rates are cleared when the mode differs from
                // the source's.
                modepiece mode = mycontext.modepieces.Where(x => x.modepieceid == this.Mymodeid).FirstOrDefault();
                // Stamp duty is zero when the mode has istimbre true; otherwise it is the
                // company's droittimbre. For example, istimbre false with a droittimbre of 1.000
                // gives timbre 1.000.
                decimal timbre = (mode.istimbre == true) ? 0 : mydbinit.mysociete.droittimbre;
                decimal avs = mode.avsurimpot;
              
                // Set to the new credit note key after the detail lines are saved. It stays 0 when
                // a branch returns early, Mytypeid matches no case, or a branch fails before that
                // assignment, and 0 skips opening the tab.
                long id = 0;
               
                long numero = 0;
               // The number is reserved before the transaction from an untracked read on
               // mycontext. It is taken once for the year of Mydate and the invoice type,
               // whichever branch runs.
               numero = cavoir.Getnumber(mycontext.cavoirs.AsNoTracking(), this.Mydate.Year, this.Mytypefactureid, 0);
                // Mytypeid selects the source document: 3 reads a cfacture, 5 reads a cbr.
                switch (   Mytypeid) {
                    case 3: // cclient
                        // The info query yields a dynamic object, so its members are resolved only
                        // at run time. A missing member throws here or later, inside this case,
                        // and is caught by the outer handler because it happens outside the inner
                        // try.
                        dynamic factobj = cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x => x.cfactureid == this.Mydocumentid)).FirstOrDefault();
                        // Remembers the source document's mode so each line can compare it with
                        // Mymodeid and keep its existing rates when the two match.
                        this.initmode = factobj.modepieceid;
                        // Takes only in-memory invoice lines that still have quantity left
                        // (qtereste > 0), in display order.
                        var detailfactlist = Detailfactures.Where(x => x.qtereste > 0).OrderBy(x => x.ordre).ToList();
                        // ToList never yields null, so in practice this checks for an empty list.
                        // An empty list leaves with nothing written and the window left open.
                        if (detailfactlist == null ||   !detailfactlist.Any()) { return; }
                        int? typeid = null;
                        // typefactureid stays null unless a positive type is selected.
                        if (this.Mytypefactureid > 0) { typeid = this.Mytypefactureid; }
                        // A separate context keeps the credit note writes and their transaction
                        // apart from mycontext.
                        using (departmentContext context = new departmentContext()) {
                            try {
                                // The transaction starts before the first SaveChanges so the
                                // header, the lines and the invoice update commit or roll back
                                // together.
                                context.Database.BeginTransaction();
                                // Header totals are copied from the invoice and not summed from
                                // the recalculated lines. netapayer takes the invoice totalttc,
                                // and numerointerne records the source invoice number.
                                cavoir order = new cavoir { cavoirnumero = numero, cavoirdate = this.Mydate, datecreation=DateTime.Now.Date, clientid= factobj.clientid,
                                    etatfactureid = 1,
                                    typefactureid = typeid,
                                    numerointerne = "Facture N° "+ factobj.cfacturenumero.ToString(), 
                                    modepieceid = Mymodeid, siteid = factobj.siteid,
                                    totalbrutht = factobj.totalbrutht,
                                    totalnetht = factobj.totalnetht,
                                    remise = factobj.remise,
                                    totalqte = factobj.totalqte,
                                    vremise = factobj.vremise,
                                    totalttc = factobj.totalttc,
                                    totaltva = factobj.totaltva,
                                    netapayer = factobj.totalttc,
                                    droittimbre = timbre,
                                    tauxrs = mydbinit.mysociete.tauxrs,
                                    deviseid = factobj.deviseid,
                                    raison = factobj.raison,
                                    employeeid = factobj.employeeid,
                                    description = factobj.description,
                                    mfclient = factobj.mfclient,
                                    adresseclient = factobj.adresseclient,
                                    vehiculelibelle = factobj.vehiculelibelle,
                                    chauffeurlibelle = factobj.chauffeurlibelle,
                                    trajet = factobj.trajet,
                                    chauffeurid = factobj.chauffeurid,
                                    vehiculeid = factobj.vehiculeid,
                                    cfactureid = factobj.cfactureid
                                   
                                };
                                context.cavoirs.Add(order);
                                // This first save makes the database assign cavoirid, which every
                                // detail line below needs as its foreign key.
                                context.SaveChanges();


                                // Each dd is an item of Detailfactures itself, so the recalculated
                                // rates and totals also change the lines this view model holds.
                                foreach (var dd in detailfactlist) {
                                    
                                    // The credited quantity is what remains on the invoice line.
                                    dd.qte = dd.qtereste;
                                    // Rates are touched only when the credit note's mode differs
                                    // from the invoice's. Otherwise the line keeps the rates it
                                    // already has.
                                    if (initmode != this.Mymodeid) { 
                                    // istaxe and istva both true clear all three rates. istva
                                    // alone keeps the product's dcvente and fodecvente and clears
                                    // tva. istaxe alone clears both taxes and takes the product's
                                    // tvavente. Neither flag restores all three from the product.
                                    if (mode.istaxe && mode.istva) {
                                        dd.taxe1 = 0;
                                        dd.taxe2 = 0;
                                        dd.tva = 0;
                                    } else if (mode.istva) {
                                        // Product rates are read untracked through the
                                        // transaction's context, so no product entity is attached
                                        // or saved.
                                        produit pro = context.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        dd.taxe1 = pro.dcvente;
                                        dd.taxe2 = pro.fodecvente;
                                        dd.tva = 0;
                                    }
                                   else if (mode.istaxe) {
                                        produit pro = context.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        dd.taxe1 = 0;
                                        dd.taxe2 = 0;
                                        dd.tva = pro.tvavente;
                                    } else {
                                        produit pro = context.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        dd.taxe1 = pro.dcvente;
                                        dd.taxe2 = pro.fodecvente;
                                        dd.tva = pro.tvavente;
                                    }
                                    }
                                    
                                    // Worked example with ht 100, qte 2, remise 10, taxe1 1, taxe2
                                    // 0, tva 19: totalht = 200, totalhtnet = 180, vtaxe1 = 1.8,
                                    // vtaxe2 = 0.
                                    dd.totalht = (dd.ht * dd.qte);
                                    dd.totalhtnet = (dd.ht * dd.qte * (1 - dd.remise / 100));
                                    dd.vtaxe1 = (dd.totalhtnet * dd.taxe1 / 100);
                                    dd.vtaxe2 = (dd.totalhtnet * dd.taxe2 / 100);
                                    // VAT is charged on the net amount already raised by taxe1 and
                                    // taxe2. With the example numbers that gives 180 × 1.01 × 0.19
                                    // = 34.542.
                                    dd.vtva = (dd.totalhtnet * (1 + (dd.taxe1 + dd.taxe2) / 100) * dd.tva / 100);
                                    // Unit and line TTC values compound the same way. The example
                                    // gives ttc 100 × 1.01 × 1.19 = 120.19, totalttc 240.38, and
                                    // totalttcnet 180 × 1.01 × 1.19 = 216.342.
                                    dd.ttc = (dd.ht * (1 + (dd.taxe1+dd.taxe2) / 100) * (1 + dd.tva / 100));
                                    dd.totalttc = (dd.totalht * (1 + (dd.taxe1 + dd.taxe2) / 100) * (1 + dd.tva / 100));
                                    dd.totalttcnet = (dd.totalhtnet * (1 + (dd.taxe1+dd.taxe2) /100) * (1 + dd.tva /100));
                                    
                                    // Each credit line points to the new header through cavoirid
                                    // and back to its invoice line through detcfactureid. It takes
                                    // its site from the invoice header and its date from the
                                    // credit note date.
                                    context.detcavoirs.Add(new detcavoir {
                                        cavoirid = order.cavoirid,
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
                                        siteid = factobj.siteid,
                                        date = order.cavoirdate,
                                        ordre = dd.ordre,
                                        description = dd.description,
                                        htachat = dd.htachat,
                                        ttcachat = dd.ttcachat,
                                        detcfactureid = dd.detcfactureid
                                    });
                                 }




                                // The second save writes all detail lines inside the still-open
                                // transaction.
                                context.SaveChanges();
                                id = order.cavoirid;
                                // Stores the new credit note's key and number on the source
                                // invoice in the same transaction. The {0} to {2} placeholders are
                                // sent as parameters by ExecuteSqlRaw, and the number is sent as
                                // text.
                                context.Database.ExecuteSqlRaw("update cfactures set docavoirid={0},docavoirnumero={1} where cfactureid={2}", order.cavoirid, order.cavoirnumero.ToString(), this.Mydocumentid);
                                context.Database.CommitTransaction();
                            } catch (Exception ex) {
                                // Rollback discards the header, the lines and the invoice update.
                                // After the message, execution continues to the id check and
                                // CloseWindow.
                                context.Database.RollbackTransaction();
                                MessageBox.Show(ex.Message);
                            }
                        }
                        break;
                    // Return-document source, following the same header, lines, flag and commit
                    // sequence as case 3.
                    case 5:
                        dynamic blobj = cbr.GetblInfo(mycontext.cbrs.AsNoTracking().Where(x => x.cbrid == this.Mydocumentid)).FirstOrDefault();
                        this.initmode = blobj.modepieceid;
                        // Selects the return lines whose qtetrans is zero or less, in display
                        // order, from the in-memory Detailcbrs.
                        var detcblist = Detailcbrs.Where(x => x.qtetrans <=0).OrderBy(x => x.ordre).ToList();
                        // An empty selection returns with nothing written and the window left
                        // open.
                        if (detcblist == null ||!detcblist.Any()) { return; }
                        int? bltypeid = null;
                        if (this.Mytypefactureid > 0) { bltypeid = this.Mytypefactureid; }

                        using (departmentContext context = new departmentContext()) {
                            try {
                                context.Database.BeginTransaction();
                                // Header fields come from the return document. numerointerne
                                // records its number, and cbrid links back to it.
                                cavoir order = new cavoir { cavoirnumero = numero, cavoirdate = this.Mydate, datecreation = DateTime.Now.Date,
                                    clientid = blobj.clientid,
                                    etatfactureid =1,
                                    typefactureid = bltypeid,
                                    numerointerne = "BR N° " + blobj.cbrnumero.ToString(),
                                    modepieceid = Mymodeid, siteid = blobj.siteid,
                                    totalbrutht = blobj.totalbrutht,
                                    totalnetht = blobj.totalnetht,
                                    remise = blobj.remise,
                                    totalqte = blobj.totalqte,
                                    vremise = blobj.vremise,
                                    totalttc = blobj.totalttc,
                                    totaltva = blobj.totaltva,
                                    netapayer = blobj.totalttc,
                                    droittimbre = timbre,
                                    tauxrs = mydbinit.mysociete.tauxrs,
                                    deviseid = blobj.deviseid,
                                    raison = blobj.raison,
                                    employeeid = blobj.employeeid,
                                    description = blobj.description,
                                    mfclient = blobj.mfclient,
                                    adresseclient = blobj.adresseclient,
                                    vehiculelibelle = blobj.vehiculelibelle,
                                    chauffeurlibelle = blobj.chauffeurlibelle,
                                    trajet = blobj.trajet,
                                    chauffeurid = blobj.chauffeurid,
                                    vehiculeid = blobj.vehiculeid,
                                    cbrid = blobj.cbrid
                                    
                                };
                                context.cavoirs.Add(order);
                                // This save is needed here so the generated cavoirid exists before
                                // the lines reference it.
                                context.SaveChanges();


                                foreach (var dd in detcblist) {
                                    // The line quantity is kept as it is, whereas the invoice
                                    // branch substitutes the remaining quantity.
                                    dd.qte = dd.qte;
                                    // Same rule as the invoice branch: rates change only when the
                                    // chosen mode differs from the return document's mode.
                                    if (initmode != this.Mymodeid) {
                                        if (mode.istaxe && mode.istva) {
                                            dd.taxe1 = 0;
                                            dd.taxe2 = 0;
                                            dd.tva = 0;
                                        }
                                        else if (mode.istva) {
                                            produit pro = context.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            dd.taxe1 = pro.dcvente;
                                            dd.taxe2 = pro.fodecvente;
                                            dd.tva = 0;
                                        }
                                    else if (mode.istaxe) {
                                            produit pro = context.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            dd.taxe1 = 0;
                                            dd.taxe2 = 0;
                                            dd.tva = pro.tvavente;
                                        } else {
                                            produit pro = context.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            dd.taxe1 = pro.dcvente;
                                            dd.taxe2 = pro.fodecvente;
                                            dd.tva = pro.tvavente;
                                        }
                                    }
                                    // Same formulas and worked example as the invoice branch. Note
                                    // that remise2 is only copied to the credit line and plays no
                                    // part in these totals.
                                    dd.totalht = (dd.ht * dd.qte);
                                    dd.totalhtnet = (dd.ht * dd.qte * (1 - dd.remise / 100));
                                    dd.vtaxe1 = (dd.totalhtnet * dd.taxe1 / 100);
                                    dd.vtaxe2 = (dd.totalhtnet * dd.taxe2 / 100);
                                    dd.vtva = (dd.totalhtnet * ( 1+(dd.taxe1 + dd.taxe2 ) / 100) * dd.tva / 100);
                                    dd.ttc = (dd.ht * (1 + (dd.taxe1 + dd.taxe2) / 100) * (1 + dd.tva / 100));
                                    dd.totalttc = (dd.totalht * ( 1+(dd.taxe1 + dd.taxe2) / 100) * (1 + dd.tva / 100));
                                    dd.totalttcnet = (dd.totalhtnet * (1+(dd.taxe1 + dd.taxe2) / 100) * (1 + dd.tva / 100));
                                    // Each credit line links back to its return line through
                                    // detcbrid.
                                    context.detcavoirs.Add(new detcavoir {
                                        cavoirid = order.cavoirid,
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
                                        siteid = blobj.siteid,
                                        date = order.cavoirdate,
                                        ordre = dd.ordre,
                                        description = dd.description,
                                        htachat = dd.htachat,
                                        ttcachat = dd.ttcachat,
                                        detcbrid = dd.detcbrid

                                    });
                                }

                                context.SaveChanges();
                                id = order.cavoirid;
                                // Marks the return document as transferred inside the same
                                // transaction, so the flag is rolled back if the commit does not
                                // happen.
                                context.Database.ExecuteSqlRaw("update cbrs set transfere='true' where cbrid={0}", this.Mydocumentid);
                                context.Database.CommitTransaction();
                            } catch (Exception blex) {
                                // Undoes the header, the lines and the transferred flag, then
                                // shows the error. The window still closes afterwards.
                                context.Database.RollbackTransaction();
                                MessageBox.Show(blex.Message);

                            }
                        }
                        break;

                }



                // A tab opens only when a credit note key was obtained.
                if (id > 0) {

                                        // The same text serves as the view model's parent key and
                                        // as the tab's key.
                                        var parentPrimaryKey = $"Avoir Vente {id}";
                       // The view model opens the saved record by its key with DoNotCreate and no
                       // factory supplied.
                       var initInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo {
                        UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.DoNotCreate,
                        PrimaryKey = id,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                // ParentViewModel is set to this view model right after creation.
                cavoirViewModel avoirViewModel =Galvalia.ViewModels.cavoirViewModel.Create(null, initInfo, parentPrimaryKey);
                        avoirViewModel.ParentViewModel = this;
                        // The saisiegridrow setting chooses the grid-entry window view, which
                        // takes the view model in its constructor, over the plain cavoirView.
                        if (mydbinit.saisiegridrow) {
                            DevAVDbViewModel.DefaultMenu.Showdetail(new Galvalia.TabItem(new cavoirwindowView(avoirViewModel) { DataContext = avoirViewModel },
                           $"Avoir Vente N° {id}", parentPrimaryKey, null));
                        } else {
                            DevAVDbViewModel.DefaultMenu.Showdetail(new Galvalia.TabItem(new cavoirView { DataContext = avoirViewModel },
                           $"Avoir Vente N° {id}", parentPrimaryKey, null));
                        }
                           
                }

                // Reached after any completed switch, including branches whose transaction failed
                // or an unmatched Mytypeid. Only the early returns and exceptions reaching the
                // outer catch skip it.
                this.CloseWindow();



            } catch (Exception ex) {
                // Catches failures outside the inner transactions, such as the mode lookup,
                // numbering, dynamic member access and tab creation. In that case the window stays
                // open.
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
