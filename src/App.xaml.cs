/*
 * Sets up the WPF application. The constructor forces a French culture with dot decimals on the
 * startup thread, tunes DevExpress, shows a themed splash screen and preloads a theme. On startup
 * the theme is applied, then Application_Startup opens MainWindow for a numeric first command-line
 * argument or falls back to LoginView. On exit it reads the current PostgreSQL backend's row from
 * pg_stat_activity and, if one is found, saves a session-close entry to loggedactions.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Runtime.InteropServices;
using DevExpress.Mvvm.POCO;
using Syncfusion.Windows.Controls;

namespace Galvalia
{
    public class MemoryManagement
    {
        [DllImport("kernel32.dll", SetLastError = true)]

        static extern int SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);

        /// <summary>
        /// Collects garbage and waits for pending finalizers so freed objects are gone before the
        /// working set is trimmed; passing -1 for both sizes asks Windows to remove as many pages
        /// as it can from the process working set. Callers never see an exception from it.
        /// </summary>
        public static void FlushMemory()
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // The kernel32 call is only made on NT-family platforms.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
                }
            }
            catch (Exception ex)
            {
            }

        }
    }
    
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static System.Type[] types;

        [DllImport("user32.dll", SetLastError = true)]
         public static extern IntPtr SetWindowTheme(IntPtr hWnd);

        [DllImport("KERNEL32.DLL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess, int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);

        [DllImport("KERNEL32.DLL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetCurrentProcess();


        /// <summary>
        /// Delegates to MemoryManagement.FlushMemory.
        /// </summary>
        public static void ClearMemoire()
        {
            try
            {
                MemoryManagement.FlushMemory();
            }
            catch (Exception ex)
            {

            }
        }

        public App()
        {
            try
            {
                // fr-FR becomes the culture of this thread and the default for threads created
                // later.
                CultureInfo TousFormats = new CultureInfo("fr-FR");

                Thread.CurrentThread.CurrentCulture = TousFormats;
                Thread.CurrentThread.CurrentUICulture = TousFormats;
                CultureInfo.DefaultThreadCurrentCulture = TousFormats;
                CultureInfo.DefaultThreadCurrentUICulture = TousFormats;

                //Chart Culture process du point comme le séparateur des décimales
                System.Globalization.CultureInfo ci = (System.Globalization.CultureInfo)
                System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                // Only the clone gets dot decimals and plain-space grouping, so on this thread
                // 1234.5 formats as "1 234.5", while new threads keep the default fr-FR separators
                // and give "1 234,5".
                ci.NumberFormat.CurrencyGroupSeparator = " ";
                ci.NumberFormat.CurrencyDecimalSeparator = ".";
                ci.NumberFormat.NumberGroupSeparator = " ";
                ci.NumberFormat.NumberDecimalSeparator = ".";


                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;




                // Allows the theme preload that runs at the end of this constructor.
                DevExpress.Xpf.Core.CompatibilitySettings.AllowThemePreload = true;

                // Docked panels dispose their content once they are removed.
                DevExpress.Xpf.Docking.DockLayoutManagerParameters.DisposePanelContentAfterRemovingPanel = true;

                types = new System.Type[] { typeof(DevExpress.Xpf.Grid.GridControl), typeof(DevExpress.Xpf.LayoutControl.LayoutControl) };

                // The assembly name builds the pack URI of the logo resource embedded in this
                // assembly.
                string name = Assembly.GetExecutingAssembly().GetName().Name;
                // The splash subtitle shows the resource assembly version.
                SplashScreenManager.CreateThemed(new DXSplashScreenViewModel
                {
                    Title = "LorraFen",
                    Status = "Démarrage ...",
                    Subtitle = ResourceAssembly.GetName().Version.ToString(),
                    Logo = new Uri($"/{name};component/Resources/Lorrafen.png", UriKind.Relative),
                    Copyright = "Copyright © 2020 QUATEVEX"
                }).ShowOnStartup();


                ThemeManager.PreloadThemeResource("Office2007Blue", false);


            }
            catch (Exception ex)
            {
                // Any setup failure is shown as a message and construction still completes.
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Returns null in every case, so it never supplies an assembly.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {

            try
            {

            }
            catch (Exception ex)
            {

            }

            return null;

        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {

                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

                // Set before base.OnStartup, which raises the Startup event, so windows opened in
                // Application_Startup already get Office2007Blue, the theme preloaded in the
                // constructor.
                ApplicationThemeHelper.ApplicationThemeName = "Office2007Blue";

                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Command-line arguments kept for other code; stays null when the application starts with
        /// none.
        /// </summary>
        public static string[] Args;



        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

                if (e.Args.Length > 0)
                {
                    Args = e.Args;
                        try
                        {
                        // Example: "42" opens MainWindow(42); "abc" makes Convert.ToInt32 throw,
                        // and the catch below shows LoginView. An empty first argument opens
                        // neither window here.
                        if(Args != null && Args.Length > 0 && !string.IsNullOrEmpty(Args[0]))
                        {
                            MainWindow mv = new MainWindow(Convert.ToInt32(Args[0]));
                            mv.Show();
                        }
           
                        }
                        catch (Exception ex)
                        {
                            new Galvalia.Views.LoginView().Show();
                        }
    

                }
                else
                {
                    new Galvalia.Views.LoginView().Show();
                }



            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
           

            try

            {
                // The context and its connection are disposed when this block ends.
                using (Galvalia.Model.departmentContext dbExt = new Galvalia.Model.departmentContext())
                {

                    try
                    {

                        // The raw connection is opened directly so the query runs in this
                        // context's own backend session; pg_backend_pid() then picks exactly that
                        // session's row.
                        var DbConnection = dbExt.Database.GetDbConnection();
                        DbConnection.Open();
                        var cmd = DbConnection.CreateCommand();
                        cmd.CommandText = @"SELECT * FROM pg_stat_activity WHERE state = 'active' AND pid = pg_backend_pid() ";
                        cmd.ExecuteNonQuery();

                        var reader = cmd.ExecuteReader();
                        loggedaction logact = new loggedaction();
                        bool sessionTrouvee = false;
                        // pid is unique, so at most one row is read; the entry takes the session's
                        // user, application and client details.
                        while (reader.Read())
                        {
                            var datname = reader["datname"];
                            var username = reader["usename"];
                            var applicationname = reader["application_name"];
                            var clientname = reader["client_hostname"];
                            var clientport = reader["client_port"];
                            var clientadresse = reader["client_addr"];
                            var actiondate = reader["backend_start"];
                            var querystart = reader["query_start"];
                            var requet = reader["query"];
                            var etat = reader["state"];

                            logact.username = username.ToString();
                            logact.applicationname = applicationname.ToString();
                            logact.clientname = clientname.ToString();
                            logact.clientport = clientport.ToString();
                            logact.clientadresse = clientadresse.ToString();
                            // The entry's date is backend_start, when the database session began,
                            // not the moment of exit.
                            logact.actiondate = Convert.ToDateTime(actiondate);
                            // "F" with the label "Fermeture Session" marks the entry as a session
                            // close.
                            logact.modeaction = "F";
                            logact.modelibelle = "Fermeture Session";
                            sessionTrouvee = true;
                        }
                        // Closed before SaveChanges, which then opens the connection on its own.
                        DbConnection.Close();

                        // No entry is added when no session row was read.
                        if (sessionTrouvee)
                        {
                            dbExt.loggedactions.Add(logact);
                            dbExt.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {

                    }



                }
            }
            catch (Exception ex)
            {

            }

        }
    }
}
