/*
 * Builds data sources for cash-journal reports and passes them to ShowReport, or to
 * ShowReportDirect, under a report name. Each print method fills a new MyMasterObjectSource with
 * journals, sale lines, settlements or expenses. Expenses are read from mycontext without tracking
 * and are split by expense family into separate lists. Every print method rethrows its exceptions
 * unchanged. The file also reads a drive's volume serial and the processor ID through WMI,
 * returning an empty string on failure, and parses a transaction's JSON values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Only the expense lists are queried here. The three sales lists come from the caller and
        /// are copied into new collections before the report is shown.
        /// </summary>
        public static void printetatjournee(journalcaisse journalcaisse, List<detcticketsview> etatjourneeventes, List<detcticketsview> etatjourneeventebysf, List<detcticketsview> etatjourneeventebyvendeur)
        {
            try
            {
                MyMasterObjectSource allprintresult = new Model.MyMasterObjectSource();
                allprintresult.journalcaisses = new ObservableCollection<Model.journalcaisse>() { journalcaisse };
                // Miscellaneous expenses are the journal's expenses whose family is neither
                // acomptepersonnel nor commissioncredit. Unlike printjournalcaisse, expenses of
                // the commission family stay in this list, because this report has no separate
                // commission list.
                var depensedivers = Model.depense.GetfichesuivedetInfo(mycontext.depenses.AsNoTracking().Where(x => x.journalcaisseid == journalcaisse.journalcaisseid && x.familledepenseid != (int)mydbinit.familledep.acomptepersonnel && x.familledepenseid != (int)mydbinit.familledep.commissioncredit));

                // This list holds the 7/12 advances and goes to listeacomptepersonnels, while
                // depensedivers feeds listedepensedivers.
                var depaccompte = Model.depense.GetfichesuivedetInfo(mycontext.depenses.AsNoTracking().Where(x => x.journalcaisseid == journalcaisse.journalcaisseid && (x.familledepenseid == (int)mydbinit.familledep.acomptepersonnel || x.familledepenseid == (int)mydbinit.familledep.commissioncredit)));


                allprintresult.etatjourneeventes = new ObservableCollection<Model.detcticketsview>(etatjourneeventes);
                allprintresult.etatjourneeventebysf = new ObservableCollection<Model.detcticketsview>(etatjourneeventebysf);
                allprintresult.etatjourneeventebyvendeur = new ObservableCollection<Model.detcticketsview>(etatjourneeventebyvendeur);
                allprintresult.listeacomptepersonnels = new ObservableCollection<Model.depense>(depaccompte);
                allprintresult.listedepensedivers = new ObservableCollection<Model.depense>(depensedivers);
                ShowReport(allprintresult, "etatjournee");
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception with its original stack trace, so the
                // caller sees where the failure happened.
                throw;
            }
        }

        public static void printlistbonconvention(ObservableCollection<Model.journalcaisse> lsjournee)
        {
            try
            {
                MyMasterObjectSource allprintresult = new Model.MyMasterObjectSource();
                // The caller's collection is assigned by reference, so the report reads the same
                // instance the caller holds.
                allprintresult.journalcaisses = lsjournee;
                ShowReport(allprintresult, "bonconvention");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void printlistjournalcaisse(ObservableCollection<Model.journalcaisse> lsjournee, DateTime? datedebut, DateTime? datefin)
        {
            try
            {
                MyMasterObjectSource allprintresult = new Model.MyMasterObjectSource();
                allprintresult.journalcaisses = lsjournee;
                allprintresult.paramdate = datedebut;
                allprintresult.paramdate2 = datefin;
                // The site-specific layout is used only when every journal has the same siteid.
                // For example, three journals all at site 4 give one distinct value and use
                // listjournalcaissesite, while sites 4 and 5 give two and use listjournalcaisse.
                // An empty list gives a count of zero and also uses listjournalcaisse.
                if (lsjournee.Select(x => x.siteid).Distinct().Count() == 1)
                {
                    ShowReport(allprintresult, "listjournalcaissesite");
                }
                else
                {
                    ShowReport(allprintresult, "listjournalcaisse");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        public static void printjournalcaisse(long id, bool isdirectprint = false)
        {


            try
            {
                MyMasterObjectSource allprintresult = new Model.MyMasterObjectSource();
                // The journal is reloaded by id through GetjournalcaisseInfo3 rather than passed
                // in, so the report reflects what is stored.
                allprintresult.journalcaisses = new ObservableCollection<Model.journalcaisse>(Model.journalcaisse.GetjournalcaisseInfo3(mycontext.journalcaisses.AsNoTracking().Where(x => x.journalcaisseid == id)));
                // The three expense queries do not overlap and together cover every expense of the
                // journal. Miscellaneous excludes the acomptepersonnel, commissioncredit and
                // commission families. Advances take acomptepersonnel and commissioncredit.
                // Commissions take commission alone.
                var depensedivers = Model.depense.GetfichesuivedetInfo(mycontext.depenses.AsNoTracking().Where(x => x.journalcaisseid == id && x.familledepenseid != (int)mydbinit.familledep.acomptepersonnel && x.familledepenseid != (int)mydbinit.familledep.commissioncredit && x.familledepenseid != (int)mydbinit.familledep.commission));

                var depaccompte = Model.depense.GetfichesuivedetInfo(mycontext.depenses.AsNoTracking().Where(x => x.journalcaisseid == id && (x.familledepenseid == (int)mydbinit.familledep.acomptepersonnel || x.familledepenseid == (int)mydbinit.familledep.commissioncredit)));
                var depensecom = Model.depense.GetfichesuivedetInfo(mycontext.depenses.AsNoTracking().Where(x => x.journalcaisseid == id && x.familledepenseid == (int)mydbinit.familledep.commission));
                allprintresult.listeacomptepersonnels = new ObservableCollection<Model.depense>(depaccompte);
                allprintresult.listedepensedivers = new ObservableCollection<Model.depense>(depensedivers);
                allprintresult.listedepensecommissions = new ObservableCollection<Model.depense>(depensecom);
                if (isdirectprint == false)
                {
                    ShowReport(allprintresult, "journalcaisse");
                }
                else
                {
                    // The report definition is looked up by its libelle. FirstOrDefault yields
                    // null when no row matches, and that value is passed on as is.
                    var printreport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "journalcaisse").FirstOrDefault();
                    var dttprinter = "";
                    if (!string.IsNullOrEmpty(mydbinit.TicketPrinter))
                    {
                        dttprinter = mydbinit.TicketPrinter;
                    }


                    // The printer flag is true only when TicketPrinter is set. In that case
                    // dttprinter holds its name; otherwise dttprinter stays empty and the flag is
                    // false.
                    ShowReportDirect(allprintresult, printreport, !string.IsNullOrEmpty(mydbinit.TicketPrinter), 1, dttprinter);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void Printretenuefreglement(ObservableCollection<Model.freglement> prod, string duau)
        {
            try
            {
                MyMasterObjectSource allprintresult = new Model.MyMasterObjectSource();
                // The settlement list is assigned by reference, and duau travels to the report as
                // paramstring.
                allprintresult.freglements = prod;
                allprintresult.paramstring = duau;
                ShowReport(allprintresult, "liste_fretenue");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static string GetVolumeSerial(string strDriveLetter)
        {
            try
            {
                // A null or empty letter falls back to "C". A letter "D" builds the WMI path
                // win32_logicaldisk.deviceid="D:".
                if (strDriveLetter == "" || strDriveLetter == null) strDriveLetter = "C";
                ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + strDriveLetter + @":""");
                disk.Get();

                // Any failure, such as an unknown drive or a missing property value, is caught
                // below and turns into an empty string.
                return disk["VolumeSerialNumber"].ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }

        }

        public static string getCPUId()
        {
            string serialNumber = string.Empty;

            try
            {
                ManagementClass managClass = new ManagementClass("win32_processor");
                ManagementObjectCollection managCollec = managClass.GetInstances();

                // The loop breaks after the first processor, so only that processor's ID is
                // returned. If its value is null, ToString throws, and the empty catch leaves
                // serialNumber empty.
                foreach (ManagementObject managObj in managCollec)
                {
                    if (serialNumber == "")
                    {
                        serialNumber = managObj.Properties["processorID"].Value.ToString();
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
            return serialNumber;
        }


        public static void Test(journaltransaction o)
        {
            try
            {


                // Without a target type, DeserializeObject returns a JObject for a JSON object
                // string, and Properties enumerates its top-level members. Malformed JSON, a null
                // string or a non-object value throws inside the try and is swallowed.
                dynamic deserialized = JsonConvert.DeserializeObject(o.newvalues);

                foreach (dynamic item in deserialized.Properties())
                {

                }
            }
            catch (Exception)
            {


            }
        }
    }
}
