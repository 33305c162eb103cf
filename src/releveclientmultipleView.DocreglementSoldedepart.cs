/*
 * Builds two values for a client view from the database context mycontext: getdocreglement turns
 * one payment into a text naming the documents it settles, and calculsoldedepart sums a client's
 * movements before a cut-off into an opening balance. getdocreglement reads the payment's typeid
 * to pick a document table. It then either describes the single document named by documentid or
 * walks the payment's detail rows, one query per row. calculsoldedepart reads the combomode
 * selection and two switches on mydbinit to decide which document kinds enter the sum, then
 * subtracts payments and adds depenses.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Editors;
using System.Data;
using System.ComponentModel;
using Galvalia.Model;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Grid;

namespace Galvalia
{
    /// <summary>
    /// Interaction logic for releveclientmultipleView.xaml
    /// </summary>
    public partial class releveclientmultipleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns one line per settled document, each starting with "  &gt; " and a short tag (F,
        /// AV, TK, BL, BR or BC) followed by the document number and, in most cases, an amount with
        /// three decimals. A typeid other than 0, 1, 2, 3, 98 or 99 leaves the text empty.
        /// </summary>
        private string getdocreglement(creglement creg, List<creglementdet> det)
        {
            string ret = "";
            // Any exception raised during the lookups is caught below, and the text built up to
            // that point is returned, possibly empty.
            try
            {
                // typeid selects the table the payment's document is looked up in; detail rows
                // carry their own typeid, where 5 is looked up in cavoirs and 6 in cbrs.
                switch (creg.typeid)
                {
                    case 0://fact
                        // A non-zero documentid means the payment points at one document directly,
                        // so its detail rows are not read; in this case only the number is shown,
                        // with no amount.
                        if (creg.documentid != 0)
                        {
                            var item = mycontext.cfactures.Where(x => x.cfactureid == creg.documentid).FirstOrDefault();
                            if (item != null) ret = "  > F " + item.cfacturenumero;
                        }
                        else
                        {
                            // With no direct document, the payment's detail rows are loaded, and
                            // each one adds a line with its own montant rather than the payment's
                            // total.
                            det = mycontext.creglementdets.AsNoTracking().Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var ff in det)
                            {
                                // The separator goes in whenever text already exists, even if this
                                // row then finds nothing; e.g. an invoice row, then a row whose
                                // invoice is missing, then an advance row, give the invoice line,
                                // an empty line, then the advance line.
                                if (ret != "") ret += " \r\n";
                                // Rows with a documentid of zero or below are shown as an advance
                                // on the balance; rows with a document whose typeid is neither 0
                                // nor 5 add nothing.
                                if (ff.documentid > 0)
                                {
                                    if (ff.typeid == 0)
                                    {
                                        // A document that is not found adds no text for this row.
                                        var item = mycontext.cfactures.Where(x => x.cfactureid == ff.documentid).FirstOrDefault();
                                        if (item != null) ret = ret + "  > F " + item.cfacturenumero + "  " + ff.montant.ToString("# ##0.000");
                                    }
                                    else if (ff.typeid == 5)
                                    {
                                        var item = mycontext.cavoirs.Where(x => x.cavoirid == ff.documentid).FirstOrDefault();
                                        if (item != null) ret = ret + "  > AV " + item.cavoirnumero + "  " + ff.montant.ToString("# ##0.000");
                                    }
                                }
                                else
                                {
                                    ret = ret + "  > Acompte sur Solde  " + ff.montant.ToString("# ##0.000");
                                }
                            }
                        }
                        break;
                    // Follows the same pattern as case 0, but the single-document line carries
                    // montantnet, and detail rows may point at ctickets (1), cavoirs (5) or cbrs
                    // (6).
                    case 1://reglement
                        if (creg.documentid != 0)
                        {
                            var item = mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == creg.documentid).FirstOrDefault();
                            if (item != null) ret = "  > TK " + item.cticketnumero + "  " + creg.montantnet.ToString("# ##0.000");
                        }
                        else
                        {
                            det = mycontext.creglementdets.AsNoTracking().Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var ff in det)
                            {
                                if (ret != "") ret += " \r\n";
                                if (ff.documentid > 0)
                                {
                                    if (ff.typeid == 1)
                                    {
                                        var item = mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == ff.documentid).FirstOrDefault();
                                        if (item != null) ret = ret + "  > TK " + item.cticketnumero + "  " + ff.montant.ToString("# ##0.000");
                                    }
                                    else if (ff.typeid == 5)
                                    {
                                        var item = mycontext.cavoirs.AsNoTracking().Where(x => x.cavoirid == ff.documentid).FirstOrDefault();
                                        if (item != null) ret = ret + "  > AV " + item.cavoirnumero + "  " + ff.montant.ToString("# ##0.000");
                                    }
                                    else if (ff.typeid == 6)
                                    {
                                        var item = mycontext.cbrs.AsNoTracking().Where(x => x.cbrid == ff.documentid).FirstOrDefault();
                                        if (item != null) ret = ret + "  > BR " + item.cbrnumero + "  " + ff.montant.ToString("# ##0.000");
                                    }
                                }
                                else
                                {
                                    ret = ret + "  > Acompte sur Solde  " + ff.montant.ToString("# ##0.000");
                                }
                            }

                        }
                        break;
                    // For typeid 2, details of typeid 2 are looked up in cbls and 6 in cbrs; a
                    // detail with any other typeid, 5 included, adds nothing.
                    case 2://bl
                        if (creg.documentid != 0)
                        {
                            var item = mycontext.cbls.AsNoTracking().Where(x => x.cblid == creg.documentid).FirstOrDefault();
                            if (item != null) ret = "  > BL " + item.cblnumero + "  " + creg.montantnet.ToString("# ##0.000");
                        }
                        else
                        {
                            det = mycontext.creglementdets.AsNoTracking().Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var ff in det)
                            {
                                if (ret != "") ret += " \r\n";
                                if (ff.documentid > 0)
                                {
                                    if (ff.typeid == 2)
                                    {
                                        var item = mycontext.cbls.AsNoTracking().Where(x => x.cblid == ff.documentid).FirstOrDefault();
                                        if (item != null) ret = ret + "  > BL " + item.cblnumero + "  " + ff.montant.ToString("# ##0.000");
                                    }
                                    else if (ff.typeid == 6)
                                    {
                                        var item = mycontext.cbrs.AsNoTracking().Where(x => x.cbrid == ff.documentid).FirstOrDefault();
                                        if (item != null) ret = ret + "  > BR " + item.cbrnumero + "  " + ff.montant.ToString("# ##0.000");
                                    }
                                }
                                else
                                {
                                    ret = ret + "  > Acompte sur Solde  " + ff.montant.ToString("# ##0.000");
                                }
                            }

                        }
                        break;
                    // For typeid 3, only details of typeid 3 and rows without a document produce a
                    // line.
                    case 3://bc
                        if (creg.documentid != 0)
                        {
                            var item = mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == creg.documentid).FirstOrDefault();
                            if (item != null) ret = "  > BC " + item.ccommandenumero + "  " + creg.montantnet.ToString("# ##0.000");
                        }
                        else
                        {
                            det = mycontext.creglementdets.AsNoTracking().Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var ff in det)
                            {
                                if (ret != "") ret += " \r\n";
                                if (ff.documentid > 0)
                                {
                                    if (ff.typeid == 3)
                                    {
                                        var item = mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == ff.documentid).FirstOrDefault();
                                        if (item != null) ret = ret + "  > BC " + item.ccommandenumero + "  " + ff.montant.ToString("# ##0.000");
                                    }
                                }
                                else
                                {
                                    ret = ret + "  > Acompte sur Solde  " + ff.montant.ToString("# ##0.000");
                                }
                            }

                        }
                        break;
                    // For 99 and 98, every detail with a document is looked up in one table only,
                    // whatever its own typeid, and rows without a document add no advance line.
                    case 99://payé avoir
                        {
                            // These detail rows are loaded without AsNoTracking, unlike those in
                            // the other cases, so the context tracks them.
                            det = mycontext.creglementdets.Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var ff in det)
                            {
                                if (ret != "") ret += " \r\n";
                                if (ff.documentid > 0)
                                {
                                    var item = mycontext.cavoirs.AsNoTracking().Where(x => x.cavoirid == ff.documentid).FirstOrDefault();
                                    if (item != null) ret = ret + "  > AV " + item.cavoirnumero + "  " + ff.montant.ToString("# ##0.000");
                                }
                            }
                        }
                        break;
                    // Same as case 99, but each document is looked up in cbrs.
                    case 98://payer bon retour
                        {
                            det = mycontext.creglementdets.Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var ff in det)
                            {
                                if (ret != "") ret += " \r\n";
                                if (ff.documentid > 0)
                                {
                                    var item = mycontext.cbrs.AsNoTracking().Where(x => x.cbrid == ff.documentid).FirstOrDefault();
                                    if (item != null) ret = ret + "  > BR " + item.cbrnumero + "  " + ff.montant.ToString("# ##0.000");
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex) { }
            return ret;
        }

        /// <summary>
        /// Opening balance of a client for everything dated strictly before fincalcul's day. Sales
        /// add to it, credit notes, return notes and payments subtract from it, and expenses add to
        /// it. An exception is passed on to the caller.
        /// </summary>
        private decimal calculsoldedepart(long cltid, DateTime fincalcul, decimal soldeinitial = 0, DateTime? datesoldeinitial = null)
        {
            // combomode selects the groups that enter the sum: index 0 counts both, 1 only the
            // cfactures/cavoirs group, 2 only the cbls/cbrs group, and 3 or more neither; with
            // nothing selected (-1), only the first group counts.
            bool bl = combomode.SelectedIndex <= 1;
            bool avoir = combomode.SelectedIndex == 0 || combomode.SelectedIndex == 2;
            decimal sd = 0;
            try
            {
                // A non-zero initial balance dated strictly before the cut-off day starts the sum.
                if (datesoldeinitial != null && soldeinitial != 0 && datesoldeinitial.Value.Date < fincalcul.Date)
                    sd = soldeinitial;
                // This group is skipped whenever mydbinit.cfacturefictif is set, whatever
                // combomode says.
                if (bl && !mydbinit.cfacturefictif)
                {
                    // Each record date is cut to midnight and compared with fincalcul as passed;
                    // with fincalcul at midnight on a given day, records of the previous day count
                    // and records of that day do not.
                    var sfac = mycontext.cfactures.AsNoTracking().Where(x => x.clientid == cltid && x.cfacturedate.Date < fincalcul).Sum(x => x.totalttc);
                    var ssav = mycontext.cavoirs.AsNoTracking().Where(x => x.clientid == cltid && x.cavoirdate.Date < fincalcul).Sum(x => x.totalttc);
                    sd = sd + sfac - ssav;
                }
                // Tickets are summed independently of combomode and are only controlled by
                // mydbinit.ignoreticket.
                if (!mydbinit.ignoreticket)
                {
                    // Tickets flagged transfere are left out, as are flagged cbls and cbrs below.
                    var sticket = mycontext.ctickets.AsNoTracking().Where(x => x.clientid == cltid && x.transfere == false && x.cticketdate.Date < fincalcul).Sum(x => x.totalttc);
                    sd = sd + sticket;
                }
                if (avoir)
                {
                    var sbl = mycontext.cbls.AsNoTracking().Where(x => x.clientid == cltid && x.transfere == false && x.cbldate.Date < fincalcul).Sum(x => x.totalttc);
                    var ssbr = mycontext.cbrs.AsNoTracking().Where(x => x.clientid == cltid && x.transfere == false && x.cbrdate.Date < fincalcul).Sum(x => x.totalttc);
                    sd = sd + sbl - ssbr;
                }
                // Payments with statusreglementid 4 are left out of the subtraction; every other
                // status before the cut-off counts.
                decimal sc = mycontext.creglements.AsNoTracking().Where(x => x.clientid == cltid && x.statusreglementid != 4 && x.date.Date < fincalcul).Sum(x => x.montant);
                decimal sdp = mycontext.depenses.AsNoTracking().Where(x => x.clientid == cltid && x.date.Date < fincalcul).Sum(x => x.montant);
                // Example with combomode at 1: soldeinitial 100, cfactures 500, cavoirs 50,
                // tickets 30, payments 400 and depenses 20 give 100 + 500 − 50 + 30 − 400 + 20 =
                // 200.
                sd = sd - sc;
                sd = sd + sdp;
            }
            catch (Exception ex) { throw; }
            return sd;
        }
    }
}
