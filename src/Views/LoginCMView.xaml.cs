/*
 * Signs a user in from a single password box, then opens MainWindow on success. Clicking the
 * button or pressing Enter disables the inputs and starts a BackgroundWorker that fills the cpb
 * progress bar and, halfway through, calls myconnect to migrate the database and look up the user.
 * myconnect records the outcome in the shared mydbinit state (Isconnect, CurrentUser, mysociete)
 * and in isverifdemo. The completion handler reads those values and either opens MainWindow and
 * closes this window, or shows an error and re-enables the inputs. The window is moved by dragging
 * its layout root or a thumb.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Core;
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;

namespace Galvalia.Views
{
    public partial class LoginCMView : Window, IDisposable
    {

        private departmentContext _context;

        /// <summary>
        /// Creates a context lazily on first read; myconnect assigns a fresh one on every login
        /// attempt, and Dispose releases whichever one is current.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
            }
        }
        /// <summary>
        /// IsMiseajour and MyCurrentUserID together select the by-id lookup in myconnect; when
        /// MyCurrentUserID is 0 or IsMiseajour is false, the typed password is used instead.
        /// </summary>
        bool IsMiseajour;
        int MyCurrentUserID;
        int restedemo = -1;
        BackgroundWorker bg;
        /// <summary>
        /// Set by myconnect when the license or trial blocks the login, so the completion handler
        /// can tell an expired license from a wrong password.
        /// </summary>
        private bool isverifdemo = false;
        public LoginCMView()
        {
            try
            {
                InitializeComponent();
                bg = new BackgroundWorker();
                bg.DoWork += new DoWorkEventHandler(Bg_DoWork);
                bg.ProgressChanged += new ProgressChangedEventHandler(Bg_ProgressChanged);
                bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bg_RunWorkerCompleted);
                // Must be true, or the ReportProgress calls in Bg_DoWork would throw.
                bg.WorkerReportsProgress = true;
                mypassword.Focus();
                mypassword.SelectAll();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Runs on the UI thread after Bg_DoWork; mydbinit.Isconnect is the only success signal,
        /// since myconnect returns nothing.
        /// </summary>
        private void Bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (mydbinit.Isconnect)
                {
                    if (mydbinit.mysociete.appupdate)
                    {
                        // Plain string comparison, so any difference between the running assembly
                        // version and the stored appversion, older or newer, triggers the update
                        // check.
                        if (System.Windows.Application.ResourceAssembly.GetName().Version.ToString() != mydbinit.mysociete.appversion)
                        {
                            VersionUpdater.CheckForUpdate();
                        }
                    }
                    MainWindow m = new MainWindow();
                    m.Show();
                    this.Close();
                }
                else
                {
                    if (isverifdemo)
                    {
                        DXMessageBox.Show("License expirée !");
                    }
                    else
                    {
                        DXMessageBox.Show("Mot de Passe Incorrect");
                    }
                    // Resets the form for another attempt: clears the bar and the password and
                    // re-enables the controls that buttonbuscar_Click disabled.
                    cpb.Value = 0;
                    mypassword.Password = "";
                    buttonbuscar.IsEnabled = true;
                    mypassword.IsEnabled = true;
                    mypassword.Focus();
                    mypassword.SelectAll();
                }
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                buttonbuscar.IsEnabled = true;
                mypassword.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reports 1 to 100 with a 10 ms pause at each step, about one second of delay in total,
        /// and performs the login at step 50, so the bar stops at 50 for as long as myconnect
        /// takes.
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

        private void Bg_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            cpb.Value = e.ProgressPercentage;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(mypassword.Password))
                {
                    tbPassword.Visibility = Visibility.Hidden;
                }
                else
                {
                    tbPassword.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {
            }
        }

        private void myconnect()
        {
            // Clears the previous attempt's outcome first, so a retry does not inherit an old
            // license message.
            isverifdemo = false;
            restedemo = -1;
            try
            {
                mycontext = new departmentContext();
                // Applies pending EF Core migrations before any query, so the schema is brought up
                // to date at login.
                mycontext.Database.Migrate();


                user utilisateur = null;
                if (MyCurrentUserID != 0 && IsMiseajour)
                {
                    utilisateur = mycontext.users.AsNoTracking().Where(x => x.userid == MyCurrentUserID).FirstOrDefault();
                }
                else
                {

                    // A password of "0" followed by today's date as ddMMyyyy signs in as the user
                    // whose login is Admin and sets mydbinit.isroot.
                    string mdpp = DateTime.Now.ToString("ddMMyyyy");
                    if (mypassword.Password == "0" + mdpp)
                    {
                        utilisateur = mycontext.users.AsNoTracking().Where(x => x.login == "Admin").FirstOrDefault();
                        mydbinit.isroot = true;
                    }
                    else
                    {
                        // Matches on the password alone, with no login name, and takes the first
                        // user that has it; no match leaves utilisateur null and the attempt
                        // fails.
                        utilisateur = mycontext.users.AsNoTracking().Where(x => x.password == mypassword.Password).FirstOrDefault();

                    }

                }

                if (utilisateur != null)
                {
                    // These shared values are assigned before the license checks below, so they
                    // stay set even when those checks refuse the login.
                    mydbinit.mysociete = mycontext.societes.AsNoTracking().FirstOrDefault();
                    mydbinit.CurrentUserdroit = mycontext.userdroits.AsNoTracking().Where(x => x.userdroitid == utilisateur.userdroitid).FirstOrDefault();
                    utilisateur.userdroit = mydbinit.CurrentUserdroit;
                    mydbinit.CurrentUser = utilisateur;
                    mydbinit.userid = utilisateur.userid;
                    // An expired license or trial returns early without setting Isconnect, which
                    // makes the completion handler show the license message; a root login passes
                    // both checks.
                    if (mydbinit.mysociete.licenseexpired)
                    {
                        isverifdemo = true;
                        if (!mydbinit.isroot)
                            return;

                    }
                    if (mydbinit.mysociete.isdemo)
                    {
                        DateTime datefind = mydbinit.mysociete.debutdemo.AddDays(mydbinit.mysociete.periodeessai);
                        if (datefind.Date < DateTime.Now.Date)
                        {
                            isverifdemo = true;
                            if (!mydbinit.isroot)
                                return;
                        }
                        else
                        {
                            // Counts today as a remaining day: a trial ending today gives 0 + 1 =
                            // 1, and one ending tomorrow gives 2.
                            mydbinit.restedemo = (datefind.Date - (DateTime.Now).Date).Days + 1;
                        }
                    }

                    // The initialisation runs only while Isconnect is still false, so later logins
                    // reuse what the first one set up.
                    if (!mydbinit.Isconnect)
                    {
                        mycontext.initData();
                        mydbinit.initetatname();
                        mydbinit.lookup_with_search = false;
                    }

                    mydbinit.Isconnect = true;




                }
            }
            catch (Exception ex)
            {
                // Isconnect is left unchanged, so the completion handler then reports a wrong
                // password or an expired license, depending on isverifdemo.
                DXMessageBox.Show(ex.Message);
            }

        }
        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                // An empty password does nothing and leaves the controls enabled.
                if (String.IsNullOrEmpty(mypassword.Password))
                {
                    return;
                }
                // The inputs stay disabled for the whole run and are re-enabled only by the
                // failure paths in Bg_RunWorkerCompleted or by the catch below.
                buttonbuscar.IsEnabled = false;
                mypassword.IsEnabled = false;
                cpb.Value = 0;
                cpb.Maximum = 100;
                // If the worker is still running, RunWorkerAsync throws and the catch re-enables
                // the inputs.
                bg.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                buttonbuscar.IsEnabled = true;
                mypassword.IsEnabled = true;
            }

        }

        private void Grid_KeyUp(object sender, KeyEventArgs e)
        {

            try
            {
                if (e.Key == Key.Enter)
                {

                    // Reuses the button handler; passing null is harmless because that handler
                    // reads neither argument.
                    buttonbuscar_Click(sender, null);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        //dispose  de l'obj
        public void Dispose()
        {
            try
            {
                // If no context was ever created, _context is null and the resulting exception is
                // swallowed by the empty catch.
                _context.Dispose();
            }
            catch (Exception)
            {
            }

        }

        private void Thumb_OnDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            try
            {
                // Shifts the window by the thumb's drag offset.
                this.Left += e.HorizontalChange;
                this.Top += e.VerticalChange;
            }
            catch (Exception)
            {
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void LayoutRoot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down; the empty catch ignores
                // that, so other buttons do nothing.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }
    }
}
