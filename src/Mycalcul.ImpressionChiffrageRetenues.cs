/*
 * Builds data sources for printed reports and hands each one to mycalcul.ShowReport with a report
 * name. The reports cover production sheets, component cost breakdowns, expense and supply
 * receipts, complaints, interventions and withholding certificates. Each method loads its rows
 * through the shared mycontext, wraps them in ObservableCollections on a new MyMasterObjectSource,
 * and sometimes computes derived fields on the loaded or passed-in entities first. Those fields
 * include component prices, factureaffectes and travaileffectue, so callers holding these objects
 * see the changes. Every method catches any exception and shows its message in a DXMessageBox
 * instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Loads the production-sheet lines of one estimate line (chiffrageid plus detchiffrageid)
        /// and prints them under the same report name that chose the filter. An etatlib matching
        /// none of the three names leaves lsprod empty, but ShowReport is still called with that
        /// name.
        /// </summary>
        public static void Printficheprodchiffrage(ficheprodchiffrage _entity, string etatlib = "ficheprodchiffrage")
        {
            try
            {
                MyMasterObjectSource myds = new MyMasterObjectSource();
                ObservableCollection<vdetficheprodchiffrage> lsprod = new ObservableCollection<vdetficheprodchiffrage>();
                // Shortage report: keeps only lines where something is both missing and requested.
                if (etatlib == "listemanquechiffrage")
                {
                    lsprod = new ObservableCollection<vdetficheprodchiffrage>(mycontext.vdetficheprodchiffrages.AsNoTracking().Where(x =>
                    x.chiffrageid == _entity.chiffrageid && x.detchiffrageid == _entity.detchiffrageid &&
                    x.qtemanque > 0 && x.qtedemande > 0));
                }
                // Full sheet: keeps every line of the estimate line with no quantity filter.
                if (etatlib == "ficheprodchiffrage")
                {
                    lsprod = new ObservableCollection<vdetficheprodchiffrage>(mycontext.vdetficheprodchiffrages.AsNoTracking()
                    .Where(x => x.chiffrageid == _entity.chiffrageid && x.detchiffrageid == _entity.detchiffrageid));
                }
                // Release-request report: keeps requested lines not yet fully produced and with no
                // shortage. For example, qtedemande 10, qteprod 4 and qtemanque 0 passes here but
                // not the shortage filter, because qtemanque is not above zero.
                if (etatlib == "demandesortiechiffrage")
                {
                    lsprod = new ObservableCollection<vdetficheprodchiffrage>(mycontext.vdetficheprodchiffrages.AsNoTracking().Where(x =>
                    x.chiffrageid == _entity.chiffrageid && x.detchiffrageid == _entity.detchiffrageid &&
                    x.qteprod < x.qtedemande && x.qtedemande > 0 && x.qtemanque <= 0));
                }

                myds.vdetficheprodchiffrages = lsprod;
                mycalcul.ShowReport(myds, etatlib);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Prints a list the caller has already built, applying no filter.
        /// </summary>
        public static void Printficheprodchiffrage(ObservableCollection<vdetficheprodchiffrage> lsprod, string etatlib = "ficheprodchiffrage")
        {
            try
            {

                MyMasterObjectSource myds = new MyMasterObjectSource { vdetficheprodchiffrages = lsprod };
                mycalcul.ShowReport(myds, etatlib);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
         /// <summary>
         /// Prints one product's component breakdown. Unless nonvalorise is set, it spreads prixht
         /// over the components in proportion to their cost and writes the resulting prices back
         /// onto the caller's component objects. A positive id loads estimate docid and its line id
         /// and picks "compositionchiffrage"; otherwise it picks "compositionchiffrage2". Each of
         /// these has an "nv" variant used when nonvalorise is set.
         /// </summary>
         public static void Printcompositionchiffrage(produit prod, ObservableCollection<composantchiffrage>llcomposant, int typeid, decimal prixht, decimal prixttc, decimal coutht, ObservableCollection<chiffrage> lldevis = null, long id = 0 ,long docid = 0,bool nonvalorise = false)
        {
            try
            { 
                 MyMasterObjectSource myds = new MyMasterObjectSource();
                 ObservableCollection<produit> lsprod = new ObservableCollection<produit>();
                if (nonvalorise == false)
                {
                    foreach (var item in llcomposant)
                    {
                        // Component share of the HT price. A component costing 30 out of coutht
                        // 120, with prixht 200, gets 30 / 120 × 200 = 50. A coutht of zero throws
                        // a DivideByZeroException, which ends in the catch below.
                        decimal prixvht = item.coutht / coutht * prixht;
                        // Adds the dcvente and fodecvente percentages, then applies tvavente on
                        // top. With 1, 1 and 19 percent, 50 × 1.02 × 1.19 = 60.69. The result
                        // comes from these component rates, not from the prixttc argument.
                        decimal prixvttc = prixvht * (1 + (item.produitcmp.dcvente + item.produitcmp.fodecvente) / 100) * (1 + item.produitcmp.tvavente / 100);
                        // Unit prices divide the line totals by qte, so a component with zero
                        // quantity throws here.
                        item.prixuvht = prixvht / item.qte;
                        item.prixuvttc = prixvttc / item.qte;
                        item.totalvht = prixvht;
                        item.totalvttc = prixvttc;
                    }
                    // The overall totals are set only for valued prints, so the paramdecimals stay
                    // unset on the "nv" reports.
                    myds.paramdecimal = prixht;
                    myds.paramdecimal2 = prixttc;
                    myds.paramdecimal3 = coutht;
                }
                lsprod.Add(prod);
                myds.produits = lsprod;
                myds.composantchiffrages = llcomposant;
                myds.paramint = typeid;
                // Any lldevis passed by the caller is replaced here by the loaded estimate. When
                // id is not positive, lldevis is never put on myds.
                if (id>0)
                {
                    lldevis = new ObservableCollection<chiffrage>(chiffrage.GetInfo(mycontext.chiffrages.AsNoTracking().Where(x => x.chiffrageid == docid))); 
                    var lldetchiffrages = new ObservableCollection<detchiffrage>(detchiffrage.GetProduitInfo(mycontext.detchiffrages.AsNoTracking().Where(x => x.chiffrageid == docid && x.detchiffrageid == id)));
                    myds.chiffrages = lldevis;
                    myds.detchiffrages = lldetchiffrages;
                    if (nonvalorise == true)
                    {
                        mycalcul.ShowReport(myds, "compositionchiffragenv");
                    }
                    else
                    {
                        mycalcul.ShowReport(myds, "compositionchiffrage");
                    }
                }
                else
                {
                    if (nonvalorise == true)
                    {
                        mycalcul.ShowReport(myds, "compositionchiffrage2nv");
                    }
                    else
                    {
                        mycalcul.ShowReport(myds, "compositionchiffrage2");
                    }
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Loads the expense by id through GetfichesuivedetInfo and prints it as "recudepense".
        /// Unlike most queries in this class, this one is tracked by the context.
        /// </summary>
        public static void Printdepense(Galvalia.Model.depense fact)
        {
            try
            {
                var ls = depense.GetfichesuivedetInfo(mycontext.depenses.Where(x => x.depenseid == fact.depenseid));
                MyMasterObjectSource myds = new MyMasterObjectSource();
                
                ObservableCollection<depense> myobj = new ObservableCollection<depense>(ls);
                
                myds.depenses = myobj;
                mycalcul.ShowReport(myds, "recudepense");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reloads the complaint by id, without tracking, through reclamationclt.GetInfo and prints
        /// the "reclamationclt" report.
        /// </summary>
        public static void Printreclamationclt(Galvalia.Model.reclamationclt fact)
        {
            try
            {
                var ls = reclamationclt.GetInfo(mycontext.reclamationclts.AsNoTracking().Where(x => x.reclamationcltid == fact.reclamationcltid));
                MyMasterObjectSource myds = new MyMasterObjectSource();

                ObservableCollection<reclamationclt> myobj = new ObservableCollection<reclamationclt>(ls);

                myds.reclamationclts= myobj;
                mycalcul.ShowReport(myds, "reclamationclt");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Loads the supply record by id through GetfichesuivedetInfo and prints it as
        /// "recualimentation". This query is tracked.
        /// </summary>
        public static void Printalimentation(Galvalia.Model.alimentation fact)
        {
            try
            {
                var ls = alimentation.GetfichesuivedetInfo(mycontext.alimentations.Where(x => x.alimentationid == fact.alimentationid));
                MyMasterObjectSource myds = new MyMasterObjectSource();

                ObservableCollection<alimentation> myobj = new ObservableCollection<alimentation>(ls);

                myds.alimentations = myobj;
                mycalcul.ShowReport(myds, "recualimentation");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Prints the "certificat_fretenue" report for one fretenue, with its detail lines and a
        /// text list of the linked invoices.
        /// </summary>
        public static void Printfretenue(Galvalia.Model.fretenue fact)
        {
            try
            {
                Galvalia.Model.fretenue agr = fact;
                MyMasterObjectSource myds = new MyMasterObjectSource();
                ObservableCollection<fretenue> lsagr = new ObservableCollection<fretenue>();
                var detail = new ObservableCollection<detfretenue>(detfretenue.GetInfo(mycontext.detfretenues.AsNoTracking().Where(x=>x.fretenueid== fact.fretenueid)));
                
                // Builds one "number  date" entry for each detail that has an ffacture and joins
                // the entries with a line break. Details without an invoice are skipped, so an
                // empty result means none had one.
                string liste = "";
                foreach (var item in detail)
                {
                    if (item.ffacture != null)
                    {
                        if (liste != "")
                        {
                            liste += "   \n ";
                        }
                        liste += item.ffacture.ffacturenumero.ToString() + "  " + item.ffacture.ffacturedate.ToShortDateString();
                    }
                }
                // agr is the same object as fact, so the caller's instance also gets
                // factureaffectes.
                agr.factureaffectes = liste;

                lsagr.Add(fact);
                myds.fretenues = lsagr;
                myds.detfretenues = detail;
               
                mycalcul.ShowReport(myds, "certificat_fretenue");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Prints one intervention. Details with typeid 0 become the report's rows. Details with
        /// typeid 1 are joined into the travaileffectue text, one "libelle description" per line.
        /// </summary>
        public static void PrintMyintervention(long id, bool valorise=false)
        {
            try
            {
                MyMasterObjectSource myds = new MyMasterObjectSource();
                // If no intervention has this id, mydoc is null and setting travaileffectue below
                // throws, which the catch reports.
                intervention mydoc = intervention.GetInfo(mycontext.interventions.AsNoTracking().Where(x=>x.interventionid == id)).FirstOrDefault();
                ObservableCollection<detintervention> lst= new ObservableCollection<detintervention>( detintervention.GetInfo(mycontext.detinterventions.AsNoTracking().Where(x => x.interventionid == id && x.typeid == 0)).ToList());
                var lsttravaileffectue = mycontext.detinterventions.AsNoTracking().Where(x => x.interventionid == id && x.typeid==1).ToList();
                string travialeff = "";
                foreach (var item in  lsttravaileffectue)
                {
                    if (travialeff != "")
                    {
                        travialeff += "\r\n";
                    }
                    travialeff += item.libelle + " " + item.description;
                }
                mydoc.travaileffectue= travialeff;
                var llsmic = new ObservableCollection<intervention>();
                llsmic.Add(mydoc);
                myds.interventions= llsmic;
                myds.detinterventions = lst;
                // valorise only switches between the plain and the valued report layout. The data
                // is the same for both.
                if (valorise==false)
                {
                    mycalcul.ShowReport(myds, "intervention");
                }
                else
                {
                    mycalcul.ShowReport(myds, "interventionvalorise");
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Prints a caller-supplied list of interventions, passing duau to the report as
        /// paramstring.
        /// </summary>
        public static void Printlistintervention(ObservableCollection<intervention> lsintervv = null, string duau = "")
        {
            try
            {
                MyMasterObjectSource myds = new MyMasterObjectSource {interventions = lsintervv, paramstring=duau};
                mycalcul.ShowReport(myds, "listeintervention");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Mirrors Printfretenue for cretenue, using cfacture numbers and dates, and prints
        /// "certificat_cretenue".
        /// </summary>
        public static void Printcretenue(Galvalia.Model.cretenue fact)
        {
            try
            {
                Galvalia.Model.cretenue agr = fact;
                MyMasterObjectSource myds = new MyMasterObjectSource();
                ObservableCollection<cretenue> lsagr = new ObservableCollection<cretenue>();
                var detail = new ObservableCollection<detcretenue>(detcretenue.GetInfo(mycontext.detcretenues.AsNoTracking().Where(x => x.cretenueid == fact.cretenueid)));

                // Same joining rule as the fretenue certificate: only details with a cfacture
                // contribute, separated by line breaks.
                string liste = "";
                foreach (var item in detail)
                {
                    if (item.cfacture != null)
                    {
                        if (liste != "")
                        {
                            liste += "   \n ";
                        }
                        liste += item.cfacture.cfacturenumero.ToString() + "  " + item.cfacture.cfacturedate.ToShortDateString();
                    }
                }
                agr.factureaffectes = liste;

                lsagr.Add(fact);
                myds.cretenues = lsagr;
                myds.detcretenues = detail;
                
                mycalcul.ShowReport(myds, "certificat_cretenue");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Prints a payment with its withholding. The first cretenue linked to the creglementid, if
        /// any, gets its stamp and net amounts computed for the "creglement_retenue2" report. When
        /// none exists, the report gets only the payment.
        /// </summary>
        public static void PrintMyCretenue(Galvalia.Model.creglement fact)
         {
            try
            {
                var myrec = creglement.GetInfoRetenue(fact);
                MyMasterObjectSource myds = new MyMasterObjectSource();
                ObservableCollection<creglement> llsvoir = new ObservableCollection<creglement>();
                llsvoir.Add(myrec);
                myds.creglements = llsvoir;

                cretenue myrett = mycontext.cretenues.AsNoTracking().Where(x => x.creglementid == fact.creglementid).FirstOrDefault();
                if (myrett != null)
                {
                    List<detcretenue> lst = detcretenue.GetInfo(mycontext.detcretenues.AsNoTracking().Where(x => x.cretenueid == myrett.cretenueid)).ToList();

                    myds.detcretenues = new ObservableCollection<detcretenue>(lst);
                    // Stamp duty adds the droittimbre of invoice lines and subtracts that of
                    // credit-note lines. Two invoices at 1.000 and one avoir at 0.600 give 1.400.
                    decimal totaltimbre = lst.Where(x => x.cfactureid != null).Sum(x => x.cfacture.droittimbre);
                    totaltimbre = totaltimbre - lst.Where(x => x.cavoirid != null).Sum(x => x.cavoir.droittimbre);

                    myrett.totaltimbre = totaltimbre;
                    // Net is montantbrut minus the withheld montant, and the amount to pay adds
                    // the stamp total. With a brut of 1000, a montant of 15 and a stamp total of
                    // 1.4, this gives 985 and then 986.4. myrett was loaded without tracking, so
                    // these values exist only on this copy for printing.
                    myrett.montantnet = myrett.montantbrut - myrett.montant;
                    myrett.montantapayer = myrett.montantnet + myrett.totaltimbre;


                    myds.cretenues = new ObservableCollection<cretenue>() { myrett };
                }

                mycalcul.ShowReport(myds, "creglement_retenue2");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
