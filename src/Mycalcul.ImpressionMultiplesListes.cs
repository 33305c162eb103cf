/*
 * Builds the application's printed reports in two ways. The batch methods replace the shared
 * MergedReport with a new Report and open a progress dialog sized at ten steps per record. They
 * then call a single-document print method for each record and show MergedReport's prepared pages
 * in one modal CustomPreview window, setting MergedReport back to null in finally. The list,
 * journal and statement methods put their data into a new MyMasterObjectSource, set the matching
 * collection and any paramstring or paramdecimal values, and pass it to ShowReport with a report
 * name. A few methods first enrich the data through the shared mycontext, and the customer invoice
 * batch can write a print date to the database after its preview closes.
 */
using FastReport;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Galvalia.Views.MasterReport;
using Galvalia.Views;
using Galvalia.ViewModels;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Prints every record of prod as one batch. PrintMycavoir runs for each record with the
        /// flags true, false, and the pages MergedReport holds after the loop appear in a single
        /// modal preview.
        /// </summary>
        public static void PrintMycavoirmultiple(
    System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.cavoir> prod)
        {
      
            // The dialog is created before the try block so that both catch and finally can close
            // it, whichever step fails.
            var progressDialog = new ProgressDialog();

            try
            {
                int increment = 0;
                // Replacing the shared MergedReport here discards any pages left from an earlier
                // batch. Because finally sets it back to null, MergedReport is non-null only while
                // a batch is running.
                MergedReport = new Report(); // Initialisez MergedReport avant les opérations
                // The maximum is ten times the record count, matching the step of 10 per record
                // below. With 4 records the maximum is 40 and the updates go 10, 20, 30, 40. With
                // an empty collection the maximum is 0, the loop never runs, and execution goes
                // straight to the preview step.
                progressDialog.SetProgressProprity(1, prod.Count * 10);
                progressDialog.Show();
                foreach (var rec in prod)
                {
                    // The counter is raised before the print call, so the bar counts a record as
                    // done as soon as its printing starts. After the last record it equals the
                    // maximum set above.
                    increment += 10;
                    progressDialog.UpdateProgress(increment);
                    PrintMycavoir(rec, true, false);
                }

                // Afficher le rapport fusionné local
                var previewWindow = new CustomPreview();
                // The prepared pages are routed into the control hosted by the custom window.
                // ShowDialog then blocks until the user closes the preview, and only after that
                // does finally reset MergedReport.
                MergedReport.Preview = previewWindow.previewcontrol;
                MergedReport.ShowPrepared();
                previewWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                // An exception from the loop or the preview is not passed on, so the caller
                // returns normally. The dialog is closed here and again in finally.
                progressDialog?.Close();
            }
            finally
            {
                progressDialog?.Close();
                // This runs after the preview window has closed, whether or not an exception
                // occurred, so the merged pages are released once the batch ends.
                MergedReport = null;
            }
        }
        /// <summary>
        /// Same batch flow as PrintMycavoirmultiple, applied to tickets. PrintMycticket is called
        /// with the flags false, true for each record.
        /// </summary>
        public static void PrintMycticketmultiple(
    System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.cticket> prod)
        {

            var progressDialog = new ProgressDialog();

            try
            {
                var results = new Report[prod.Count];
                Report rpt = new Report();
                int increment = 0;
                MergedReport = new Report(); // Initialisez MergedReport avant les opérations
                // Same sizing as the other batches: the maximum is ten per ticket, so 3 tickets
                // give 30.
                progressDialog.SetProgressProprity(1, prod.Count * 10);
                progressDialog.Show();
                foreach (var rec in prod)
                {
                    increment += 10;
                    progressDialog.UpdateProgress(increment);
                    PrintMycticket(rec, false, true);
                }

                // Afficher le rapport fusionné local
                var previewWindow = new CustomPreview();
                MergedReport.Preview = previewWindow.previewcontrol;
                MergedReport.ShowPrepared();
                previewWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                progressDialog?.Close();
            }
            finally
            {
                progressDialog?.Close();
                MergedReport = null;
            }
        }

        /// <summary>
        /// Same batch flow for cblt records. PrintMycblt receives the three flags false, false,
        /// true for each record.
        /// </summary>
        public static void PrintMycbltmultiple(
System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.cblt> prod)
        {
            var progressDialog = new ProgressDialog();

            try
            {
                var results = new Report[prod.Count];
                Report rpt = new Report();
                int increment = 0;
                MergedReport = new Report(); // Initialisez MergedReport avant les opérations
                // With an empty collection the maximum is 0 and the preview step still runs on the
                // new, empty MergedReport.
                progressDialog.SetProgressProprity(1, prod.Count * 10);
                progressDialog.Show();
                foreach (var rec in prod)
                {
                    increment += 10;
                    progressDialog.UpdateProgress(increment);
                    PrintMycblt(rec, false, false, true);
                }

                // Afficher le rapport fusionné local
                var previewWindow = new CustomPreview();
                MergedReport.Preview = previewWindow.previewcontrol;
                MergedReport.ShowPrepared();
                previewWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                progressDialog?.Close();
            }
            finally
            {
                progressDialog?.Close();
                MergedReport = null;
            }
        }

        /// <summary>
        /// Same batch flow for cbl records. PrintMycbl receives the four flags false, false, true,
        /// false for each record.
        /// </summary>
        public static void PrintMycblmultiple(
System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.cbl> prod)
        {
            var progressDialog = new ProgressDialog();

            try
            {
                var results = new Report[prod.Count];
                Report rpt = new Report();
                int increment = 0;
                MergedReport = new Report(); // Initialisez MergedReport avant les opérations
                progressDialog.SetProgressProprity(1, prod.Count * 10);
                progressDialog.Show();
                foreach (var rec in prod)
                {
                    increment += 10;
                    progressDialog.UpdateProgress(increment);
                    PrintMycbl(rec, false, false, true, false);
                }

                // Afficher le rapport fusionné local
                var previewWindow = new CustomPreview();
                MergedReport.Preview = previewWindow.previewcontrol;
                MergedReport.ShowPrepared();
                previewWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                progressDialog?.Close();
            }
            finally
            {
                progressDialog?.Close();
                MergedReport = null;
            }
        }

        /// <summary>
        /// Same batch flow for favoir records. PrintMyfavoir is called with the flags false, true.
        /// </summary>
        public static void PrintMyfavoirmultiple(
System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.favoir> prod)
        {
            var progressDialog = new ProgressDialog();

            try
            {
                var results = new Report[prod.Count];
                Report rpt = new Report();
                int increment = 0;
                MergedReport = new Report(); // Initialisez MergedReport avant les opérations
                progressDialog.SetProgressProprity(1, prod.Count * 10);
                progressDialog.Show();
                foreach (var rec in prod)
                {
                    increment += 10;
                    progressDialog.UpdateProgress(increment);
                    PrintMyfavoir(rec, false, true);
                }

                // Afficher le rapport fusionné local
                var previewWindow = new CustomPreview();
                MergedReport.Preview = previewWindow.previewcontrol;
                MergedReport.ShowPrepared();
                previewWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                progressDialog?.Close();
            }
            finally
            {
                progressDialog?.Close();
                MergedReport = null;
            }
        }
        /// <summary>
        /// Same batch flow for ffacture records. PrintMyffacture is called with the flags false,
        /// true.
        /// </summary>
        public static void PrintMyffacturemultiple(
System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.ffacture> prod)
        {
            var progressDialog = new ProgressDialog();

            try
            {
                var results = new Report[prod.Count];
                Report rpt = new Report();
                int increment = 0;
                MergedReport = new Report(); // Initialisez MergedReport avant les opérations
                progressDialog.SetProgressProprity(1, prod.Count * 10);
                progressDialog.Show();
                foreach (var rec in prod)
                {
                    increment += 10;
                    progressDialog.UpdateProgress(increment);
                    PrintMyffacture(rec, false, true);
                }

                // Afficher le rapport fusionné local
                var previewWindow = new CustomPreview();
                MergedReport.Preview = previewWindow.previewcontrol;
                MergedReport.ShowPrepared();
                previewWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                progressDialog?.Close();
            }
            finally
            {
                progressDialog?.Close();
                MergedReport = null;
            }
        }
        /// <summary>
        /// Same batch flow for fbr records. PrintMyfbr is called with the flags false, true.
        /// </summary>
        public static void PrintMyfbrmultiple(
System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.fbr> prod)
        {
            var progressDialog = new ProgressDialog();

            try
            {
                var results = new Report[prod.Count];
                Report rpt = new Report();
                int increment = 0;
                MergedReport = new Report(); // Initialisez MergedReport avant les opérations
                progressDialog.SetProgressProprity(1, prod.Count * 10);
                progressDialog.Show();
                foreach (var rec in prod)
                {
                    increment += 10;
                    progressDialog.UpdateProgress(increment);
                    PrintMyfbr(rec, false, true);
                }

                // Afficher le rapport fusionné local
                var previewWindow = new CustomPreview();
                MergedReport.Preview = previewWindow.previewcontrol;
                MergedReport.ShowPrepared();
                previewWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                progressDialog?.Close();
            }
            finally
            {
                progressDialog?.Close();
                MergedReport = null;
            }
        }
        /// <summary>
        /// Same batch flow for fbl records. PrintMyfbl is called with the flags false, true.
        /// </summary>
        public static void PrintMyfblmultiple(
System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.fbl> prod)
        {
            var progressDialog = new ProgressDialog();

            try
            {
                var results = new Report[prod.Count];
                Report rpt = new Report();
                int increment = 0;
                MergedReport = new Report(); // Initialisez MergedReport avant les opérations
                progressDialog.SetProgressProprity(1, prod.Count * 10);
                progressDialog.Show();
                foreach (var rec in prod)
                {
                    increment += 10;
                    progressDialog.UpdateProgress(increment);
                    PrintMyfbl(rec, false, true);
                }

                // Afficher le rapport fusionné local
                var previewWindow = new CustomPreview();
                MergedReport.Preview = previewWindow.previewcontrol;
                MergedReport.ShowPrepared();
                previewWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                progressDialog?.Close();
            }
            finally
            {
                progressDialog?.Close();
                MergedReport = null;
            }
        }

        /// <summary>
        /// Customer invoice batch. It follows the same merge-and-preview flow, varies
        /// PrintMycfacture's first flag per invoice, and can then write a shared print date to
        /// every invoice in prod.
        /// </summary>
        public static void PrintMycfacturemultiple(
System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.cfacture> prod)
        {
            var progressDialog = new ProgressDialog();

            try
            {
                var results = new Report[prod.Count];
                Report rpt = new Report();
                int increment = 0;
                MergedReport = new Report(); // Initialisez MergedReport avant les opérations
                progressDialog.SetProgressProprity(1, prod.Count * 10);
                progressDialog.Show();
                foreach (var rec in prod)
                {
                    increment += 10;
                    progressDialog.UpdateProgress(increment);
                    // The first flag is true when the invoice has a cblid or, failing that, a
                    // cticketid. It is false only when both are null. For example, an invoice with
                    // a null cblid and a set cticketid takes the second branch and passes true.
                    // Both linked branches pass identical arguments.
                    if (rec.cblid!=null)
                    {
                        PrintMycfacture(rec, true, false, false, true);
                    }
                    else if (rec.cticketid != null)
                    {
                        PrintMycfacture(rec, true, false, false, true);
                    }
                    else
                    {
                        PrintMycfacture(rec, false, false, false, true);
                    }
                   
                }

                // Afficher le rapport fusionné local
                var previewWindow = new CustomPreview();
                // The preview is shown before any database write. Closing the window is what lets
                // execution reach the print-date block.
                MergedReport.Preview = previewWindow.previewcontrol;
                MergedReport.ShowPrepared();
                previewWindow.ShowDialog();


                // The dates are written only when mydbinit.issaveprint is set. If an exception was
                // thrown earlier in the try block, control jumps to catch and this block never
                // runs, so no date is written.
                if (mydbinit.issaveprint)
                {
                    // A separate departmentContext is used for the update, not the shared
                    // mycontext, and it is disposed when the using block ends.
                    using (var context = new departmentContext())
                    {
                        try
                        {
                            DateTime mydate = DateTime.Now;




                            // The transaction makes the updates all-or-nothing: on commit every
                            // invoice in prod gets the date, and a failing update rolls back those
                            // already run. Raw SQL bypasses the change tracker, so the cfacture
                            // objects in prod keep their previous dateimpression values in memory.
                            context.Database.BeginTransaction();

                            // The loop covers all of prod, whichever branch chose the flag above.
                            foreach (var cfacture in prod)
                            {
                                // Every invoice in the batch gets the same timestamp, taken once
                                // before the loop, so all rows printed together share one print
                                // date. Values go in through ExecuteSqlRaw's
                                // {0}/{1} placeholders, which become parameters rather than being
                                // spliced into the SQL text.
                                context.Database.ExecuteSqlRaw("update cfactures set dateimpression={0} where cfactureid={1}", mydate, cfacture.cfactureid);
                            }

                            context.Database.CommitTransaction();

                        }
                        catch (System.Exception)
                        {

                            // After the rollback the exception is dropped, so the outer catch
                            // never sees a failed date write and the method ends normally.
                            context.Database.RollbackTransaction();

                        }

                    }


                }
            }
            catch (System.Exception ex)
            {
                progressDialog?.Close();
            }
            finally
            {
                progressDialog?.Close();
                MergedReport = null;
            }
        }
        /// <summary>
        /// Passes the cfacture collection and the period text duau to the report named
        /// etattresorcfacture.
        /// </summary>
        public static void Printetattresorcfacture(System.Collections.ObjectModel.ObservableCollection<cfacture> prod, string duau)
        {
            try
            {


                // A new source object is built on each call, so no collection from a previous
                // print carries over.
                var mysource = new MyMasterObjectSource ();
                mysource.cfactures = prod;

                mysource.paramstring = duau;

                ShowReport(mysource, "etattresorcfacture");


            }
            catch (System.Exception)
            {
                // The bare throw passes any failure to the caller with its original stack trace.
                // All the list methods that use this pattern behave the same way.
                throw;
            }

        }
        /// <summary>
        /// Passes the cdevis collection and the period text duau to the report named Journalcdevis.
        /// </summary>
        public static void PrintMycdevisliste(System.Collections.ObjectModel.ObservableCollection<cdevis> prod, string duau)
        {
            try
            {
                var mysource = new MyMasterObjectSource();
                mysource.cdeviss = prod;

                mysource.paramstring = duau;

                ShowReport(mysource,"Journalcdevis");
               
                
            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Passes the ccommande collection and the period text duau to the report named
        /// Journalccommande.
        /// </summary>
        public static void PrintMyccommandeliste(System.Collections.ObjectModel.ObservableCollection<ccommande> prod, string duau)
        {
            try
            {

                var mysource = new MyMasterObjectSource();
                mysource.ccommandes = prod;

                mysource.paramstring = duau;

                ShowReport(mysource, "Journalccommande");
               
               
            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Passes the cblt collection and the period text duau to the report named Journalcblt.
        /// </summary>
        public static void PrintMycbltliste(System.Collections.ObjectModel.ObservableCollection<cblt> prod, string duau)
        {
            try
            {

                var mysource = new MyMasterObjectSource();
                mysource.cblts = prod;

                mysource.paramstring = duau;

                ShowReport(mysource, "Journalcblt");
               
               
            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// The bonconventions property takes a collection, so the single record is wrapped in a
        /// one-item collection before the report named bonconvention is shown.
        /// </summary>
        public static void PrintMybonconvention(bonconvention prod)
        {
            try
            {
                var mysource = new MyMasterObjectSource();
                System.Collections.ObjectModel.ObservableCollection<bonconvention> models = new System.Collections.ObjectModel.ObservableCollection<bonconvention>();
                models.Add(prod);
                mysource.bonconventions = models;

                ShowReport(mysource, "bonconvention");

            }


            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Shows one client on the report named client, wrapping the record in a one-item
        /// collection as the source expects.
        /// </summary>
        public static void PrintMyclient(client prod)
        {
            try
            {
                // Replaces the shared mycontext with a new departmentContext. Methods that later
                // query through mycontext, such as Printsuiviccreglement and the withholding
                // lists, use this new instance.
                mycontext = new departmentContext();

                var mysource = new MyMasterObjectSource();
                System.Collections.ObjectModel.ObservableCollection<client> models = new System.Collections.ObjectModel.ObservableCollection<client>();
                models.Add(prod);
                mysource.clients = models;

                ShowReport(mysource, "client");

            }
            catch (System.Exception)
            {
                throw;
            }

        }
     
        /// <summary>
        /// Shows one fournisseur on the report named fournisseur, again wrapped in a one-item
        /// collection.
        /// </summary>
        public static void PrintMyfrs(fournisseur prod)
        {
            try
            {

                mycontext = new departmentContext();

                var mysource = new MyMasterObjectSource();
                System.Collections.ObjectModel.ObservableCollection<fournisseur> models = new System.Collections.ObjectModel.ObservableCollection<fournisseur>();
                models.Add(prod);
                mysource.fournisseurs = models;

                ShowReport(mysource, "fournisseur");


            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Lists the whole fournisseur collection on the report named Listefournisseur, after
        /// resetting the shared mycontext.
        /// </summary>
        public static void PrintMyfrsliste(System.Collections.ObjectModel.ObservableCollection<fournisseur> prod)
        {
            try
            {
                mycontext = new departmentContext();
                var mysource = new MyMasterObjectSource();

                mysource.fournisseurs = prod;
                ShowReport(mysource, "Listefournisseur");
                
            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Lists the bonconvention collection on the report named Listebonconvention, after
        /// resetting the shared mycontext.
        /// </summary>
        public static void PrintMybonconventionliste(System.Collections.ObjectModel.ObservableCollection<bonconvention> prod)
        {
            try
            {

                mycontext = new departmentContext();
                var mysource = new MyMasterObjectSource();

                mysource.bonconventions = prod;
                ShowReport(mysource, "Listebonconvention");
              
               
            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Lists the client collection on the report named Listeclient, after resetting the shared
        /// mycontext.
        /// </summary>
        public static void PrintMyclientliste(System.Collections.ObjectModel.ObservableCollection<client> prod)
        {
            try
            {
                mycontext = new departmentContext();


                var mysource = new MyMasterObjectSource();
                mysource.clients = prod;
                ShowReport(mysource, "Listeclient");

              
            }


            catch (System.Exception)
            {
                throw;
            }

        }
        


        /// <summary>
        /// Shows vbalance rows on the report named balanceencaissement. It uses the same source
        /// property as the decaissement version; only the report name differs.
        /// </summary>
        public static void printbalanceencaissement(System.Collections.ObjectModel.ObservableCollection<Model.vbalance> encaissements)
        {
            try
            {

                var mysource = new MyMasterObjectSource();
                mysource.vbalances = encaissements;


                ShowReport(mysource, "balanceencaissement");
            }


            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Shows vbalance rows on the report named balancedecaissement.
        /// </summary>
        public static void printbalancedecaissement(System.Collections.ObjectModel.ObservableCollection<Model.vbalance> decaissements)
        {
            try
            {




                var mysource = new MyMasterObjectSource();
                mysource.vbalances = decaissements;


                ShowReport(mysource, "balancedecaissement");

            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// The report name comes from the caller, so the same echeance data can be shown on
        /// different layouts. The title goes into paramstring.
        /// </summary>
        public static void printecheancier(System.Collections.ObjectModel.ObservableCollection<Galvalia.ViewModels.echeance> echeanceirs, string title, string reportname)
        {
            try
            {
                var mysource = new MyMasterObjectSource();

                mysource.paramstring = title;
                mysource.echeances = echeanceirs;
                ShowReport(mysource, reportname);

            }


            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// The report name defaults to detbalance unless the caller passes another one.
        /// </summary>
        public static void printbalance(System.Collections.ObjectModel.ObservableCollection<Model.vbalance> detbalances, string libreport = "detbalance")
        {
            try
            {
                var mysource = new MyMasterObjectSource();
                mysource.vbalances = detbalances;


                ShowReport(mysource, libreport);
            }


            catch (System.Exception)
            {
                throw;
            }

        }


        /// <summary>
        /// Builds a payment follow-up for one order. It loads the order's payments, computes the
        /// remaining balance after each payment, and shows them together with the order on the
        /// report named suiviccreglement.
        /// </summary>
        public static void Printsuiviccreglement(ccommande mycc)
        {
            try
            {
               
                var mysource = new MyMasterObjectSource();

                // Selects payments with typeid 3 whose documentid equals the order's id, reads
                // them without tracking, and sorts them by date so the balance below runs in time
                // order. It relies on the shared mycontext already holding a context.
                var mycreglement =Model.creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.typeid == 3 && x.documentid == mycc.ccommandeid)).OrderBy(x=>x.date);
                // Reloads the order from the database by id instead of using the mycc instance for
                // the report header.
                var c = Model.ccommande.GetcommandeInfo(mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == mycc.ccommandeid));
                Report rpt = new FastReport.Report();
                var results = new System.Collections.ObjectModel.ObservableCollection<creglement>(mycreglement);
                // The running balance starts from the totalttc of the passed order.
                decimal solde= mycc.totalttc;
                
                // Each payment records the balance before it in montantrs and the balance after it
                // in montant. For example, with a total of 1000 and payments of 300 then 200, the
                // first gets 1000 and 700, and the second gets 700 and 500. With no payments the
                // loop does nothing.
                foreach (var rec in results)
                {
                    rec.montantrs =  solde;
                    rec.montant = solde-rec.montantnet;
                    solde = solde - rec.montantnet;
                }
                var cc = new System.Collections.ObjectModel.ObservableCollection<ccommande>();
                // If no order matches the id, FirstOrDefault returns null and the collection holds
                // a single null entry.
                cc.Add(c.FirstOrDefault());
                mysource.creglements = results;
                mysource.ccommandes =cc;
                ShowReport(mysource, "suiviccreglement");
               
            }


            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Shows the client collection on the report named Suivieclient, after resetting the shared
        /// mycontext.
        /// </summary>
        public static void Printsuivieclient(System.Collections.ObjectModel.ObservableCollection<client> prod)
        {
            try
            {
                mycontext = new departmentContext();


                var mysource = new MyMasterObjectSource();
                mysource.clients = prod;
                ShowReport(mysource, "Suivieclient");


            }
            catch (System.Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Passes the cbl collection and the period text duau to the report named Journalcbl.
        /// </summary>
        public static void PrintMycblliste(System.Collections.ObjectModel.ObservableCollection<cbl> prod, string duau)
        {
            try
            {
                mycontext = new departmentContext();

                var mysource = new MyMasterObjectSource();
                mysource.cbls = prod;

                mysource.paramstring = duau;

                ShowReport(mysource, "Journalcbl");
               
               
            }
            catch (System.Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Passes the cbr collection and the period text duau to the report named Journalcbr.
        /// </summary>
        public static void PrintMycbrliste(System.Collections.ObjectModel.ObservableCollection<cbr> prod, string duau)
        {
            try
            {
                mycontext = new departmentContext();

                var mysource = new MyMasterObjectSource();
                mysource.cbrs = prod;

                mysource.paramstring = duau;

                ShowReport(mysource, "Journalcbr");
               
            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Passes the cticket collection and the period text duau to the report named
        /// Journalcticket.
        /// </summary>
        public static void PrintMycticketliste(System.Collections.ObjectModel.ObservableCollection<cticket> prod, string duau)
        {
            try
            {
                mycontext = new departmentContext();


                var mysource = new MyMasterObjectSource();
                mysource.ctickets = prod;

                mysource.paramstring = duau;

                ShowReport(mysource, "Journalcticket");
               
              
            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Shows client balances for the period duau on the report named solde_client. The empty
        /// catch means any failure ends the method silently, without reaching the caller.
        /// </summary>
        public static void Printsoldeclient(System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.client> clt, string duau)
        {
            try
            {
                var mysource = new MyMasterObjectSource();
                mysource.clients = clt;
                mysource.paramstring = duau;

                ShowReport(mysource, "solde_client");
                          

            }
            catch (System.Exception) { }

        }
        /// <summary>
        /// Combines the statement lines and the client collection in one source. The period balance
        /// goes into paramdecimal, which defaults to 0 when omitted.
        /// </summary>
        public static void Printreleveclt(System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.detreleveclient> prod, System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.client> clt, string duau, decimal soldeperiode = 0)
        {
            try
            {
                var mysource = new MyMasterObjectSource();
                mysource.detreleveclients = prod;
                mysource.clients = clt;
                mysource.paramdecimal = soldeperiode;
                mysource.paramstring = duau;

                ShowReport(mysource, "releve_client");         

            }
            catch (System.Exception) { }

        }
        /// <summary>
        /// Supplier counterpart of Printreleveclt. It uses the same detreleveclient line type, with
        /// fournisseurs as the header collection and releve_fournisseur as the report name.
        /// </summary>
        public static void Printrelevefrs(System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.detreleveclient> prod, System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.fournisseur> frs, string duau, decimal soldeperiode = 0)
        {
            try
            {



                var mysource = new MyMasterObjectSource();
                mysource.detreleveclients = prod;
                mysource.fournisseurs = frs;
                mysource.paramstring = duau;
                mysource.paramdecimal = soldeperiode;
                ShowReport(mysource, "releve_fournisseur");
                


            }
            catch (System.Exception) { }

        }
        /// <summary>
        /// Shows the produit collection on the report named Listearticle. Failures are not passed
        /// to the caller.
        /// </summary>
        public static void Printlistearticle(System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produit> prod)
        {
            try
            {
                var mysource = new MyMasterObjectSource();
                mysource.produits = prod;


                ShowReport(mysource, "Listearticle");

            }
            catch (System.Exception) { }

        }
        /// <summary>
        /// Both the report name and the data come from the caller, with defaults of an empty name
        /// and a null collection. The four text values are mapped to paramstring through
        /// paramstring4 in the order duau, sitelibelle, indicateurlib, indicateurlib2.
        /// </summary>
        public static void Printanalyseurgeneral(string reportlib = "", ObservableCollection<synthesevente> prod = null,
                        string duau = "", bool sansprix = false, bool showstock = false, string sitelibelle = "", string indicateurlib = "", string indicateurlib2 = "")
        {
            try
            {
                var mysource = new MyMasterObjectSource();
                mysource.syntheseventes = prod;


                mysource.paramstring = duau;
                mysource.paramstring2 = sitelibelle;
                mysource.paramstring3 = indicateurlib;
                mysource.paramstring4 = indicateurlib2;

                ShowReport(mysource, reportlib);

            }
            catch (System.Exception) { }

        }

        /// <summary>
        /// Picks one of seven sales-summary layouts from the flags and passes the same source to
        /// each. The texts fill paramstring through paramstring4.
        /// </summary>
        public static void Printsynthesevente(ObservableCollection<synthesevente> prod,
                string duau, bool sansprix = false, bool showstock = false, int modeid = 1, string sitelibelle = "", string indicateurlib = "", string performancelib = "")
        {
            try
            {
                var mysource = new MyMasterObjectSource();
                mysource.syntheseventes = prod;


                mysource.paramstring = duau;
                mysource.paramstring2 = sitelibelle;
                mysource.paramstring3 = indicateurlib;
                mysource.paramstring4 = performancelib;
                // showstock takes priority: when it is true, syntheseventestk is used and sansprix
                // and modeid are ignored.
                if (showstock)
                {
                    ShowReport(mysource, "syntheseventestk");
                    
                }
                else
                {
                    // With sansprix set, the nv layouts are used; otherwise the plain ones are.
                    // Within each family, modeid 1 selects variant 1, modeid 6 selects variant 2,
                    // and any other value selects variant 3. For example, showstock false,
                    // sansprix true and modeid 6 give syntheseventenv2.
                    if (sansprix)
                    {
                        if (modeid == 1)
                        {
                            ShowReport(mysource, "syntheseventenv1");
                         
                        }
                        else if (modeid == 6)
                        {
                            ShowReport(mysource, "syntheseventenv2");
                         
                        }
                        else
                        {
                            ShowReport(mysource, "syntheseventenv3");
                         
                        }
                    }
                    else
                    {
                        if (modeid == 1)
                        {
                            ShowReport(mysource, "synthesevente1");
                         
                        }
                        else if (modeid == 6)
                        {
                            ShowReport(mysource, "synthesevente2");
                           
                        }
                        else
                        {
                            ShowReport(mysource, "synthesevente3");
                           
                        }
                    }
                }
            }
            catch (System.Exception) { }

        }
        /// <summary>
        /// Shows dispatchingprod rows for the period duau on the report named dispoventebysite.
        /// Failures are not passed to the caller.
        /// </summary>
        public static void Printdispovente(System.Collections.ObjectModel.ObservableCollection<Galvalia.Views.dispatchingprod> prod, string duau)
        {
            try
            {

                var mysource = new MyMasterObjectSource();
                mysource.dispatchingprods = prod;


                mysource.paramstring = duau;
                ShowReport(mysource, "dispoventebysite");

            }

            catch (System.Exception) { }

        }
        /// <summary>
        /// Passes the bordereau collection and the period text duau to the report named
        /// liste_bordereau.
        /// </summary>
        public static void PrintMybordereauliste(System.Collections.ObjectModel.ObservableCollection<bordereau> prod, string duau)
        {
            try
            {
                var mysource = new MyMasterObjectSource();
                mysource.bordereaus = prod;

                mysource.paramstring = duau;
                ShowReport(mysource, "liste_bordereau");

            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// showdoc selects liste_creglement2 instead of liste_creglement; both reports receive the
        /// same data.
        /// </summary>
        public static void Printlistecreglement(System.Collections.ObjectModel.ObservableCollection<Model.creglement> prod, string duau, bool showdoc = false)
        {
            try
            {

                var mysource = new MyMasterObjectSource();
                mysource.creglements = prod;
                mysource.paramstring = duau;
                if (showdoc)
                {
                    ShowReport(mysource, "liste_creglement2");
                 
                }
                else
                {
                  
                    ShowReport(mysource, "liste_creglement");
                 
                }
            }

            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Supplier payment list. showdoc selects liste_freglement2 instead of liste_freglement,
        /// with the same data and period text.
        /// </summary>
        public static void Printlistefreglement(System.Collections.ObjectModel.ObservableCollection<Model.freglement> prod, string duau, bool showdoc = false)
        {
            try
            {
                var mysource = new MyMasterObjectSource();
                mysource.freglements = prod;


                mysource.paramstring = duau;
                if (showdoc)
                {
                    ShowReport(mysource, "liste_freglement2");
                  

                }
                else
                {
                    ShowReport(mysource, "liste_freglement");

                }

            }

            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Before printing, each fretenue in prod gets its detail lines and a text summary of the
        /// supplier invoices they reference. These values are written onto the caller's own
        /// objects.
        /// </summary>
        public static void Printlistfretenue(System.Collections.ObjectModel.ObservableCollection<fretenue> prod, string duau)
        {
            try
            {
                var mysource = new MyMasterObjectSource();

                foreach (var cc in prod)
                {
                    // Runs one untracked query per withholding through the shared mycontext. A
                    // collection of n items therefore issues n detail queries before the report
                    // opens.
                    var desdetfretenue = new System.Collections.ObjectModel.ObservableCollection<Model.detfretenue>(Model.detfretenue.GetInfo(mycontext.detfretenues.AsNoTracking().Where(x =>  x.fretenueid== cc.fretenueid)));
              
                    string lesfactureaffectes = "";
                    foreach (var detrts in desdetfretenue)
                    {
                        // Detail lines without a linked ffacture add nothing to the summary but
                        // are still kept in Detfretenues.
                        if (detrts.ffacture != null)
                        {
                            // The separator is added only once at least one entry exists, so the
                            // text never starts with it. Two invoices produce "entry1   \n
                            // entry2", where each entry is the invoice number, two spaces and the
                            // short date in the current culture.
                            if (lesfactureaffectes != "")
                            {
                                lesfactureaffectes += "   \n ";

                            }
                            lesfactureaffectes = lesfactureaffectes + detrts.ffacture.ffacturenumero.ToString() + "  " + detrts.ffacture.ffacturedate.ToShortDateString();
                        }
                     
                    }
                    cc.factureaffectes = lesfactureaffectes;
                    // The loaded details are attached so the report can reach them through each
                    // fretenue, alongside the summary text.
                    cc.Detfretenues = desdetfretenue;


                }
                mysource.fretenues = prod;


                mysource.paramstring = duau;

                ShowReport(mysource, "liste_fretenue2");


            }

            catch (System.Exception)
            {
                throw;
            }

        }
        public static void Printlisttransformation(System.Collections.ObjectModel.ObservableCollection<bontransformation> prod, string duau)
        {
            try
            {

                var mysource = new MyMasterObjectSource();
                mysource.bontransformations = prod;

                mysource.paramstring = duau;
                ShowReport(mysource, "liste_transformation");

            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Customer counterpart of Printlistfretenue. It gives each cretenue its detail lines and a
        /// summary of linked customer invoices, then shows the list on the report named
        /// liste_cretenue2.
        /// </summary>
        public static void Printlistcretenue(System.Collections.ObjectModel.ObservableCollection<cretenue> prod, string duau)
        {
            try
            {
                var mysource = new MyMasterObjectSource();

                foreach (var cc in prod)
                {
                    var desdetcretenue = new System.Collections.ObjectModel.ObservableCollection<Model.detcretenue>(Model.detcretenue.GetInfo(mycontext.detcretenues.AsNoTracking().Where(x => x.cretenueid == cc.cretenueid)));

                    string lesfactureaffectes = "";
                    foreach (var detrts in desdetcretenue)
                    {
                        // Detail lines without a linked cfacture are skipped in the summary, which
                        // keeps an empty string when none is linked.
                        if (detrts.cfacture != null)
                        {
                            if (lesfactureaffectes != "")
                            {
                                // Same separator rule as on the supplier side: it is added between
                                // entries only, never before the first one.
                                lesfactureaffectes += "   \n ";

                            }
                            lesfactureaffectes = lesfactureaffectes + detrts.cfacture.cfacturenumero.ToString() + "  " + detrts.cfacture.cfacturedate.ToShortDateString();
                        }
                           
                    }
                    cc.factureaffectes = lesfactureaffectes;
                    cc.Detcretenues = desdetcretenue;


                }
                mysource.cretenues = prod;


                mysource.paramstring = duau;

                ShowReport(mysource, "liste_cretenue2");


            }

            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Shows creglement rows on the report named liste_cretenue, with the period text duau. Any
        /// failure is rethrown to the caller.
        /// </summary>
        public static void Printretenuecreglement(System.Collections.ObjectModel.ObservableCollection<Model.creglement> prod, string duau)
        {
            try
            {
                var mysource = new MyMasterObjectSource();
                mysource.creglements = prod;
                mysource.paramstring = duau;

                ShowReport(mysource, "liste_cretenue");
            
                
              
            }
            catch (System.Exception)
            {
                throw;
            }

        }

    }

}
