/*
 * Sets up the application's main window: it shows a version label, a demo countdown, the company
 * name and the current user, all read from the shared static mydbinit state. The integer
 * constructor first runs a database login through myconnect, which fills that shared state, and
 * then builds the window. Closing the window asks for confirmation and, when a backup path is
 * configured, opens a Mybackup window. Loading the window also opens that window.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Galvalia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow

    {

        private static Assembly? executingAssembly;
        /// <summary>
        /// The executing assembly is looked up on first access and kept in the static field after
        /// that.
        /// </summary>
        public static Assembly ExecutingAssembly => executingAssembly ?? (executingAssembly = Assembly.GetExecutingAssembly());


        public string MYtitle = "";
        private static DateTime? compileDate;
        public static DateTime CompileDate
        {
            get
            {
                if (!compileDate.HasValue)
                {
                    // Uses the file creation time of the assembly on disk as the build date, and
                    // caches it for the life of the process.
                    compileDate = System.IO.File.GetCreationTime(Assembly.GetExecutingAssembly().Location);
                }

                return compileDate.GetValueOrDefault();
            }
        }
        private static DateTime RetrieveLinkerTimestamp(string filePath)
        {
            // The first 2048 bytes are read because the PE headers that hold the linker timestamp
            // sit near the start of the file.
            byte[] bb = new byte[2048];
            FileStream? fs = null;
            try
            {
                fs = new FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                fs.Read(bb, 0, 2048);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            // In the PE format, offset 60 holds the offset of the PE signature, and 8 bytes past
            // it is the COFF TimeDateStamp, counted in seconds since 1970.
            int i = System.BitConverter.ToInt32(bb, System.BitConverter.ToInt32(bb, 60) + 8);
            DateTime dd = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(i);
            // Only the whole-hour part of the local UTC offset is added, so an offset of +5:30
            // shifts the time by 5 hours.
            return dd.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dd).Hours);

        }
        public MainWindow()
        {
            try
            {
                InitializeComponent();
                // The background string is parsed by BrushConverter, so it must be a color name or
                // a hex value such as "#FF2D2D30".
                string chemin = mydbinit.menubackground;
                if (!string.IsNullOrEmpty(chemin))
                {
                    BrushConverter converter1 = new BrushConverter();
                    Brush brush1 = (Brush)converter1.ConvertFromString(chemin);
                    this.Background = brush1;
                }

                if (mydbinit.iscaisse)
                {

                    this.txtversion.Text = "XPRO CAISSE";
                }
                else
                {
                    // Month and day are not zero-padded, so a month of 3 and a day of 7 give "XPRO
                    // yyyy.3.7".
                    this.txtversion.Text = "XPRO " + CompileDate.Year.ToString() + "." + CompileDate.Month.ToString() + "." + CompileDate.Day.ToString();

                }

                if (mydbinit.mysociete.isdemo)
                {
                    this.txtdemo.Text = "  Version Demo Reste " + mydbinit.restedemo.ToString() + " Jours  ";

                }
                if (!string.IsNullOrEmpty(mydbinit.mysociete.description))
                {
                    this.Title = mydbinit.mysociete.raison + "  " + mydbinit.mysociete.description;
                }
                else
                {
                    this.Title = mydbinit.mysociete.raison;

                }

                this.txtusername.Text = "Utilisateur : " + mydbinit.CurrentUser.login;

                // The confirmation handler is attached last, so an exception thrown earlier in the
                // constructor leaves the window without it.
                this.Closing += MainWindow_Closing;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        private void Timer_Tick(object sender, EventArgs e)
        {
        }

        private void MainWindow_GotFocus(object sender, RoutedEventArgs e)
        {
        }
        public MainWindow(int userid)
        {
            try
            {
                if (userid > 0)
                {
                    // Login runs before InitializeComponent, so mydbinit is filled before the
                    // labels below read it. With a userid of 0 or less, the constructor relies on
                    // whatever state mydbinit already holds.
                    myconnect(userid);
                }
                InitializeComponent();

                if (mydbinit.iscaisse)
                {
                    this.txtversion.Text = "XPRO CAISSE";
                }
                else
                {
                    this.txtversion.Text = "XPRO " + CompileDate.Year.ToString() + "." + CompileDate.Month.ToString() + "." + CompileDate.Day.ToString();
                }

                this.Title = mydbinit.mysociete.raison;
                this.txtusername.Text = "Utilisateur : " + mydbinit.CurrentUser.login;
                this.Closing += MainWindow_Closing;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows a splash window while it loads the user and their rights into mydbinit, then runs
        /// the one-time initialisation for the station.
        /// </summary>
        private void myconnect(int MyCurrentUserID)
        {
            MySplashScreen waitWindow = new MySplashScreen();

            try
            {
                waitWindow.Show();
                departmentContext dpt = new departmentContext();
                // Migrate applies any pending schema migrations before the queries below run.
                dpt.Database.Migrate();
                user us = null;
                if (MyCurrentUserID > 0)
                {
                    us = dpt.users.AsNoTracking().Where(x => x.userid == MyCurrentUserID).FirstOrDefault();
                }

                if (us != null)
                {
                    // Takes the first societe row as the company record.
                    mydbinit.mysociete = dpt.societes.FirstOrDefault();
                    mydbinit.CurrentUserdroit = dpt.userdroits.AsNoTracking().Where(x => x.userdroitid == us.userdroitid).FirstOrDefault();
                    us.userdroit = mydbinit.CurrentUserdroit;
                    mydbinit.CurrentUser = us;
                    mydbinit.userid = us.userid;
                    // Isconnect makes sure initData, initetatname and the station version update
                    // run once per session, even if this method is called again.
                    if (!mydbinit.Isconnect)
                    {
                        dpt.initData();
                        mydbinit.initetatname();

                        string mycom = mydbinit.mystation.versioncom;
                        // The station row is rewritten when its stored version string is empty or
                        // differs from the running application's version.
                        if (string.IsNullOrEmpty(mycom) || App.ResourceAssembly.GetName().Version.ToString() != mycom)
                        {
                            using (var dd = new departmentContext())
                            {
                                try
                                {
                                    var mystat = dd.stations.Where(x => x.stationid == mydbinit.mystation.stationid).FirstOrDefault();
                                    mystat.versioncom = App.ResourceAssembly.GetName().Version.ToString();
                                    dd.stations.Attach(mystat);
                                    // Marking the attached entity as Modified makes SaveChanges
                                    // update every column of that station row.
                                    dd.Entry(mystat).State = EntityState.Modified;
                                    dd.SaveChanges();
                                }
                                catch (Exception ex)
                                {


                                }

                            }

                        }
                    }

                    mydbinit.Isconnect = true;
                    waitWindow.Close();
                }
                else
                {
                    // Reached when no user matches the given id.
                    DXMessageBox.Show("Mot de Passe Incorrect");
                }
                return;
            }
            catch (Exception ex)
            {


                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                // The finally block closes the splash window on every path, including after the
                // error message.
                waitWindow.Close();

            }


        }

        public void navigateto(string hh)
        {
        }
        private void MainWindow_Closing(object? sender, CancelEventArgs e)
        {
            try
            {
                //// Une DevExpress MessageBox typiquement utilisée en fermeture de win.
                if (DXMessageBox.Show("Fermeture", "Vous souhaitez Quitter le Logiciel ?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    // Annulation de la fermeture.
                    e.Cancel = true;
                    return;
                }

                if (!string.IsNullOrEmpty(mydbinit.cheminbackup))
                {
                    // A configured backup path opens the backup window when the application
                    // closes.
                    Mybackup mydebitc = new Mybackup(true);
                    mydebitc.Show();
                }

            }
            catch { }
        }

        private void DXWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(mydbinit.cheminbackup))
                {
                    // The same backup window is also opened when the window loads, if a backup
                    // path is set.
                    Mybackup mydebitc = new Mybackup(true);
                    mydebitc.Show();
                }

            }
            catch { }
        }
    }
}
