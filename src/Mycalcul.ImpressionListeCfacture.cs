/*
 * Builds a printable invoice journal from a set of invoices. It loads the detail lines of the
 * distinct invoice ids and sums them into tax rows: one per nonzero taxe1 rate, one per nonzero
 * taxe2 rate, then one per VAT rate. In collecte mode it also fills per-rate bases and VAT on each
 * invoice. Everything then goes to a report. The detail query is lazy, so each loop and the final
 * collection query the context again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Dapper;
using Microsoft.EntityFrameworkCore;
using FastReport;
using DevExpress.Xpf.Core;

namespace Galvalia
{

    public static partial class mycalcul
    {
        public static void PrintMycfactureliste(ObservableCollection<Model.cfacture> prod, string duau, bool collecte = false)
        {
            try
            {
                // Replaces the class-wide mycontext field, so other members of this partial class
                // that use it afterwards see this instance.
                mycontext = new Model.departmentContext();
                // Distinct keeps each invoice id once for the Contains filter, which EF turns into
                // an IN list.
                IEnumerable<long> cfactid = prod.Select(x => x.cfactureid).Distinct();

                IQueryable<Model.detcfacture> liste = mycontext.detcfactures.Where(x => cfactid.Contains(x.cfactureid));
                ObservableCollection<Model.MySousTaxe> detst = new ObservableCollection<Model.MySousTaxe>();

                decimal vfodec = 0;

                // Lines whose taxe1 is zero get no row. Each remaining rate's base is the sum of
                // the net totals of its lines.
                var lestaxes1 = liste.Where(x => x.taxe1 > 0).GroupBy(v => v.taxe1).Select(g => new { basetaxe1 = g.Sum(v => v.totalhtnet), tauxtaxe1 = g.Key, valeurtaxe1 = g.Sum(v => v.vtaxe1) });
                decimal cbaset1 = 0, vfodec1 = 0, ctaux1 = 0, cval1 = 0, vfodec2 = 0, cbaset2 = 0, ctaux2 = 0, cval2 = 0;
                // i is shared by all three loops, so priorite numbers the rows in order. For
                // example, two DC rates and one Fodec rate give 1, 2 and 3, and VAT continues from
                // 4.
                int i = 0;

                foreach (var item in lestaxes1)
                {
                    i++;
                    cbaset1 = item.basetaxe1;
                    ctaux1 = item.tauxtaxe1;
                    cval1 = item.valeurtaxe1;
                    vfodec1 += cval1;
                    detst.Add(new Model.MySousTaxe { libelle = "DC", base_taxe = cbaset1, taux = ctaux1, taxe = cval1, priorite = i });
                }


                var lestaxes2 = liste.Where(x => x.taxe2 > 0).GroupBy(v => v.taxe2).Select(g => new { basetaxe2 = g.Sum(v => v.totalhtnet), tauxtaxe2 = g.Key, valeurtaxe2 = g.Sum(v => v.vtaxe2) });
                foreach (var item in lestaxes2)
                {
                    i++;
                    cbaset2 = item.basetaxe2;
                    ctaux2 = item.tauxtaxe2;
                    cval2 = item.valeurtaxe2;

                    vfodec2 += cval2;
                    // The levy base is rebuilt from this rate's own levy sum. Division
                    // throws when the rate is zero.
                    decimal v1 = cval2 * 100 / ctaux2;
                    // For example, a levy sum of 10 at rate 1 gives 1000, which replaces the
                    // summed net total whenever they differ.
                    if (v1 != cbaset2)
                    { cbaset2 = v1; }


                    detst.Add(new Model.MySousTaxe { libelle = "Fodec", base_taxe = cbaset2, taux = ctaux2, taxe = cval2, priorite = i });
                }


                // VAT is not filtered, so a zero rate also gets a row.
                var lestaxes = liste.GroupBy(k => k.tva);

                // The base is the TTC total minus the VAT. For example, TTC 119 with VAT 19 gives
                // a base of 100.
                foreach (var inx in lestaxes.Select(m => new { basetva = m.Sum(j => j.totalttcnet) - m.Sum(j => j.vtva), tauxtva = m.Key, valeurtva = m.Sum(j => j.vtva), }).ToList())
                {
                    decimal cbasetva = inx.basetva;
                    i++;
                    detst.Add(new Model.MySousTaxe { libelle = "TVA", base_taxe = inx.basetva, taux = inx.tauxtva, taxe = inx.valeurtva, priorite =i });
                }

                Model.MyMasterObjectSource newprod = new Model.MyMasterObjectSource();

                if (collecte)
                {

                    foreach (Model.cfacture add in prod)
                    {
                        // Each line is grossed up by both levies and rounded to 3 decimals. For
                        // example, net 100 with taxe1 1 and taxe2 0 adds 101.000.
                        add.baseht0 = liste.Where(x => x.cfactureid == add.cfactureid && x.tva == 0.00M).Sum(x => Math.Round(x.totalhtnet * (1 + ((x.taxe1 + x.taxe2) / 100)), 3));

                        add.tva0 = 0.00M;
                        add.baseht7 = liste.Where(x => x.cfactureid == add.cfactureid && x.tva == 7.00M).Sum(x => Math.Round(x.totalhtnet * (1 + ((x.taxe1 + x.taxe2) / 100)), 3));
                        add.tva7 = add.baseht7 * 0.07M;
                        add.baseht13 = liste.Where(x => x.cfactureid == add.cfactureid && x.tva == 13.00M).Sum(x => Math.Round(x.totalhtnet * (1 + ((x.taxe1 + x.taxe2) / 100)), 3));
                        add.tva13 = add.baseht13 * 0.13M;
                        // Rate 19 is stored in baseht1 and tva1. Lines with a VAT rate other than
                        // 0, 7, 13 or 19 go into no field.
                        add.baseht1 = liste.Where(x => x.cfactureid == add.cfactureid && x.tva == 19.00M).Sum(x => Math.Round(x.totalhtnet * (1 + ((x.taxe1 + x.taxe2) / 100)), 3));
                        add.tva1 = add.baseht1 * 0.19M;
                    }
                }
                newprod.cfactures = prod;
                // Runs the detail query once more and copies its rows for the report.
                newprod.detcfactures = new ObservableCollection<Model.detcfacture>(liste);
                newprod.SousTaxe = detst;
                newprod.paramstring = duau;
                // The collecte flag picks which report layout is shown.
                if (collecte) { ShowReport(newprod, "Journalcfacturecollecte"); } else ShowReport(newprod, "Journalcfacture");

            }
            catch (Exception)
            {

                throw;

            }
        }
    }
}
