/*
 * Fills the allocation grid of the payment window with the documents the focused payment was
 * applied to. rempliraffectation reads the payment's creglementdet lines from mycontext and
 * collects the ids of the documents they name. It then picks one document table by the payment's
 * typeid: creglement, cfacture with cavoir, cticket, cbl with cbr, ccommande, or cavoir and cbr
 * alone. Each matched document becomes a Detailreglements row with its totals, paid and remaining
 * amounts and the sum allocated to it. Four branches have a single-document mode, used when the
 * payment itself carries a documentid, alongside a mode driven by the detail lines. The method
 * reads Myentity, Myclientid, Mytypeid, mydbinit and the gridview focus, and ends by setting
 * column visibility in griddet1 and griddet2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Galvalia.Common;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour creglementwindow.xaml
    /// </summary>
    public partial class creglementwindow : Window, INotifyPropertyChanged
    {
        #region// And Methods 

        /// <summary>
        /// Rebuilds Listedet1s, the rows showing what the focused payment was allocated to, and
        /// sets which detail-grid columns are visible. Any exception is shown, and a failure
        /// leaves whatever rows were added before it and skips the column settings.
        /// </summary>
        private void rempliraffectation()
        {
            try
            {
                // Replaced before the guards below, so with no entity or no focused row the grid
                // is emptied rather than keeping the previous payment's rows.
                Listedet1s = new ObservableCollection<Detailreglements>();
                if (Myentity == null) return;
                // No focused row in the main grid: stop here, which also skips the column
                // visibility settings at the end.
                if (gridview.FocusedRowHandle == DevExpress.Xpf.Grid.DataControlBase.InvalidRowHandle) return;
                // All allocation lines of the payment, read with AsNoTracking so these lookups
                // don't attach entities to mycontext; every branch below filters this one list by
                // typeid and documentid.
                List<creglementdet> listedet = (from x in mycontext.creglementdets.AsNoTracking() where x.creglementid == Myentity.creglementid select x).ToList();
                // tempid is the line type whose documents go into listid. It follows Mytypeid
                // except for the two credit payment types, whose lines point at AVOIRCLIENT or
                // AVOIRBONCLIENT documents; e.g. with Mytypeid AVOIRBONREGLEMENTCLIENT, listid
                // collects the documentid of the AVOIRBONCLIENT lines.
                int tempid = Mytypeid;
                if (Mytypeid == (long)ETYPEPIECE.AVOIRREGLEMENTCLIENT) tempid = (int)ETYPEPIECE.AVOIRCLIENT;
                if (Mytypeid == (long)ETYPEPIECE.AVOIRBONREGLEMENTCLIENT) tempid = (int)ETYPEPIECE.AVOIRBONCLIENT;
                // Distinct ids of the documents for the main query; a document named by several
                // lines is fetched once, but each line can still yield its own row below.
                List<long> listid = listedet.Where(x => x.typeid == tempid).Select(p => p.documentid).Distinct().ToList();
                // Ids from both credit line types share one list; each branch uses it against a
                // single table, cavoirs or cbrs, and its loop keeps only lines of the matching
                // type.
                List<long> listavid = listedet.Where(x => x.typeid == (long)ETYPEPIECE.AVOIRCLIENT || x.typeid == (long)ETYPEPIECE.AVOIRBONCLIENT ).Select(p => p.documentid).Distinct().ToList();
                // Shared label for the rows: branches that never set it leave it empty, and in
                // RELEVEGLOBALCLIENT the AV rows reuse whatever the last F row set.
                string typelibelle = "";
                // The branch follows the focused payment's own typeid, while listid was built from
                // Mytypeid; a typeid with no case adds no rows and goes straight to the column
                // settings.
                switch (Myentity.typeid)
                {
                    case (int)ETYPEPIECE.RELEVEFACTURECLIENT:
                        // Other creglement rows of this client whose ids are in listid, sorted by
                        // echeance then id; the sort only orders this lookup list, since rows are
                        // added in the order of listedet.
                        List<creglement> listrf = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.clientid == Myclientid && listid.Contains(x.creglementid)).OrderBy(x => x.echeance).ThenBy(x => x.creglementid)).ToList();
                        // Only RELEVEFACTURECLIENT lines with a positive documentid can produce a
                        // row, and a line whose document is not in listrf is skipped.
                        foreach (creglementdet ccdet in listedet.Where(x => x.typeid == (int)ETYPEPIECE.RELEVEFACTURECLIENT))
                        {
                            if (ccdet.documentid > 0)
                            {
                                creglement vente = listrf.Where(x => x.creglementid == ccdet.documentid).FirstOrDefault();
                                if (vente != null)
                                {
                                    // The label is the looked-up payment's modereglement label,
                                    // and it stays in typelibelle afterwards.
                                    typelibelle = vente.modereglement.libelle;
                                    // IMP row: the remaining amount uses acompteimpaye, e.g.
                                    // montantnet 800 with acompteimpaye 300 gives resteapaye 500,
                                    // and numero2 carries the looked-up payment's numero, the
                                    // column shown at the end only for this type.
                                    Listedet1s.Add(new Detailreglements()
                                    {
                                        typelib = "IMP",
                                        id = vente.creglementid,
                                        numero = vente.creglementid,
                                        numero2 = vente.numero,
                                        libelle = typelibelle,
                                        date = vente.echeance,
                                        totalttc = vente.montantnet,
                                        dejapaye = vente.acompteimpaye,
                                        resteapaye = vente.montantnet - vente.acompteimpaye,
                                        montantaffecte = ccdet.montant,
                                        iselected = true
                                    });
                                }
                            }
                        }
                        break;
                    case (int)ETYPEPIECE.RELEVEGLOBALCLIENT:
                        // A positive documentid on the payment itself means it settles one
                        // cfacture directly, so the payment's montantnet is the allocated sum and
                        // the detail lines are not used.
                        if (Myentity.documentid > 0)
                        {
                            // Filtering by Myclientid as well means an invoice of another client
                            // yields no F row.
                            cfacture vente = Galvalia.Model.cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x => x.clientid == Myclientid && x.cfactureid == Myentity.documentid)).FirstOrDefault();
                            if (vente != null)
                            {
                                // A cfacture without typefacture gets an empty label.
                                if (vente.typefacture != null) typelibelle = vente.typefacture.libelle; else typelibelle = "";
                                Listedet1s.Add(new Detailreglements()
                                {
                                    typelib = "F",
                                    id = vente.cfactureid,
                                    numero = vente.cfacturenumero,
                                    libelle = typelibelle,
                                    date = vente.cfacturedate,
                                    totalttc = vente.totalttc,
                                    rs = vente.totalrs,
                                    rspaye = vente.rspaye,
                                    dejapaye = vente.acompte,
                                    resteapaye = vente.totalttc - vente.acompte,
                                    montantaffecte = Myentity.montantnet,
                                    iselected = true
                                });
                            }
                            // Optional linked document via documentavid: the AV row takes its
                            // number and date from the cavoir but its totals and label from the
                            // cfacture, with the payment amount negated, e.g. montantnet 500 gives
                            // an F row of 500 and an AV row of -500.
                            if (Myentity.documentavid > 0)
                            {
                                cavoir av = mycontext.cavoirs.AsNoTracking().Where(x => x.clientid == Myclientid && x.cavoirid == Myentity.documentavid).FirstOrDefault();
                                Listedet1s.Add(new Detailreglements()
                                {
                                    typelib = "AV",
                                    id = av.cavoirid,
                                    numero = av.cavoirnumero,
                                    libelle = typelibelle,
                                    date = av.cavoirdate,
                                    totalttc = vente.totalttc,
                                    rs = vente.totalrs,
                                    rspaye = vente.rspaye,
                                    dejapaye = vente.acompte,
                                    resteapaye = vente.totalttc - vente.acompte,
                                    montantaffecte = -Myentity.montantnet,
                                    iselected = true
                                });
                            }
                        }
                        else
                        {
                            // Multi-document mode: the cfacture rows named in listid, loaded for
                            // this client through cfacture.GetfactureInfo and sorted by date then
                            // number for lookup.
                            List<cfacture> listfa = Galvalia.Model.cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x => x.clientid == Myclientid && listid.Contains(x.cfactureid)).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero)).ToList();
                            // Lines typed FACTURECLIENT with a positive documentid; an invoice is
                            // found only if its id also reached listid.
                            foreach (creglementdet ccdet in listedet.Where(x => x.typeid == (int)ETYPEPIECE.FACTURECLIENT))
                            {
                                if (ccdet.documentid > 0)
                                {
                                    cfacture vente = listfa.Where(x => x.cfactureid == ccdet.documentid).FirstOrDefault();
                                    if (vente != null)
                                    {
                                        if (vente != null && vente.typefacture != null) typelibelle = vente.typefacture.libelle; else typelibelle = "";
                                        // The allocated sum excludes the line's montantrs: montant
                                        // 1000 with montantrs 10 shows 990, while rs and rspaye
                                        // show the invoice's own totalrs and rspaye.
                                        Listedet1s.Add(new Detailreglements()
                                        {
                                            typelib = "F",
                                            id = vente.cfactureid,
                                            numero = vente.cfacturenumero,
                                            libelle = typelibelle,
                                            date = vente.cfacturedate,
                                            totalttc = vente.totalttc,
                                            rs = vente.totalrs,
                                            rspaye = vente.rspaye,
                                            dejapaye = vente.acompte,
                                            resteapaye = vente.totalttc - vente.acompte,
                                            montantaffecte = ccdet.montant - ccdet.montantrs,
                                            iselected = true
                                        });
                                    }
                                }
                            }
                            // cavoir rows of this client named by listavid, sorted by date then
                            // number.
                            List<cavoir> listav = mycontext.cavoirs.AsNoTracking().Where(x => x.clientid == Myclientid && listavid.Contains(x.cavoirid)).OrderBy(x => x.cavoirdate).ThenBy(x => x.cavoirnumero).ToList();
                            // Only AVOIRCLIENT lines with a positive documentid produce AV rows.
                            foreach (creglementdet ccdet in listedet.Where(x => x.typeid == (int)ETYPEPIECE.AVOIRCLIENT))
                            {
                                if (ccdet.documentid > 0)
                                {
                                    cavoir av = listav.Where(x => x.cavoirid == ccdet.documentid).FirstOrDefault();
                                    // Unlike the F rows, these take totals from the cavoir itself;
                                    // the line's montant is negated with no montantrs subtracted,
                                    // and the label is the one left by the last F row, or empty if
                                    // none was added.
                                    Listedet1s.Add(new Detailreglements()
                                    {
                                        typelib = "AV",
                                        id = av.cavoirid,
                                        numero = av.cavoirnumero,
                                        libelle = typelibelle,
                                        date = av.cavoirdate,
                                        totalttc = av.totalttc,
                                        rs = av.totalrs,
                                        rspaye = av.rspaye,
                                        dejapaye = av.acompte,
                                        resteapaye = av.totalttc - av.acompte,
                                        montantaffecte = -ccdet.montant,
                                        iselected = true
                                    });
                                }
                            }
                        }
                        break;
                    case (int)ETYPEPIECE.RELEVETICKETCLIENT:
                        // Single-ticket mode from the payment's documentid; the row also carries
                        // the ticket's journalcaisseid. The ticket queries here have no
                        // AsNoTracking, so loaded cticket entities stay tracked by mycontext.
                        if (Myentity.documentid > 0)
                        {
                            cticket vente = mycontext.ctickets.Where(x => x.clientid == Myclientid && x.cticketid == Myentity.documentid).FirstOrDefault();
                            Listedet1s.Add(new Detailreglements()
                            {
                                typelib = "TK",
                                id = vente.cticketid,
                                numero = vente.cticketnumero,
                                date = vente.cticketdate,
                                totalttc = vente.totalttc,
                                dejapaye = vente.acompte,
                                resteapaye = vente.totalttc - vente.acompte,
                                montantaffecte = Myentity.montantnet,
                                journalcaisseid = vente.journalcaisseid,
                                iselected = true
                            });
                        }
                        else
                        {
                            // Multi-ticket mode: tickets of this client named in listid, sorted by
                            // date then number.
                            List<cticket> listtk = mycontext.ctickets.Where(x => x.clientid == Myclientid && listid.Contains(x.cticketid)).OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero).ToList();
                            // Lines are picked by Mytypeid rather than a fixed type and need no
                            // positive documentid; a line whose ticket is not loaded adds nothing,
                            // and each found ticket shows montant minus montantrs.
                            foreach (creglementdet ccdet in listedet.Where(x => x.typeid == Mytypeid))
                            {
                                cticket vente = listtk.Where(x => x.cticketid == ccdet.documentid).FirstOrDefault();
                                if (vente != null)
                                {
                                    Listedet1s.Add(new Detailreglements()
                                    {
                                        typelib = "TK",
                                        id = vente.cticketid,
                                        numero = vente.cticketnumero,
                                        date = vente.cticketdate,
                                        totalttc = vente.totalttc,
                                        dejapaye = vente.acompte,
                                        resteapaye = vente.totalttc - vente.acompte,
                                        montantaffecte = ccdet.montant - ccdet.montantrs,
                                        journalcaisseid = vente.journalcaisseid,
                                        iselected = true
                                    });
                                }
                            }
                        }
                        break;
                    case (int)ETYPEPIECE.RELEVEBLCLIENT:
                        // Single cbl mode: the payment's montantnet is the allocated sum.
                        if (Myentity.documentid > 0)
                        {
                            cbl vente = mycontext.cbls.Where(x => x.clientid == Myclientid && x.cblid == Myentity.documentid).FirstOrDefault();
                            Listedet1s.Add(new Detailreglements()
                            {
                                typelib = "BL",
                                id = vente.cblid,
                                numero = vente.cblnumero,
                                date = vente.cbldate,
                                totalttc = vente.totalttc,
                                dejapaye = vente.acompte,
                                resteapaye = vente.totalttc - vente.acompte,
                                montantaffecte = Myentity.montantnet,
                                iselected = true
                            });
                            // A linked cbr, if found, adds a BR row numbered and dated from the
                            // cbr but with the cbl's totals and the negated montantnet;
                            // typelibelle is still empty in this branch.
                            if (Myentity.documentavid > 0)
                            {
                                cbr av = mycontext.cbrs.AsNoTracking().Where(x => x.clientid == Myclientid && x.cbrid == Myentity.documentavid).FirstOrDefault();
                                if (av !=null)
                                {
                                    Listedet1s.Add(new Detailreglements()
                                    {
                                        typelib = "BR",
                                        id = av.cbrid,
                                        numero = av.cbrnumero,
                                        libelle = typelibelle,
                                        date = av.cbrdate,
                                        totalttc = vente.totalttc,
                                        dejapaye = vente.acompte,
                                        resteapaye = vente.totalttc - vente.acompte,
                                        montantaffecte = -Myentity.montantnet,
                                        iselected = true
                                    });
                                }
                            }
                        }
                        else
                        {
                            // Multi mode: cbl rows of this client named in listid, sorted by date
                            // then number.
                            List<cbl> listbl = mycontext.cbls.Where(x => x.clientid == Myclientid && listid.Contains(x.cblid)).OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero).ToList();
                            // Lines of type Mytypeid; here the allocated sum is the full montant
                            // with no montantrs subtracted, e.g. montant 400 shows 400.
                            foreach (creglementdet ccdet in listedet.Where(x => x.typeid == Mytypeid))
                            {
                                cbl vente = listbl.Where(x => x.cblid == ccdet.documentid).FirstOrDefault();
                                if (vente !=null)
                                {
                                    Listedet1s.Add(new Detailreglements()
                                    {
                                        typelib = "BL",
                                        id = vente.cblid,
                                        numero = vente.cblnumero,
                                        date = vente.cbldate,
                                        totalttc = vente.totalttc,
                                        dejapaye = vente.acompte,
                                        resteapaye = vente.totalttc - vente.acompte,
                                        montantaffecte = ccdet.montant,
                                        iselected = true
                                    });
                                }
                            }
                            // cbr rows named by listavid; each AVOIRBONCLIENT line with a positive
                            // documentid and a found cbr adds a BR row with the cbr's own totals
                            // and the line's montant negated.
                            List<cbr> listbr = mycontext.cbrs.AsNoTracking().Where(x => x.clientid == Myclientid && listavid.Contains(x.cbrid)).OrderBy(x => x.cbrdate).ThenBy(x => x.cbrnumero).ToList();
                            foreach (creglementdet ccdet in listedet.Where(x => x.typeid == (int)ETYPEPIECE.AVOIRBONCLIENT))
                            {
                                if (ccdet.documentid > 0)
                                {
                                    cbr av = listbr.Where(x => x.cbrid == ccdet.documentid).FirstOrDefault();
                                    if (av !=null)
                                    {
                                        Listedet1s.Add(new Detailreglements()
                                        {
                                            typelib = "BR",
                                            id = av.cbrid,
                                            numero = av.cbrnumero,
                                            libelle = typelibelle,
                                            date = av.cbrdate,
                                            totalttc = av.totalttc,
                                            dejapaye = av.acompte,
                                            resteapaye = av.totalttc - av.acompte,
                                            montantaffecte = -ccdet.montant,
                                            iselected = true
                                        });
                                    }
                                }
                            }
                        }
                        break;
                    case (int)ETYPEPIECE.RELEVECOMMANDECLIENT:
                        if (Myentity.documentid > 0)
                        {
                            // Single ccommande mode, with the payment's montantnet as the
                            // allocated sum.
                            ccommande vente = mycontext.ccommandes.Where(x => x.clientid == Myclientid && x.ccommandeid == Myentity.documentid).FirstOrDefault();
                            Listedet1s.Add(new Detailreglements()
                            {
                                typelib = "BC",
                                id = vente.ccommandeid,
                                numero = vente.ccommandenumero,
                                date = vente.ccommandedate,
                                totalttc = vente.totalttc,
                                dejapaye = vente.acompte,
                                resteapaye = vente.totalttc - vente.acompte,
                                montantaffecte = Myentity.montantnet,
                                iselected = true
                            });
                        }
                        else
                        {
                            // Multi mode: ccommande rows of this client named in listid, sorted by
                            // date then number.
                            List<ccommande> listcc = mycontext.ccommandes.Where(x => x.clientid == Myclientid && listid.Contains(x.ccommandeid)).OrderBy(x => x.ccommandedate).ThenBy(x => x.ccommandenumero).ToList();
                            // Every line of the payment is tried, with no typeid filter, so a row
                            // appears for any line whose documentid equals the id of a loaded
                            // ccommande; the sum is montant minus montantrs.
                            foreach (creglementdet ccdet in listedet)
                            {
                                ccommande vente = listcc.Where(x => x.ccommandeid == ccdet.documentid).FirstOrDefault();
                                if (vente != null)
                                {
                                    Listedet1s.Add(new Detailreglements()
                                    {
                                        typelib = "BC",
                                        id = vente.ccommandeid,
                                        numero = vente.ccommandenumero,
                                        date = vente.ccommandedate,
                                        totalttc = vente.totalttc,
                                        dejapaye = vente.acompte,
                                        resteapaye = vente.totalttc - vente.acompte,
                                        montantaffecte = ccdet.montant - ccdet.montantrs,
                                        iselected = true
                                    });
                                }

                            }
                        }

                        break;
                    case (int)ETYPEPIECE.AVOIRREGLEMENTCLIENT:
                        // Credit payment: cavoir rows named by listavid. Here the AV rows keep the
                        // line's montant positive, unlike the negated AV rows of
                        // RELEVEGLOBALCLIENT, and the label stays empty.
                        List<cavoir> listav1 = mycontext.cavoirs.AsNoTracking().Where(x => x.clientid == Myclientid && listavid.Contains(x.cavoirid)).OrderBy(x => x.cavoirdate).ThenBy(x => x.cavoirnumero).ToList();
                        foreach (creglementdet ccdet in listedet.Where(x => x.typeid == (int)ETYPEPIECE.AVOIRCLIENT))
                        {
                            if (ccdet.documentid > 0)
                            {
                                cavoir av = listav1.Where(x => x.cavoirid == ccdet.documentid).FirstOrDefault();
                                if (av != null)
                                {
                                    Listedet1s.Add(new Detailreglements()
                                    {
                                        typelib = "AV",
                                        id = av.cavoirid,
                                        numero = av.cavoirnumero,
                                        libelle = typelibelle,
                                        date = av.cavoirdate,
                                        totalttc = av.totalttc,
                                        dejapaye = av.acompte,
                                        resteapaye = av.totalttc - av.acompte,
                                        montantaffecte = ccdet.montant,
                                        iselected = true
                                    });
                                }
                            }
                        }
                        break;
                    case (int)ETYPEPIECE.AVOIRBONREGLEMENTCLIENT:
                        // Same scheme for AVOIRBONREGLEMENTCLIENT with cbr rows and AVOIRBONCLIENT
                        // lines: BR rows with the cbr's totals, a positive montant and an empty
                        // label.
                        List<cbr> listbr1 = mycontext.cbrs.AsNoTracking().Where(x => x.clientid == Myclientid && listavid.Contains(x.cbrid)).OrderBy(x => x.cbrdate).ThenBy(x => x.cbrnumero).ToList();
                        foreach (creglementdet ccdet in listedet.Where(x => x.typeid == (int)ETYPEPIECE.AVOIRBONCLIENT))
                        {
                            if (ccdet.documentid > 0)
                            {
                                cbr av = listbr1.Where(x => x.cbrid == ccdet.documentid).FirstOrDefault();
                                if (av != null)
                                {
                                    Listedet1s.Add(new Detailreglements()
                                    {
                                        typelib = "BR",
                                        id = av.cbrid,
                                        numero = av.cbrnumero,
                                        libelle = typelibelle,
                                        date = av.cbrdate,
                                        totalttc = av.totalttc,
                                        dejapaye = av.acompte,
                                        resteapaye = av.totalttc - av.acompte,
                                        montantaffecte = ccdet.montant,
                                        iselected = true
                                    });
                                }
                            }
                        }
                        break;
                }
                // load colonnes en fonction de dbinit
                if (mydbinit.typefactureid == (int)ETYPEFACTURE.FACT)
                {
                    // When mydbinit's typefactureid is ETYPEFACTURE.FACT, the first column of both
                    // detail grids is hidden; the Count check avoids indexing an empty column
                    // list, and nothing here makes the column visible again.
                    if (griddet1.Columns.Count > 0) griddet1.Columns[0].Visible = false;
                    if (griddet2.Columns.Count > 0) griddet2.Columns[0].Visible = false;
                }
                // numero2 is filled only in IMP rows, so both grids show that column for
                // RELEVEFACTURECLIENT payments and hide it for every other type.
                if (Myentity.typeid == (int)ETYPEPIECE.RELEVEFACTURECLIENT)
                {
                    griddet1.Columns["numero2"].Visible = true;
                    griddet2.Columns["numero2"].Visible = true;

                }
                else
                {
                    griddet1.Columns["numero2"].Visible = false;
                    griddet2.Columns["numero2"].Visible = false;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error); }
        }


        #endregion
    }
}
