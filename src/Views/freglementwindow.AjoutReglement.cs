/*
 * Records a new supplier payment from the window's entry fields and spreads it over supplier
 * documents, all inside one database transaction. addrow0 checks the reference number and amount,
 * then writes the freglement header. For types 0 and 4 it also writes a fretenue withholding row
 * with per-document detfretenue shares. Next it writes freglementdet allocation rows chosen by
 * Mytype0id: first over the user's selected documents, then over the supplier's other open
 * documents ordered by date and number. A shared dist list carries each invoice's withholding
 * share into the cash allocation. At the end it writes back the header's unallocated amount and
 * group id, commits, and switches the window to edit mode on the stored row.
 */
#pragma warning disable CA1416 // Validate platform compatibility
// ReSharper disable AssignNullToNotNullAttribute
// ReSharper disable InconsistentNaming
// ReSharper disable RedundantExtendsListEntry
// ReSharper disable RedundantNameQualifier
// ReSharper disable RedundantOverridenMember
// ReSharper disable RedundantOverriddenMember
// ReSharper disable RedundantStringFormatCall
// ReSharper disable RedundantThisQualifier
// ReSharper disable UseObjectOrCollectionInitializer
// ReSharper disable UseStringInterpolation
using System;
using System.Windows; using System.ComponentModel; using System.ComponentModel.DataAnnotations; using System.Data; using System.Linq; using System.Text.RegularExpressions; using System.Windows.Forms; using System.Windows.Controls.Primitives; using System.IO; using System.IO.Ports; using System.Net.Mail; using System.Net; using System.Xaml; using System.Xml; using System.Net.Http; using System.Net.Http.Json; using System.Collections; using System.Collections.Generic; using System.Collections.ObjectModel;
using System.Management; using Microsoft.Win32; using Microsoft.Xaml.Behaviors; using DocumentFormat.OpenXml; using DocumentFormat.OpenXml.Packaging; using DocumentFormat.OpenXml.Wordprocessing; using System.Windows.Controls; using Syncfusion.UI.Xaml.Grid; using FastReport; using System.IO.IsolatedStorage; using Microsoft.EntityFrameworkCore.ChangeTracking; using System.Windows.Data; using System.Windows.Media.Animation; using System.Windows.Input; using Microsoft.EntityFrameworkCore; using System.Windows.Media; using System.Text.Json;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.Web.WebView2.Core;
using DevExpress.Mvvm.CodeGenerators;
using System.Windows.Threading;
using System.Linq.Expressions;
using DevExpress.Mvvm.POCO;
using System.Windows;

using Galvalia.Model;


using Galvalia.Common;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;



namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for freglementwindow.xaml
    /// </summary>
    public partial class freglementwindow : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Takes all its input from the window's bound properties (Mytype0id, Mymode0id,
        /// Mymontant0, Mymontantrs0, SelectedItems, SelectedItemavs and others) and returns
        /// nothing. Success shows only through Myentity, Myrsentity, Mymultipleid, Myid and the
        /// Isadd/Isedit flags it sets. It may overwrite Mymontant0 and Mymontantrs0 before saving,
        /// through the offset clamp and the rebate move, so the window shows the adjusted values
        /// afterwards. Every early return happens before the database is touched.
        /// </summary>
        private void addrow0()
        {
            try
            {
                // fchequeid stays null unless a chequebook cheque is used, so the header's
                // fchequeid column is left empty for every other case.
                int? fchequeid = null;
                var numero = "";
                // The chequebook cheque is used only when all three conditions hold: chequebook
                // mode on, a cheque picked, and payment mode 2. With chequebook mode on and mode 2
                // but no cheque picked, the typed Mynumero0 is used instead.
                if (ISchequier && Selectedcheque != null && Mymode0id == 2)
                {
                    fchequeid = Selectedcheque.chequeid;
                    numero = Selectedcheque.numero;
                }
                else
                    numero = Mynumero0;

                // Modes 2 and 3 require a reference number, whichever source it came from. An
                // empty or null number stops here with an error box, before anything is written.
                if ((Mymode0id == 2 || Mymode0id == 3) && string.IsNullOrEmpty(numero))
                {
                    DXMessageBox.Show("Numero  obligatoire !", DXMessageBox.MessageBoxType.Error);

                    return;
                }
                // savedentity stays null unless the commit and the reload both succeed; it decides
                // whether the window is switched to edit mode after the using block.
                Model.freglement savedentity = null;


                // Selecting any credit document in SelectedItemavs makes this an offset. The
                // credits are then allocated against the selected target documents, which changes
                // the amount checks below and the allocation totals computed inside the
                // transaction.
                var isaffected = false;
                if (SelectedItemavs != null && SelectedItemavs.Count > 0)
                    isaffected = true;


                if (isaffected)
                {
                    // An offset needs targets to absorb the credits, so credits selected with no
                    // target document stop the method here.
                    if (SelectedItems == null || SelectedItems.Count == 0)
                    {
                        DXMessageBox.Show("Affectation non Valide");
                        return;
                    }
                    // When offsetting, cash may be zero: a negative amount is raised to 0 so the
                    // payment can consist of credits alone. Example: an amount of -10 with credits
                    // selected becomes 0 and the save goes on.
                    if (Mymontant0 < 0)
                        Mymontant0 = 0;
                }
                // Outside an offset the cash amount must be strictly positive; 0 or a negative
                // amount stops here.
                if (!isaffected && Mymontant0 <= 0)
                {
                    DXMessageBox.Show("Montant non Valide");
                    return;
                }


                // A positive Mymultipleid joins this payment to an existing group. A value of 0
                // means a new group, and once saved the header takes its own freglementid as its
                // group id.
                var multipleid = Mymultipleid > 0 ? Mymultipleid : 0;
                long idadd = 0;
                // The withholding rate falls back to the company default mydbinit.mysociete.tauxrs
                // when the window's rate is 0 or negative. This rate is written to the header, the
                // fretenue row and every detfretenue row.
                var tauxrs0 = Mytauxrs0 > 0 ? Mytauxrs0 : mydbinit.mysociete.tauxrs;
                decimal ristourne = 0;
                // Types 99 and 98 record a rebate. The typed amount moves into ristourne and the
                // window's cash and withholding amounts are set to 0. Example: type 99 with an
                // amount of 200 gives ristourne 200 and header montant, montantnet and montantrs
                // of 0.
                bool isristourne = Mytype0id == 99 || Mytype0id == 98;
                if (isristourne)
                {
                    ristourne = Mymontant0;
                    Mymontant0 = 0;
                    Mymontantrs0 = 0;

                }

                // One context serves the whole save. Every SaveChanges below runs inside the
                // transaction begun next, so nothing is committed until CommitTransaction near the
                // end.
                using (var _dbcontext = new Model.departmentContext())

                {
                    try
                    {
                        // The transaction is opened before the header insert, so the header,
                        // withholding and detail rows are committed together or rolled back
                        // together.
                        _dbcontext.Database.BeginTransaction();
                        // montant is the gross amount, net plus withholding; montantnet is the
                        // cash paid and montantrs the withheld part. Example: net 985 with
                        // withholding 15 gives montant 1000.
                        var _entity = _dbcontext.freglements.Add(new Model.freglement
                        {
                            typeid = Mytype0id,
                            modereglementid = Mymode0id,
                            statusreglementid = Mystatus0id,
                            agencebid = Mybanque0id,
                            date = Mydate,
                            echeance = Myecheance0,
                            montant = Mymontant0 + Mymontantrs0,
                            montantnet = Mymontant0,
                            montantrs = Mymontantrs0,
                            tauxrs = tauxrs0,
                            ristourne = ristourne,
                            multipleid = multipleid,
                            numero = numero,
                            fchequeid = fchequeid,
                            raisonreglement = Myraison0,
                            agencereglement = Mybanque0,
                            description = Mydescription0,
                            fournisseurid = Myfournisseurid
                        });
                        // Saved at once so the generated freglementid is available to the
                        // fretenue, detfretenue and freglementdet rows that reference it.
                        _dbcontext.SaveChanges();
                        // Myentity is the tracked header instance. Later code reads its
                        // freglementid, date, montantnet and ristourne from it.
                        Myentity = _entity.Entity;

                        // mymontant is the scratch amount for the current row in every allocation
                        // loop below. Each loop sets it to the smaller of the document's open
                        // amount and what remains to spread.
                        decimal mymontant = 0;
                        // Totalaffectfact is the total of the selected target documents, and
                        // Totalaffectav is the total of the selected credit documents. montantres
                        // keeps the credit total, capped further down at the invoice total when
                        // offsetting, for the credit allocation rows.
                        decimal montantafectefact = Totalaffectfact;
                        decimal montantafectevrs = Totalaffectav;
                        decimal montantres = montantafectevrs;
                        // dist pairs an invoice id with the withholding assigned to that invoice
                        // in this save. It is filled only in the invoice part of the withholding
                        // block, so it stays empty for any type other than 0 and 4.
                        List<KeyValuePair<long, decimal>> dist = new();
                        // Withholding is recorded only for types 0 and 4, both of which settle
                        // ffactures rows, and only when the window holds a positive withholding
                        // amount.
                        if (Mytype0id == 0 || Mytype0id == 4)
                        {
                            if (Mymontantrs0 > 0)
                            {

                                // The gross base is back-computed from the withholding and the
                                // rate in percent. Example: 15 at rate 1.5 gives 15 / 0.015 =
                                // 1000. A rate of 0 gives a base of 0 instead of a division by
                                // zero.
                                decimal montantr = tauxrs0 > 0 ? Mymontantrs0 / (tauxrs0 / 100) : 0;
                                // One fretenue row carries this payment's total withholding and
                                // points back to the header by freglementid. The per-document
                                // shares follow as detfretenue rows.
                                var _mentity = _dbcontext.fretenues.Add(new fretenue
                                {
                                    fournisseurid = Myfournisseurid,
                                    agencebid = Mybanque0id,
                                    date = Myentity.date,
                                    montantbrut = montantr,
                                    tauxrs = tauxrs0,
                                    montant = Mymontantrs0,
                                    freglementid = _entity.Entity.freglementid,
                                    multipleid = multipleid
                                });

                                // Saved to get the fretenueid that every detfretenue row below
                                // references. Myrsentity also supplies their statusreglementid and
                                // freglementid.
                                _dbcontext.SaveChanges();
                                Myrsentity = _mentity.Entity;
                                // resrestrs is the withholding still to spread over invoices. Each
                                // allocated share is subtracted until 0.001 or less remains.
                                var resrestrs = Mymontantrs0;
                                // coher is the unpaid withholding carried by the selected credit
                                // documents (rs above 0, rspaye 0). It is summed only when
                                // offsetting with a positive credit total. It is added to what the
                                // invoices must absorb, then spread separately over credit
                                // documents. Example: payment withholding 20 and selected credits
                                // with unpaid rs 5: invoices absorb up to 25 and credits 5.
                                decimal coher = 0;
                                if (isaffected)
                                {
                                    if (montantres > 0)
                                        coher = (from x in SelectedItemavs.ToList().Select(x => x as Detailreglements) where x.rs > 0 && x.rspaye == 0 select x.rs).Sum();

                                    resrestrs += coher;
                                }
                                // Comparing against 0.001 instead of 0 treats a leftover fraction
                                // below that as fully spread; the same tolerance recurs in most
                                // loops below.
                                if (resrestrs > (decimal)0.001)
                                {
                                    if (SelectedItems != null && SelectedItems.Any())
                                    {

                                        // Only selected documents whose withholding is still
                                        // unpaid (rspaye 0) are candidates, and their
                                        // Detailreglements id is matched against ffactureid.
                                        var selecteditem = SelectedItems.ToList().Select(x => x as Detailreglements).ToList();
                                        List<long> distfactt = (from x in selecteditem where x.rspaye == 0 select x.id).ToList();
                                        // The candidates are re-read from the database and
                                        // narrowed to the supplier's open invoices that carry
                                        // withholding with none paid yet. They are sorted by date,
                                        // then by number, so earlier invoices are served first.
                                        var collcom = _dbcontext.ffactures.Where(x => x.fournisseurid == Myfournisseurid && x.totalrs > 0 && x.netapayer > (decimal)0.001 && x.rspaye == 0 && distfactt.Contains(x.ffactureid)).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero);

                                        foreach (var item in collcom.ToList())
                                        {
                                            // Each invoice gets the smaller of its totalrs and
                                            // what is left. Example: 25 to spread over invoices
                                            // with totalrs 15 and 20 gives 15, then 10, after
                                            // which the loop stops.
                                            if (item.totalrs <= resrestrs)
                                                mymontant = item.totalrs;

                                            else mymontant = resrestrs;

                                            // montantbrut records the invoice's totalttc, while
                                            // montant holds the withheld share just computed.
                                            var dfetcom = _dbcontext.detfretenues.Add(new detfretenue
                                            {
                                                fretenueid = Myrsentity.fretenueid,
                                                fournisseurid = Myfournisseurid,
                                                montantbrut = item.totalttc,
                                                tauxrs = tauxrs0,
                                                montant = mymontant,
                                                ffactureid = item.ffactureid,
                                                statusreglementid = Myrsentity.statusreglementid,
                                                freglementid = Myrsentity.freglementid,
                                            });
                                            _dbcontext.SaveChanges();

                                            // This share is remembered so the cash allocation for
                                            // the same invoice in case 0 or 4 subtracts it.
                                            dist.Add(new KeyValuePair<long, decimal>(item.ffactureid, mymontant));
                                            resrestrs = resrestrs - mymontant;
                                            if (resrestrs <= (decimal)0.001)
                                                break;

                                        }
                                    }

                                    // Withholding left over after the selected invoices spills
                                    // onto any other open invoice of the supplier with unpaid
                                    // withholding. Invoices that already took a share are
                                    // excluded: the detfretenues trigger has set their rspaye.
                                    if (resrestrs > (decimal)0.001)
                                    {
                                        // Same filters and order as above, without the restriction
                                        // to the selection.
                                        var collcel = _dbcontext.ffactures.Where(x => x.fournisseurid == Myfournisseurid && x.totalrs > 0 && x.netapayer > (decimal)0.001 && x.rspaye == 0).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero);
                                        foreach (var item in collcel.ToList())
                                        {
                                            // Same rule as in the selected loop: the smaller of
                                            // the invoice's totalrs and the remaining withholding.
                                            if (item.totalrs <= resrestrs)
                                                mymontant = item.totalrs;

                                            else mymontant = resrestrs;

                                            var dfetcom = _dbcontext.detfretenues.Add(new detfretenue
                                            {
                                                fretenueid = Myrsentity.fretenueid,
                                                fournisseurid = Myfournisseurid,
                                                montantbrut = item.totalttc,
                                                tauxrs = tauxrs0,
                                                montant = mymontant,
                                                ffactureid = item.ffactureid,
                                                statusreglementid = Myrsentity.statusreglementid,
                                                freglementid = Myrsentity.freglementid,
                                            });
                                            _dbcontext.SaveChanges();
                                            // Shares placed here also enter dist, so a case 0 or 4
                                            // fallback that reaches these invoices subtracts them
                                            // too.
                                            dist.Add(new KeyValuePair<long, decimal>(item.ffactureid, mymontant));
                                            resrestrs = resrestrs - mymontant;
                                            if (resrestrs <= (decimal)0.001)
                                                break;

                                        }
                                    }


                                }


                                // Next the credits' own unpaid withholding is spread, over
                                // selected credit documents first, then over any other open ones.
                                // These rows are keyed by favoirid instead of ffactureid.
                                if (coher > (decimal)0.001)
                                {

                                    if (SelectedItemavs != null && SelectedItemavs.Any())
                                    {

                                        var selecteditem = SelectedItemavs.ToList().Select(x => x as Detailreglements).ToList();
                                        // Selected credit documents with unpaid withholding are
                                        // matched on favoirid.
                                        List<long> distfactt = (from x in selecteditem where x.rspaye == 0 select x.id).ToList();
                                        // Same filters as for invoices, applied to favoirs, sorted
                                        // by favoirdate, then favoirnumero.
                                        var collcom = _dbcontext.favoirs.Where(x => x.fournisseurid == Myfournisseurid && x.totalrs > 0 && x.netapayer > (decimal)0.001 && x.rspaye == 0 && distfactt.Contains(x.favoirid)).OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero);

                                        foreach (var item in collcom.ToList())
                                        {
                                            // Each credit document takes the smaller of its
                                            // totalrs and the remaining coher.
                                            if (item.totalrs <= coher)
                                                mymontant = item.totalrs;

                                            else mymontant = coher;

                                            var dfetcom = _dbcontext.detfretenues.Add(new detfretenue
                                            {
                                                fretenueid = Myrsentity.fretenueid,
                                                fournisseurid = Myfournisseurid,
                                                montantbrut = item.totalttc,
                                                tauxrs = tauxrs0,
                                                montant = mymontant,
                                                favoirid = item.favoirid,
                                                statusreglementid = Myrsentity.statusreglementid,
                                                freglementid = Myrsentity.freglementid,
                                            });
                                            _dbcontext.SaveChanges();

                                            // Credit documents are not added to dist, so the
                                            // invoice lookups in dist below never pick up a
                                            // credit entry.
                                            coher = coher - mymontant;
                                            if (coher <= (decimal)0.001)
                                                break;

                                        }
                                    }

                                    if (coher > (decimal)0.001)
                                    {
                                        // Whatever coher remains goes to the supplier's other open
                                        // credit documents with unpaid withholding, in date and
                                        // number order.
                                        var collcel = _dbcontext.favoirs.Where(x => x.fournisseurid == Myfournisseurid && x.totalrs > 0 && x.netapayer > (decimal)0.001 && x.rspaye == 0).OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero);
                                        foreach (var item in collcel.ToList())
                                        {
                                            if (item.totalrs <= coher)
                                                mymontant = item.totalrs;

                                            else mymontant = coher;

                                            var dfetcom = _dbcontext.detfretenues.Add(new detfretenue
                                            {
                                                fretenueid = Myrsentity.fretenueid,
                                                fournisseurid = Myfournisseurid,
                                                montantbrut = item.totalttc,
                                                tauxrs = tauxrs0,
                                                montant = mymontant,
                                                favoirid = item.favoirid,
                                                statusreglementid = Myrsentity.statusreglementid,
                                                freglementid = Myrsentity.freglementid,
                                            });
                                            _dbcontext.SaveChanges();
                                            coher = coher - mymontant;
                                            if (coher <= (decimal)0.001)
                                                break;

                                        }
                                    }


                                }
                            }
                        }
                        // Balances the selected invoice total (montantafectefact) against the
                        // selected credit total (montantafectevrs), taking the cash amount into
                        // account. Afterwards montantafectefact is the total to spread over target
                        // documents and montantafectevrs the credit total to consume.
                        if (isaffected)
                        {

                            // A positive difmontant means the invoices exceed the credits; a
                            // negative one means the credits exceed the invoices.
                            decimal difmontant = montantafectefact - montantafectevrs;
                            // Credits above the invoice total are cut down to it. Example:
                            // invoices 300 and credits 500 give a difference of -200, so credits
                            // become 300 and the invoice total stays 300.
                            if (difmontant < 0)
                                montantafectevrs = montantafectevrs + difmontant;
                            else
                            {


                                // When cash is smaller than the gap, the invoices receive only
                                // credits plus cash. Example: invoices 1000, credits 300, cash
                                // 500: the gap of 700 exceeds 500, so montantafectefact = 800.
                                if (difmontant > Mymontant0)
                                {
                                    montantafectefact = Mymontant0 + montantafectevrs;
                                }

                                else if (Mymontant0 > difmontant)
                                {
                                    // When cash exceeds the gap, the surplus is added on top of
                                    // the invoice total so it can flow past the selected invoices.
                                    // Example: invoices 1000, credits 300, cash 900: gap 700,
                                    // surplus 200, montantafectefact = 1200. If cash equals the
                                    // gap, both totals stay as they are.
                                    difmontant = Mymontant0 - difmontant;
                                    montantafectefact = montantafectefact + difmontant;

                                }
                            }
                            // Negative totals are floored at 0 before being used as amounts to
                            // spread.
                            if (montantafectevrs < 0)
                                montantafectevrs = 0;
                            // montantres now holds the capped credit total that the credit rows in
                            // cases 0 and 2 consume.
                            montantres = montantafectevrs;

                            if (montantafectefact < 0)
                                montantafectefact = 0;
                        }
                        // montant0 is what the switch spreads over target documents. It is the
                        // cash amount by default, the balanced invoice total when offsetting, and
                        // the rebate amount for types 99 and 98, which takes precedence. Credit
                        // rows are written only in cases 0 and 2.
                        var montant0 = Mymontant0;
                        if (isaffected) montant0 = montantafectefact;
                        if (isristourne) montant0 = ristourne;

                            // Each type targets its own documents with freglementdet rows:
                            // selected documents first, then the supplier's other open documents
                            // ordered by date and number. A type not listed writes no detail rows,
                            // which leaves the whole net amount as nonaffecte below.
                            switch (Mytype0id)
                            {

                                // Type 0 settles invoices. Selected ones come first, then credit
                                // rows when offsetting, then any remaining amount goes over the
                                // supplier's open ffactures.
                                case 0:
                                    if (SelectedItems != null && SelectedItems.Any())
                                    {

                                        foreach (Detailreglements item in SelectedItems.ToList().Select(x => x as Detailreglements).ToList())
                                        {
                                            try
                                            {
                                                // dist is keyed by invoice id. FirstOrDefault on a
                                                // list of KeyValuePair returns a pair with key 0 and
                                                // value 0 when nothing matches, and the Key > 0 test
                                                // filters that out.
                                                var m = dist.FirstOrDefault(x => x.Key == item.id);
                                                if (m.Key > 0 && m.Value > 0)
                                                {
                                                    // Takes the withholding share off the selected
                                                    // document's remaining balance, which changes the
                                                    // Detailreglements object itself. If the share
                                                    // covers the balance, the document gets no cash row.
                                                    // Example: resteapaye 100 with 15 withheld caps the
                                                    // cash row at 85.
                                                    item.resteapaye = item.resteapaye - m.Value;
                                                    if (Math.Round(item.resteapaye, 3) <= (decimal)0.001)
                                                        continue;
                                                }
                                            }
                                            catch (Exception ex) { }


                                            // Each document gets the smaller of its open balance
                                            // and what remains of montant0.
                                            if (item.resteapaye <= montant0)
                                                mymontant = item.resteapaye;
                                            else mymontant = montant0;
                                            // The detail row links this payment to the document by
                                            // documentid, here an invoice id, with typeid taken
                                            // from Mytype0id.
                                            var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = item.id,
                                                montant = mymontant,
                                                typeid = Mytype0id,
                                                statusreglementid = Mystatus0id
                                            });
                                            _dbcontext.SaveChanges();
                                            // The remaining amount shrinks with each row; once
                                            // 0.001 or less remains the loop stops, so documents
                                            // later in the selection may get no row.
                                            montant0 -= mymontant;
                                            if (montant0 <= (decimal)0.001)
                                                break;

                                        }

                                    }

                                    if (isaffected)
                                    {
                                        // Each credit document consumes part of montantres, the
                                        // selected credit total capped at the invoice total, and is
                                        // recorded as a type 5 detail row.
                                        if (montantres > 0)
                                        {

                                            // Credit documents are consumed in selection order
                                            // without re-sorting, each for the smaller of its open
                                            // balance and montantres.
                                            foreach (Detailreglements item in SelectedItemavs.ToList().Select(x => x as Detailreglements).ToList())
                                            {

                                                if (item.resteapaye <= montantres)
                                                    mymontant = item.resteapaye;
                                                else mymontant = montantres;
                                                // Rows consuming a credit document here get typeid 5
                                                // instead of Mytype0id.
                                                var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                                {
                                                    fournisseurid = Myfournisseurid,
                                                    freglementid = Myentity.freglementid,
                                                    documentid = item.id,
                                                    montant = mymontant,
                                                    typeid = 5,
                                                    statusreglementid = Mystatus0id
                                                });
                                                _dbcontext.SaveChanges();
                                                montantres -= mymontant;
                                                if (montantres <= (decimal)0.001)
                                                    break;
                                            }

                                        }

                                    }

                                    // Any amount still left after the selected invoices goes to
                                    // the supplier's open invoices by date and number. With
                                    // nothing selected, all of montant0 is spread here.
                                    if (montant0 > 0)
                                    {
                                        // The fallback list holds the supplier's invoices still
                                        // open in the database; the freglementdets trigger has
                                        // already counted the rows written above.
                                        var collcel = _dbcontext.ffactures.Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > (decimal)0.001).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero);
                                        // Invoices are visited in date order; each first has its
                                        // dist share taken off, then takes cash.
                                        foreach (var item in collcel.ToList())
                                        {
                                            try
                                            {
                                                var m = dist.FirstOrDefault(x => x.Key == item.ffactureid);
                                                if (m.Key > 0 && m.Value > 0)
                                                {
                                                    // The tracked invoice was loaded before its
                                                    // withholding row, so this gives the stored value
                                                    // and saving it changes nothing.
                                                    item.netapayer = item.netapayer - m.Value;
                                                    // If withholding alone settles the invoice, no cash
                                                    // row is written for it.
                                                    if (Math.Round(item.netapayer, 3) <= (decimal)0.001)
                                                        continue;
                                                }
                                            }
                                            catch (Exception ex) { }


                                            // Same rule: the smaller of the invoice's open
                                            // netapayer and the remaining montant0.
                                            if (item.netapayer <= montant0)
                                                mymontant = item.netapayer;
                                            else mymontant = montant0;
                                            // documentid holds ffactureid, and typeid is
                                            // Mytype0id.
                                            var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = item.ffactureid,
                                                montant = mymontant,
                                                typeid = Mytype0id,
                                                statusreglementid = Mystatus0id
                                            });
                                            _dbcontext.SaveChanges();
                                            montant0 -= mymontant;
                                            if (montant0 <= (decimal)0.001)
                                                break;

                                        }
                                    }
                                    break;
                                // Type 4 ignores both the selection and the credits. It spreads
                                // montant0 straight over all of the supplier's open invoices by
                                // date and number, after taking each invoice's withholding share
                                // off.
                                case 4:
                                    var collcomm = _dbcontext.ffactures.Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > (decimal)0.001).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero);
                                    foreach (var item in collcomm.ToList())
                                    {
                                        try
                                        {
                                            // Same dist lookup as in type 0: a missing invoice
                                            // yields key 0 and is passed over.
                                            var m = dist.FirstOrDefault(x => x.Key == item.ffactureid);
                                            if (m.Key > 0 && m.Value > 0)
                                            {
                                                item.netapayer = item.netapayer - m.Value;
                                                if (Math.Round(item.netapayer, 3) <= (decimal)0.001)
                                                    continue;
                                            }
                                        }
                                        catch (Exception ex) { }

                                        // Each invoice takes the smaller of its remaining
                                        // netapayer and montant0.
                                        if (item.netapayer <= montant0)
                                            mymontant = item.netapayer;
                                        else mymontant = montant0;
                                        var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                        {
                                            fournisseurid = Myfournisseurid,
                                            freglementid = Myentity.freglementid,
                                            documentid = item.ffactureid,
                                            montant = mymontant,
                                            typeid = Mytype0id,
                                            statusreglementid = Mystatus0id
                                        });
                                        _dbcontext.SaveChanges();
                                        montant0 -= mymontant;
                                        if (montant0 <= (decimal)0.001)
                                            break;

                                    } 
                                   break;

                                // Type 2 covers selected documents, then credit rows of type 6
                                // when offsetting, then the supplier's open fbls rows that are not
                                // transfere.
                                case 2:
                                    if (SelectedItems != null && SelectedItems.Any())
                                    {

                                        foreach (Detailreglements item in SelectedItems.ToList().Select(x => x as Detailreglements).ToList())
                                        {
                                            // No withholding subtraction is needed here, since
                                            // dist stays empty for this type.
                                            if (item.resteapaye <= montant0)
                                                mymontant = item.resteapaye;
                                            else mymontant = montant0;
                                            var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = item.id,
                                                montant = mymontant,
                                                typeid = Mytype0id,
                                                statusreglementid = Mystatus0id
                                            });
                                            _dbcontext.SaveChanges();
                                            montant0 -= mymontant;
                                            if (montant0 <= 0)
                                                break;

                                        }

                                    }

                                    if (isaffected)
                                    {
                                        // Credit rows are written only when the balanced credit
                                        // total is positive.
                                        if (montantres > 0)
                                        {

                                            foreach (Detailreglements item in SelectedItemavs.ToList().Select(x => x as Detailreglements).ToList())
                                            {

                                                if (item.resteapaye <= montantres)
                                                    mymontant = item.resteapaye;
                                                else mymontant = montantres;
                                                // Rows consuming a credit document get typeid 6 in
                                                // this case.
                                                var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                                {
                                                    fournisseurid = Myfournisseurid,
                                                    freglementid = Myentity.freglementid,
                                                    documentid = item.id,
                                                    montant = mymontant,
                                                    typeid = 6,
                                                    statusreglementid = Mystatus0id
                                                });
                                                _dbcontext.SaveChanges();
                                                montantres -= mymontant;
                                                if (montantres <= (decimal)0.001)
                                                    break;

                                            }

                                        }

                                    }

                                    if (montant0 > 0)
                                    {
                                        // The fallback candidates are the supplier's fbls rows not
                                        // transfere and still open, sorted by fbldate, then
                                        // fblnumero.
                                        var collcel = _dbcontext.fbls.Where(x => x.fournisseurid == Myfournisseurid && x.transfere == false && Math.Round(x.netapayer, 3) > (decimal)0.001).OrderBy(x => x.fbldate).ThenBy(x => x.fblnumero);
                                        foreach (var item in collcel.ToList())
                                        {
                                            // Each row takes the smaller of the document's
                                            // netapayer and the remaining montant0.
                                            if (item.netapayer <= montant0)
                                                mymontant = item.netapayer;
                                            else mymontant = montant0;
                                            var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = item.fblid,
                                                montant = mymontant,
                                                typeid = Mytype0id,
                                                statusreglementid = Mystatus0id
                                            });
                                            _dbcontext.SaveChanges();
                                            montant0 -= mymontant;
                                            if (montant0 <= (decimal)0.001)
                                                break;

                                        }
                                    }
                                    break;

                                // Type 3 covers selected documents, then the supplier's open
                                // fcommandes rows not transfere. No credit rows are written here,
                                // even when offsetting.
                                case 3:
                                    if (SelectedItems != null && SelectedItems.Any())
                                    {

                                        foreach (Detailreglements item in SelectedItems.ToList().Select(x => x as Detailreglements).ToList())
                                        {
                                            if (item.resteapaye <= montant0)
                                                mymontant = item.resteapaye;
                                            else mymontant = montant0;
                                            var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = item.id,
                                                montant = mymontant,
                                                typeid = Mytype0id,
                                                statusreglementid = Mystatus0id
                                            });
                                            _dbcontext.SaveChanges();
                                            montant0 -= mymontant;
                                            if (montant0 <= (decimal)0.001)
                                                break;

                                        }

                                    }

                                    if (montant0 > 0)
                                    {
                                        // Open fcommandes of the supplier not yet transfere,
                                        // sorted by fcommandedate, then fcommandenumero.
                                        var collcel = _dbcontext.fcommandes.Where(x => x.fournisseurid == Myfournisseurid && x.transfere == false && Math.Round(x.netapayer, 3) > (decimal)0.001).OrderBy(x => x.fcommandedate).ThenBy(x => x.fcommandenumero);
                                        foreach (var item in collcel.ToList())
                                        {
                                            // Each order takes the smaller of its netapayer and
                                            // the remaining montant0.
                                            if (item.netapayer <= montant0)
                                                mymontant = item.netapayer;
                                            else mymontant = montant0;
                                            var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = item.fcommandeid,
                                                montant = mymontant,
                                                typeid = Mytype0id,
                                                statusreglementid = Mystatus0id
                                            });
                                            _dbcontext.SaveChanges();
                                            montant0 -= mymontant;
                                            if (montant0 <= (decimal)0.001)
                                                break;

                                        }
                                    }
                                    break;

                                // Type 99 is a rebate: montant0 is the rebate amount, and every
                                // row written here, for selected documents and then for the
                                // supplier's open favoirs, gets typeid 5.
                                case 99:
                                    if (SelectedItems != null && SelectedItems.Any())
                                    {

                                        foreach (Detailreglements item in SelectedItems.ToList().Select(x => x as Detailreglements).ToList())
                                        {

                                            if (item.resteapaye <= montant0)
                                                mymontant = item.resteapaye;
                                            else mymontant = montant0;
                                            // typeid is fixed at 5 rather than Mytype0id.
                                            var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = item.id,
                                                montant = mymontant,
                                                typeid = 5,
                                                statusreglementid = Mystatus0id
                                            });
                                            _dbcontext.SaveChanges();
                                            montant0 -= mymontant;
                                            if (montant0 <= (decimal)0.001)
                                                break;


                                        }

                                    }

                                    if (montant0 > 0)
                                    {

                                        // Open favoirs of the supplier, with no transfere filter,
                                        // sorted by date, then number.
                                        var collcel = _dbcontext.favoirs.Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > (decimal)0.001).OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero);
                                        foreach (var item in collcel.ToList())
                                        {
                                            if (item.netapayer <= montant0)
                                                mymontant = item.netapayer;
                                            else mymontant = montant0;
                                            var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = item.favoirid,
                                                montant = mymontant,
                                                typeid = 5,
                                                statusreglementid = Mystatus0id
                                            });
                                            _dbcontext.SaveChanges();
                                            montant0 -= mymontant;
                                            if (montant0 <= (decimal)0.001)
                                                break;

                                        }
                                    }
                                    break;


                                // Type 98 is a rebate: selected documents first, then the
                                // supplier's open fbrs rows not transfere, each written with
                                // typeid 6.
                                case 98:
                                    if (SelectedItems != null && SelectedItems.Any())
                                    {

                                        foreach (Detailreglements item in SelectedItems.ToList().Select(x => x as Detailreglements).ToList())
                                        {

                                            if (item.resteapaye <= montant0)
                                                mymontant = item.resteapaye;
                                            else mymontant = montant0;
                                            var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = item.id,
                                                montant = mymontant,
                                                typeid = 6,
                                                statusreglementid = Mystatus0id
                                            });
                                            _dbcontext.SaveChanges();
                                            montant0 -= mymontant;
                                            if (montant0 <= 0)
                                                break;


                                        }

                                    }

                                    if (montant0 > 0)
                                    {
                                        // Open fbrs of the supplier not yet transfere, sorted by
                                        // fbrdate, then fbrnumero.
                                        var collcel = _dbcontext.fbrs.Where(x => x.fournisseurid == Myfournisseurid && x.transfere == false && Math.Round(x.netapayer, 3) > (decimal)0.001).OrderBy(x => x.fbrdate).ThenBy(x => x.fbrnumero);
                                        foreach (var item in collcel.ToList())
                                        {
                                            if (item.netapayer <= montant0)
                                                mymontant = item.netapayer;
                                            else mymontant = montant0;
                                            // typeid is fixed at 6 for these rebate rows as well.
                                            var _entitym = _dbcontext.freglementdets.Add(new freglementdet
                                            {
                                                fournisseurid = Myfournisseurid,
                                                freglementid = Myentity.freglementid,
                                                documentid = item.fbrid,
                                                montant = mymontant,
                                                typeid = 6,
                                                statusreglementid = Mystatus0id
                                            });
                                            _dbcontext.SaveChanges();
                                            montant0 -= mymontant;
                                            if (montant0 <= 0)
                                                break;

                                        }
                                    }
                                    break;

                            }

                        // Closing step: compares what was allocated with the header amount and
                        // rewrites the header totals.
                        if (_entity != null)
                        {

                            // captot is read back from the database and sums every detail row of
                            // this payment, credit rows of type 5 or 6 included.
                            var captot = _dbcontext.freglementdets.Where(x => x.freglementid == Myentity.freglementid).Sum(x => x.montant);

                            // nonaffecte is the part of the net amount placed on no document,
                            // floored at 0. Details above the net, or a remainder under 0.001,
                            // give 0. Example: net 1000 with 700 in details leaves 300.
                            var rest = Myentity.montantnet - captot;
                            if (rest < (decimal)0.001)
                                rest = 0;

                            // The header is re-read by id and supplier; in this tracking context
                            // that query resolves to the instance already held in Myentity.
                            var rv = _dbcontext.freglements.Where(x => x.freglementid == Myentity.freglementid && x.fournisseurid == Myfournisseurid).FirstOrDefault();
                            if (rv != null)
                            {
                                // For rebates, nonaffecte is measured against the rebate rather
                                // than the net, and all cash fields are kept at 0.
                                if (isristourne)
                                {
                                    rest = Myentity.ristourne - captot;
                                    if (rest < (decimal)0.001)
                                        rest = 0;
                                    rv.nonaffecte = rest;
                                    rv.montantrs = 0;
                                    rv.montantnet = 0;
                                    rv.montant = 0;
                                    rv.ristourne = ristourne;
                                    // The first payment of a group becomes its own group head.
                                    // Mymultipleid is updated too, so the next payment added from
                                    // this window joins the group through the multipleid check at
                                    // the start.
                                    if (rv.multipleid == 0)
                                    {
                                        rv.multipleid = rv.freglementid;
                                        Mymultipleid = rv.freglementid;
                                    }
                                }
                                else
                                {

                                    rv.nonaffecte = rest;
                                    // Non-rebate header amounts are rewritten from the window
                                    // fields, using Mymontant0 as it stands after any offset
                                    // clamp.
                                    rv.montantrs = Mymontantrs0;
                                    rv.montantnet = Mymontant0;
                                    rv.montant = Mymontant0 + Mymontantrs0;
                                    if (rv.multipleid == 0)
                                    {
                                        rv.multipleid = rv.freglementid;
                                        Mymultipleid = rv.freglementid;
                                    }

                                }



                                // Marking the whole entity as modified makes SaveChanges write all
                                // of its columns, nonaffecte and multipleid included.
                                _dbcontext.freglements.Attach(rv);
                                _dbcontext.Entry(rv).State = EntityState.Modified;
                                _dbcontext.SaveChanges();
                            }
                        }

                        // The commit makes the header, withholding and detail rows visible
                        // together; a DbException before this point goes to the rollback below.
                        _dbcontext.Database.CommitTransaction();
                        // idadd stays 0 without a saved header, which leaves savedentity null and
                        // the window in add mode.
                        if (Myentity != null)
                            idadd = Myentity.freglementid;



                        // The committed header is re-read so its ids can be handed to the window.
                        if (idadd > 0)
                            savedentity = _dbcontext.freglements.Where(x => x.freglementid == idadd && x.fournisseurid == Myfournisseurid).FirstOrDefault();


                    }
                    catch (DevExpress.Mvvm.DataModel.DbException)
                    {
                        // Undoes every write since BeginTransaction; savedentity stays null, so
                        // the window keeps its add state.
                        _dbcontext.Database.RollbackTransaction();
                    }
                }
                // After success the window moves from add to edit mode on the stored payment and
                // keeps its group id and id for later calls, then initrow0 runs.
                if (savedentity != null)
                {
                    Isadd = false;
                    Isedit = true;
                    Mymultipleid = savedentity.multipleid;
                    Myid = savedentity.freglementid;
                    initrow0();
                }

                // Runs after a successful save and after a rolled-back DbException alike, but not
                // after the early validation returns.
                remplirgriddet();
            }
            catch (Exception ex)
            {

            }

        }
    }
}
