/*
 * Builds the data sources for printed reports and opens them through ShowReport, and also runs one
 * query that adds stock quantity and cost to production-sheet lines. Each print method fills a new
 * MyMasterObjectSource with the collections its report template reads, then passes it to
 * ShowReport along with the template name. The retention printers first recompute totals on an
 * invoice loaded with AsNoTracking, so the adjusted figures stay out of the shared mycontext's
 * saved changes. The composition printers share a selling price among components in proportion to
 * each component's cost.
 */
using DevExpress.Xpf.Core;
using FastReport;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Returns the sheet's lines as new objects whose qtestock comes from the first matching
        /// stock row, or 0 when there is none. The projection is deferred, so it runs only when the
        /// caller enumerates the result, and this try covers only building the query and the Any
        /// check.
        /// </summary>
        public static IQueryable<fichesuiveusedet> GetfichesuivedetInfo(fichesuiveuse fiche)
        {
            IQueryable<fichesuiveusedet> detailsbons = null;
            try
            {
                IQueryable<fichesuiveusedet> lignesfiche = mycontext.fichesuiveusedets.AsNoTracking()
                    .Where(x => x.fichesuiveuseid == fiche.fichesuiveuseid);
                IQueryable<stock>? mystock = null;
                // Any() runs a query now; a sheet with no lines returns the empty query without
                // loading stock.
                if (lignesfiche != null && lignesfiche.Any())
                {
                    // Only stock rows with a positive quantity are kept, so a product with zero or
                    // negative stock falls back to 0 in the projection.
                    mystock = stock.GetstockInfo2(mycontext.stocks.AsNoTracking().Where(x => x.qtestock > 0));
                }
                else
                {
                    return lignesfiche;
                }
                // cout is qte times the product's pamp; for example, qte 4 with pamp 2.5 gives 10.
                detailsbons = lignesfiche
                   .Select(x => new fichesuiveusedet
                   {
                       fichesuiveusedetid = x.fichesuiveusedetid,
                       fichesuiveuseid = x.fichesuiveuseid,
                       produitid = x.produitid,
                       produit = x.produit,
                       qte = x.qte,
                       pourcentage = x.pourcentage,
                       qtereel = x.qtereel,
                       qtestock = mystock.Where(p => p.produitid == x.produitid).FirstOrDefault() != null ? mystock.Where(p => p.produitid == x.produitid).FirstOrDefault().qtestock : 0,
                       cout = x.qte * x.produit.pamp,
                       phaseproductionid = x.phaseproductionid,
                       phaseproduction = x.phaseproduction,
                       priorite = x.priorite
                   });

            }
            catch (Exception)
            {

                // Returns null on failure and an empty query when there are no lines, so callers
                // can tell the two apart.
                return null;
            }
            return detailsbons;
        }

        /// <summary>
        /// Any exception here is swallowed, and no report or message appears.
        /// </summary>
        public static void PrintMyCfretenue(cfacture fact)
        {
            try
            {
                MyMasterObjectSource obj = new();
                var lls = cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x => x.cfactureid == fact.cfactureid)).FirstOrDefault();
                if (lls != null)
                {
                    // The withholding base excludes the stamp duty. For example, totalttc
                    // 1001.000, droittimbre 1.000 and tauxrs 1.5 give ttc 1000.000, totalrs 15.000
                    // and a net of 985.000.
                    decimal ttc = decimal.Round(lls.totalttc - lls.droittimbre, 3);
                    decimal tauxrs = lls.tauxrs;
                    decimal totalrs = decimal.Round((ttc * tauxrs / 100), 3);
                    lls.totalttc = ttc;
                    lls.totalrs = totalrs;
                    lls.totalnetttc = ttc - totalrs;
                }
                obj.cfactures = new ObservableCollection<cfacture>() { lls };
                ShowReport(obj, "cfacture_retenue");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Works the same way as the customer version for ffacture, but shows any exception's
        /// message.
        /// </summary>
        public static void PrintMyffretenue(ffacture fact)
        {
            try
            {
                MyMasterObjectSource obj = new();
                var lls = ffacture.GetfactureInfo(mycontext.ffactures.AsNoTracking().Where(x => x.ffactureid == fact.ffactureid)).FirstOrDefault();
                if (lls != null)
                {
                    // The stamp duty is removed before rounding to three decimals, so the
                    // withholding is computed on the base without duty.
                    decimal ttc = decimal.Round(lls.totalttc - lls.droittimbre, 3);
                    decimal tauxrs = lls.tauxrs;
                    decimal totalrs = decimal.Round((ttc * tauxrs / 100), 3);
                    lls.totalttc = ttc;
                    lls.totalrs = totalrs;
                    lls.totalnetttc = ttc - totalrs;
                }
                obj.ffactures = new ObservableCollection<ffacture>() { lls };
                ShowReport(obj, "ffacture_retenue");
            }
            catch (Exception myex)
            {

                MessageBox.Show(myex.Message);
            }
        }

        /// <summary>
        /// The selling price prixht is shared among components by their share of the total cost
        /// coutht. For example, coutht 200, prixht 300 and a component cost of 50 give ht 75. With
        /// dcvente+fodecvente 1 and tvavente 19, ttc is 75×1.01×1.19 = 90.1425, and with qte 3 the
        /// unit HT price is 25.
        /// </summary>
        public static void Printcompositioncdevis(produit prod, ObservableCollection<composantcdevis> llcomposant, int typeid, decimal prixht, decimal prixttc, decimal coutht, ObservableCollection<cdevis> lldevis = null, long id = 0, long docid = 0)
        {
            try
            {
                MyMasterObjectSource obj = new();
                ObservableCollection<produit> prods = new();
                foreach (var item in llcomposant)
                {
                    // If coutht or item.qte is zero, the decimal division throws, and the catch
                    // below shows the message without printing.
                    decimal ht = (item.coutht / coutht) * prixht;
                    decimal ttc = ht * (1 + (item.produitcmp.dcvente + item.produitcmp.fodecvente) / 100) * (1 + item.produitcmp.tvavente / 100);
                    // These writes change the caller's component objects, which the report then
                    // reads.
                    item.prixuvht = ht / item.qte;
                    item.prixuvttc = ttc / item.qte;
                    item.totalvht = ht;
                    item.totalvttc = ttc;
                }
                prods.Add(prod);
                obj.produits = prods;
                obj.composantcdevis = llcomposant;
                // The raw parameters go into generic slots that the template reads by name.
                obj.paramint = typeid;
                obj.paramdecimal = prixht;
                obj.paramdecimal2 = prixttc;
                obj.paramdecimal3 = coutht;
                // Passing lldevis selects the quote template, and id and docid then pick the
                // single quote line to print alongside it.
                if (lldevis != null)
                {
                    var llinfo = new ObservableCollection<detcdevis>(detcdevis.GetProduitInfo(mycontext.detcdeviss.AsNoTracking().Where(x => x.cdevisid == docid && x.detcdevisid == id)));
                    obj.cdeviss = lldevis;
                    obj.detcdevis = llinfo;
                    ShowReport(obj, "compositioncdevis");
                }
                else
                {
                    ShowReport(obj, "composition");
                }

            }
            catch (Exception myex)
            {

                DXMessageBox.Show(myex.Message);
            }
        }

        /// <summary>
        /// The valorise flag only chooses between the plain and the valued template; the data
        /// passed is the same.
        /// </summary>
        public static void Printmpchiffragegroupe(ObservableCollection<produitsview> llcomposant, chiffrage mychiffrage, bool valorise = false)
        {
            try
            {
                MyMasterObjectSource obj = new();
                ObservableCollection<chiffrage> lst = new();
                // The chiffrage is wrapped in a one-item collection because the source exposes
                // collections.
                lst.Add(mychiffrage);
                obj.produitsviews = llcomposant;
                obj.chiffrages = lst;
                if (!valorise)
                    ShowReport(obj, "mpchiffragegroupe");
                else
                    ShowReport(obj, "mpchiffragegroupevalorise");
            }
            catch (Exception myex)
            {

                DXMessageBox.Show(myex.Message);
            }
        }

        /// <summary>
        /// Does the same work as the quote composition printer, but for composant items, which go
        /// into obj.composants under the same template names.
        /// </summary>
        public static void Printcomposition(produit prod, ObservableCollection<composant> llcomposant, int typeid, decimal prixht, decimal prixttc, decimal coutht, ObservableCollection<cdevis> lldevis = null, long id = 0, long docid = 0)
        {
            try
            {
                MyMasterObjectSource obj = new();
                ObservableCollection<produit> prods = new();
                foreach (var item in llcomposant)
                {
                    decimal ht = (item.coutht / coutht) * prixht;
                    decimal ttc = ht * (1 + (item.produitcmp.dcvente + item.produitcmp.fodecvente) / 100) * (1 + item.produitcmp.tvavente / 100);
                    item.prixuvht = ht / item.qte;
                    item.prixuvttc = ttc / item.qte;
                    item.totalvht = ht;
                    item.totalvttc = ttc;
                }
                prods.Add(prod);
                obj.produits = prods;
                obj.composants = llcomposant;
                obj.paramint = typeid;
                obj.paramdecimal = prixht;
                obj.paramdecimal2 = prixttc;
                obj.paramdecimal3 = coutht;
                // With no quote list, the plain composition template is used and id and docid are
                // ignored.
                if (lldevis != null)
                {
                    var llinfo = new ObservableCollection<detcdevis>(detcdevis.GetProduitInfo(mycontext.detcdeviss.AsNoTracking().Where(x => x.cdevisid == docid && x.detcdevisid == id)));
                    obj.cdeviss = lldevis;
                    obj.detcdevis = llinfo;
                    ShowReport(obj, "compositioncdevis");
                }
                else
                {
                    ShowReport(obj, "composition");
                }

            }
            catch (Exception myex)
            {

                DXMessageBox.Show(myex.Message);
            }
        }
    }
}
