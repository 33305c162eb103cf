/*
 * Builds the list of documents a supplier payment is allocated to, for display in the detail
 * grids. It loads the payment's detail rows once, then branches on the payment's type: a payment
 * pointing at one document yields that document plus an optional linked credit or return, and a
 * payment without one yields a line per detail row matched to supplier invoices, delivery notes,
 * orders, credit notes or returns. Every line records the document's totals, what was already
 * paid, the remainder and the signed amount allocated. The method reads window state (Myentity,
 * Mytypeid, Myfournisseurid, the focused grid row) and reports any exception in a message box.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views {
    public partial class freglementwindow : Window {
        private void rempliraffectation() {
            try {
                // A new collection is assigned before the guards, so each call drops the previous
                // lines and the early returns leave an empty list.
                Listedet1s = new ObservableCollection<Detailreglements>();
                if (Myentity == null) {
                    return;
                }
                // InvalidRowHandle is DevExpress's handle for "no focused row"; with nothing
                // selected in the main grid there is nothing to allocate.
                if (gridview.FocusedRowHandle == GridControl.InvalidRowHandle) {
                    return;
                }
                // Detail rows are read untracked and once; every branch below filters this
                // in-memory list instead of querying details again.
                List<freglementdet> Listedets = mycontext.freglementdets.AsNoTracking()
                    .Where(x => x.freglementid == Myentity.freglementid).ToList();
                // Types 99 and 98 are not stored as detail typeids themselves, so they are mapped
                // to the typeids 5 and 6 before filtering; for example Mytypeid 99 gives tempid 5,
                // and listid then holds the documentids of details with typeid 5.
                int tempid = Mytypeid;
                if(Mytypeid == 99)
                {
                    tempid = 5;
                }
                else if(Mytypeid == 98)
                {
                    tempid = 6;
                }

                // Distinct only shortens the id list sent to the database; the loops below still
                // walk the details, so a document referenced by two details produces two lines.
                var listid = Listedets.Where(x => x.typeid == tempid).Select(p => p.documentid).Distinct().ToList();
                // Credit and return ids are gathered from typeids 5 and 6 whatever the payment
                // type, so the invoice and delivery-note branches can list linked credits
                // alongside.
                var listavid = Listedets.Where(x => x.typeid == 5 || x.typeid == 6).Select(p => p.documentid).Distinct().ToList();
                string libelletype = "";
                // The branch is chosen from the payment's own typeid, while listid was filtered
                // with Mytypeid; the two values are read separately.
                switch (Myentity.typeid) {
                    case (int)Typereglement.Facture:
                        // A positive documentid means the payment targets a single document
                        // directly; zero or less means the allocation is spread over the detail
                        // rows.
                        if (Myentity.documentid > 0) {
                            // Filtering on the supplier as well as the id means an invoice
                            // belonging to another supplier yields null here and no invoice line
                            // is added.
                            var docu = ffacture.GetfactureInfo(mycontext.ffactures.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && x.ffactureid == Myentity.documentid)).FirstOrDefault();
                            if (docu != null) {
                                if(docu.typefacture != null){
                                    libelletype = docu.typefacture.libelle;
                                }
                                else{
                                    libelletype = "";
                                }

                                // resteapaye is the total minus the deposit already recorded, e.g.
                                // totalttc 1200 and acompte 500 give 700; the allocated amount is
                                // the payment's net amount.
                                Listedet1s.Add(new Detailreglements {
                                    typelib = "F",
                                    id = docu.ffactureid,
                                    numero2 = docu.numerointerne,
                                    numero = docu.ffacturenumero,
                                    libelle = libelletype ,
                                    date = docu.ffacturedate,
                                    totalttc = docu.totalttc,
                                    rs = docu.totalrs,
                                    rspaye = docu.rspaye,
                                    dejapaye = docu.acompte,
                                    resteapaye = docu.totalttc - docu.acompte,
                                    montantaffecte = Myentity.montantnet,
                                    iselected = true
                                });
                            }

                            // A linked credit note gives a second line whose allocated amount is
                            // the net amount negated, e.g. 300 becomes -300; its internal number,
                            // totals and paid amounts are taken from the invoice, not from the
                            // credit note.
                            if (Myentity.documentavid > 0) {
                                var docavoir = mycontext.favoirs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && x.favoirid == Myentity.documentavid).FirstOrDefault();

                                Listedet1s.Add(new Detailreglements {
                                    typelib = "AV",
                                    id = docavoir.favoirid,
                                    numero2 = docu.numerointerne,
                                    numero = docavoir.favoirnumero,
                                    libelle = libelletype,
                                    date = docavoir.favoirdate,
                                    totalttc = docu.totalttc,
                                    rs = docu.totalrs,
                                    rspaye = docu.rspaye,
                                    dejapaye = docu.acompte,
                                    resteapaye = docu.totalttc - docu.acompte,
                                    montantaffecte = -Myentity.montantnet,
                                    iselected = true
                                });
                            }
                        }
                        else {
                            // Invoices are restricted to the supplier and to the ids in listid;
                            // the lines come out in the order of the detail rows, not in this date
                            // order.
                            var marrivage = ffacture.GetfactureInfo(mycontext.ffactures.AsNoTracking().Where(x=> x.fournisseurid == Myfournisseurid && listid.Contains(x.ffactureid)).OrderBy(x=> x.ffacturedate).ThenBy(x=> x.ffacturenumero)).ToList();
                            foreach (var ccdet in Listedets.Where(x => x.typeid == (int)Typereglement.Facture)) {
                                if (ccdet.documentid > 0) {
                                    var mdoc = marrivage.Where(x => x.ffactureid == ccdet.documentid).FirstOrDefault();
                                    if (mdoc != null) {
                                        if(mdoc != null && mdoc.typefacture != null){
                                            libelletype = mdoc.typefacture.libelle;
                                        }
                                        else{
                                            libelletype = "";
                                        }
                                        // The allocated amount subtracts the detail's montantrs
                                        // from its montant, e.g. montant 1000 and montantrs 15
                                        // give 985.
                                        Listedet1s.Add(new Detailreglements {
                                            typelib = "F",
                                            id = mdoc.ffactureid,
                                            numero2 = mdoc.numerointerne,
                                            numero = mdoc.ffacturenumero,
                                            libelle = libelletype ,
                                            date = mdoc.ffacturedate,
                                            totalttc = mdoc.totalttc,
                                            rs = mdoc.totalrs,
                                            rspaye = mdoc.rspaye,
                                            dejapaye = mdoc.acompte,
                                            resteapaye = mdoc.totalttc - mdoc.acompte,
                                            montantaffecte = ccdet.montant - ccdet.montantrs,
                                            iselected = true
                                        });
                                    }
                                }
                            }
                            // Credit notes for this supplier are loaded from listavid, i.e. from
                            // details of typeid 5 or 6.
                            var listave = mycontext.favoirs.AsNoTracking().Where(x=> x.fournisseurid == Myfournisseurid && listavid.Contains(x.favoirid)).OrderBy(x=> x.favoirdate).ThenBy(x=> x.favoirnumero).ToList();
                            foreach (var ccdet in Listedets.Where(x => x.typeid == (int)Typereglement.Avoir)) {
                                if (ccdet.documentid > 0) {
                                    var mdoc = listave.Where(x => x.favoirid == ccdet.documentid).FirstOrDefault();

                                    // Credit note lines carry the detail amount negated and
                                    // without any montantrs deduction, so 200 on the detail is
                                    // shown as -200.
                                    Listedet1s.Add(new Detailreglements {
                                        typelib = "AV",
                                        id = mdoc.favoirid,
                                        numero2 = mdoc.numerointerne,
                                        numero = mdoc.favoirnumero,
                                        libelle = libelletype ,
                                        date = mdoc.favoirdate,
                                        totalttc = mdoc.totalttc,
                                        rs = mdoc.totalrs,
                                        rspaye = mdoc.rspaye,
                                        dejapaye = mdoc.acompte,
                                        resteapaye = mdoc.totalttc - mdoc.acompte,
                                        montantaffecte = -ccdet.montant,
                                        iselected = true
                                    });
                                }
                            }
                        }
                        // Leaves the switch; the column visibility check after it still runs.
                        break;
                    case (int)Typereglement.BL:
                         if (Myentity.documentid > 0) {
                            // This delivery-note query has no AsNoTracking, so the entity it
                            // returns is tracked by mycontext.
                            var docu = mycontext.fbls.Where(x => x.fournisseurid == Myfournisseurid && x.fblid == Myentity.documentid).FirstOrDefault();

                            // Delivery-note lines set no libelle, rs or rspaye, so those fields
                            // keep their defaults.
                            Listedet1s.Add(new Detailreglements {
                                typelib = "BL",
                                id = docu.fblid,
                                numero2 = docu.numerointerne,
                                numero = docu.fblnumero,
                                date = docu.fbldate,
                                totalttc = docu.totalttc,
                                dejapaye = docu.acompte,
                                resteapaye = docu.totalttc - docu.acompte,
                                montantaffecte = Myentity.montantnet,
                                iselected = true
                            });

                            if (Myentity.documentavid > 0) {
                                // For a delivery note the linked document is looked up among
                                // returns (fbrs) rather than credit notes.
                                var docavoir = mycontext.fbrs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && x.fbrid == Myentity.documentavid).FirstOrDefault();
                                if (docavoir == null) {
                                    // This break leaves the whole switch, not only the if; the
                                    // return line is skipped but the column check after the switch
                                    // still runs.
                                    break;
                                }

                                // As with credit notes on invoices, the return line reuses the
                                // delivery note's totals and shows the payment amount negated.
                                Listedet1s.Add(new Detailreglements {
                                    typelib = "BR",
                                    id = docavoir.fbrid,
                                    numero2 = docu.numerointerne,
                                    numero = docavoir.fbrnumero,
                                    libelle = libelletype,
                                    date = docavoir.fbrdate,
                                    totalttc = docu.totalttc,
                                    dejapaye = docu.acompte,
                                    resteapaye = docu.totalttc - docu.acompte,
                                    montantaffecte = -Myentity.montantnet,
                                    iselected = true
                                });
                            }
                        }
                        else {
                            // Delivery notes are matched on listid; the loop below picks detail
                            // rows by Mytypeid, not by the mapped tempid.
                            List<fbl> marrivage = mycontext.fbls.Where(x=> x.fournisseurid == Myfournisseurid && listid.Contains(x.fblid)).OrderBy(x => x.fbldate).ThenBy(x => x.fblnumero).ToList();

                            // Only details whose documentid matches a loaded delivery note produce
                            // a line; the allocated amount is the detail amount as stored.
                            foreach (var ccdet in Listedets.Where(x => x.typeid == Mytypeid)) {
                                var mdoc = marrivage.Where(x => x.fblid == ccdet.documentid).FirstOrDefault();
                                if (mdoc != null) {
                                    Listedet1s.Add(new Detailreglements {
                                        typelib = "BL",
                                        id = mdoc.fblid,
                                        numero2 = mdoc.numerointerne,
                                        numero = mdoc.fblnumero,
                                        date = mdoc.fbldate,
                                        totalttc = mdoc.totalttc,
                                        dejapaye = mdoc.acompte,
                                        resteapaye = mdoc.totalttc - mdoc.acompte,
                                        montantaffecte = ccdet.montant,
                                        iselected = true
                                    });
                                }
                            }

                            // Returns for this supplier come from listavid, the same id set used
                            // for credit notes.
                            List<fbr> listave = mycontext.fbrs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && listavid.Contains(x.fbrid)).OrderBy(x => x.fbrdate).ThenBy(x => x.fbrnumero).ToList();

                            // Only details with typeid 6 are read as returns here, and each one is
                            // shown with its amount negated.
                            foreach (var ccdet in Listedets.Where(x => x.typeid == 6)) {
                                if (ccdet.documentid > 0) {
                                    var mdoc = listave.Where(x => x.fbrid == ccdet.documentid).FirstOrDefault();
                                    if (mdoc != null) {
                                        Listedet1s.Add(new Detailreglements {
                                            typelib = "BR",
                                            id = mdoc.fbrid,
                                            numero2 = mdoc.numerointerne,
                                            numero = mdoc.fbrnumero,
                                            libelle = libelletype,
                                            date = mdoc.fbrdate,
                                            totalttc = mdoc.totalttc,
                                            dejapaye = mdoc.acompte,
                                            resteapaye = mdoc.totalttc - mdoc.acompte,
                                            montantaffecte = -ccdet.montant,
                                            iselected = true
                                        });
                                    }
                                }
                            }
                        }
                        break;
                    case (int)Typereglement.Commande:
                        // A direct order payment gets a single line with the payment's net amount;
                        // no linked credit or return is checked for orders.
                        if (Myentity.documentid > 0) {
                            var docu = mycontext.fcommandes.Where(x => x.fournisseurid == Myfournisseurid && x.fcommandeid == Myentity.documentid).FirstOrDefault();

                            Listedet1s.Add(new Detailreglements {
                                typelib = "BC",
                                id = docu.fcommandeid,
                                numero2 = docu.numerointerne,
                                numero = docu.fcommandenumero,
                                date = docu.fcommandedate,
                                totalttc = docu.totalttc,
                                dejapaye = docu.acompte,
                                resteapaye = docu.totalttc - docu.acompte,
                                montantaffecte = Myentity.montantnet,
                                iselected = true
                            });
                        }
                        else {
                            // Orders are filtered by listid, built from details of the current
                            // Mytypeid.
                            var marrivage = mycontext.fcommandes.Where(x => x.fournisseurid == Myfournisseurid && listid.Contains(x.fcommandeid)).OrderBy(x => x.fcommandedate).ThenBy(x => x.fcommandenumero).ToList();

                            // Every detail is tried against the loaded orders whatever its typeid;
                            // a line appears only when its documentid matches one of them.
                            foreach (var ccdet in Listedets) {
                                var mdoc = marrivage.Where(x => x.fcommandeid == ccdet.documentid).FirstOrDefault();
                                if (mdoc != null) {
                                    // As for invoices, the order line's allocated amount is
                                    // montant minus montantrs from the detail.
                                    Listedet1s.Add(new Detailreglements {
                                        typelib = "BC",
                                        id = mdoc.fcommandeid,
                                        numero2 = mdoc.numerointerne,
                                        numero = mdoc.fcommandenumero,
                                        date = mdoc.fcommandedate,
                                        totalttc = mdoc.totalttc,
                                        dejapaye = mdoc.acompte,
                                        resteapaye = mdoc.totalttc - mdoc.acompte,
                                        montantaffecte = ccdet.montant - ccdet.montantrs,
                                        iselected = true
                                    });
                                }
                            }
                        }
                        break;
                    // Type 99 lists only credit notes, and unlike the invoice branch their amounts
                    // stay positive: a detail of 200 shows 200.
                    case 99:
                        // listavid covers both typeids 5 and 6, but the loop keeps only details of
                        // the Avoir type, and a detail without a loaded match is skipped.
                        var listave_1 = mycontext.favoirs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && listavid.Contains(x.favoirid)).OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero).ToList();
                            foreach (var ccdet in Listedets.Where(x => x.typeid == (int)Typereglement.Avoir)) {
                                if (ccdet.documentid > 0) {
                                    var mdoc = listave_1.Where(x => x.favoirid == ccdet.documentid).FirstOrDefault();
                                    if (mdoc != null) {
                                        Listedet1s.Add(new Detailreglements {
                                            typelib = "AV",
                                            id = mdoc.favoirid,
                                            numero2 = mdoc.numerointerne,
                                            numero = mdoc.favoirnumero,
                                            libelle = libelletype ,
                                            date = mdoc.favoirdate,
                                            totalttc = mdoc.totalttc,
                                            dejapaye = mdoc.acompte,
                                            resteapaye = mdoc.totalttc - mdoc.acompte,
                                            montantaffecte = ccdet.montant,
                                            iselected = true
                                        });
                                    }
                                }
                            }
                        break;
                    // Type 98 does the same for returns: only details of the Retour type are
                    // listed, with positive amounts taken from the detail.
                    case 98:
                        List<fbr> listbr = mycontext.fbrs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && listavid.Contains(x.fbrid)).OrderBy(x => x.fbrdate).ThenBy(x => x.fbrnumero).ToList();

                            foreach (var ccdet in Listedets.Where(x => x.typeid == (int)Typereglement.Retour)) {
                                if (ccdet.documentid > 0) {
                                    var mdoc = listbr.Where(x => x.fbrid == ccdet.documentid).FirstOrDefault();
                                    if (mdoc != null) {
                                        Listedet1s.Add(new Detailreglements {
                                            typelib = "BR",
                                            id = mdoc.fbrid,
                                            numero2 = mdoc.numerointerne,
                                            numero = mdoc.fbrnumero,
                                            libelle = libelletype,
                                            date = mdoc.fbrdate,
                                            totalttc = mdoc.totalttc,
                                            dejapaye = mdoc.acompte,
                                            resteapaye = mdoc.totalttc - mdoc.acompte,
                                            montantaffecte = ccdet.montant,
                                            iselected = true
                                        });
                                    }
                                }
                            }
                        break;
                    // Any other payment type adds nothing, so the grids show an empty allocation
                    // list.
                    default:
                        break;
                }
                // When the loaded settings have typefactureid 0, the first column of each detail
                // grid is hidden; this code never makes it visible again, and the early returns
                // above skip this step.
                if(mydbinit.typefactureid == 0){
                    // The column count is checked first because Columns[0] throws when a grid has
                    // no columns defined.
                    if(griddet1.Columns.Count>0){
                        griddet1.Columns[0].Visible= false;
                    }
                    if(griddet2.Columns.Count>0){
                        griddet2.Columns[0].Visible= false;
                    }
                }
            }
            catch (Exception ex) {
                // Any failure in the queries or while building the lines ends here; lines added
                // before the error stay in Listedet1s.
                MessageBox.Show(ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
