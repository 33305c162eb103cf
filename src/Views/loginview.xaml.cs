/*
 * Signs a user in from a password, prepares shared session state and opens the main window. A
 * click or the Enter key starts a BackgroundWorker that steps a progress bar from 1 to 100 and
 * runs myconnect halfway through. myconnect picks a user by password, loads company, rights and
 * cashier into the static mydbinit holder, checks the license and trial period, and logs the
 * session. When the worker finishes, the form reads mydbinit.Isconnect and the fields txterror and
 * isverifdemo to either open MainWindow or show an error and re-enable input. Two repair routines
 * rewrite payment and convention rows inside transactions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : Window,IDisposable
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until first use so Dispose only releases a
        /// context that was actually created.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Created lazily on first get; the lbt sign-in path replaces it with a context built with
        /// true, so later queries in myconnect run against that context.
        /// </summary>
        protected departmentContext mycontext 
        {
            get 
            {
                return _context ??= new departmentContext();
            }
            set 
            {
                _context = value;
            }
        }

        /// <summary>
        /// Together with MyCurrentUserID, makes myconnect reload a known user by id instead of
        /// matching the typed password.
        /// </summary>
        private bool IsMiseajour;
        private int MyCurrentUserID;
        private BackgroundWorker bg;

        /// <summary>
        /// Error text left by myconnect for Bg_RunWorkerCompleted; an empty value there falls back
        /// to the generic wrong-password message.
        /// </summary>
        private string txterror = "";
        /// <summary>
        /// Reset to -1 on each attempt; the remaining trial days computed in myconnect go to
        /// mydbinit.restedemo, not here.
        /// </summary>
        private int restedemo = -1;
        /// <summary>
        /// Set when the license has expired or the trial has ended; Bg_RunWorkerCompleted checks it
        /// before txterror.
        /// </summary>
        private bool isverifdemo;
        /// <summary>
        /// Moves creglements and creglementdets rows attached to a cbl (typeid 2, documentid =
        /// cblid) onto the matching cfacture, setting typeid 0, for transferred cbl rows of one
        /// fixed client id.
        /// </summary>
        private void updatereglement()
        {
            try
            {
                // Fills mydbinit with the first site, societe and user and userid 1 before the
                // rewrite, so it runs without a signed-in session.
                mydbinit.mysite = mydbinit.mycontext.sites.FirstOrDefault();
                mydbinit.mysociete = mydbinit.mycontext.societes.FirstOrDefault();
                mydbinit.CurrentUser = mydbinit.mycontext.users.FirstOrDefault();
                mydbinit.userid = 1;
                mydbinit.mydefaultconfigs = mydbinit.mycontext.defaultconfigs.ToList();
                mydbinit.initetatname();
                // Read through mydbinit.mycontext, while all updates go through the separate dbe
                // context and its transaction.
                List<cbl> boll = mydbinit.mycontext.cbls.Where(x => x.clientid == 6486 && x.transfere).ToList();
                using (departmentContext dbe = new departmentContext())
                {
                    try
                    {
                        // One transaction covers every cbl; any exception in the loop rolls back
                        // all rows rewritten so far.
                        dbe.Database.BeginTransaction();
                        foreach (var pp in boll)
                        {
                            // Rows are moved only when the cbl already has creglementdets pointing
                            // at it.
                            var reglst = dbe.creglementdets.Where(x => x.clientid == pp.clientid && x.typeid == 2 && x.documentid == pp.cblid).ToList();
                            if (reglst != null && reglst.Any())
                            {
                                // Only the first detcbl line of the cbl is followed to find its
                                // invoice line, so the invoice is taken from that line alone.
                                var lignebl = dbe.detcbls.Where(x => x.cblid == pp.cblid).FirstOrDefault();
                                if (lignebl!=null)
                                {
                                    var lignefacture = dbe.detcfactures.Where(x=>x.detcblid == lignebl.detcblid).FirstOrDefault();
                                    if (lignefacture != null)
                                    {
                                        // Invoices with netapayer of zero or less are skipped,
                                        // leaving that cbl's payments untouched.
                                        var facture = dbe.cfactures.Where(x => x.clientid == pp.clientid && x.cfactureid == lignefacture.cfactureid && x.netapayer > 0).FirstOrDefault();
                                        if (facture!=null)
                                        {
                                            // Header rows first: each creglement pointing at the
                                            // cbl is redirected to the invoice id with typeid 0.
                                            var reglements = dbe.creglements.Where(x => x.clientid == pp.clientid && x.typeid == 2 && x.documentid == pp.cblid).ToList();
                                            foreach(var rr in reglements)
                                            {
                                                // ExecuteSqlInterpolated sends the interpolated
                                                // values as parameters, and the update runs at once
                                                // instead of waiting for SaveChanges.
                                                dbe.Database.ExecuteSqlInterpolated($"update creglements set documentid={facture.cfactureid},typeid=0 where  creglementid={rr.creglementid}");
                                            }
                                            // Detail rows are reloaded with the same filter; for
                                            // each one its parent creglement also gets typeid 0
                                            // before the detail itself is redirected.
                                            var reglementdets = dbe.creglementdets.Where(x => x.clientid == pp.clientid && x.typeid == 2 && x.documentid == pp.cblid).ToList();
                                            foreach (var reg in reglementdets)
                                            {
                                                dbe.Database.ExecuteSqlInterpolated($"update creglements set typeid=0 where  creglementid={reg.creglementid} and clientid={reg.clientid}");
                                                dbe.Database.ExecuteSqlInterpolated($"update creglementdets set documentid={facture.cfactureid},typeid=0 where  creglementdetid={reg.creglementdetid} and clientid={reg.clientid}");
                                            }
                                            dbe.SaveChanges();

                                        }


                                    }
                                }
                                
                            }
                        }
                        // Reached only when every cbl was handled without an exception.
                        dbe.Database.CommitTransaction();
                    }
                    catch (Exception err)
                    {
                        dbe.Database.RollbackTransaction();
                    }
                }
            }
            catch (Exception err)
            {
            }
        }
        /// <summary>
        /// Sets up the worker and puts the caret in the password box.
        /// </summary>
        public LoginView()
        {
            try
            {
                InitializeComponent();
                bg = new BackgroundWorker();
                bg.DoWork += Bg_DoWork;
                bg.ProgressChanged += Bg_ProgressChanged;
                bg.RunWorkerCompleted += Bg_RunWorkerCompleted;
                // Must be true, or the ReportProgress calls in Bg_DoWork throw
                // InvalidOperationException.
                bg.WorkerReportsProgress = true;
                this.mypassword.Focus();
                this.mypassword.SelectAll();
               
            }
            catch (Exception err)
            {
                DXMessageBox.Show(err.Message);
            }
        }
        /// <summary>
        /// Gives bonconventions a marchenumero made of the two-digit year and a three-digit counter
        /// that restarts each year, one number per client and calendar day.
        /// </summary>
        private void updatemarcheconvention()
        {
            try
            {
                // Loads all rows untracked and groups in memory by client and the date part of
                // datecreation; each group becomes a bare bonconvention holding only those two
                // keys. OrderBy is stable, so groups on the same day keep their order of first
                // appearance.
                var bclst = mydbinit
                 .mycontext
                 .bonconventions
                 .AsNoTracking()
                 .ToList()
                 .
                 GroupBy(x => new
                 {
                     x.clientid,
                     Date = x.datecreation.Date
                 }).
                 Select(x => new bonconvention()
                 {
                     clientid = x.Key.clientid,
                     datecreation = x.Key.Date
                 }).OrderBy(x => x.datecreation).
                 ToList();
                // year starts at 0 so the first group always opens a new year and sets compt to 1.
                int year = 0, compt = 0, marchenumero = 0;
                using (departmentContext dbe = new departmentContext())
                {
                    try
                    {
                        dbe.Database.BeginTransaction();
                        foreach (var bcmarche in bclst)
                        {

                            // A change of year restarts the counter, which works because the list
                            // is sorted by date.
                            if (bcmarche.datecreation.Year != year)
                            {
                                year = bcmarche.datecreation.Year;
                                compt = 1;
                            }
                            // Example: the third group in a year ending in 24 gives "24" + "003",
                            // so 24003. A counter above 999 is not cut off by PadLeft, so the
                            // 1000th group gives 241000.
                            marchenumero = int.Parse(year.ToString().Substring(2, 2) + compt.ToString().PadLeft(3, '0'));
                            // datecreation::date casts to a date in PostgreSQL, so every row of
                            // that client on that day gets the same number whatever its time.
                            dbe.Database.ExecuteSqlInterpolated($"update bonconventions set marchenumero={marchenumero} where  clientid={bcmarche.clientid} and datecreation::date={bcmarche.datecreation}");
                            dbe.SaveChanges();
                            compt++;
                        }
                        // Numbers are committed only after every group succeeds; an exception
                        // rolls back the whole renumbering.
                        dbe.Database.CommitTransaction();
                    }
                    catch (Exception err)
                    {
                        dbe.Database.RollbackTransaction();
                    }
                }
                
                

            }
            catch (Exception err)
            {


            }
        }
        /// <summary>
        /// Runs on the UI thread after Bg_DoWork ends and reads the results myconnect left in
        /// mydbinit and in the form's fields.
        /// </summary>
        private void Bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (mydbinit.Isconnect)
                {
                    // Before the main window opens, an update check runs when the app is not in
                    // caisse mode, updates are enabled for the societe, and the running assembly
                    // version differs from appversion.
                    if (!mydbinit.iscaisse && mydbinit.mysociete.appupdate && (System.Windows.Application.ResourceAssembly.GetName().Version.ToString() != mydbinit.mysociete.appversion))
                    {
                        VersionUpdater.CheckForUpdate();

                    }
                    // The main window is shown before this login window closes, so the application
                    // still has an open window throughout.
                    var win = new MainWindow();
                    win.Show();

                    this.Close();
                }
                else
                {
                    // Message priority: expired license or trial first, then any error text from
                    // myconnect, then the default wrong-password text.
                    if (isverifdemo)
                    {
                        DXMessageBox.Show("License expirée !");
                    }
                    else if (!string.IsNullOrEmpty(txterror))
                    {
                        DXMessageBox.Show(txterror);
                    }
                    else
                    {
                        DXMessageBox.Show("Mot de Passe Incorrect");
                    }
                    // Resets the form for a new attempt, undoing what buttonbuscar_Click disabled.
                    cpb.Value = 0;
                    mypassword.Password = "";
                    buttonbuscar.IsEnabled = true;
                    mypassword.IsEnabled = true;
                    this.mypassword.Focus();
                    this.mypassword.SelectAll();
                }
            }
            catch (Exception err)
            {
                DXMessageBox.Show(err.Message);
                buttonbuscar.IsEnabled = true;
                mypassword.IsEnabled = true;

            }

        }



        /// <summary>
        /// Runs on a worker thread: 100 steps of 10 ms each with myconnect at step 50, so sign-in
        /// takes at least about one second plus the database work.
        /// </summary>
        private void Bg_DoWork(object sender, DoWorkEventArgs e)
        {
            for (int i = 1; i <= 100; i++)
            {
                (sender as BackgroundWorker).ReportProgress(i);
                Thread.Sleep(10);
                if (i == 50)
                {
                    myconnect();
                }
            }
        }
        /// <summary>
        /// Raised on the UI thread, so the progress bar can be set directly.
        /// </summary>
        private void Bg_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            cpb.Value = e.ProgressPercentage;
        }
        /// <summary>
        /// tbPassword is a placeholder shown only while the password box is empty.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(this.mypassword.Password))
                {
                    this.tbPassword.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.tbPassword.Visibility = Visibility.Visible;

                }
            }
            catch (Exception err)
            {
            }
        }
        /// <summary>
        /// Sets mydbinit and the fields txterror and isverifdemo; success is shown only by
        /// mydbinit.Isconnect being true.
        /// </summary>
        private void myconnect()
        {
            // Clears the results of a previous attempt so stale messages are not shown again.
            txterror = "";
            isverifdemo = false;
            restedemo = -1;
            try
            {

                // Reads the setting before Migrate, so it comes from the schema as it was before
                // migrating.
                mydbinit.Istaillecouleur = mycontext.defaultconfigs.FirstOrDefault(x => x.paramname == "istaillecouleur" && x.paramvalue == "true") != null;

                // Brings the database schema up to date before any user lookup.
                mycontext.Database.Migrate();


                user myuser = null;
                // With a held user id and IsMiseajour set, that user is reloaded and the password
                // is not checked.
                if (MyCurrentUserID != 0 && IsMiseajour)
                {
                    myuser = mycontext.users.AsNoTracking().FirstOrDefault(x => x.userid == MyCurrentUserID);
                    if (myuser.employeeid.HasValue)
                    {
                        mydbinit.mycaissier = mycontext.employees.Where(x => x.employeeid == myuser.employeeid).FirstOrDefault();
                    }
                    else
                    {
                        mydbinit.mycaissier = mycontext.employees.Where(x => x.name == "Admin").FirstOrDefault();

                    }
                }
                else
                {
                    var toda = DateTime.Now.ToString("ddMMyyyy");
                    // A password of "0" followed by today's date as ddMMyyyy selects the Admin
                    // user and sets isroot and modearchivebl 1.
                    if (mypassword.Password == "0"+ DateTime.Now.ToString("ddMMyyyy"))
                    {

                        myuser = mycontext.users.AsNoTracking().FirstOrDefault(x => x.login == "Admin");
                        mydbinit.isroot = true;
                        mydbinit.modearchivebl = 1;
                    }
                    else if (mypassword.Password.ToLower().StartsWith("lbt"))
                    {
                        // The first three characters are removed and the rest is matched against
                        // stored passwords.
                        var psww = mypassword.Password.Remove(0, 3);
                        myuser = mycontext.users.AsNoTracking().FirstOrDefault(x => x.password == psww);
                        if (myuser!= null)
                        {
                            var importbase = mycontext.defaultconfigs.FirstOrDefault(x => x.paramname == "baseimport");
                            if (importbase != null)
                            {
                                mydbinit.baseimport = importbase.paramvalue;
                            }
                            var importport = mycontext.defaultconfigs.FirstOrDefault(x => x.paramname == "portimport");
                            if (importport != null)
                            {
                                mydbinit.portimport = importport.paramvalue;
                            }
                            var importip = mycontext.defaultconfigs.FirstOrDefault(x => x.paramname == "ipimport");
                            if (importip != null)
                            {
                                mydbinit.ipimport = importip.paramvalue;
                            }
                            // After a match, the import settings are copied into mydbinit,
                            // issecondbase is set and mycontext is switched to a new context built
                            // with true and migrated; later lookups in this method use it.
                            mydbinit.issecondbase = true;
                            mycontext = new departmentContext(true);
                            mycontext.Database.Migrate();
                        }
                        
                    }
                    else if (mypassword.Password.ToLower().StartsWith("#@#@"))
                    {
                        // Removes the four-character prefix before matching and sets modearchivebl
                        // 1 for the session.
                        var psww = mypassword.Password.Remove(0, 4);
                        myuser = mycontext.users.AsNoTracking().FirstOrDefault(x => x.password == psww);
                        mydbinit.modearchivebl = 1;
                    }
                    else
                    {
                        // Default path: an exact match on the stored password; with no match
                        // myuser stays null and the else branch reports the error.
                        myuser = mycontext.users.AsNoTracking().FirstOrDefault(x => x.password == mypassword.Password);
                    }
                }
                
                // Null here, also after a failed lbt or #@#@ match, means a wrong password.
                if (myuser != null)
                {
                    if (myuser.employeeid.HasValue)
                    {
                        mydbinit.mycaissier = mycontext.employees.Where(x => x.employeeid == myuser.employeeid).FirstOrDefault();
                    }
                    else
                    {
                        mydbinit.mycaissier = mycontext.employees.Where(x => x.name == "Admin").FirstOrDefault();

                    }
                  
                    mydbinit.mysociete = mycontext.societes.AsNoTracking().FirstOrDefault();
                    // The rights are attached to the user object too, so code that reads
                    // CurrentUser.userdroit sees them.
                    mydbinit.CurrentUserdroit = mycontext.userdroits.AsNoTracking().FirstOrDefault(x => x.userdroitid == myuser.userdroitid);
                    myuser.userdroit = mydbinit.CurrentUserdroit;
                    // Users marked notbackoffice are refused before CurrentUser and Isconnect are
                    // set.
                    if (mydbinit.CurrentUserdroit.notbackoffice)
                    {
                        txterror = "Accès non autorisé";
                        return;
                    }

                    mydbinit.CurrentUser = myuser;
                    mydbinit.userid = myuser.userid;
                    // With an expired license only isroot continues; others return with
                    // isverifdemo set and Isconnect unchanged.
                    if (mydbinit.mysociete.licenseexpired)
                    {
                        isverifdemo = true;
                        if (!mydbinit.isroot)
                        {
                            return;
                        }
                    }
                    // The trial ends periodeessai days after debutdemo.
                    if (mydbinit.mysociete.isdemo)
                    {
                        var datefinessai = mydbinit.mysociete.debutdemo.AddDays(mydbinit.mysociete.periodeessai);
                        if (datefinessai.Date < DateTime.Now.Date)
                        {
                            isverifdemo = true;
                            if (!mydbinit.isroot)
                            {
                                return;
                            }
                        }
                        else
                        {
                            // Counts the current day: if the trial ends two days after today, 2 +
                            // 1 gives 3 days remaining.
                            mydbinit.restedemo = (datefinessai.Date - DateTime.Now.Date).Days + 1;
                        }
                    }
                    // initData and initetatname run only on the first successful sign-in while
                    // Isconnect is still false.
                    if (!mydbinit.Isconnect)
                    {
                        mycontext.initData();
                        mydbinit.initetatname();
                        mydbinit.lookup_with_search = false;
                    }
                    // Set before session logging, so a logging failure, which is caught and
                    // ignored, still lets the login succeed.
                    mydbinit.Isconnect = true;
                    try
                    {
                        mydbinit.changeuser(mydbinit.CurrentUser);
                        using (departmentContext mydbinitbase = new departmentContext())
                        {
                            try
                            {
                                // Uses the raw connection of a separate short-lived context, so
                                // the session statement does not touch mycontext.
                                var conmat = mydbinitbase.Database.GetDbConnection();
                                conmat.Open();
                                var mycom = conmat.CreateCommand();
                                // Switches the session to mydbinit.userconnection in lower case,
                                // with single quotes doubled inside the quoted value.
                                mycom.CommandText = "SET SESSION AUTHORIZATION '" + mydbinit.userconnection.ToLower().Replace("'", "''") + "'";
                                mycom.ExecuteNonQuery();
                                conmat.Close();

                                // Reopened, then the row for this backend's own pid is read from
                                // pg_stat_activity.
                                conmat.Open();
                                var xx = conmat.CreateCommand();
                                xx.CommandText = "SELECT * FROM pg_stat_activity WHERE state = 'active' AND pid = pg_backend_pid() ";
                                xx.ExecuteNonQuery();
                                var reader = xx.ExecuteReader();
                                var mylogex = new loggedaction();
                                // Each row read overwrites the same log object, and modeaction "O"
                                // marks it as a session opening. With no rows it is still saved
                                // with only default values.
                                while (reader.Read())
                                {
                                    var datname = reader["datname"];
                                    var usename = reader["usename"];
                                    var application_name = reader["application_name"];
                                    var client_hostname = reader["client_hostname"];
                                    var client_port = reader["client_port"];
                                    var client_addr = reader["client_addr"];
                                    var backend_start = reader["backend_start"];
                                    var query_start = reader["query_start"];
                                    var query = reader["query"];
                                    var state = reader["state"];
                                    mylogex.username = usename.ToString();
                                    mylogex.applicationname = application_name.ToString();
                                    mylogex.clientname = client_hostname.ToString();
                                    mylogex.clientport = client_port.ToString();
                                    mylogex.clientadresse = client_addr.ToString();
                                    mylogex.actiondate = Convert.ToDateTime(backend_start);
                                    mylogex.modeaction = "O";
                                    mylogex.modelibelle = "Ouverture Session ";
                                }
                                conmat.Close();
                                mydbinitbase.loggedactions.Add(mylogex);
                                mydbinitbase.SaveChanges();
                            }
                            catch (Exception err)
                            {

                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
                else
                {
                    // Read by Bg_RunWorkerCompleted when isverifdemo is false.
                    txterror = "Mot de Passe Incorrect";

                }

            }
            catch (Exception err)
            {
                // Any exception during sign-in leaves Isconnect unchanged and its message becomes
                // the text shown afterwards.
                txterror = err.Message;
                DXMessageBox.Show(err.Message);
            }
        }


        /// <summary>
        /// Starts the sign-in worker; an empty password does nothing.
        /// </summary>
        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(mypassword.Password))
                {
                    // Input is disabled so the worker cannot be started again while busy, since
                    // RunWorkerAsync throws in that case; Bg_RunWorkerCompleted re-enables it.
                    buttonbuscar.IsEnabled = false;
                    mypassword.IsEnabled = false;
                    cpb.Value = 0;
                    cpb.Maximum = 100;
                    bg.RunWorkerAsync();
                }
            }
            catch (Exception err)
            {
                DXMessageBox.Show(err.Message);
                buttonbuscar.IsEnabled = true;
                mypassword.IsEnabled = true;
            }
        }

        /// <summary>
        /// Enter anywhere in the grid acts like clicking the login button; the click handler
        /// ignores its event arguments, so null is passed.
        /// </summary>
        private void Grid_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key==System.Windows.Input.Key.Enter)
                {
                    buttonbuscar_Click(sender, null);
                }
            }
            catch (Exception err)
            {
                DXMessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Releases only the lazily created context; a null field means no context was ever
        /// created.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _context?.Dispose();
            }
            catch (Exception err)
            {
            }
            
        }

        /// <summary>
        /// Moves the window by the drag deltas reported by the thumb.
        /// </summary>
        private void Thumb_OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                this.Left = this.Left + e.HorizontalChange;
                this.Top = this.Top + e.VerticalChange;
            }
            catch (Exception err)
            { }
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// When langueid is 1, button and placeholder texts come from the Viewarabe resources;
        /// otherwise the XAML texts remain.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mydbinit.langueid == 1)
                {
                    buttonbuscar.Content = Viewarabe.Login;
                    tbPassword.Text = Viewarabe.EntrezMotDePasse;
                }
            }
            catch (Exception err)
            {
                DXMessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// DragMove throws unless the left mouse button is down, so that exception is caught and
        /// ignored.
        /// </summary>
        private void LayoutRoot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception err)
            { }
        }
    }
}
