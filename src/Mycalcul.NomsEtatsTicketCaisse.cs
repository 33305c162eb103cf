/*
 * Builds FastReport documents for the point of sale and prints, previews or returns them. A layout
 * stored in the database is found by its label, the data is bound as one MyMasterObjectSource
 * under the name "MasterreportDB", a company background image may be added as a watermark, and the
 * report is then shown, printed to the ticket printer or returned for mailing. The ticket and
 * cash-journal printers read rows from mycontext and fill the paramstring slots with change,
 * amount received, paid/unpaid and duplicate texts. They then call ShowReport once or several
 * times per ticket, for a sale, a cash refund or a credit voucher. Generic collection helpers and
 * report-name properties sit alongside, and the properties fall back to default layout names when
 * their backing field is empty. mymasterreports and myetatcfacturegroupe keep their lookups in
 * static fields shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using System.Threading.Tasks;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Lazily loads every masterreport row from mycontext once and returns that same list on
        /// later reads until the setter replaces it. Assigning null forces a reload on the next
        /// read. If the query throws, the getter returns null and leaves the field unset, so the
        /// next read tries the query again. ShowReport queries mycontext itself and does not use
        /// this list.
        /// </summary>
        public static List<Galvalia.Model.masterreport> mymasterreports
        {
            get
            {
                try
                {
                    if (_mymasterreports != null)
                        return _mymasterreports;
                    else
                        _mymasterreports = mycontext.masterreports.ToList();
                    return _mymasterreports;

                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            set
            {
                _mymasterreports = value;
            }

        }
        /// <summary>
        /// Finds the first layout whose libelle equals mylibelle and returns null when there is
        /// none. Otherwise it returns the loaded report after previewing it, printing it or doing
        /// neither when mailing. isdupliquer is not read here: callers carry the duplicate text in
        /// paramstring5 instead. Any exception is shown in a message box, and the report built so
        /// far is still returned.
        /// </summary>
        public static FastReport.Report ShowReport(Galvalia.Model.MyMasterObjectSource myobj, string mylibelle, bool isdirect, bool isdupliquer = false, int nbrcopy = 1, bool issendmail = false)
        {
            FastReport.Report report = new FastReport.Report();
            try
            {
                Galvalia.Model.masterreport reportcontroller = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == mylibelle).FirstOrDefault();
                if (reportcontroller == null)
                    return null;
                // The single source object is wrapped in a one-element list, so the layout sees
                // one master row under the name "MasterreportDB".
                List<Galvalia.Model.MyMasterObjectSource> myobjsource = new List<Galvalia.Model.MyMasterObjectSource> { myobj };
                report.RegisterData(myobjsource, "MasterreportDB");
                report.LoadFromString(reportcontroller.texteformat);
                // The watermark applies only to layouts flagged arriereplan. With modeprint 0 it
                // is always added, with modeprint 2 the user is asked, and with any other value no
                // background is added.
                if (reportcontroller.arriereplan)
                {

                    if (mydbinit.modeprint == 0)
                    {
                        // The layout must contain a page named "Page1". If it does not, repp is
                        // null, setting Watermark throws, and the outer catch shows the message.
                        FastReport.ReportPage repp = (FastReport.ReportPage)report.FindObject("Page1");

                        FastReport.Watermark wb = new FastReport.Watermark();
                        wb.Enabled = true;
                        var b1 = mydbinit.mysociete.imageback;
                        // If imageback is null or not a readable image, the MemoryStream or
                        // Image.FromStream call throws and the empty catch swallows it. The
                        // watermark then stays enabled but has no image.
                        try
                        {
                            {
                                System.IO.MemoryStream ms = new System.IO.MemoryStream(b1);
                                var bm1 = System.Drawing.Image.FromStream(ms);
                                wb.Image = bm1;
                                ms = null;
                            }

                        }
                        catch (Exception ex)
                        {

                        }
                        b1 = null;


                        // Stretch scales the company image to cover the whole page.
                        wb.ImageSize = FastReport.WatermarkImageSize.Stretch;
                        repp.Watermark = wb;
                    }
                    else if (mydbinit.modeprint == 2)
                    {
                        // The question is asked on every ShowReport call. A return ticket that
                        // prints both a ticket and a voucher therefore asks twice.
                        if (DXMessageBox.Show("Information", "Voulez Vous Imprimer Avec Entete? ", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            FastReport.ReportPage repp = (FastReport.ReportPage)report.FindObject("Page1");

                            FastReport.Watermark wb = new FastReport.Watermark();
                            wb.Enabled = true;
                            var b1 = mydbinit.mysociete.imageback;
                            try
                            {
                                {
                                    System.IO.MemoryStream ms = new System.IO.MemoryStream(b1);
                                    var bm1 = System.Drawing.Image.FromStream(ms);
                                    wb.Image = bm1;
                                    ms = null;
                                }

                            }
                            catch (Exception ex)
                            {

                            }
                            b1 = null;


                            wb.ImageSize = FastReport.WatermarkImageSize.Stretch;
                            repp.Watermark = wb;
                        }
                    }
                }

                // The mail path returns before any printing or preview, so the caller gets the
                // loaded report, with its watermark, to export.
                if (issendmail)
                    return report;
                if (isdirect)
                {
                    var pd = new System.Drawing.Printing.PrinterSettings();
                    pd.PrinterName = mydbinit.TicketPrinter;
                    // Direct printing goes to the configured ticket printer without a dialog and
                    // prints nbrcopy copies.
                    report.PrintSettings.Printer = mydbinit.TicketPrinter;

                    report.PrintSettings.ShowDialog = false;
                    report.PrintSettings.Copies = nbrcopy;
                    report.Print();
                }
                else
                {
                    // The non-direct path opens the FastReport preview window.
                    report.Show();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return report;
        }

        /// <summary>
        /// Runs imprimer on the shared mydbinit.mysociete, which it may change for a print (amount
        /// in description and activite, adresse2 as adresse), then puts those three fields back as
        /// they were, even if printing fails.
        /// </summary>
        public static void imprimeravecsociete(Action<societe> imprimer)
        {
            // The same societe instance is passed to imprimer, so changes it makes to fields other
            // than these three stay after the call.
            var societe = mydbinit.mysociete;
            var olddescription = societe.description;
            var oldactivite = societe.activite;
            var oldadresse = societe.adresse;
            try
            {
                imprimer(societe);
            }
            finally
            {
                societe.description = olddescription;
                societe.activite = oldactivite;
                societe.adresse = oldadresse;
            }
        }

        /// <summary>
        /// Prints the closing report of a cash journal with the DefaultTicketCloture layout, one
        /// copy, not marked as a duplicate. Detail lines are kept only if they belong to this
        /// journal, their section is visible and they are not flagged isnotprint, and they are
        /// ordered by priorite. The result is ShowReport's return value, which is null when the
        /// layout is missing. If an exception happens before that call, the empty Report created
        /// here is returned.
        /// </summary>
        public static FastReport.Report PrintMyjournalcloture(Galvalia.Model.journalcaisse entety, bool isdirect, bool issendmail = false)
        {
            FastReport.Report report = new FastReport.Report();
            try
            {
                Galvalia.Model.journalcaisse journal = GetJournalInfoToPrint(entety);

                ObservableCollection<Galvalia.Model.journalcaissedet> mydoc = new ObservableCollection<Galvalia.Model.journalcaissedet>(Galvalia.Model.journalcaissedet.GetjournalcaissedetInfo(mycontext.journalcaissedets).Where(x => x.journalcaisseid == entety.journalcaisseid && x.sectioncloture.isvisible && x.isnotprint == false).OrderBy(x => x.priorite));
                foreach (var item in mydoc)
                {
                    // Lines whose libelle contains "Nombre" (case-sensitive) are counts and
                    // rounded to whole numbers; all others keep 3 decimals. Decimal.Round uses
                    // banker's rounding by default, so a count of 12.5 becomes 12 and 13.5 becomes
                    // 14.
                    if (item.libelle.Contains("Nombre"))
                        item.valeur = Decimal.Round(item.valeur, 0);
                    else
                        item.valeur = Decimal.Round(item.valeur, 3);
                }

                
                // The journal becomes the single master row of the report.
                ObservableCollection<Galvalia.Model.journalcaisse> journals = new ObservableCollection<Galvalia.Model.journalcaisse>();
                journals.Add(journal);
                

                report = ShowReport(new MyMasterObjectSource() { journalcaisses = journals, journalcaissedets = mydoc }, mydbinit.DefaultTicketCloture, isdirect,false,1,issendmail);



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return report;
        }
        /// <summary>
        /// Prints a cash ticket from the database views, read without tracking, rather than from
        /// the entity passed in. A null ticket returns at once. Every exception, including one from
        /// a query, is swallowed without a message. Sales print one DefaultTicket report. Returns
        /// print either a cash-refund ticket, a "Bon d'Avoir" ticket followed by a voucher, or the
        /// plain ticket.
        /// </summary>
        public static void printticket(Galvalia.Model.cticket currentCtickt, bool dupliquer, int nbrcopy, bool isdirect = true)
        {
            try
            {
                if (currentCtickt == null)
                    return;
                FastReport.Report report = new FastReport.Report();
                // Payments of type 1 for this ticket, newest first.
                ObservableCollection<Galvalia.Model.creglementsview> creglements = new ObservableCollection<Galvalia.Model.creglementsview>(mycontext.creglementsviews.AsNoTracking().Where(x => x.documentid == currentCtickt.cticketid && x.typeid == 1).OrderByDescending(x => x.creglementid));
                ObservableCollection<Galvalia.Model.cticketsview> ctickts = new ObservableCollection<Galvalia.Model.cticketsview>(mycontext.cticketsviews.AsNoTracking().Where(x => x.cticketid == currentCtickt.cticketid));
                ObservableCollection<Galvalia.Model.detcticketsview> detctickts = new ObservableCollection<Galvalia.Model.detcticketsview>(mycontext.detcticketsviews.AsNoTracking().Where(x => x.cticketid == currentCtickt.cticketid));


                // Users and sites hold the current logged-in user and site, not values read from
                // the ticket.
                MyMasterObjectSource mydoc = new MyMasterObjectSource() { cticketsviews = ctickts, detcticketsviews = detctickts, creglementsviews = creglements };
                ObservableCollection<Galvalia.Model.user> mycollectionuser = new ObservableCollection<Galvalia.Model.user>();
                mycollectionuser.Add(mydbinit.CurrentUser);

                ObservableCollection<Galvalia.Model.site> mycollectionsite = new ObservableCollection<Galvalia.Model.site>();
                mycollectionsite.Add(mydbinit.mysite);

                //--------------site
                mydoc.sites = mycollectionsite;


                mydoc.Users = mycollectionuser;

                if (creglements != null)
                {
                    // Only the latest payment's rendu decides whether change is shown. The amount
                    // received is the sum of all payments minus that change: payments of 50 and 20
                    // with 5.5 change give "## Reçu: 64.5".
                    Galvalia.Model.creglementsview reg = creglements.OrderByDescending(x => x.creglementid).FirstOrDefault();

                    if (reg != null)
                        if (reg.rendu != 0)
                        {
                            mydoc.paramstring = "## RENDU MONNAIE : " + Decimal.Round(reg.rendu, 3).ToString();
                            var totalmontant = Decimal.Round(creglements.Sum(x => x.montant), 3) - Decimal.Round(reg.rendu, 3);
                            mydoc.paramstring3 = "## Reçu: " + Decimal.Round(totalmontant, 3).ToString();
                        }
                }
                // A ticket with nothing left to pay is labelled "(P)", any other balance "(NP)".
                // For example, ticket 1234 with netapayer 0 gives "1234 (P)".
                if (currentCtickt.netapayer == 0)
                {
                    mydoc.paramstring2 = currentCtickt.cticketnumero.ToString() + " (P)";

                }
                else
                {
                    mydoc.paramstring2 = currentCtickt.cticketnumero.ToString() + " (NP)";
                }


                if (dupliquer)
                {
                    mydoc.paramstring5 = "Duplicata";
                }

                if (currentCtickt.retour == false)
                    ShowReport(mydoc, mydbinit.DefaultTicket, isdirect, dupliquer, nbrcopy);
                else
                {
                    // Return ticket: a cash refund recorded in depensesviews takes priority over
                    // the credit-voucher path.
                    bool bexiste = false;
                    //------------recherche si existe avoir-------------
                    Galvalia.Model.depensesview depensesview = mycontext.depensesviews.Where(x => x.cticketid == currentCtickt.cticketid).FirstOrDefault();

                    if (depensesview != null)
                    {
                        // Decimal.Round without a digit count rounds the refund to a whole number,
                        // so 12.5 shows as 12. This replaces any "Reçu" text set above.
                        mydoc.paramstring3 = "## Retour Argent :" + Decimal.Round(depensesview.montant).ToString();


                        ShowReport(mydoc, mydbinit.DefaultTicket, isdirect, dupliquer, nbrcopy);

                        bexiste = true;
                    }

                    else if (currentCtickt.netapayer != 0)
                    {

                        mydoc.cticketsviews = ctickts;
                        mydoc.paramstring2 = currentCtickt.cticketnumero.ToString() + " (P)";
                        mydoc.paramstring3 = "Bon d'Avoir";

                        // The "Bon d'Avoir" ticket always prints directly, whatever isdirect says.
                        ShowReport(mydoc, mydbinit.DefaultTicket, true, dupliquer, nbrcopy);

                        // This sets netapayer to its absolute value on the caller's ticket object,
                        // not on a copy.
                        currentCtickt.netapayer = Math.Abs(currentCtickt.netapayer);
                        bexiste = true;

                        ObservableCollection<Galvalia.Model.cavoirsview> cavoirs = new ObservableCollection<Galvalia.Model.cavoirsview>();

                        // The voucher amount is the absolute ticket total. The voucher then prints
                        // with the Defaultbonachat layout, always as 2 copies, ignoring nbrcopy.
                        mydoc.paramdecimal = Math.Abs(currentCtickt.totalttc);
                        string bonachatdefaut = mydbinit.Defaultbonachat;
                        ShowReport(mydoc, bonachatdefaut, isdirect, dupliquer, 2);

                    }
                    // Reached when the return has neither a refund row nor a balance, so only the
                    // plain ticket prints.
                    if (bexiste == false)
                    {
                        ShowReport(mydoc, mydbinit.DefaultTicket, isdirect, dupliquer, nbrcopy);
                    }
                    //-------------------------retour par avoir ou argent------



                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Prints a ticket from the entity graph loaded by GetTicketInfoToPrint rather than from
        /// views. It uses the ticket's own employee and user and adds the end-of-ticket message
        /// from the retail configuration in paramstring4. Exceptions are shown in a message box.
        /// </summary>
        public static void PrintMyTicketCaisse2(Galvalia.Model.cticket entety, bool isdirect, bool dupliquer, int nbrcopy)
        {
            try
            {
                Galvalia.Model.cticket ctick = GetTicketInfoToPrint(entety);

                ObservableCollection<Galvalia.Model.detcticket> detcticket = ctick.cticketdets;
                Galvalia.Model.client client = ctick.client;
                var detreg = mycontext.creglements.Where(x => x.typeid == 1 && x.documentid == ctick.cticketid);
                // Same payment filter as printticket (type 1, this ticket), passed through
                // GetfichesuivedetInfo and read without tracking.
                ObservableCollection<Galvalia.Model.creglement> creglements = new ObservableCollection<Galvalia.Model.creglement>(Galvalia.Model.creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => x.typeid == 1 && x.documentid == ctick.cticketid)).AsNoTracking());
                ObservableCollection<Galvalia.Model.employee> employee = new ObservableCollection<Galvalia.Model.employee>(mycontext.employees.AsNoTracking().Where(x => x.employeeid == entety.employeeid));
                ObservableCollection<Galvalia.Model.user> muser = new ObservableCollection<Galvalia.Model.user>(mycontext.users.Where(x => x.userid == entety.userid));

                MyMasterObjectSource mydoc = new MyMasterObjectSource() { ctickets = new ObservableCollection<Galvalia.Model.cticket> { ctick }, detctickets = detcticket, clients = new ObservableCollection<Galvalia.Model.client> { client }, creglements = creglements, Users = muser, employees = employee };

                if (creglements != null)
                {
                    Galvalia.Model.creglement reg = creglements.OrderByDescending(x => x.creglementid).FirstOrDefault();

                    if (reg != null)
                        if (reg.rendu != 0)
                        {
                            mydoc.paramstring = "## RENDU MONNAIE : " + Decimal.Round(reg.rendu, 3).ToString();
                            var totalmontant = Decimal.Round(creglements.Sum(x => x.montant), 3) - Decimal.Round(reg.rendu, 3);
                            mydoc.paramstring3 = "## Reçu: " + Decimal.Round(totalmontant, 3).ToString();
                        }
                }

                if (entety.netapayer == 0)
                {
                    mydoc.paramstring2 = entety.cticketnumero.ToString() + " (P)";

                }
                else
                {
                    mydoc.paramstring2 = entety.cticketnumero.ToString() + " (NP)";
                }



                //----------------message fin ticket-----------
                mydoc.paramstring4 = mydbinit.Getrowretailconfig("messagefinticket");
                if (dupliquer)
                {
                    mydoc.paramstring5 = "Duplicata";
                }
                // Sale ticket. With isprinttalentcticket set, the full ticket prints first, then
                // one "talentcticket" slip per distinct soufamillelibelle, each holding only that
                // group's lines and printed as one copy. Lines in groups A, A and B give the
                // ticket plus two slips: A with 2 lines and B with 1.
                if (entety.retour == false)
                {
                    //----------------------------group by sousfamille if ticket decompose--------
                    if (mydbinit.isprinttalentcticket)
                    {
                        ShowReport(mydoc, mydbinit.DefaultTicket, isdirect, dupliquer, nbrcopy);
                        foreach (var item in detcticket.Select(x => x.soufamillelibelle).Distinct())
                        {
                            mydoc.detctickets = new ObservableCollection<Galvalia.Model.detcticket>(detcticket.Where(x => x.soufamillelibelle == item));
                            ShowReport(mydoc, "talentcticket", isdirect, dupliquer, 1);
                        }
                    }
                    else
                        ShowReport(mydoc, mydbinit.DefaultTicket, isdirect, dupliquer, nbrcopy);
                }
                else
                {
                    // Return ticket. The voucher branch and the cash-refund branch are checked
                    // independently, so a ticket with both a cavoir and a depense prints both. The
                    // plain ticket prints only when neither exists.
                    bool bexiste = false;
                    //------------recherche si existe avoir-------------
                    Galvalia.Model.cavoir document = mycontext.cavoirs.Where(x => x.cticketid == entety.cticketid).FirstOrDefault();
                    if (document != null)
                    {
                        mydoc.paramstring3 = "## Bon d'Achat N°: " + document.cavoirnumero;

                        ShowReport(mydoc, mydbinit.DefaultTicket, isdirect, dupliquer, nbrcopy);
                        bexiste = true;

                        // This voucher data and the voucher message stay in mydoc, so a refund
                        // ticket printed next in the depense branch still carries them in cavoirs
                        // and paramstring4.
                        mydoc.cavoirs = new ObservableCollection<Galvalia.Model.cavoir> { document };
                        mydoc.paramstring4 = mydbinit.Getrowretailconfig("messagefinbonachat");

                        // The voucher prints as a single copy and is never marked as a duplicate.
                        ShowReport(mydoc, mydbinit.Defaultbonachat, isdirect, false, 1);

                    }
                    Galvalia.Model.depense depense = mycontext.depenses.Where(x => x.cticketid == entety.cticketid).FirstOrDefault();
                    if (depense != null)
                    {
                        // The refund is rounded to a whole number by Decimal.Round with no digit
                        // count, and this replaces the voucher-number text if that branch ran.
                        mydoc.paramstring3 = "## Retour Argent :" + Decimal.Round(depense.montant).ToString();
                        ShowReport(mydoc, mydbinit.DefaultTicket, isdirect, dupliquer, nbrcopy);
                        bexiste = true;
                    }
                    if (bexiste == false)
                    {
                        ShowReport(mydoc, mydbinit.DefaultTicket, isdirect, dupliquer, nbrcopy);
                    }
                    //-------------------------retour par avoir ou argent------
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Delegates to the view-based printticket, passing isdirect last. PrintMyTicketCaisse2 is
        /// not used on this path.
        /// </summary>
        public static void PrintMyTicketCaisse(Galvalia.Model.cticket entety, bool isdirect, bool dupliquer, int nbrcopy)
        {
            try
            {
                printticket(entety, dupliquer, nbrcopy, isdirect);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a DataTable with one column per property reported by TypeDescriptor, named by
        /// DisplayName, and one row per item. Nullable&lt;T&gt; properties are unwrapped to T
        /// because DataColumn does not accept Nullable types. Any exception, including the
        /// ArgumentNullException raised for a null source, is caught, and the method then returns
        /// null.
        /// </summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> iEnumerable)
        {
            try
            {
                if (iEnumerable == null)
                {
                    throw new ArgumentNullException("iEnumerable", "Enumerable is null");
                }

                var ret = new DataTable();

                var props = System.ComponentModel.TypeDescriptor.GetProperties(typeof(T));

                foreach (System.ComponentModel.PropertyDescriptor prop in props)
                {
                    var propType = prop.PropertyType;

                    // if nullable, get underlying type
                    if (propType.IsGenericType &&
                        propType.GetGenericTypeDefinition() == typeof(System.Nullable<>)
                        )
                    {
                        propType = propType.GetGenericArguments()[0];
                    }
                    ret.Columns.Add(prop.DisplayName, propType);
                }

                // A single value buffer is refilled for each item before its row is added, in the
                // same order as the columns.
                var _values = new object[props.Count];
                foreach (T item in iEnumerable)
                {
                    for (int i = 0; i < _values.Length; i++)
                    {
                        _values[i] = props[i].GetValue(item);
                    }
                    ret.Rows.Add(_values);
                }
                return ret;
            }
            catch (Exception ex) { }
            return null;

        }


        /// <summary>
        /// Returns 0 for a null source instead of throwing. It reads Count directly from a generic
        /// or non-generic ICollection and otherwise enumerates the whole sequence. The checked
        /// block makes a count above int.MaxValue throw OverflowException. Inside the Galvalia
        /// namespace, a parameterless Count() call on a sequence binds to this method before
        /// System.Linq's, because the enclosing namespace is searched first.
        /// </summary>
        public static int Count<TSource>(this IEnumerable<TSource> source)
        {
            if (source == null)
            {
                return 0;
            }
            var collectionoft = source as ICollection<TSource>;
            if (collectionoft != null)
            {
                return collectionoft.Count;
            }
            var collection = source as System.Collections.ICollection;
            if (collection != null)
            {
                return collection.Count;
            }
            int count = 0;
            checked
            {
                using (var e = source.GetEnumerator())
                {
                    while (e.MoveNext())
                    {
                        count++;
                    }
                }
            }
            return count;

        }

        /// <summary>
        /// Task.WhenAll enumerates the lazy Select, so every task is started at once and runs
        /// concurrently. The results come back in source order, and the returned task faults if any
        /// task faults.
        /// </summary>
        public static Task<TResult[]> SelectAsync<T, TResult>(this IEnumerable<T> list, Func<T, Task<TResult>> functionToPerform)
        {
            var tasks = list.Select(functionToPerform);
            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Appends many items while raising one Reset notification instead of one Add event per
        /// item. Items are materialized first: a null items argument throws inside the try and ends
        /// the call silently. An empty list returns without any event. CheckReentrancy runs first,
        /// so a change made from inside a CollectionChanged handler with several listeners is
        /// refused. Any reflection failure is swallowed.
        /// </summary>
        public static void InsertRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            try
            {
                var itemsList = items as List<T> ?? items.ToList();

                if (collection == null || items == null || !itemsList.Any())
                    return;

                // For a plain ObservableCollection<T>, BaseType is Collection<T>. Its non-public
                // Items property is the inner list, so adding to it raises no events until the
                // three notifications below.
                var type = collection.GetType();
                type.InvokeMember("CheckReentrancy", System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.InvokeMethod
                    , null, collection, null);
                // get the private list item
                var coll = type.BaseType.GetProperty("Items", System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.FlattenHierarchy)
                    .GetValue(collection) as IList<T>;
                //add items into the list directly IList()
                foreach (var item in itemsList)
                {
                    coll.Add(item);
                }
                //count changed event
                type.InvokeMember("OnPropertyChanged", System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.InvokeMethod
                    , null, collection, new object[]
                        {new System.ComponentModel.PropertyChangedEventArgs("Count")});
                //itm array changed event
                type.InvokeMember("OnPropertyChanged", System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.InvokeMethod
                    , null, collection, new object[]
                    { new System.ComponentModel.PropertyChangedEventArgs("Item[]") });
                //notify all the control collectionchanged to reset
                type.InvokeMember("OnCollectionChanged", System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.InvokeMethod
                    , null, collection, new object[]
                    { new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset) });

            }
            catch (Exception ex) { }
        }

        //-----------------------------------------nameetat----------
        public static string mynameetatcfacture
        {
            // The default name is used only when the field is exactly "". A null field is returned
            // as null: an empty field gives "cfacture_entete", and a field of null gives null.
            get
            {
                return _mynameetatcfacture != "" ? _mynameetatcfacture : "cfacture_entete";
            }
            set
            {
                _mynameetatcfacture = value;
            }
        }

        /// <summary>
        /// Same pattern: "" falls back to "cfacture_groupe". myetatcfacturegroupe looks up its
        /// layout with this name.
        /// </summary>
        public static string mynameetatcfacturegroupe
        {
            get
            {
                return _mynameetatcfacturegroupe != "" ? _mynameetatcfacturegroupe : "cfacture_groupe";
            }
            set
            {
                _mynameetatcfacturegroupe = value;
            }
        }



        public static string mynameetatbonsortie
        {
            get
            {
                // An empty field falls back to "bonsortie_entete", and null passes through
                // unchanged.
                return _mynameetatbonsortie != "" ? _mynameetatbonsortie : "bonsortie_entete";
            }
            set
            {
                _mynameetatbonsortie = value;
            }
        }
        //-----------------------------------------nameetat----------
        public static string mynameetatcbl
        {
            get
            {
                // An empty field falls back to "cbl_entete"; the price-less variants below use
                // their own defaults.
                return _mynameetatcbl != "" ? _mynameetatcbl : "cbl_entete";
            }
            set
            {
                _mynameetatcbl = value;
            }
        }
        public static string mynameetatcblsansprix
        {
            get
            {
                return _mynameetatcblsansprix != "" ? _mynameetatcblsansprix : "cblsansprix_entete";
            }
            set
            {
                _mynameetatcblsansprix = value;
            }
        }
        public static string mynameetatcbrsansprix
        {
            get
            {
                return _mynameetatcbrsansprix != "" ? _mynameetatcbrsansprix : "cbrsansprix_entete";
            }
            set
            {
                _mynameetatcbrsansprix = value;
            }
        }

        public static string mynameetatcdevis
        {
            get
            {
                return _mynameetatcdevis != "" ? _mynameetatcdevis : "cdevis_entete";
            }
            set
            {
                _mynameetatcdevis = value;
            }
        }

        public static string mynameetatccommande
        {
            get
            {
                return _mynameetatccommande != "" ? _mynameetatccommande : "ccommande_entete";
            }
            set
            {
                _mynameetatccommande = value;
            }
        }


        public static string mynameetatcavoir
        {
            get
            {
                return _mynameetatcavoir != "" ? _mynameetatcavoir : "cavoir_entete";
            }
            set
            {
                _mynameetatcavoir = value;
            }
        }

        public static string mynameetatcticket
        {
            get
            {
                // An empty field falls back to "cticket_entete". Tickets printed in this file use
                // mydbinit.DefaultTicket instead of this name.
                return _mynameetatcticket != "" ? _mynameetatcticket : "cticket_entete";
            }
            set
            {
                _mynameetatcticket = value;
            }
        }
        public static string mynameetatcticketsansprix
        {
            get
            {
                return _mynameetatcticketsansprix != "" ? _mynameetatcticketsansprix : "cticketsansprix_entete";
            }
            set
            {
                _mynameetatcticketsansprix = value;
            }
        }

        public static string mynameetatcbr
        {
            get
            {
                return _mynameetatcbr != "" ? _mynameetatcbr : "cbr_entete";
            }
            set
            {
                _mynameetatcbr = value;
            }
        }

        //-----------------------------------------nameetat----------
        public static string mynameetatfdevis
        {
            get
            {
                // An empty field falls back to "cfdevis_entete", as written.
                return _mynameetatfdevis != "" ? _mynameetatfdevis : "cfdevis_entete";
            }
            set
            {
                _mynameetatfdevis = value;
            }
        }

        public static string mynameetatfcommande
        {
            get
            {
                return _mynameetatfcommande != "" ? _mynameetatfcommande : "fcommande_entete";
            }
            set
            {
                _mynameetatfcommande = value;
            }
        }

        public static string mynameetatfbl
        {
            get
            {
                return _mynameetatfbl != "" ? _mynameetatfbl : "fbl_entete";
            }
            set
            {
                _mynameetatfbl = value;
            }
        }


        public static string mynameetatffacture
        {
            get
            {
                return _mynameetatffacture != "" ? _mynameetatffacture : "ffacture_entete";
            }
            set
            {
                _mynameetatffacture = value;
            }
        }


        public static string mynameetatfavoir
        {
            get
            {
                return _mynameetatfavoir != "" ? _mynameetatfavoir : "favoir_entete";
            }
            set
            {
                _mynameetatfavoir = value;
            }
        }

        public static string mynameetatfbr
        {
            get
            {
                // An empty field falls back to "fbr_entete", and null passes through unchanged.
                return _mynameetatfbr != "" ? _mynameetatfbr : "fbr_entete";
            }
            set
            {
                _mynameetatfbr = value;
            }
        }


        /// <summary>
        /// Caches the first report in mymasterreports whose libelle matches
        /// mynameetatcfacturegroupe. A miss is not cached, so each read searches again until a
        /// match is found. Changing the name after a hit does not refresh the cached report unless
        /// null is assigned here first.
        /// </summary>
        public static Model.masterreport myetatcfacturegroupe
        {
            get
            {
                try
                {
                    // If mymasterreports is null because its load failed, FirstOrDefault throws,
                    // and the catch below returns null.
                    return _myetatcfacturegroupe ?? (_myetatcfacturegroupe = mymasterreports.FirstOrDefault(x => x.libelle == mynameetatcfacturegroupe));

                }
                catch (Exception ex)
                {
                    return null;
                }

            }

            set
            {
                _myetatcfacturegroupe = value;
            }
        }

    }
}
