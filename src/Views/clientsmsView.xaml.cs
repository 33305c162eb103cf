/*
 * A user control sends one SMS text to clients chosen in a grid. On construction it fills
 * Lsclients with clients that are neither counter-sale accounts nor blocked and that have a phone
 * number, and it sets the date range to the current month. The export button runs
 * ExportComptaAsync, which checks the selection and the message and asks for confirmation. It then
 * posts one JSON request per client to the SMS service, with at most ten in flight and up to three
 * attempts each. The outcomes become LogEntry rows, which are written to a CSV file and summed up
 * in a message box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Controls;

namespace Galvalia.Views;
/// <summary>
/// Interaction logic for clientsmsView.xaml
/// </summary>
public partial class clientsmsView : UserControl, INotifyPropertyChanged
{
    public clientsmsView()
    {
        try
        {
            InitializeComponent();
            DataContext = this;
            // On any day in a month, datedebut is the first of that month and datefin takes its
            // day from DateTime.Now.LastDay() in the same year and month.
            datedebut = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            RaisePropertyChanged("datedebut");
            datefin = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.LastDay().Day);
            // Only clients with isventecomptoir and bloque false and a non-null, non-empty tel are
            // loaded, so every row offered for sending has a number to post to. Any failure here
            // is swallowed and leaves Lsclients unset.
            Lsclients =
                new ObservableCollection<Galvalia.Model.client>(
                    Galvalia.Model.client
                        .GetclientInfo(mycontext.clients.AsNoTracking().Where(x => x.isventecomptoir == false && x.bloque == false && x.tel != null &&x.tel!=""), false).ToList());
        }
        catch (Exception exception)
        {
        }
    }

    private Galvalia.Model.departmentContext _context;

    private Galvalia.Model.site _Selectedsiteimpression;
    private ObservableCollection<Galvalia.Model.client> _Lsclients;
    private ProgressDialog pb;

    public Galvalia.Model.departmentContext mycontext
    {
        // The context is created on the first read and kept for the control's lifetime.
        get => _context ?? (_context = new Galvalia.Model.departmentContext());
        set
        {
            _context = value;
            RaisePropertyChanged("mycontext");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public virtual DateTime? datedebut { get; set; }
    public virtual DateTime? datefin { get; set; }

    public Galvalia.Model.site Selectedsiteimpression
    {
        get => _Selectedsiteimpression;
        set
        {
            // Setting the same site again raises no change notification.
            if (_Selectedsiteimpression == value)
                return;

            _Selectedsiteimpression = value;


            RaisePropertyChanged("Selectedsiteimpression");
        }
    }

    private void bvalider_Click(object sender, RoutedEventArgs e)
    {
        
    }


    private void bclose_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Closing removes this view's entry from the shared DefaultMenu, found by the class
            // name.
            Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid(nameof(clientsmsView));
        }
        catch (Exception exception)
        {
        }
    }
    

    public ObservableCollection<Galvalia.Model.client> Lsclients
    {
        get
        {
            try
            {
                return _Lsclients;
            }
            catch (Exception ex)
            {
            }

            return null;
        }
        set
        {
            _Lsclients = value;
            RaisePropertyChanged("Lsclients");
        }
    }
    
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
    }


    private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
    {
    }



    private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
    {
    }
    
    private void bprint_Click(object sender, RoutedEventArgs e)
    {
        
    }

    /// <summary>
    /// The method overwrites filePath with a header row and then one comma-separated line per
    /// entry, with the timestamp in yyyy-MM-dd HH:mm:ss on a 24-hour clock.
    /// </summary>
    private static void SaveLogCsv(string filePath, List<LogEntry> logs)
    {
        using StreamWriter sw = new(filePath);
        sw.WriteLine("Timestamp,Nom,Numero,Statut,MessageId");
        foreach (var log in logs)
            sw.WriteLine($"{log.Timestamp:yyyy-MM-dd HH:mm:ss},{log.Nom},{log.Numero},{log.Statut},{log.MessageId}");
    }

    // Ton async method
    private async Task ExportComptaAsync()
    {
        try
        {
            // Simule une opération asynchrone (ex: appel API)
            await Task.Delay(1000);
            List<client> Lsclient = new List<client>();
            if (griddet.SelectedItems != null)
            {
                // Each selected grid item is cast to client, and the whole list is treated as the
                // set of recipients.
                Lsclient = (griddet.SelectedItems as ObservableCollection<object>)
                    .Select(x => x as client).ToList();
            }

            if (!Lsclient.Any())
            {
                DXMessageBox.Show("Veuillez selectionner des clients ");
                return;
            }

            if (string.IsNullOrEmpty(txtmessagesms.Text) )
            {
                DXMessageBox.Show("Veuillez saisir message pour sms ");
                return;
            }
            
            if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer ?", MessageBoxButton.YesNo) ==
                MessageBoxResult.No)
                return;

            pb = new ProgressDialog();
            // Progress runs from 1 to the number of selected clients and moves forward as each
            // send is queued, not when it finishes.
            pb.SetProgressProprity(1, Lsclient.Count, false);
            pb.Show();
            int index = 0;

            var apiKey = mydbinit.apikey;
            var senderId = mydbinit.Apiprintservicename;
            var messageText = txtmessagesms.Text;
            var logFile = "log_sms.csv";
            int concurrencyLimit = 10;
            int maxRetry = 3;

            using HttpClient httpClient = new();

            // The semaphore limits sends in flight: the loop waits for a free slot before queuing
            // each task, and a task frees its slot only after its last attempt. With 25 clients,
            // at most 10 run at once and the 11th waits for one of them to finish.
            var semaphore = new SemaphoreSlim(concurrencyLimit);
            var logs = new List<LogEntry>();
            var tasks = new List<Task>();

            foreach (var client in Lsclient)
            {
                await semaphore.WaitAsync();
                tasks.Add(Task.Run(async () =>
                {
                    var log = new LogEntry
                        { Timestamp = DateTime.Now, Nom = client.nom, Numero = client.tel };
                    int attempt = 0;
                    bool success = false;

                    // Each client gets up to three attempts, with a one-second pause after each
                    // failure. The log keeps only the last outcome, so a number that fails twice
                    // and then succeeds is recorded as Succès.
                    while (attempt < maxRetry && !success)
                    {
                        attempt++;
                        try
                        {
                            var payload = new
                            {
                                apiKey = apiKey,
                                to = client.tel,
                                message = messageText,
                                from = senderId
                            };
                            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(payload),
                                Encoding.UTF8,
                                "application/json");
                            var response = await httpClient.PostAsync("https://api.winsms.tn/sms/send", content);
                            // A non-success HTTP status throws here, which sends the attempt to
                            // the catch and counts it as a failure.
                            response.EnsureSuccessStatusCode();

                            string result = await response.Content.ReadAsStringAsync();

                            log.Statut = "Succès";
                            // MessageId stores the whole response body exactly as received.
                            log.MessageId = result;
                            success = true;

                            Console.WriteLine($"✅ [{attempt}] SMS envoyé à {client.nom} ({client.tel})");
                        }
                        catch (Exception ex)
                        {
                            log.Statut = "Erreur";
                            log.MessageId = ex.Message;
                            Console.WriteLine($"❌ [{attempt}] Erreur pour {client.nom} ({client.tel}) : {ex.Message}");
                            await Task.Delay(1000);
                        }
                    }

                    // logs is shared by the concurrent tasks, so additions are made under a lock.
                    lock (logs) logs.Add(log);
                    semaphore.Release();
                }));
                index = index + 1;
                pb.UpdateProgress(index);
            }

            // The summary below is built only after every client's task, retries included, has
            // finished.
            await Task.WhenAll(tasks);

            // Sauvegarder les logs
            SaveLogCsv(logFile, logs);

            Console.WriteLine("Envoi terminé ! Logs sauvegardés dans " + logFile);
            if (pb != null) pb.Close();
            // A run in which 2 of 40 clients end in Erreur reports "2 erreur(s) sur 40".
            int nbErreurs = logs.Count(x => x.Statut == "Erreur");
            DXMessageBox.Show("Information",
                nbErreurs == 0
                    ? "Envoi Terminé avec sussés"
                    : $"Envoi terminé : {nbErreurs} erreur(s) sur {logs.Count}, voir {logFile}");
        }
        catch (Exception exception)
        {
        }
        finally
        {
            // The finally block closes the dialog even when an exception is thrown after it was
            // shown; such exceptions are swallowed by the catch above it.
            if (pb != null) pb.Close();
        }
        
    }

    private async void bexportcompta_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The export is awaited, so the UI thread stays free while the requests run, and an
            // exception that escapes is shown in a message box.
            await ExportComptaAsync(); // ✅ pas de deadlock
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show("Erreur : " + ex.Message);
        }
    }
}

// Log d'un SMS
public class LogEntry
{
    /// <summary>
    /// Each LogEntry is one row of the SMS log: Statut is Succès or Erreur, and MessageId holds the
    /// response body or the exception message.
    /// </summary>
    public DateTime Timestamp { get; set; }
    public string Nom { get; set; }
    public string Numero { get; set; }
    public string Statut { get; set; }
    public string MessageId { get; set; }
}
