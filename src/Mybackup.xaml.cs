/*
 * Runs pg_dump against the database behind the application's EF Core context and shows the result
 * in txtstatus. The folder is first taken from mydbinit.cheminbackup but is read back from
 * txtchemin on every run, so an edit in the box takes effect. Host, port, user and database come
 * from the context's connection string, and the password is passed through the child process
 * environment rather than on the command line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Galvalia
{
    /// <summary>
    /// Backs the database up with pg_dump into the folder of myedit.ini's [cnx] backup setting
    /// (mydbinit.cheminbackup). Opened from the menu it waits for the button; opened with
    /// automatique true (at the main window's opening and closing) it backs up at once and closes.
    /// </summary>
    public partial class Mybackup : Window
    {
        private readonly bool automatique;

        public Mybackup() : this(false)
        {
        }

        public Mybackup(bool automatique)
        {
            InitializeComponent();
            this.automatique = automatique;
            // Filled in the constructor, before Loaded fires, so the automatic path reads this
            // value.
            txtchemin.Text = mydbinit.cheminbackup;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (automatique)
            {
                Sauvegarder();
                // Closes whether the backup succeeded or not, so the status text set just before
                // is not left on screen.
                Close();
            }
        }

        private void btnsauvegarder_Click(object sender, RoutedEventArgs e)
        {
            Sauvegarder();
        }

        private void Sauvegarder()
        {
            try
            {
                if (string.IsNullOrEmpty(txtchemin.Text))
                {
                    txtstatus.Text = "Aucun dossier de sauvegarde";
                    return;
                }
                NpgsqlConnectionStringBuilder cnx;
                using (var ctx = new departmentContext())
                {
                    // The context is opened only to read its connection string and is disposed
                    // straight away.
                    cnx = new NpgsqlConnectionStringBuilder(ctx.Database.GetConnectionString());
                }
                Directory.CreateDirectory(txtchemin.Text);
                // The time stamp goes down to the second, so runs in different seconds write
                // separate files, while two runs in the same second target the same name.
                string fichier = Path.Combine(txtchemin.Text, cnx.Database + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".backup");
                var info = new ProcessStartInfo("pg_dump")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                };
                // ArgumentList passes each value as one argument, so a path with spaces needs no
                // quoting; -F c asks pg_dump for its custom archive format.
                foreach (var arg in new[] { "-h", cnx.Host, "-p", cnx.Port.ToString(), "-U", cnx.Username, "-F", "c", "-f", fichier, cnx.Database })
                {
                    info.ArgumentList.Add(arg);
                }
                info.Environment["PGPASSWORD"] = cnx.Password ?? "";
                using (var process = Process.Start(info))
                {
                    // Standard error is read to the end before waiting, so a full error pipe
                    // cannot block the child while this thread waits for it to exit.
                    string erreur = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    // A non-zero exit code shows pg_dump's error text in place of the file name.
                    txtstatus.Text = process.ExitCode == 0 ? "Sauvegarde terminée : " + fichier : erreur;
                }
            }
            catch (Exception ex)
            {
                txtstatus.Text = ex.Message;
            }
        }
    }
}
