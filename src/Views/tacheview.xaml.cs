/*
 * A window that creates or edits a task (tache). The constructor treats a null model, or one with
 * a non-positive tacheid, as new. It then fills the type, status, client and employee lookups from
 * the lazily created _db and copies the model into the editors. The Valider button runs
 * SauvegarderTache, which validates the form against _db and copies the values into _model. A new
 * task gets a number and is inserted; for an existing task the stored row is reloaded and
 * overwritten, each through its own context. After a successful save the window reports OK, raises
 * the static TacheAjouteeOuModifiee event, mails the assigned employee and the admin address, and
 * closes.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Editors.Helpers;

namespace Galvalia.Views
{
    public partial class tacheView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for _db, which is used for the lookups, the validation reads and the mail
        /// details. Saving goes through a separate context.
        /// </summary>
        private departmentContext __db;
        public departmentContext _db
        {
            get { return __db ?? (__db = new departmentContext()); }
            set
            {
                __db = value;
                RaisePropertyChanged("_db");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The instance being edited. For a new task it is either the caller's object or a fresh
        /// one, and the insert adds this exact instance.
        /// </summary>
        private readonly tache _model;
        private bool _isNew;
        private bool _IsEmployeeReadOnly;

        public tacheView(tache model = null)
        {
            try
            {
                InitializeComponent();

                // A model passed in with tacheid of zero or less still counts as new, and the
                // caller's instance is kept, so any values already set on it appear in the form.
                if (model == null || model.tacheid <= 0)
                {
                    _isNew = true;
                    _model = model ?? new tache();
                }
                else
                {
                    _model = model;
                }

                // The lookups are filled before BindModelToUI assigns their ids, so the selected
                // ids refer to items already in each list.
                LoadLookups();
                BindModelToUI();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Charge les LookUpEdit : types et statuts.
        /// </summary>
        private void LoadLookups()
        {
            try
            {
                var types = _db.typetaches
                               .AsNoTracking()
                               .OrderBy(x => x.ordre)
                               .ToList();
                lkType.ItemsSource = types;

                var statuts = _db.statustaches
                                 .AsNoTracking()
                                 .OrderBy(x => x.ordre)
                                 .ToList();
                lkStatus.ItemsSource = statuts;

                var clients = _db.clients
                               .AsNoTracking()
                               .Where(x => x.bloque == false)
                               .OrderBy(x => x.nom)
                               .ToList();
                lkclient.ItemsSource = clients;

                // Employees are not filtered on bloque, unlike the client list.
                var employees = _db.employees
                               .AsNoTracking()
                               .OrderBy(x => x.nom)
                               .ToList();
                lkEmployee.ItemsSource = employees;

                // This reads the getter, which works out the flag from the current user's rights.
                lkEmployee.IsReadOnly = IsEmployeeReadOnly;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Injecte la tâche à l’écran.
        /// </summary>
        private void BindModelToUI()
        {
            try
            {
                tbLibelle.EditValue = _model.libelle;
                tbDesc.EditValue = _model.description;
                deDebut.EditValue = _model.datedebut;
                deFin.EditValue = _model.datefin;
                tbLieu.EditValue = _model.location;
                deRappel.EditValue = _model.daterappel;
                chkAllDay.IsChecked = _model.touslesjours;
                lkType.EditValue = _model.typetacheid;
                lkStatus.EditValue = _model.statustacheid;
                lkEmployee.EditValue = _model.employeeid;
                cbPrio.EditValue = _model.priorite;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Bouton “Valider” : enregistre en BD.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SauvegarderTache();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Bouton “Annuler” : ferme la fenêtre.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// Static, so subscribers hear about saves from every instance of this window. It is raised
        /// only after the save succeeded, before the mail is sent.
        /// </summary>
        public static event System.Action TacheAjouteeOuModifiee;
        /// <summary>
        /// Méthode pour récupérer les données, valider et sauvegarder.
        /// </summary>
        private async void SauvegarderTache()
        {
            try
            {
                // 1) Libellé obligatoire
                var libelle = (tbLibelle.EditValue?.ToString() ?? "").Trim();
                if (string.IsNullOrWhiteSpace(libelle))
                {
                    DXMessageBox.Show(
                        "Le libellé est obligatoire.",
                        "Validation",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // 2) Date de début obligatoire
                var debut = (deDebut.EditValue as DateTime?) ?? DateTime.Now;

                // 3) Date de fin ≥ début
                var fin = deFin.EditValue as DateTime?;
                // The end date is optional and only checked when set. For example, a start at
                // 10:00 with an end at 09:00 is rejected, and an end equal to the start is
                // accepted.
                if (fin.HasValue && fin.Value < debut)
                {
                    DXMessageBox.Show(
                        "La date de fin doit être ≥ la date de début.",
                        "Validation",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // Initialisation commune (ajout ou modif)
                _model.libelle = libelle;
                _model.description = tbDesc.EditValue?.ToString();
                _model.datedebut = debut;
                _model.datefin = fin;
                _model.location = tbLieu.EditValue?.ToString();
                _model.daterappel = deRappel.EditValue as DateTime?;
                _model.touslesjours = chkAllDay.IsChecked ?? false;

                // 4) Récup du Type
                var typeId = (lkType.EditValue as int?) ?? _model.typetacheid;
                var typ = _db.Set<typetache>().FirstOrDefault(x => x.typetacheid == typeId);
                if (typ == null)
                {
                    DXMessageBox.Show(
                        "Veuillez choisir un type.",
                        "Validation",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }
                _model.typetacheid = typ.typetacheid;

                // 5) Récup du Statut
                var statusId = (lkStatus.EditValue as int?) ?? _model.statustacheid;
                var stat = _db.Set<statustache>().FirstOrDefault(x => x.statustacheid == statusId);
                if (stat == null)
                {
                    DXMessageBox.Show(
                        "Veuillez choisir un statut.",
                        "Validation",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }
                _model.statustacheid = stat.statustacheid;

                // The employee id is resolved the same way as the type and status ids.
                var employeeId = (lkEmployee.EditValue as int?) ?? _model.employeeid;
                var employee = _db.Set<employee>().FirstOrDefault(x => x.employeeid == employeeId);
                if (employee == null)
                {
                    DXMessageBox.Show(
                        "Veuillez choisir un employee.",
                        "Validation",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }
                _model.employeeid = employee.employeeid;

                // 6) Priorité
                _model.priorite = (cbPrio.EditValue is int p) ? p : 1;

                // si c’est un nouvel enregistrement, on fige la date de création & l’utilisateur
                if (_isNew)
                {
                    _model.datecreation = DateTime.Now;

                    // on récupère l’ID de l’utilisateur connecté
                    if (_model.userid == 0)
                    {

                        // A user id already set on the model is kept; only 0 is replaced by the
                        // logged-in user.
                        _model.userid = mydbinit.CurrentUser.userid;
                    }

                    if (_model.employeeid == 0)
                    {

                        if (mydbinit.CurrentUser.employeeid != null)
                        {

                            _model.employeeid = mydbinit.CurrentUser.employeeid.Value;
                        }

                    }
                }

                // Sauvegarde dans la base
                using (var dbcontext = new departmentContext())
                {
                    try
                    {
                        if (_isNew)
                        {
                            // The number comes from tache.Getnumber, given the task table of this
                            // fresh context and the start date's year. Add then inserts _model
                            // itself, so after SaveChanges the tacheid generated by the database
                            // is on _model, and the mail lookup below depends on it.
                            long tachenumero = tache.Getnumber(dbcontext.taches, debut.Year);
                            _model.tachenumero = tachenumero;
                            dbcontext.taches.Add(_model);

                            dbcontext.SaveChanges();
                        }
                        else
                        {

                            // In edit mode the row is read again in this context and its fields
                            // are overwritten from the editors, rather than _model being saved
                            // directly.
                            var tachetosave = dbcontext.taches.FirstOrDefault(x => x.tacheid == _model.tacheid);

                            if (tachetosave != null)
                            {
                                tachetosave.libelle = libelle;
                                tachetosave.description = tbDesc.EditValue?.ToString();
                                tachetosave.datedebut = debut;
                                tachetosave.datefin = fin;
                                tachetosave.location = tbLieu.EditValue?.ToString();
                                tachetosave.daterappel = deRappel.EditValue as DateTime?;
                                tachetosave.touslesjours = chkAllDay.IsChecked ?? false;

                                tachetosave.typetacheid = typ.typetacheid;
                                tachetosave.statustacheid = stat.statustacheid;
                                tachetosave.employeeid = employee.employeeid;
                                tachetosave.priorite = (cbPrio.EditValue is int px) ? px : 1;

                                dbcontext.taches.Attach(tachetosave);
                                dbcontext.Entry(tachetosave).State = EntityState.Modified;
                                dbcontext.SaveChanges();
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // The rethrow goes to the outer handler, which shows the message and
                        // returns before the event, the mail and Close.
                        throw;
                    }
                }

                // 8) Ferme la fenêtre en signalant OK
                DialogResult = true;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    ex.Message,
                    "Erreur",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            // notification aux autres fenêtres
            TacheAjouteeOuModifiee?.Invoke();

            try
            {
                // The task is read back through tache.GetInfo on _db, so its employee, type and
                // status details are available for the mail body.
                var TacheToMail = tache.GetInfo(_db.taches).FirstOrDefault(x => x.tacheid == _model.tacheid);

                // Recipients are built as follows: employee address E plus admin address A gives
                // "E;A", only A gives "A", and neither gives an empty string.
                string mailgestion = "";

                if (!string.IsNullOrEmpty(TacheToMail.employee.email))
                {

                    mailgestion = TacheToMail.employee.email;
                }

                if (!string.IsNullOrEmpty(mydbinit.mailadminto))
                {
                    if (String.IsNullOrEmpty(mailgestion))
                    {
                        mailgestion = mydbinit.mailadminto;
                    }
                    else
                    {
                        mailgestion = mailgestion + ";" + mydbinit.mailadminto;
                    }
                }


                // Only the subject differs between a new task and a modified one; the body and the
                // SMTP settings from mydbinit.mysociete are the same.
                if (_isNew)
                {

                    await EmailService.SendEmailAsync(
                      fromEmail: mydbinit.mysociete.emailadresse,
                      toEmail: mailgestion,
                      subject: "Nouvelle tâche crée",
                      body: GenererBodyTache(TacheToMail),
                      smtpServer: mydbinit.mysociete.emailhost,
                      port: mydbinit.mysociete.emailport,
                      username: mydbinit.mysociete.emailusername,
                      password: mydbinit.mysociete.emailpassword);

                }
                else
                {

                    await EmailService.SendEmailAsync(
                            fromEmail: mydbinit.mysociete.emailadresse,
                            toEmail: mailgestion,
                            subject: "Modification tâche",
                            body: GenererBodyTache(TacheToMail),
                            smtpServer: mydbinit.mysociete.emailhost,
                            port: mydbinit.mysociete.emailport,
                            username: mydbinit.mysociete.emailusername,
                            password: mydbinit.mysociete.emailpassword);



                }
            }
            catch (Exception ex)
            {
            }


            Close();
        }


        /// <summary>
        /// Builds a plain-text body with one CRLF-terminated line per field and dates as dd/MM/yyyy
        /// HH:mm. Type and status fall back to their ids when the related entity is not loaded, and
        /// the employee is shown by email. An unset end or reminder date prints empty. If anything
        /// throws, the result is an empty string.
        /// </summary>
        private string GenererBodyTache(tache t)
        {
            try
            {
                var body =
            "\r\n" +
            $"Numéro : {t.tachenumero}\r\n" +
            $"Libellé : {t.libelle}\r\n" +
            $"Description : {t.description}\r\n" +
            $"Début : {t.datedebut:dd/MM/yyyy HH:mm}\r\n" +
            $"Fin : {t.datefin:dd/MM/yyyy HH:mm}\r\n" +
            $"Type : {t.typetache?.libelle ?? t.typetacheid.ToString()}\r\n" +
            $"Statut : {t.statustache?.libelle ?? t.statustacheid.ToString()}\r\n" +
            $"Employé : {t.employee?.email}\r\n" +
            $"Priorité : {t.priorite}\r\n" +
            $"Lieu : {t.location}\r\n" +
            $"Rappel : {(t.daterappel.HasValue ? t.daterappel.Value.ToString("dd/MM/yyyy HH:mm") : "")}\r\n" +
            $"Terminée : {(t.complete ? "Oui" : "Non")}\r\n";

                return body;
            }
            catch (Exception e)
            {
            }

            return "";
        }

        /// <summary>
        /// The getter works out the flag on every read from mydbinit.CurrentUser.userdroitid. A
        /// value of 1 makes the employee lookup editable, and any other value makes it read-only,
        /// whatever was last assigned through the setter.
        /// </summary>
        public bool IsEmployeeReadOnly
        {
            get
            {


                if (mydbinit.CurrentUser.userdroitid == 1)
                {
                    _IsEmployeeReadOnly = false;
                }
                else
                {
                    _IsEmployeeReadOnly = true;
                }

                return _IsEmployeeReadOnly;
            }
            set
            {
                _IsEmployeeReadOnly = value;
                RaisePropertyChanged("IsEmployeeReadOnly");
            }
        }

    }
}
