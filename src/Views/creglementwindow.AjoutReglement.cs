/*
 * Saves one new client receipt from the window's bound fields and spreads its amount over
 * documents, all inside a single database transaction. addrow0 validates the inputs by mode and
 * type, inserts the creglement row and saves at once to get its id. For types 0 and 4 it then
 * books a cretenue withholding row and splits it over the client's invoices, noting each invoice's
 * share in a list. Next it picks the amount to spread: the cash, the cash share when advances are
 * selected, or the rebate. By type, it writes creglementdet rows first over the selected grid
 * lines, then over selected advances, then over the client's oldest open documents of one table.
 * Finally it stores the unallocated remainder and the totals, commits, reloads the receipt and
 * switches the window to editing it, sharing state through window properties such as Mymontant0,
 * Myentity, Mymultipleid, Myid, Isadd and Isedit.
 */
using DevExpress.Mvvm.DataModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;

namespace Galvalia.Views
{
    public partial class creglementwindow : Window, INotifyPropertyChanged
    {
      


        /// <summary>
        /// Takes no arguments and returns nothing. Every input comes from the window's properties
        /// and grid selections, and success shows only through Myentity, Myid, Isedit and the
        /// refreshed detail grid. Only the validation failures produce a message for the user.
        /// </summary>
        private void addrow0()
        {
            // Every exception not handled further in, including ones from the window refresh after
            // the save, ends in the empty catch at the bottom, so the method just stops without
            // any message.
            try
            {
                // idadd receives the receipt id only after the commit. While it stays 0 the reload
                // is skipped, entity stays null and the window is not switched to editing.
                long idadd = 0L;
                // Modes 2 and 3 require a number, a drawer name and a bank before anything is
                // written.
                if (Mymode0id >= 2 && Mymode0id <= 3 && (string.IsNullOrEmpty(Mynumero0) || string.IsNullOrEmpty(Mybanque0) || string.IsNullOrEmpty(Myraison0)))
                {
                    // This and the other validation returns happen before any database context is
                    // opened, so a rejected entry writes nothing at all.
                    DXMessageBox.Show("Les champs : Numero ,Raison et Banque Sont obligatoire !", DXMessageBox.MessageBoxType.Error);
                    return;
                }
                // entity is filled only by the reload after a successful commit, so it also serves
                // as the success marker for the window update at the end.
                Galvalia.Model.creglement entity = null;
                // flag stays true until the type 77 check below. The advance passes and the share
                // calculation both depend on it.
                bool flag = false;
                // flag means advances were selected to be used against the chosen documents.
                if (SelectedItemavs != null && SelectedItemavs.Count > 0)
                {
                    flag = true;
                }
                // The advance rules are checked before the type-specific handling, so they apply
                // to every type, including 77, which clears flag only afterwards.
                if (flag)
                {
                    // Advances can only be used when target documents are also selected.
                    if (SelectedItems == null || SelectedItems.Count == 0)
                    {
                        // Returning here leaves Mymontant0 untouched, because the raise to zero
                        // comes after this check.
                        DXMessageBox.Show("Affectation non Valide");
                        return;
                    }
                    // When advances are used, the cash amount may be zero, but a negative amount
                    // is raised to zero.
                    if (Mymontant0 < 0m)
                    {
                        // This writes back to the window property, so the receipt row, the amount
                        // spread and the final totals all use 0 instead of the negative value.
                        Mymontant0 = 0m;
                    }
                }
                // Without advances, the payment needs a strictly positive amount.
                if (!flag && Mymontant0 <= 0)
                {
                    // A zero amount is refused too. For types 98 and 99 this check applies to the
                    // entered rebate, because the amount is moved into ristourne only after it.
                    DXMessageBox.Show("Montant non Valide");
                    return;
                }
                // Zero means the receipt is not yet part of a group, and it is replaced with its
                // own id after saving.
                long idmultiple = ((Mymultipleid > 0) ? Mymultipleid : 0);
                idadd = 0L;
                // list pairs an invoice id with the withholding booked to it in this call. Only
                // the withholding passes fill it, and only the type 0 and 4 payment passes read
                // it. An invoice served by both withholding passes appears twice, and the lookups
                // below take only its first pair.
                List<KeyValuePair<long, decimal>> list = new List<KeyValuePair<long, decimal>>();
                // The entered withholding rate wins. Otherwise the company's default rate is used.
                decimal num = ((Mytauxrs0 > 0) ? Mytauxrs0 : mydbinit.mysociete.tauxrs);
                // For example, an entered rate of 0 makes num the company rate. That rate is
                // stored on the receipt and on any withholding rows even when no withholding
                // amount is entered.
                decimal ristourne = 0m;
                // Types 98 and 99 book the entered amount as a rebate. Cash and withholding are
                // zeroed so that only the rebate is spread.
                bool flag2 = Mytype0id == 99 || Mytype0id == 98;
                // flag2 also decides at the end whether the unallocated part is measured against
                // the rebate or against the net amount.
                if (flag2)
                {
                    // These assignments change the window's own fields, so after saving, the
                    // entered amount no longer shows as cash or withholding.
                    ristourne = Mymontant0;
                    Mymontant0 = 0m;
                    Mymontantrs0 = 0m;
                }
                // Type 77 needs its own selection and ignores advances, rebate and withholding.
                if (Mytype0id == 77)
                {
                    // Type 77 checks SelectedItemimps, a selection separate from SelectedItems,
                    // and only its lines receive this payment.
                    if (SelectedItemimps == null || SelectedItemimps.Count == 0)
                    {
                        DXMessageBox.Show("Affectation non Valide");
                        return;
                    }
                    // flag is cleared after the advance checks above have already passed. So no
                    // advances are consumed and no share adjustment is made for this type, even if
                    // advances were selected.
                    flag = false;
                    flag2 = false;
                    // With the withholding cleared, the receipt's montant equals its montantnet
                    // for type 77.
                    Mymontantrs0 = 0m;
                }
                // The context lives only for this call and tracks every entity it loads or adds
                // below.
                using (departmentContext dc = new departmentContext())
                {
                    // Only DbException is caught at this level. An exception of any other type
                    // thrown before the commit skips both the commit and the rollback and goes
                    // straight to the outer catch.
                    try
                    {
                        // All inserts below share this transaction, so a failure leaves no partial
                        // receipt.
                        dc.Database.BeginTransaction();
                        // montant is the gross amount, net plus withholding. For example, cash 985
                        // with 15 withheld stores montant 1000, montantnet 985 and montantrs 15.
                        // nonaffecte is filled in only at the end, after the spreading.
                        var entry = dc.creglements.Add(new Model.creglement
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
                            tauxrs = num,
                            ristourne = ristourne,
                            multipleid = idmultiple,
                            numero = Mynumero0,
                            raisonreglement = Myraison0,
                            agencereglement = Mybanque0,
                            description = Mydescription0,
                            clientid = Myclientid,
                            deviseid = Mydeviseid,
                        });
                        // Saving now obtains the generated receipt id that every detail and
                        // withholding row refers to.
                        dc.SaveChanges();
                        // Myentity is the window's reference to this tracked receipt. The detail
                        // rows and the final total all take creglementid from it.
                        Myentity = entry.Entity;
                        // restpaye is reused by every loop below as the part given to the current
                        // document.
                        decimal restpaye = 0m;
                        // Only types 0 and 4 book a cretenue row. For types 1, 2 and 3 the
                        // withholding amount is still stored on the receipt, but nothing spreads
                        // it over invoices.
                        if (Mytype0id == 0 || Mytype0id == 4)
                        {
                            // With no withholding entered, no cretenue row is written and list
                            // stays empty, so the payment passes deduct nothing.
                            if (Mymontantrs0 > 0)
                            {
                                // The gross base is recovered from the withholding and its
                                // percentage rate. For example, 15 withheld at 1.5 gives 15 /
                                // 0.015 = 1000. A zero rate leaves the base at 0 rather than
                                // dividing by zero.
                                decimal montantbrut = ((num > 0) ? (Mymontantrs0 / (num / 100)) : 0);
                                // The withholding row copies client, bank, date, status and group
                                // from the receipt and links back to it through creglementid.
                                var q = dc.cretenues.Add(new cretenue
                                {
                                    clientid = Myclientid,
                                    agencebid = Mybanque0id,
                                    date = Myentity.date,
                                    montantbrut = montantbrut,
                                    tauxrs = num,
                                    montant = Mymontantrs0,
                                    creglementid = entry.Entity.creglementid,
                                    multipleid = idmultiple,
                                    statusreglementid = entry.Entity.statusreglementid
                                });
                                // Saving here produces cretenueid, which each detcretenue row
                                // below points to.
                                dc.SaveChanges();
                                Myrsentity = q.Entity;
                                // rss is the withholding still to hand out, and it falls with each
                                // invoice served.
                                decimal rss = Mymontantrs0;
                                // Withholding is only spread for types 0 and 4, and only when the
                                // withheld amount is above 0.001.
                                decimal montantretenue = 0m;
                                // When the withholding is 0.001 or less, the cretenue row is still
                                // written, but no invoice receives a share of it.
                                if (rss > 0.001m)
                                {
                                    // Selected invoices whose withholding is still unpaid are
                                    // served first. The second loop then covers any remainder from
                                    // all eligible invoices, oldest first.
                                    if (SelectedItems != null && SelectedItems.Any())
                                    {
                                        // Each selected entry is cast with as, and the next query
                                        // reads rspaye and id from every result. The selection
                                        // must therefore hold only Detailreglements objects.
                                        List<Detailreglements> list2 = SelectedItems.Select((object x) => x as Detailreglements).ToList();
                                        // distfactt holds the ids of the selected lines whose
                                        // rspaye is 0. These ids are matched against cfactureid in
                                        // the query below.
                                        List<Int64> distfactt = (from x in list2
                                                                 where x.rspaye == 0
                                                                 select x.id).ToList();
                                        // The invoices are loaded in date and number order, not
                                        // selection order. ToList fetches them all before the loop
                                        // starts saving rows.
                                        foreach (cfacture result2 in (from x in dc.cfactures
                                                                      where x.clientid == Myclientid
                                                                      where x.totalrs > 0 && x.netapayer > 0.001m && x.rspaye == 0 && distfactt.Contains(x.cfactureid)
                                                                      orderby x.cfacturedate, x.cfacturenumero select x).ToList())
                                        {
                                            // An invoice never receives more withholding than its
                                            // own withholding total.
                                            if (result2.totalrs <= rss)
                                            {
                                                // For example, with 15 to hand out and invoice
                                                // totals of 10 and 8, the first invoice takes 10 and
                                                // the second takes the remaining 5.
                                                montantretenue = result2.totalrs;
                                            }
                                            else
                                            {
                                                montantretenue = rss;
                                            }
                                            dc.detcretenues.Add(new detcretenue
                                            {
                                                cretenueid = Myrsentity.cretenueid,
                                                clientid = Myclientid,
                                                montantbrut = result2.totalttc,
                                                tauxrs = num,
                                                montant = montantretenue,
                                                cfactureid = result2.cfactureid,
                                                statusreglementid = Myrsentity.statusreglementid,
                                                creglementid = Myrsentity.creglementid
                                            });
                                            // Each detail is saved on its own, but all of them
                                            // stay inside the open transaction.
                                            dc.SaveChanges();
                                            // The withholding given to each invoice is recorded
                                            // here so the payment loops can deduct it later.
                                            list.Add(new KeyValuePair<long, decimal>(result2.cfactureid, montantretenue));
                                            rss -= montantretenue;
                                            // Once less than 0.001 is left, the pass stops. A
                                            // leftover below that is not booked anywhere.
                                            if (rss <= 0.001m)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    // Anything left after the selected invoices goes to the rest
                                    // of the client's invoices that have unpaid withholding.
                                    if (rss > 0.001m)
                                    {
                                        // This query does not leave out invoices already served by
                                        // the selected pass. Such an invoice can receive a second
                                        // share here, limited again by its totalrs.
                                        foreach (cfacture result3 in (from x in dc.cfactures
                                                                      where x.clientid == Myclientid
                                                                      where x.totalrs > 0 && x.netapayer > 0.001m && x.rspaye == 0
                                                                      orderby x.cfacturedate, x.cfacturenumero select x).ToList())
                                        {
                                            if (result3.totalrs <= rss)
                                            {
                                                montantretenue = result3.totalrs;
                                            }
                                            else
                                            {
                                                montantretenue = rss;
                                            }
                                            dc.detcretenues.Add(new detcretenue
                                            {
                                                cretenueid = Myrsentity.cretenueid,
                                                clientid = Myclientid,
                                                montantbrut = result3.totalttc,
                                                tauxrs = num,
                                                montant = montantretenue,
                                                cfactureid = result3.cfactureid,
                                                statusreglementid = Myrsentity.statusreglementid,
                                                creglementid = Myrsentity.creglementid
                                            });
                                            dc.SaveChanges();
                                            // Entries added in this pass are read by the type 0
                                            // and 4 payment passes in the same way as those from
                                            // the selected pass.
                                            list.Add(new KeyValuePair<long, decimal>(result3.cfactureid, montantretenue));
                                            rss -= montantretenue;
                                            if (rss <= 0.001m)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // num2 starts as Totalaffectfact and num3 as Totalaffectav. Without
                        // advances neither changes what is written, because num6 stays the cash
                        // amount and the advance passes need flag.
                        decimal num2 = Totalaffectfact;
                        decimal num3 = Totalaffectav;
                        if (flag)
                        {
                            // num4 is the invoice total left after the selected advances are
                            // counted against it. It decides how the cash amount and the advances
                            // share the selected documents. num2 is the cash side and num3 is the
                            // advance side.
                            decimal num4 = Totalaffectfact - Totalaffectav;
                            // When num4 is zero or more and equals the cash amount exactly, no
                            // branch applies and the shares stay as the two totals. For example,
                            // invoices 500, advances 200 and cash 300 give num4 = 300, so num2 =
                            // 500 and num3 = 200.
                            if (num4 < 0m)
                            {
                                // The advances exceed the invoices, so only as much advance as the
                                // invoices absorb is used. For example, invoices 100 and advances
                                // 300 give num4 = -200, so num3 = 300 - 200 = 100.
                                num3 += num4;
                            }
                            else if (num4 > Mymontant0)
                            {
                                // The invoices need more than cash plus advances can cover, so the
                                // cash side is capped at the cash amount plus the advances. For
                                // example, invoices 500, advances 200 and cash 100 give num4 =
                                // 300, so num2 = 100 + 200 = 300.
                                num2 = Mymontant0 + Totalaffectav;
                            }
                            else if (Mymontant0 > num4)
                            {
                                // The cash exceeds what the invoices still need after the
                                // advances, so the surplus is added to the cash side and can spill
                                // over to older open documents. For example, invoices 500,
                                // advances 200 and cash 400 give num4 = 300, a surplus of 100, and
                                // num2 = 600.
                                decimal num5 = Mymontant0 - num4;
                                // num2 now covers the whole invoice total plus the surplus. The
                                // selected pass can use at most the lines' remainders, and the
                                // rest reaches the remainder pass of the chosen type.
                                num2 += num5;
                            }
                            // Neither share may go below zero, because each is later used as an
                            // amount to hand out.
                            if (num3 < 0m)
                            {
                                num3 = 0m;
                            }
                            if (num2 < 0m)
                            {
                                num2 = 0m;
                            }
                        }
                        // num6 is the amount to spread over documents. It is the plain cash amount
                        // by default, the cash share when advances are being used, and the rebate
                        // for types 98 and 99.
                        decimal num6 = Mymontant0;
                        if (flag)
                        {
                            num6 = num2;
                        }
                        // The rebate check comes last, so for types 98 and 99 the rebate replaces
                        // the advance-based share even when advances were selected.
                        if (flag2)
                        {
                            num6 = ristourne;
                        }
                        // num7 is the advance share still to hand out. Only types 0, 1 and 2 have
                        // an advance pass that uses it.
                        decimal num7 = num3;
                        // A type value without a case writes no detail rows. The final step then
                        // records the whole net amount as unallocated.
                        switch (Mytype0id)
                        {
                            case 77:
                                // The earlier type 77 check already returned when this selection
                                // was empty, so this test only guards the loop.
                                if (SelectedItemimps != null && SelectedItemimps.Any())
                                {
                                    // There is no remainder pass for type 77. Any amount larger
                                    // than the selected lines' remainders stays unallocated.
                                    foreach (Detailreglements item in SelectedItemimps.Select((object x) => x as Detailreglements).ToList())
                                    {
                                        // Type 77 spreads the amount only over its own selected
                                        // lines, in the order they were selected.
                                        if (item.resteapaye <= num6)
                                        {
                                            restpaye = item.resteapaye;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item.id,
                                            montant = restpaye,
                                            typeid = Mytype0id,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        // num6 falls by each line's part, so the next line gets at
                                        // most what remains.
                                        num6 -= restpaye;
                                        // This loop stops only at zero, not below 0.001 as most of
                                        // the others do.
                                        if (num6 <= 0m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;
                            case 0:
                                // Without a selection, the type 0 cash goes straight to the
                                // advance pass and the oldest-first pass.
                                if (SelectedItems != null && SelectedItems.Any())
                                {
                                    // Selected lines are paid in grid selection order, unlike the
                                    // date-ordered database passes.
                                    foreach (Detailreglements item2 in SelectedItems.Select((object x) => x as Detailreglements).ToList())
                                    {
                                        // Any exception in the lookup is ignored, and the line is
                                        // then paid on its unchanged remainder.
                                        try
                                        {
                                            // The list holds the withholding already booked per
                                            // invoice. That part is taken off the selected line's
                                            // remainder first, and a line fully covered by
                                            // withholding gets no payment detail.
                                            KeyValuePair<long, decimal> keyValuePair = list.Where((KeyValuePair<long, decimal> x) => x.Key == item2.id).FirstOrDefault();
                                            // A missing invoice yields the default pair with Key
                                            // 0, so a Key greater than 0 means a withholding share
                                            // was found. A share of 0 or less deducts nothing.
                                            if (keyValuePair.Key > 0 && !(keyValuePair.Value <= 0))
                                            {
                                                // This changes the remainder on the selected grid
                                                // object itself, not on a copy.
                                                item2.resteapaye -= keyValuePair.Value;
                                                // For example, a remainder of 100 with 10 withheld
                                                // leaves 90 to pay. A remainder of 10 with 10
                                                // withheld leaves 0, and the line is skipped.
                                                if (Math.Round(item2.resteapaye, 3) <= 0.001m)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        // Each document receives at most its remainder. The
                                        // remaining amount to spread shrinks by what was given.
                                        if (item2.resteapaye <= num6)
                                        {
                                            restpaye = item2.resteapaye;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        // documentid is the selected line's id. The detail carries
                                        // the receipt's own type and the status chosen in the
                                        // window.
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item2.id,
                                            montant = restpaye,
                                            typeid = Mytype0id,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        // Below 0.001 the leftover counts as nothing, so no detail
                                        // with a tiny fraction is written.
                                        if (num6 <= 0.001m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // Advances are only consumed when they were selected and a
                                // positive advance share is left. Their details carry type 5 here
                                // so they are kept apart from the payment's own type.
                                if (flag && num7 > 0m)
                                {
                                    // The advance pass runs after the selected pass and uses num7
                                    // only. It never reduces the cash left for the oldest-first
                                    // pass.
                                    foreach (Detailreglements item3 in SelectedItemavs.Select((object x) => x as Detailreglements).ToList())
                                    {
                                        // For example, advances of 150 and 100 with num7 = 200
                                        // give details of 150 and 50.
                                        if (item3.resteapaye <= num7)
                                        {
                                            restpaye = item3.resteapaye;
                                        }
                                        else
                                        {
                                            restpaye = num7;
                                        }
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item3.id,
                                            montant = restpaye,
                                            typeid = 5,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num7 -= restpaye;
                                        if (num7 <= 0.001m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // For example, invoices 500, advances 200 and cash 400 give num6 =
                                // 600. The selected lines take at most 500 of it, and the
                                // remaining 100 reaches this pass.
                                if (!(num6 <= 0m))
                                {
                                    // Any cash left after the selected documents goes to the
                                    // client's other open invoices, oldest date first and then by
                                    // number.
                                    foreach (dynamic item4 in (from x in dc.cfactures
                                                               where x.clientid == Myclientid
                                                               where Math.Round(x.netapayer, 3) > 0.001m
                                                               orderby x.cfacturedate, x.cfacturenumero select x).ToList())
                                    {
                                        // As in the selected pass, a failed lookup is ignored and
                                        // the invoice is paid on its full open amount.
                                        try
                                        {
                                            // The same withholding deduction is applied to
                                            // invoices reached by the oldest-first pass. This
                                            // keeps an invoice already settled by withholding from
                                            // being paid twice.
                                            KeyValuePair<long, decimal> keyValuePair2 = list.Where((KeyValuePair<long, decimal> x) => x.Key == item4.cfactureid).FirstOrDefault();
                                            // A deduction made on a selected grid line does not
                                            // carry over here, because that changed the grid
                                            // object. The list is matched again and the share is
                                            // subtracted from the loaded invoice's netapayer.
                                            if (keyValuePair2.Key > 0 && !(keyValuePair2.Value <= 0))
                                            {
                                                // item4 is an entity loaded by this context, so this
                                                // lowers its tracked open amount before the payment
                                                // part is measured against it.
                                                item4.netapayer -= keyValuePair2.Value;
                                                if (Math.Round(item4.netapayer, 3) <= 0.001m)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        // For example, an open amount of 300 with 120 left gives a
                                        // detail of 120. After that num6 is 0 and the loop ends.
                                        if (item4.netapayer <= num6)
                                        {
                                            restpaye = item4.netapayer;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        // Here documentid is the invoice's cfactureid rather than
                                        // a grid line id.
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item4.cfactureid,
                                            montant = restpaye,
                                            typeid = Mytype0id,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        if (num6 <= 0.001m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;
                            // Type 4 uses the selection only for the withholding pass above. The
                            // cash itself goes to the oldest open invoices.
                            case 4:
                                // Type 4 ignores the selection and pays open invoices strictly
                                // oldest first, after the withholding deduction.
                                foreach (dynamic item5 in (from x in dc.cfactures
                                                           where x.clientid == Myclientid
                                                           where Math.Round(x.netapayer, 3) > 0.001m
                                                           orderby x.cfacturedate, x.cfacturenumero select x).ToList())
                                {
                                    try
                                    {
                                        // The withholding list is consulted as in type 0, so an
                                        // invoice fully covered by withholding booked in this call
                                        // is skipped.
                                        KeyValuePair<long, decimal> keyValuePair3 = list.Where((KeyValuePair<long, decimal> x) => x.Key == item5.cfactureid).FirstOrDefault();
                                        if (keyValuePair3.Key > 0 && !(keyValuePair3.Value <= 0))
                                        {
                                            item5.netapayer -= keyValuePair3.Value;
                                            if (Math.Round(item5.netapayer, 3) <= 0.001m)
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    // Type 4 has no advance pass, so selected advances affect it
                                    // only through num6 taking the cash share.
                                    if (item5.netapayer <= num6)
                                    {
                                        restpaye = item5.netapayer;
                                    }
                                    else
                                    {
                                        restpaye = num6;
                                    }
                                    dc.creglementdets.Add(new Model.creglementdet
                                    {
                                        clientid = Myclientid,
                                        creglementid = Myentity.creglementid,
                                        documentid = item5.cfactureid,
                                        montant = restpaye,
                                        typeid = Mytype0id,
                                        statusreglementid = Mystatus0id
                                    });
                                    dc.SaveChanges();
                                    num6 -= restpaye;
                                    if (num6 <= 0.001m)
                                    {
                                        break;
                                    }
                                }
                                break;
                            // Type 1 takes no withholding deduction. The selected lines are paid
                            // on their remainders as shown in the grid.
                            case 1:
                                if (SelectedItems != null && SelectedItems.Any())
                                {
                                    foreach (Detailreglements item6 in SelectedItems.Select((object x) => x as Detailreglements).ToList())
                                    {
                                        if (item6.resteapaye <= num6)
                                        {
                                            restpaye = item6.resteapaye;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item6.id,
                                            montant = restpaye,
                                            typeid = Mytype0id,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        // Like type 77, this selected pass stops only at zero.
                                        if (num6 <= 0m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // Advances used against type 1 documents are recorded with type 6.
                                if (flag && num7 > 0m)
                                {
                                    // Advance details for this type are written with type 6 rather
                                    // than 5.
                                    foreach (Detailreglements item7 in SelectedItemavs.Select((object x) => x as Detailreglements).ToList())
                                    {
                                        if (item7.resteapaye <= num7)
                                        {
                                            restpaye = item7.resteapaye;
                                        }
                                        else
                                        {
                                            restpaye = num7;
                                        }
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item7.id,
                                            montant = restpaye,
                                            typeid = 6,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num7 -= restpaye;
                                        if (num7 <= 0.001m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // The remainder pass for type 1 reads ctickets, limited to the
                                // client's rows with transfere false and an open amount above
                                // 0.001.
                                if (!(num6 <= 0m))
                                {
                                    // Only documents not yet transferred are eligible. The cash
                                    // journal id is copied into the detail so the payment stays
                                    // tied to that journal.
                                    foreach (dynamic item8 in (from x in dc.ctickets
                                                               where x.clientid == Myclientid && x.transfere == false
                                                               where Math.Round(x.netapayer, 3) > 0.001m
                                                               orderby x.cticketdate, x.cticketnumero select x).ToList())
                                    {
                                        if (item8.netapayer <= num6)
                                        {
                                            restpaye = item8.netapayer;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        // Only details written in this pass carry journalcaisseid.
                                        // Those from the selected pass leave it unset.
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item8.cticketid,
                                            montant = restpaye,
                                            typeid = Mytype0id,
                                            statusreglementid = Mystatus0id,
                                            journalcaisseid = item8.journalcaisseid
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        if (num6 <= 0.001m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;
                            // Type 2 follows the type 1 pattern, including type 6 advance details,
                            // but its remainder pass reads cbls.
                            case 2:
                                if (SelectedItems != null && SelectedItems.Any())
                                {
                                    foreach (Detailreglements item9 in SelectedItems.Select((object x) => x as Detailreglements).ToList())
                                    {
                                        if (item9.resteapaye <= num6)
                                        {
                                            restpaye = item9.resteapaye;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item9.id,
                                            montant = restpaye,
                                            typeid = Mytype0id,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        if (num6 <= 0m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (flag && num7 > 0m)
                                {
                                    foreach (Detailreglements item10 in SelectedItemavs.Select((object x) => x as Detailreglements).ToList())
                                    {
                                        if (item10.resteapaye <= num7)
                                        {
                                            restpaye = item10.resteapaye;
                                        }
                                        else
                                        {
                                            restpaye = num7;
                                        }
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item10.id,
                                            montant = restpaye,
                                            typeid = 6,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num7 -= restpaye;
                                        if (num7 <= 0.001m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (!(num6 <= 0m))
                                {
                                    // Delivery notes that are not yet transferred take any
                                    // remaining amount, oldest first.
                                    foreach (dynamic item11 in (from x in dc.cbls
                                                                where x.clientid == Myclientid && x.transfere == false
                                                                where Math.Round(x.netapayer, 3) > 0.001m
                                                                orderby x.cbldate, x.cblnumero select x).ToList())
                                    {
                                        if (item11.netapayer <= num6)
                                        {
                                            restpaye = item11.netapayer;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        // documentid is the cbls row's cblid.
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item11.cblid,
                                            montant = restpaye,
                                            typeid = Mytype0id,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        if (num6 <= 0.001m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;
                            // Type 3 has no advance pass, so num7 is never consumed here. Its
                            // remainder pass reads ccommandes.
                            case 3:
                                if (SelectedItems != null && SelectedItems.Any())
                                {
                                    foreach (Detailreglements item12 in SelectedItems.Select((object x) => x as Detailreglements).ToList())
                                    {
                                        if (item12.resteapaye <= num6)
                                        {
                                            restpaye = item12.resteapaye;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item12.id,
                                            montant = restpaye,
                                            typeid = Mytype0id,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        // Unlike types 1 and 2, this selected pass stops below
                                        // 0.001.
                                        if (num6 <= 0.001m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (!(num6 <= 0m))
                                {
                                    // Orders that are not yet transferred take any remaining
                                    // amount, oldest first.
                                    foreach (dynamic item13 in (from x in dc.ccommandes
                                                                where x.clientid == Myclientid && x.transfere == false
                                                                where Math.Round(x.netapayer, 3) > 0.001m
                                                                orderby x.ccommandedate, x.ccommandenumero select x).ToList())
                                    {
                                        if (item13.netapayer <= num6)
                                        {
                                            restpaye = item13.netapayer;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        // documentid is the ccommandes row's ccommandeid.
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item13.ccommandeid,
                                            montant = restpaye,
                                            typeid = Mytype0id,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        if (num6 <= 0.001m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;
                            // For type 99, num6 is the rebate, since cash and withholding were
                            // zeroed at the start.
                            case 99:
                                if (SelectedItems != null && SelectedItems.Any())
                                {
                                    foreach (Detailreglements item14 in SelectedItems.Select((object x) => x as Detailreglements).ToList())
                                    {
                                        if (item14.resteapaye <= num6)
                                        {
                                            restpaye = item14.resteapaye;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        // Rebates of type 99 are recorded with detail type 5, and
                                        // those of type 98 with type 6.
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item14.id,
                                            montant = restpaye,
                                            typeid = 5,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        if (num6 <= 0.001m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (!(num6 <= 0m))
                                {
                                    // Any remaining rebate goes to the client's open credit notes,
                                    // oldest first.
                                    foreach (dynamic item15 in (from x in dc.cavoirs
                                                                where x.clientid == Myclientid
                                                                where Math.Round(x.netapayer, 3) > 0.001m
                                                                orderby x.cavoirdate, x.cavoirnumero select x).ToList())
                                    {
                                        // For example, a rebate of 50 left after the selected
                                        // lines and two open cavoirs rows of 30 and 40 give
                                        // details of 30 and 20.
                                        if (item15.netapayer <= num6)
                                        {
                                            restpaye = item15.netapayer;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item15.cavoirid,
                                            montant = restpaye,
                                            typeid = 5,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        if (num6 <= 0.001m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;
                            case 98:
                                // Type 98 mirrors type 99, but with detail type 6 and a remainder
                                // pass over cbrs.
                                if (SelectedItems != null && SelectedItems.Any())
                                {
                                    foreach (Detailreglements item16 in SelectedItems.Select((object x) => x as Detailreglements).ToList())
                                    {
                                        if (item16.resteapaye <= num6)
                                        {
                                            restpaye = item16.resteapaye;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item16.id,
                                            montant = restpaye,
                                            typeid = 6,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        // This loop and the cbrs pass below stop only at zero, not
                                        // below 0.001.
                                        if (num6 <= 0m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (!(num6 <= 0m))
                                {
                                    // Any remaining rebate goes to the client's open returns that
                                    // are not yet transferred, oldest first.
                                    foreach (dynamic item17 in (from x in dc.cbrs
                                                                where x.clientid == Myclientid && x.transfere == false
                                                                where Math.Round(x.netapayer, 3) > 0.001m
                                                                orderby x.cbrdate, x.cbrnumero select x).ToList())
                                    {
                                        if (item17.netapayer <= num6)
                                        {
                                            restpaye = item17.netapayer;
                                        }
                                        else
                                        {
                                            restpaye = num6;
                                        }
                                        dc.creglementdets.Add(new Model.creglementdet
                                        {
                                            clientid = Myclientid,
                                            creglementid = Myentity.creglementid,
                                            documentid = item17.cbrid,
                                            montant = restpaye,
                                            typeid = 6,
                                            statusreglementid = Mystatus0id
                                        });
                                        dc.SaveChanges();
                                        num6 -= restpaye;
                                        if (num6 <= 0m)
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;
                        }
                        // Add always returns an entry, so this block runs whenever the code gets
                        // this far.
                        if (entry != null)
                        {
                            // This totals every detail written for this receipt. It includes
                            // advance and rebate details, and it is 0 when none were written.
                            decimal montant = dc.creglementdets.Where((Model.creglementdet x) => x.creglementid == Myentity.creglementid).Sum((Model.creglementdet x) => x.montant);
                            // The unallocated part is the net amount minus what was spread.
                            // Anything under 0.001, including a negative result, is stored as 0.
                            decimal num11 = Myentity.montantnet - montant;
                            if (num11 < 0.001m)
                            {
                                num11 = 0m;
                            }
                            // The context already tracks this receipt, so the query returns that
                            // same tracked object, and entity2 and Myentity share one instance.
                            var entity2 = dc.creglements.Where((Model.creglement x) => x.creglementid == Myentity.creglementid && x.clientid == Myclientid).FirstOrDefault();
                            if (entity2 != null)
                            {
                                if (flag2)
                                {
                                    // For rebates the unallocated part is measured against the
                                    // rebate, and the cash amounts stay at zero.
                                    num11 = Myentity.ristourne - montant;
                                    // For example, a rebate of 50 with 45 spread leaves 5
                                    // unallocated, and a fully spread rebate leaves 0.
                                    if (num11 < 0.001m)
                                    {
                                        num11 = 0m;
                                    }
                                    entity2.nonaffecte = num11;
                                    entity2.montantrs = decimal.Zero;
                                    entity2.montantnet = decimal.Zero;
                                    entity2.montant = 0m;
                                    // ristourne is the local copy taken before Mymontant0 was
                                    // cleared, so it still holds the entered rebate.
                                    entity2.ristourne = ristourne;
                                    // A receipt that is not part of a group becomes the head of
                                    // its own group by using its own id. The window keeps that id
                                    // so further entries join the same group.
                                    if (entity2.multipleid == 0)
                                    {
                                        entity2.multipleid = entity2.creglementid;
                                        Mymultipleid = entity2.creglementid;
                                    }
                                }
                                else
                                {
                                    // For example, net 1000 with 700 spread stores nonaffecte 300.
                                    // A spread sum slightly above the net amount stores 0.
                                    entity2.nonaffecte = num11;
                                    entity2.montantrs = Mymontantrs0;
                                    entity2.montantnet = Mymontant0;
                                    // These rewrite the values already set at insert, taken again
                                    // from the window fields.
                                    entity2.montant = Mymontant0 + Mymontantrs0;
                                    if (entity2.multipleid == 0)
                                    {
                                        entity2.multipleid = entity2.creglementid;
                                        Mymultipleid = entity2.creglementid;
                                    }
                                }
                                // The entity is marked as modified so the recalculated totals are
                                // written before the commit.
                                dc.creglements.Attach(entity2);
                                // Setting the state to Modified marks every property for update,
                                // not only the ones that changed.
                                dc.Entry(entity2).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                dc.SaveChanges();
                            }
                        }
                        // Everything written since BeginTransaction, including the receipt, the
                        // withholding and all details, becomes permanent only here.
                        dc.Database.CommitTransaction();
                        // Myentity was set right after the first save, so at this point it holds
                        // the committed receipt.
                        if (Myentity != null)
                        {
                            idadd = Myentity.creglementid;
                        }
                        if (idadd > 0)
                        {
                            // The saved receipt is read back so the window shows what was stored.
                            entity = dc.creglements.Where((Model.creglement x) => x.creglementid == idadd && x.clientid == Myclientid).FirstOrDefault();
                        }
                    }
                    catch (DbException)
                    {
                        // A database error undoes the receipt and all its details together.
                        // Nothing is reloaded in that case, because entity stays null.
                        dc.Database.RollbackTransaction();
                    }
                }
                // After a successful save the window switches from adding to editing that receipt
                // and keeps its group id.
                if (entity != null)
                {
                    // Isadd and Isedit switch together, so the window leaves adding mode.
                    Isadd = false;
                    Isedit = true;
                    // Taking multipleid from the reloaded row keeps the window in the same group
                    // for the next entry.
                    Mymultipleid = entity.multipleid;
                    Myid = entity.creglementid;
                    // initrow0 runs only after Myid and Mymultipleid point at the saved receipt.
                    initrow0();
                }
                // The detail grid is refreshed whether or not the save succeeded.
                remplirgriddet();
            }
            catch (Exception)
            {
            }
        }
    }
}
