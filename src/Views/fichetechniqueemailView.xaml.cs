/*
 * Shows a preview of a technical test sheet report for one fichetechniqueessai and emails that
 * report as a PDF attachment. The constructor loads the linked nomenclatureessai and projetdev,
 * then fills the recipient and subject boxes. When the WindowsFormsHost loads, showapercu builds
 * the data source, produces the report, shows it in frPreviewControl and keeps it in
 * CurrentReport. btsendemail_Click sends that same CurrentReport with the SMTP settings from
 * mydbinit.mysociete. Sending therefore depends on the preview having run first, and every query
 * in the window shares the one lazily created context.
 */
using Dapper;
using FastReport;
using FastReport.Export.Email;
using FastReport.Export.Pdf;
using FastReport.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using System.Data;
using System.Collections.ObjectModel;
using DevExpress.Xpf.CodeView;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fichetechniqueemailView.xaml
    /// </summary>
    public partial class fichetechniqueemailView : Window, INotifyPropertyChanged
    {
        private Model.departmentContext _context;

        /// <summary>
        /// The context is created on first read, so the constructor and the preview use the same
        /// departmentContext instance unless one is assigned.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get { return _context ?? (_context = new Model.departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Takes a snapshot of the handler is not done here; the null check and the invoke read the
        /// event separately.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Set once in the constructor and reused by the preview as both the projetdevs row and the
        /// source of paramstring.
        /// </summary>
        private projetdev Myprojetdev { get; set; }

        private nomenclatureessai Entity { get; set; }
        private fichetechniqueessai Myfiche { get; set; }

        /// <summary>
        /// The sheet passed in supplies nomenclatureessaiid for the lookups here and
        /// fichetechniqueessaiid for the preview queries.
        /// </summary>
        public fichetechniqueemailView(fichetechniqueessai _Myfiche)
        {
           

            try
            {
                InitializeComponent();
                Myfiche = _Myfiche;
                // Uses FirstOrDefault, so Entity is null when no nomenclatureessai matches, and
                // the next line then throws into the catch below.
                Entity = mycontext.nomenclatureessais.Where(x => x.nomenclatureessaiid == Myfiche.nomenclatureessaiid).FirstOrDefault();
                // The projetdevs query is passed through GetprojetdevInfo before it is
                // materialized, and only the first result is kept.
                Myprojetdev = projetdev.GetprojetdevInfo(mycontext.projetdevs.AsNoTracking().Where(x => x.projetdevid == Entity.projetdevid)).ToList().FirstOrDefault();

                // A project with a clientid takes its email from the client. Otherwise the
                // prospect linked by prospectid is used. If neither row exists, the address box
                // stays empty.
                if (Myprojetdev.clientid != null)
                {
                    var _client = mycontext.clients.Where(x => x.clientid == Myprojetdev.clientid).FirstOrDefault();
                    if (_client != null)
                    {
                        txtadresse.Text = _client.email;
                    }
                }
                else
                {
                    var _prospect = mycontext.prospects.Where(x => x.prospectid == Myprojetdev.prospectid).FirstOrDefault();
                    if (_prospect != null)
                    {
                        txtadresse.Text = _prospect.email;
                    }
                }
                // The nomenclatureessai code becomes the default subject, and the user can still
                // edit it before sending.
                txtobject.Text =Entity.nomenclatureessaicode.ToString();
            }
            catch (Exception Myex)
            {
                
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts DragMove, so the window can be dragged by any area
            // that does not handle the click itself.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        bool isvalide = false;
        private void btsendemail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an empty or null recipient is rejected. The address format is not checked
                // here.
                if (string.IsNullOrEmpty(txtadresse.Text))
                {
                    DXMessageBox.Show("Email non Valide");
                    return;
                }

                isvalide = false;

                // The progress window is turned off in the global FastReport Config, so this
                // setting applies to every later report in the process.
                Config.ReportSettings.ShowProgress = false;
                PDFExport export = new PDFExport();
                export.JpegCompression = true;
                export.PrintOptimized = false;
                EmailExport email = new EmailExport();
                // The global EmailSettings get the same values as the export's own Account. Both
                // come from the company record in mydbinit.
                Config.EmailSettings.Address = mydbinit.mysociete.emailadresse;
                Config.EmailSettings.Name = mydbinit.mysociete.emailname;
                Config.EmailSettings.Host = mydbinit.mysociete.emailhost;
                Config.EmailSettings.Port = mydbinit.mysociete.emailport;
                Config.EmailSettings.UserName = mydbinit.mysociete.emailusername;
                Config.EmailSettings.Password = mydbinit.mysociete.emailpassword;
                Config.EmailSettings.EnableSSL = true;

                email.Account.Address = mydbinit.mysociete.emailadresse;
                email.Account.Name = mydbinit.mysociete.emailname;
                email.Account.Host = mydbinit.mysociete.emailhost;
                email.Account.Port = mydbinit.mysociete.emailport;
                email.Account.UserName = mydbinit.mysociete.emailusername;
                email.Account.Password = mydbinit.mysociete.emailpassword;
                email.Account.MessageTemplate = "Test";
                email.Account.EnableSSL = true;

                email.Address = txtadresse.Text;
                var ccs = (txtcc.Text ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (ccs.Length > 0) { email.CC = ccs; }
                email.Subject = txtobject.Text;
                email.MessageBody = $"{txtmessage.Text}";
                email.Export = export;
                // The report shown in the preview is exported by the PDFExport set above and
                // attached to the message.
                email.SendEmail(CurrentReport);
                // Runs only after SendEmail returns without throwing. If sending fails,
                // CurrentReport is kept.
                CurrentReport.Dispose();

                isvalide = true;

            }
            catch (Exception myex)
            {
                DXMessageBox.Show(myex.Message);
           
            }
            

            
            

        }

        /// <summary>
        /// Builds a MyMasterObjectSource holding one sheet, its detail rows, the project, the
        /// company and two parameter strings. It then renders the stored report named
        /// "fichetechniqueessai" into the preview.
        /// </summary>
        private void showapercu()
        {
            try
            {
                try
                {
                    var _mastersource = new MyMasterObjectSource();
                    var fichetechniqueessais = new ObservableCollection<fichetechniqueessai>();
                    var fiche = fichetechniqueessai.GetfichetechniqueessaiInfo(mycontext.fichetechniqueessais.AsNoTracking().Where(x => x.fichetechniqueessaiid == Myfiche.fichetechniqueessaiid))
                                   .FirstOrDefault();
                    if (fiche == null) return;

                    // Each stability flag becomes display text. For example, centrifugeuse true
                    // gives resultat1 "STABLE", and etuve false gives resultat2 "NON STABLE".
                    if (fiche.centrifugeuse)
                    {
                        fiche.resultat1 = "STABLE";
                    }
                    else 
                    {
                        fiche.resultat1 = "NON STABLE";
                    }
                    if (fiche.etuve)
                    {
                        fiche.resultat2 = "STABLE";
                    }
                    else { fiche.resultat2 = "NON STABLE"; }
                    if (fiche.temperatureambiante)
                    {
                        fiche.resultat3 = "STABLE";
                    }
                    else
                    {
                        fiche.resultat3 = "NON STABLE";
                    }

                    fichetechniqueessais.Add(fiche);
                    _mastersource.fichetechniqueessais = fichetechniqueessais;

                    var fichetechniqueessaiDets = new ObservableCollection<fichetechniqueessaidet>();
                    // Detail rows are sorted by their id so the report lists them in insertion
                    // order.
                    List<fichetechniqueessaidet> listplages = mycontext.fichetechniqueessaidets.AsNoTracking().Where(x => x.fichetechniqueessaiid == Myfiche.fichetechniqueessaiid)
                       .OrderBy(x => x.fichetechniqueessaidetid).ToList<fichetechniqueessaidet>();

                    fichetechniqueessaiDets.AddRange(listplages);

                    // paramstring carries the client label and paramstring3 carries the
                    // nomenclatureessai code, for the report layout to read.
                    _mastersource.paramstring = Myprojetdev.libelleclient;

                    _mastersource.projetdevs = new ObservableCollection<projetdev>() { Myprojetdev };
                    _mastersource.fichetechniqueessaidets = fichetechniqueessaiDets;
                    
                    _mastersource.mysociete = mydbinit.mysociete;

                    _mastersource.paramstring3 = Entity.nomenclatureessaicode;
                    // The layout is looked up by its libelle. If it is missing, the method returns
                    // and CurrentReport stays null.
                    var Mymasterreport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "fichetechniqueessai")
                       .FirstOrDefault();
                    if (Mymasterreport == null) return;

                    CurrentReport = mycalcul.PreviewReport(_mastersource, Mymasterreport);
                    // Assigning Preview before Show makes the report render inside the window's
                    // frPreviewControl instead of a separate preview window.
                    CurrentReport.Preview = frPreviewControl;
                    CurrentReport.Show();
                }
                catch (Exception myex) { MessageBox.Show(myex.Message); }
            }
            catch (System.Exception myex)
            {
                DXMessageBox.Show(myex.Message);
            }
            

        }

        /// <summary>
        /// Filled by showapercu and read by btsendemail_Click, so the email sends whatever report
        /// was last previewed.
        /// </summary>
        private Report CurrentReport { get; set; }
        /// <summary>
        /// The preview is built only once the hosted WinForms control exists, because
        /// frPreviewControl must be ready to receive the report.
        /// </summary>
        private void WindowsFormsHost_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                showapercu();
            }
            catch (Exception myex)
            {

            }


        }



    }

    /// <summary>
    /// Plain data row for ingredient percentages: a raw material with its chemical name, CAS
    /// number, function and percentage, plus two ids.
    /// </summary>
    public class pourcent
    {
        public long iddet { get; set; }
        public long? idessaidet { get; set; }
        public string MatierePrem { get; set; }
        public string nomchimique { get; set; }
        public string casnumero { get; set; }
        public string Fonction { get; set; }
        public decimal pourcentage { get; set; }
    }

    /// <summary>
    /// Plain pair of a test name and its result text.
    /// </summary>
    public class teststable
    {
        public string Test { get; set; }
        public string resultats { get; set; }
    }
    /// <summary>
    /// Plain holder for two pH analysis strings.
    /// </summary>
    public class analyseph_ch
    {
        public string Analyseph1 { get; set; }
        public string Analyseph2 { get; set; }
    }
}
