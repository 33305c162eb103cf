/*
 * Prints one barcode label per unit on a transfer document's lines from a stored report template,
 * then marks the transfer as printed. It also switches the database session to a per-login
 * PostgreSQL role, and it serves cached view definitions. Both print methods merge duplicate
 * product lines, fill in product details from the given list, and sort the rows. They then send
 * each label to the printer as its own single-copy job with no dialog. changeuser creates the
 * login's role or resets its password, sets the session authorization, and records the login in
 * userconnection only if every step succeeds. GetMasterview reads the shared MyMasterview cache
 * and loads an entry's sort and detail rows the first time that entry is asked for.
 */
using DevExpress.Xpf.Grid;
using FastReport;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
namespace Galvalia
{
    public static partial class mydbinit
    {
        /// <summary>
        /// Returns nothing, and errors reach the user only through a message box. Labels printed
        /// before a failure stay printed, and the transfer is then not marked, because the marking
        /// step runs only after every label has gone out.
        /// </summary>
        public static void printdirectbarcode(masterreport mymasterredport, string Myimprimante, List<Detailvente> lsdata, long docnumero, site site1, site site2, List<produitctview> lsprod, long docid)
        {
            long id= 0;
            try
            {
                // With no lines there is nothing to print, so the method leaves before any job is
                // sent and before the transfer is touched.
                if (lsdata == null || lsdata.Count() == 0)
                {
                    return;
                }
                string numerodoc = "Impression Code à Barre Transfert N° " + docnumero;
                site mysite1 = site1;
                site mysite2 = site2;
                // Lines are grouped on the pair (produitid, produit2id) and their quantities are
                // summed. For example, two lines for the same pair with qte 2 and 3 become one row
                // whose qtebarcode is 5. Each row is then left-joined to lsprod on produit2id.
                // When nothing matches, m is null and reading its members throws, which the outer
                // catch reports. The rows are then sorted by category, subfamily label, product
                // code and ordree.
                var newdata = new ObservableCollection<produitctview>((from prod in lsdata
                                                                        group prod by new { prod.produitid, prod.produit2id } into g
                                                                        select new Detailvente
                                                                        {
                                                                            produitid = g.Key.produitid,
                                                                            produit2id = g.Key.produit2id,                                                                           
                                                                            qte = g.Sum(v => v.qte),
                                                                        } into prod
                                                                        join detail in lsprod on prod.produit2id equals detail.produit2id into Details
                                                                        from m in Details.DefaultIfEmpty()
                                                                        select new { prod, m } into x
                                                                        select new produitctview
                                                                        {
                                                                            // Only the ids and the summed quantity come from the
                                                                            // grouped lines. Every descriptive field and price
                                                                            // comes from the matched lsprod row. The price after
                                                                            // discount is copied from ttc_vente, and the
                                                                            // discount is forced to zero.
                                                                            produitid = (long)x.prod.produitid,
                                                                            produitcode = x.m.produitcode,
                                                                            reference = x.m.reference,
                                                                            barcode2 = x.m.barcode2,
                                                                            produitlibelle = x.m.produitlibelle,
                                                                            produit2id = (long)x.prod.produit2id,
                                                                            tailleid = x.m.tailleid,
                                                                            taillelibelle = x.m.taillelibelle,
                                                                            couleurid = x.m.couleurid,
                                                                            couleurlibelle = x.m.couleurlibelle,
                                                                            ht_vente = x.m.ht_vente,
                                                                            ttc_vente = x.m.ttc_vente,
                                                                            ttcapresremise = x.m.ttc_vente,
                                                                            remiseduau = 0m,
                                                                            familleid = x.m.familleid,
                                                                            famillelibelle = x.m.famillelibelle,
                                                                            sousfamilleid = x.m.sousfamilleid,
                                                                            sousfamillelibelle = x.m.sousfamillelibelle,
                                                                            fournisseurid = x.m.fournisseurid,
                                                                            fournisseur = x.m.fournisseur,
                                                                            categoryid = x.m.categoryid,
                                                                            categorylibelle = x.m.categorylibelle,
                                                                            category2id = x.m.category2id,
                                                                            category2libelle = x.m.category2libelle,
                                                                            category3id = x.m.category3id,
                                                                            category3libelle = x.m.category3libelle,
                                                                            category4id = x.m.category4id,
                                                                            category4libelle = x.m.category4libelle,
                                                                            qtebarcode = x.prod.qte
                                                                        }).ToList().OrderBy(x => x.categoryid).ThenBy(x => x.sousfamillelibelle).ThenBy(x => x.produitcode).ThenBy(x => x.ordree));
                // One PrinterSettings instance is reused across every label. Only its PrinterName
                // is set inside the loop.
                PrinterSettings ps = new PrinterSettings();
           
               
                foreach(var y in newdata)
                {
                    // Counts down from the summed quantity and prints one label per unit, so a
                    // quantity of 5 gives five separate print jobs. Convert.ToInt32 rounds a
                    // fractional quantity to the nearest integer, and a zero or negative count
                    // prints nothing for that row.
                    for (int i = Convert.ToInt32(y.qtebarcode);i>0; i--)
                    {
                        ObservableCollection<barcodeprint> barcodeprints = new ObservableCollection<barcodeprint>
                    {
                        new barcodeprint
                        {
                            produitid= y.produitid,
                            produitcode=y.produitcode,
                            produitlibelle=y.produitlibelle,
                            produitlibellecourt=y.produitlibellecourt,
                            taillelibelle=y.taillelibelle,
                            couleurlibelle=y.couleurlibelle,
                            prixttc=y.ttc_vente,
                            remise=y.remiseduau,
                            prixttcapresremise=y.ttcapresremise,
                            barcode2=y.barcode2,
                            reference=y.reference
                        }
                    };
                        // A fresh data source is built for every label, holding only this one
                        // barcode row. Each site is wrapped in a one-item collection only when it
                        // is not null, so the template sees missing sites as unset collections.
                        MyMasterObjectSource mysource = new MyMasterObjectSource();
                        if (mysite1 != null)
                        {
                            mysource.sites = new ObservableCollection<site>
                            {
                                mysite1
                            };
                        }
                        if (mysite2 != null)
                        {
                            mysource.site2s = new ObservableCollection<site>
                            {
                                mysite2
                            };
                        }
                        mysource.barcodeprints = barcodeprints;
                        // When there is no template, the method leaves at the first label. Nothing
                        // is printed and the transfer is not marked.
                        if (mymasterredport == null)
                        {
                            return;
                        }
                        // The data must be registered under the name MasterreportDB before the
                        // template text is loaded, so that the template's references to that
                        // source resolve against these objects.
                        Report report = new Report();
                        List<MyMasterObjectSource> sources = new List<MyMasterObjectSource>()
                {
                    mysource
                };
                        report.RegisterData(sources, "MasterreportDB");
                        report.LoadFromString(mymasterredport.texteformat);
                        // An empty or null printer name falls back to TicketPrinter. Otherwise the
                        // caller's printer is used for both the settings object and the report.
                        if (string.IsNullOrEmpty(Myimprimante))
                        {
                            ps.PrinterName = TicketPrinter;
                            report.PrintSettings.Printer = TicketPrinter;
                        }
                        else
                        {
                            ps.PrinterName = Myimprimante;
                            report.PrintSettings.Printer = Myimprimante;
                        }
                        // No dialog is shown and exactly one copy is printed per job, so the
                        // number of labels is driven only by the loop count.
                        report.PrintSettings.ShowDialog = false;
                        report.PrintSettings.Copies = 1;
                        report.Print();
                    }
                }
                id=docid;
                using (departmentContext ctx = new departmentContext())
                {
                   
                    try
                    {
                        // Loads the transfer by its id after every label has been sent. A missing
                        // transfer is skipped without error.
                        var myutil = ctx.bontransferts.Where(x => x.bontransfertid == id).FirstOrDefault();
                        if (myutil != null)
                        {
                            myutil.libelleprint = "Imprimé";
                            // Attaching and forcing the state to Modified makes SaveChanges write
                            // all columns of the row, not just the label field. Any database error
                            // here is swallowed, so printing still counts as done.
                            ctx.bontransferts.Attach(myutil);
                            ctx.Entry(myutil).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            ctx.SaveChanges();
                        }
                    }
                    catch (Exception)
                    {
                       
                    }
                }
            }
           
            catch (Exception ex)
            {

                System.Windows.MessageBox.Show(ex.Message);
            }
            
        }
        /// <summary>
        /// Repeats the printdirectbarcode flow with the same grouping, sort, per-unit jobs and
        /// marking. The body has no await, so all printing and the database update finish on the
        /// calling thread before the task is returned. The result is always true, including on
        /// empty input, a missing template or an error that was shown in a message box.
        /// </summary>
        public static async Task<bool> printbarcode(masterreport mymasterredport,string Myimprimante, List<Detailvente> lsdata, long docnumero, site site1, site site2, List<produitctview> lsprod, long docid)
        {
            long id = 0;
            try
            {
                // Empty or null input is treated as success and returns true without printing.
                if (lsdata == null || lsdata.Count() == 0)
                {
                    return true;
                }
                string numerodoc= "Impression Code à Barre Transfert N° " + docnumero;
                site mysite1 = site1;
                site mysite2 = site2;
                // Same grouping and enrichment as in printdirectbarcode. Lines sharing (produitid,
                // produit2id) are summed into qtebarcode and joined to lsprod on produit2id, and
                // an unmatched row throws into the outer catch.
                var newdata = new ObservableCollection<produitctview>((from prod in lsdata
                        group prod by new { prod.produitid, prod.produit2id } into g
                        select new Detailvente
                        {
                            produitid = g.Key.produitid,
                            produit2id = g.Key.produit2id,
                          
                     
                            qte = g.Sum(v => v.qte),
                        } into prod
                        join detail in lsprod on prod.produit2id equals detail.produit2id into Details
                        from m in Details.DefaultIfEmpty()
                        select new { prod, m } into x
                        select new produitctview
                        {
                            produitid = (long)x.prod.produitid,
                            produitcode = x.m.produitcode,
                            reference = x.m.reference,
                            barcode2 = x.m.barcode2,
                            produitlibelle = x.m.produitlibelle,
                            produit2id = (long)x.prod.produit2id,
                            tailleid = x.m.tailleid,
                            taillelibelle = x.m.taillelibelle,
                            couleurid = x.m.couleurid,
                            couleurlibelle = x.m.couleurlibelle,
                            ht_vente = x.m.ht_vente,
                            ttc_vente = x.m.ttc_vente,
                            ttcapresremise = x.m.ttc_vente,
                            remiseduau = 0m,
                            familleid = x.m.familleid,
                            famillelibelle = x.m.famillelibelle,
                            sousfamilleid = x.m.sousfamilleid,
                            sousfamillelibelle = x.m.sousfamillelibelle,
                            fournisseurid = x.m.fournisseurid,
                            fournisseur = x.m.fournisseur,
                            categoryid = x.m.categoryid,
                            categorylibelle = x.m.categorylibelle,
                            category2id = x.m.category2id,
                            category2libelle = x.m.category2libelle,
                            category3id = x.m.category3id,
                            category3libelle = x.m.category3libelle,
                            category4id = x.m.category4id,
                            category4libelle = x.m.category4libelle,

                            qtebarcode=x.prod.qte                     
                        }).ToList().OrderBy(x => x.categoryid).ThenBy(x => x.sousfamillelibelle).ThenBy(x => x.produitcode).ThenBy(x=> x.ordree));
                PrinterSettings ps = new PrinterSettings();
                foreach (var y in newdata)
                {
                    // One single-copy job per unit of the summed quantity. The rounding and zero
                    // or negative cases behave as in printdirectbarcode.
                    for (int i = Convert.ToInt32(y.qtebarcode); i > 0; i--)
                    {
                        ObservableCollection<barcodeprint> barcodeprints = new ObservableCollection<barcodeprint>
                        {
                            new barcodeprint
                            {
                                produitid= y.produitid,
                                produitcode=y.produitcode,
                                produitlibelle=y.produitlibelle,
                                produitlibellecourt=y.produitlibellecourt,
                                taillelibelle=y.taillelibelle,
                                couleurlibelle=y.couleurlibelle,
                                prixttc=y.ttc_vente,
                                remise=y.remiseduau,
                                prixttcapresremise=y.ttcapresremise,
                                barcode2=y.barcode2,
                                reference=y.reference
                            }
                        };
                        MyMasterObjectSource mysource = new MyMasterObjectSource();
                        if (mysite1 != null)
                        {
                            mysource.sites = new ObservableCollection<site>
                            {
                                mysite1
                            };
                        }
                        if (mysite2 != null)
                        {
                            mysource.site2s = new ObservableCollection<site>
                            {
                                mysite2
                            };
                        }
                        mysource.barcodeprints = barcodeprints;
                        // A missing template ends the method with true before anything is printed
                        // or marked.
                        if (mymasterredport == null)
                        {
                            return true;
                        }
                        Report report = new Report();
                        List<MyMasterObjectSource> sources = new List<MyMasterObjectSource>()
                {
                    mysource
                };
                        report.RegisterData(sources, "MasterreportDB");
                        report.LoadFromString(mymasterredport.texteformat);
                        if (string.IsNullOrEmpty(Myimprimante))
                        {
                            ps.PrinterName = TicketPrinter;
                            report.PrintSettings.Printer = TicketPrinter;
                        }
                        else
                        {
                            ps.PrinterName = Myimprimante;
                            report.PrintSettings.Printer = Myimprimante;
                        }
                        report.PrintSettings.ShowDialog = false;
                        report.PrintSettings.Copies = 1;
                        report.Print();
                    }
                }
                // The transfer is marked as printed only after the whole loop completes. Failures
                // in this block are ignored.
                id = docid;
                using (departmentContext ctx = new departmentContext())
                {
                   
                    try
                    {
                        var myutil = ctx.bontransferts.Where(x => x.bontransfertid == id).FirstOrDefault();
                        if (myutil != null)
                        {
                            myutil.libelleprint = "Imprimé";
                            ctx.bontransferts.Attach(myutil);
                            ctx.Entry(myutil).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            ctx.SaveChanges();
                            ctx.SaveChanges();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                
                System.Windows.MessageBox.Show(ex.Message);
            }
            return true;
            }
        /// <summary>
        /// DefaultValue is component-model metadata only and does not assign the property, so it
        /// starts as null. changeuser clears it at the start and sets it to the login only when the
        /// session switch fully succeeds.
        /// </summary>
        [System.ComponentModel.DefaultValue("postgres")]
        public static string userconnection { get; set; }
        public static string passwordconnection { get; set; }
        /// <summary>
        /// Wraps a name in double quotes and doubles any quote inside, so it is read as one
        /// PostgreSQL identifier with its case kept. For example, ab"c becomes "ab""c". A null name
        /// becomes an empty quoted identifier.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
        /// <summary>
        /// Every error is swallowed. A caller can tell that the switch succeeded only by
        /// userconnection holding the login afterwards.
        /// </summary>
        public static void changeuser(user user)
        {
            try
            {
                // The built-in account is left untouched, and the comparison ignores case. A null
                // login throws here and is absorbed by the outer catch.
                if (user.login.ToLower() == "postgres")
                {
                    return;
                }
                // A role that is no superuser cannot create roles nor switch the session to them,
                // so a login after a logout connects again with the built-in account.
                userconnection = null;
                // The context's own connection is opened and closed by hand for each raw command.
                // The EF commands in between run while it is closed.
                using (departmentContext ctx = new departmentContext())
                {
                    var conn = ctx.Database.GetDbConnection();
                    try
                    {
                        conn.Open();
                        var newcmd = conn.CreateCommand();
                        // The login is passed as a parameter and lower-cased, so it matches the
                        // lower-case role names produced by the quoted CREATE USER below.
                        newcmd.CommandText = "select * from pg_catalog.pg_user pu where usename = @login";
                        var loginparam = newcmd.CreateParameter();
                        loginparam.ParameterName = "login";
                        loginparam.Value = user.login.ToLower();
                        newcmd.Parameters.Add(loginparam);
                        var reader = newcmd.ExecuteReader();
                        // When no role exists yet, the connection is closed first, which also ends
                        // the open reader. The role is then created and configured inside one
                        // transaction, so a failure part way rolls back the earlier statements.
                        if (!(reader.HasRows))
                        {
                           
                            conn.Close();

                            ctx.Database.BeginTransaction();
                        
                            // Names are built with QuoteIdentifier because role and database names
                            // cannot be sent as parameters in these statements.
                            ctx.Database.ExecuteSqlRaw(@"CREATE USER " + QuoteIdentifier(user.login.ToLower()) + " WITH PASSWORD 'CHANGE_ME_PASSWORD'");
                            ctx.Database.ExecuteSqlRaw(@"ALTER ROLE " + QuoteIdentifier(user.login.ToLower()) + " NOSUPERUSER LOGIN inherit");
                            // The database name is read from the connection, so the grant targets
                            // whichever database this context is connected to.
                            ctx.Database.ExecuteSqlRaw(@"GRANT ALL PRIVILEGES ON DATABASE " + QuoteIdentifier(conn.Database) + " TO " + QuoteIdentifier(user.login.ToLower()));
                            // Adds membership in PostgreSQL's predefined roles that allow reading
                            // and writing all tables, views and sequences.
                            ctx.Database.ExecuteSqlRaw(@"GRANT pg_read_all_data, pg_write_all_data TO " + QuoteIdentifier(user.login.ToLower()));
                            ctx.Database.CommitTransaction();
                        }
                        else
                        {
                           
                        
                            conn.Close();
                            // An existing role only has its password reset. Its privileges are not
                            // changed here.
                            ctx.Database.ExecuteSqlRaw(@"ALTER ROLE " + QuoteIdentifier(user.login.ToLower()) + " WITH PASSWORD 'CHANGE_ME_PASSWORD'");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached for failures in both branches. The error is dropped, and the
                        // session switch below is still attempted.
                        ctx.Database.RollbackTransaction();
                    }



                    try
                    {
                        conn.Open();
                        var newcmd = conn.CreateCommand();
                        // The role name is sent as a string literal with single quotes doubled, so
                        // a quote in the login cannot end the literal. This needs a connection
                        // whose account may switch session authorization.
                        newcmd.CommandText = "SET SESSION AUTHORIZATION '" + user.login.ToLower().Replace("'", "''") + "'";
                        newcmd.ExecuteNonQuery();
                        conn.Close();

                        // Reads the session and current user on a reopened connection. Each row's
                        // values are only read into locals.
                        conn.Open();
                        var newcmd2 = conn.CreateCommand();
                        newcmd2.CommandText = "SELECT  SESSION_USER, CURRENT_USER";
                        var reader = newcmd2.ExecuteReader();
                       
                        while (reader.Read())
                        {
                            var a = reader["SESSION_USER"];
                            var b = reader["CURRENT_USER"];

                        }
                        conn.Close();

                        // Sets the session's application_name and then reads it back, each on its
                        // own open and close of the connection.
                        conn.Open();
                        var newcmd3 = conn.CreateCommand();
                        newcmd3.CommandText = "SET application_name = 'Galvalia Business' ";
                        newcmd3.ExecuteNonQuery();
                        conn.Close();
                        conn.Open();
                        var newcmd4 = conn.CreateCommand();
                        newcmd4.CommandText = "show application_name";
                        var reader2 = newcmd4.ExecuteReader();
                        while (reader2.Read())
                        {
                            var c = reader2["application_name"];

                        }
                        conn.Close();
                        // Stored with the login's original case, not the lower-cased role name. It
                        // is reached only if every command above succeeded.
                        userconnection = user.login;
                    }
                    catch (Exception e)
                    {
                    }

                }
            }
            catch (Exception e)
            {
               
            }
            

        }
        /// <summary>
        /// MyMasterview maps a class name to its list of view definitions. An entry's
        /// masterviewtrie and Mymasterviewdet start out null and are filled from ctx on the first
        /// request for that entry. The lists are written back into the shared cache so that later
        /// calls skip the queries. The caller owns ctx and it is not disposed here.
        /// </summary>
        public static masterview GetMasterview(string classname, int masterid, departmentContext ctx)
            {
            try
            {
                // Returns null when the class is not cached, its list is null, or no entry has
                // this masterid.
                if (MyMasterview.ContainsKey(classname))
                {
                    var masterList = MyMasterview[classname];
                    if (masterList != null)
                    {
                        var master = masterList.Where(x => x.masterviewid == masterid).FirstOrDefault();
                        if (master != null)
                        {
                            // Only a null list triggers the query. An empty result is stored as an
                            // empty list, so an entry with no sort rows is not queried again.
                            if (master.masterviewtrie == null)
                            {
                                var referentials = ctx.masterviewtries.Where(x => x.masterviewid == masterid).ToList();
                                if (referentials != null)
                                {
                                    // The repeated lookup finds the same first matching object as
                                    // master, so this fills the cached entry in place.
                                    MyMasterview[classname].Where(x => x.masterviewid == masterid).FirstOrDefault().masterviewtrie = referentials.ToList();
                                }
                            }
                            // The detail rows are loaded the same way. The entry is then returned
                            // with both lists set.
                            if (master.Mymasterviewdet == null)
                            {
                                var mydet = ctx.masterviewdets.Where(x => x.masterviewid == masterid).ToList();
                                MyMasterview[classname].Where(x => x.masterviewid == masterid).FirstOrDefault().Mymasterviewdet = mydet.ToList();
                                return MyMasterview[classname].Where(x => x.masterviewid == masterid).FirstOrDefault();

                            }
                            return MyMasterview[classname].Where(x => x.masterviewid == masterid).FirstOrDefault();
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {

                // Any error, for example a failing query, gives null, just like a missing entry,
                // so callers cannot tell the two apart.
                return null;
            }
        }
    }
}
