/*
 * Sets hourly machine rates and general costing parameters, and prices a single printed piece. The
 * control is its own DataContext and loads the machine list through departmentContext. Selecting a
 * machine, or changing the kWh cost, reruns RefreshCalculs, which raises change notifications for
 * the derived rates and writes them back into the selected machine. The derived rates are getters
 * that recompute from SelectedMachine and the parameter properties on every read, so a value given
 * to their setters lasts only until the next read. The general parameters start from mydbinit and
 * are saved back to it, and each one is also stored as its own defaultconfigs row.
 */
using Galvalia.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class configchiffrageView : UserControl, INotifyPropertyChanged
    {
        // Champs privés pour la machine sélectionnée et l'état de saisie
        private machine _selectedMachine;
        /// <summary>
        /// Set by the SelectedMachine setter when the selection is null or has machineid 0, and set
        /// to false after a save that raised no exception.
        /// </summary>
        private bool _isNew;
        private decimal _tarifHoraireMachineComplet;
        /// <summary>
        /// The ten fields from here down hold the general costing parameters. The constructor fills
        /// them through their properties from mydbinit, and SaveConfigGeneral_Click copies them
        /// back.
        /// </summary>
        private decimal _myprixfdm;
        private decimal _myprixresine;
        private decimal _mytvapct;
        /// <summary>
        /// Feeds ElecParHeure. Of these parameters, only Mycoutkwh has a setter that reruns
        /// RefreshCalculs.
        /// </summary>
        private decimal _mycoutkwh;
        private decimal _mytauxhoraire;
        private decimal _mymargepct;
        private decimal _myfraisgenerauxpct;
        private decimal _myrisquepct;
        private decimal _mypertefdmpct;
        private decimal _myperteresinepct;

        // Collection des machines affichées dans la grille
        public ObservableCollection<machine> Machines { get; set; }

        // La machine sélectionnée dans la grille
        public machine SelectedMachine
        {
            get => _selectedMachine;
            // Assigning a value equal to the current one does nothing, so fields edited in place
            // on the machine are not recomputed here; SaveMachine_Click calls RefreshCalculs
            // itself for that. A new selection raises its notification, then updates IsNew, then
            // recomputes the rates and writes them into the machine.
            set
            {
                if (_selectedMachine != value)
                {
                    _selectedMachine = value;
                    OnPropertyChanged(nameof(SelectedMachine));
                    // Machineid 0 is the same test SaveMachine_Click uses to choose between
                    // inserting and updating.
                    IsNew = (_selectedMachine == null || _selectedMachine.machineid == 0);
                    RefreshCalculs();
                }
            }
        }

        public bool IsNew
        {
            get => _isNew;
            set { if (_isNew != value) { _isNew = value; OnPropertyChanged(nameof(IsNew)); } }
        }

        public decimal TarifHoraireMachineComplet
        {
            get => _tarifHoraireMachineComplet;
            set { if (_tarifHoraireMachineComplet != value) { _tarifHoraireMachineComplet = value; OnPropertyChanged(nameof(TarifHoraireMachineComplet)); } }
        }
        public decimal Myprixfdm
        {
            get => _myprixfdm;
            set { if (_myprixfdm != value) { _myprixfdm = value; OnPropertyChanged(nameof(Myprixfdm)); } }
        }
        public decimal Myprixresine { get => _myprixresine; set { if (_myprixresine != value) { _myprixresine = value; OnPropertyChanged(nameof(Myprixresine)); } } }
        public decimal Mytvapct { get => _mytvapct; set { if (_mytvapct != value) { _mytvapct = value; OnPropertyChanged(nameof(Mytvapct)); } } }
        public decimal Mycoutkwh
        {
            get => _mycoutkwh;
            set
            {
                if (_mycoutkwh != value)
                {
                    _mycoutkwh = value;
                    OnPropertyChanged(nameof(Mycoutkwh));
                    // ElecParHeure depends on this cost, so the rates and the selected machine's
                    // stored rate fields are refreshed here. The constructor relies on this:
                    // LoadMachines ran while the cost still had its default of zero.
                    RefreshCalculs();
                }
            }
        }
        public decimal Mytauxhoraire { get => _mytauxhoraire; set { if (_mytauxhoraire != value) { _mytauxhoraire = value; OnPropertyChanged(nameof(Mytauxhoraire)); } } }
        public decimal Mymargepct { get => _mymargepct; set { if (_mymargepct != value) { _mymargepct = value; OnPropertyChanged(nameof(Mymargepct)); } } }

        public decimal Myfraisgenerauxpct { get => _myfraisgenerauxpct; set { if (_myfraisgenerauxpct != value) { _myfraisgenerauxpct = value; OnPropertyChanged(nameof(Myfraisgenerauxpct)); } } }
        public decimal Myrisquepct { get => _myrisquepct; set { if (_myrisquepct != value) { _myrisquepct = value; OnPropertyChanged(nameof(Myrisquepct)); } } }
        public decimal Mypertefdmpct { get => _mypertefdmpct; set { if (_mypertefdmpct != value) { _mypertefdmpct = value; OnPropertyChanged(nameof(Mypertefdmpct)); } } }
        public decimal Myperteresinepct { get => _myperteresinepct; set { if (_myperteresinepct != value) { _myperteresinepct = value; OnPropertyChanged(nameof(Myperteresinepct)); } } }

        /// <summary>
        /// Starts at 1, so before anything is entered CoutMachineParPiece equals
        /// TauxHoraireComplet.
        /// </summary>
        private decimal _tempsImpressionPiece = 1M;
        public decimal TempsImpressionPiece
        {
            get => _tempsImpressionPiece;
            set
            {
                if (_tempsImpressionPiece != value)
                {
                    _tempsImpressionPiece = value;
                    OnPropertyChanged(nameof(TempsImpressionPiece));
                    // CoutMachineParPiece is recomputed from this time on each read, so raising
                    // its notification is enough.
                    OnPropertyChanged(nameof(CoutMachineParPiece));
                }
            }
        }

        // Taux amortissement horaire
        public decimal AmortissementParHeure
        {
            get
            {
                // Returns 0 instead of dividing when no machine is selected or either period
                // factor is zero or negative. Example: prixmachine 20000 and valeureresiduelle
                // 2000, over 3 years of 2000 hours, gives 18000 / 6000 = 3 per hour.
                if (SelectedMachine == null || SelectedMachine.anneesamortissement <= 0 || SelectedMachine.heuresparan <= 0) return 0;
                return (SelectedMachine.prixmachine - SelectedMachine.valeureresiduelle) / (SelectedMachine.anneesamortissement * SelectedMachine.heuresparan);
            }
        }

        // Taux entretien horaire
        public decimal MaintenanceParHeure
        {
            get
            {
                // Example: entretienparan 1000 over 2000 hours gives 0.5 per hour. No machine, or
                // zero or negative hours, gives 0.
                if (SelectedMachine == null || SelectedMachine.heuresparan <= 0) return 0;
                return SelectedMachine.entretienparan / SelectedMachine.heuresparan;
            }
        }

        // Somme hors élec
        public decimal TauxHorsElec
        {
            get
            {
                // Recomputed from the two rates on every read and cached in _TauxHorsElec. With
                // the figures above it is 3 + 0.5 = 3.5.
                _TauxHorsElec = AmortissementParHeure + MaintenanceParHeure;
                return _TauxHorsElec;
            }
            set
            {
                if (_TauxHorsElec != value)
                {
                    _TauxHorsElec = value;
                    OnPropertyChanged(nameof(TauxHorsElec));
                    OnPropertyChanged(nameof(TauxHoraireComplet));
                }
            }
        }

        // Consommation électrique horaire
        public decimal ElecParHeure
        {
            get
            {
                // The machine's puissancemoyennew is divided by 1000 and multiplied by the kWh
                // cost. For example, 400 at a cost of 0.20 gives 0.4 × 0.20 = 0.08 per hour. With
                // no machine the rate is 0.
                _ElecParHeure = SelectedMachine != null ? (SelectedMachine.puissancemoyennew / 1000m) * Mycoutkwh : 0;
                return _ElecParHeure;
            }
            set
            {
                if (_ElecParHeure != value)
                {
                    _ElecParHeure = value;
                    OnPropertyChanged(nameof(ElecParHeure));
                    OnPropertyChanged(nameof(TauxHoraireComplet));
                }
            }
        }

        // Taux horaire complet : somme tout
        public decimal TauxHoraireComplet
        {
            get
            {
                // Both parts are recomputed on this read. With the figures above the result is 3.5
                // + 0.08 = 3.58.
                _TauxHoraireComplet = TauxHorsElec + ElecParHeure;
                return _TauxHoraireComplet;
            }
            set
            {
                if (_TauxHoraireComplet != value)
                {
                    _TauxHoraireComplet = value;
                    OnPropertyChanged(nameof(TauxHoraireComplet));
                    OnPropertyChanged(nameof(CoutMachineParPiece));
                }
            }
        }

        // Coût machine sur la durée de fabrication
        public decimal CoutMachineParPiece
        {
            get
            {
                // Print time times the complete rate, not rounded: 2 × 3.58 = 7.16. Calculer
                // assigns a value rounded to three decimals, but this getter recomputes the
                // product, so later reads return it unrounded.
                _CoutMachineParPiece = TempsImpressionPiece * TauxHoraireComplet;
                return _CoutMachineParPiece;
            }
            set
            {
                if (_CoutMachineParPiece != value)
                {
                    _CoutMachineParPiece = value;
                    OnPropertyChanged(nameof(CoutMachineParPiece));
                }
            }
        }
        /// <summary>
        /// DataContext is the control itself, so the XAML bindings resolve against the properties
        /// declared here. The parameters are copied from mydbinit only after LoadMachines has
        /// selected a machine.
        /// </summary>
        public configchiffrageView()
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                LoadMachines();


                // These go through the properties rather than the fields, so each value raises a
                // change notification, and Mycoutkwh also triggers a second RefreshCalculs.
                Mytvapct = mydbinit.tvapct;
                Mycoutkwh = mydbinit.coutkwh;
                Mytauxhoraire = mydbinit.tauxhoraire;
                Mymargepct = mydbinit.margepct;
                Myfraisgenerauxpct = mydbinit.fraisgenerauxpct;
                Myrisquepct = mydbinit.risquepct;
                Mypertefdmpct = mydbinit.pertefdmpct;
                Myperteresinepct = mydbinit.perteresinepct;
                Myprixfdm = mydbinit.prixfdm;
                Myprixresine = mydbinit.prixresine;
                Myprixtankml = mydbinit.prixtankml;
                Myprixbuildtakh = mydbinit.prixbuildtakh;
                FDM_BuseParHeure = mydbinit.FDM_BuseParHeure;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur d'initialisation : " + ex.Message);
            }
        }

        /// <summary>
        /// Uses a short-lived context that is disposed when the method returns, so the loaded
        /// machines are later saved by attaching them to a new context. Selecting the first
        /// machine, or a blank one when the table is empty, runs the SelectedMachine setter and
        /// with it the rate calculation.
        /// </summary>
        private void LoadMachines()
        {
            try
            {
                using var ctx = new departmentContext();
                // On charge toutes les machines
                Machines = new ObservableCollection<machine>(ctx.machines.ToList());
                OnPropertyChanged(nameof(Machines));
                // Sélection de la première machine, ou d'une nouvelle si la liste est vide
                SelectedMachine = Machines.FirstOrDefault() ?? new machine();
            }
            catch (Exception ex)
            {
                // After a failure the grid gets an empty list and a blank machine, so Machines and
                // SelectedMachine are not left null.
                MessageBox.Show("Erreur lors du chargement des machines : " + ex.Message);
                Machines = new ObservableCollection<machine>();
                SelectedMachine = new machine();
            }
        }

        /// <summary>
        /// Machineid 0 means an insert and any other id means an update. The rate fields are
        /// refreshed before either write.
        /// </summary>
        private void SaveMachine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedMachine == null) return;
                // The machine's fields were edited in place: its rates are worked out again from them.
                RefreshCalculs();
                using var ctx = new departmentContext();
                if (SelectedMachine.machineid == 0)
                {
                    ctx.machines.Add(SelectedMachine);
                    ctx.SaveChanges();
                    // The machine is added to the grid's list only after SaveChanges returns, so a
                    // failed insert goes to the catch and leaves the list unchanged.
                    Machines.Add(SelectedMachine);
                }
                else
                {
                    // Update attaches the machine to this new context as modified, so all its
                    // fields are written, including the refreshed rate fields.
                    ctx.machines.Update(SelectedMachine);
                    ctx.SaveChanges();
                }
                MessageBox.Show("Machine enregistrée !");
                IsNew = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de l'enregistrement de la machine : " + ex.Message);
            }
        }

        private void NewMachine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Going through the setter recomputes the rates for the blank machine and writes
                // them into it.
                SelectedMachine = new machine();
                IsNew = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de la création d'une nouvelle machine : " + ex.Message);
            }
        }
        /// <summary>
        /// This and the next two parameters are loaded and saved along with the others, and their
        /// backing fields are declared at the end of the class.
        /// </summary>
        public decimal Myprixtankml
        {
            get => _Myprixtankml;
            set { if (_Myprixtankml != value) { _Myprixtankml = value; OnPropertyChanged(nameof(Myprixtankml)); } }
        }
        public decimal Myprixbuildtakh
        {
            get => _Myprixbuildtakh;
            set { if (_Myprixbuildtakh != value) { _Myprixbuildtakh = value; OnPropertyChanged(nameof(Myprixbuildtakh)); } }
        }
        public decimal FDM_BuseParHeure
        {
            get => _FDM_BuseParHeure;
            set { if (_FDM_BuseParHeure != value) { _FDM_BuseParHeure = value; OnPropertyChanged(nameof(FDM_BuseParHeure)); } }
        }


        /// <summary>
        /// Updates the shared mydbinit values first, so the rest of the session sees them even if a
        /// database write later fails. It then stores each of the 13 parameters separately.
        /// SaveConfigValue handles its own errors, so one failing parameter does not stop the
        /// others and the final message still appears.
        /// </summary>
        private void SaveConfigGeneral_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mydbinit.tvapct = Mytvapct;
                mydbinit.coutkwh = Mycoutkwh;
                mydbinit.tauxhoraire = Mytauxhoraire;
                mydbinit.margepct = Mymargepct;
                mydbinit.fraisgenerauxpct = Myfraisgenerauxpct;
                mydbinit.risquepct = Myrisquepct;
                mydbinit.pertefdmpct = Mypertefdmpct;
                mydbinit.perteresinepct = Myperteresinepct;
                mydbinit.prixfdm = Myprixfdm;
                mydbinit.prixresine = Myprixresine;
                mydbinit.prixtankml = Myprixtankml;
                mydbinit.prixbuildtakh = Myprixbuildtakh;
                mydbinit.FDM_BuseParHeure = FDM_BuseParHeure;
                // Sauvegarde pour prochaine session/module :
                SaveConfigValue("tvapct", Mytvapct);
                SaveConfigValue("coutkwh", Mycoutkwh);
                SaveConfigValue("tauxhoraire", Mytauxhoraire);
                SaveConfigValue("margepct", Mymargepct);
                SaveConfigValue("fraisgenerauxpct", Myfraisgenerauxpct);
                SaveConfigValue("risquepct", Myrisquepct);
                SaveConfigValue("pertefdmpct", Mypertefdmpct);
                SaveConfigValue("perteresinepct", Myperteresinepct);
                SaveConfigValue("prixfdm", Myprixfdm);
                SaveConfigValue("prixresine", Myprixresine);
                SaveConfigValue("prixtankml", Myprixtankml);
                SaveConfigValue("prixbuildtakh", Myprixbuildtakh);
                SaveConfigValue("FDM_BuseParHeure", FDM_BuseParHeure);
                MessageBox.Show("Configuration générale enregistrée !");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de l'enregistrement de la configuration générale : " + ex.Message);
            }
        }
        // --- Fonction pour sauvegarder un param dans la base ---
        private void SaveConfigValue(string paramName, decimal value)
        {
            try
            {
                // On cherche le paramètre dans la base, sinon on l'ajoute
                var param = mydbinit.mydefaultconfigs.FirstOrDefault(x => x.paramname == paramName);
                // The lookup searches the in-memory mydbinit.mydefaultconfigs list by exact name
                // and takes the first match. The value is written with decimal.ToString(), which
                // uses the current culture, so under a French culture 0.2 is stored as "0,2".
                if (param != null)
                {
                    param.paramvalue = value.ToString();
                    using var ctx = new departmentContext();
                    ctx.defaultconfigs.Update(param);
                    ctx.SaveChanges();
                }
                else
                {
                    // Sinon, on ajoute
                    using var ctx = new departmentContext();
                    // The row is written to the database before it joins the session list, so a
                    // failed insert leaves the list unchanged.
                    var newparam = new defaultconfig
                    {
                        paramname = paramName,
                        paramvalue = value.ToString(),
                        paramtypeid = "3"
                    };
                    ctx.defaultconfigs.Add(newparam);
                    ctx.SaveChanges();
                    // Kept in the session's list, so a second save updates this row instead of
                    // adding another: the next start reads the first row of a name, the older value.
                    mydbinit.mydefaultconfigs.Add(newparam);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erreur lors de la sauvegarde du paramètre '{paramName}' : {ex.Message}");
            }
        }
        // Calcul de taux horaire machine
        private void RefreshCalculs()
        {
            // Notifie les taux calculés et le coût machine
            OnPropertyChanged(nameof(AmortissementParHeure));
            // Every getter named here recomputes on read, so these notifications are enough for
            // bound controls to show the new rates.
            OnPropertyChanged(nameof(MaintenanceParHeure));
            OnPropertyChanged(nameof(TauxHorsElec));
            OnPropertyChanged(nameof(ElecParHeure));
            OnPropertyChanged(nameof(TauxHoraireComplet));
            OnPropertyChanged(nameof(CoutMachineParPiece));

            // --- Mise à jour du tarif horaire complet dans la machine ---
            if (SelectedMachine != null)
            {
                // Valeur du taux complet calculée à l'interface
                SelectedMachine.tarifhorairecomplet = TauxHoraireComplet;
                // These getters are read afresh, so the machine gets the values just announced.
                // The change stays in memory until SaveMachine_Click writes the machine.
                SelectedMachine.tarifhorairebrut = TauxHorsElec;
                SelectedMachine.couthoraireelect = ElecParHeure;
                // Notifie l'interface pour rafraîchir d'éventuels affichages liés
                OnPropertyChanged(nameof(SelectedMachine));
            }
        }
        // INotify boilerplate
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Uses a null-conditional invoke, so with no subscribers nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        private int _nbPieces = 1;
        public int NbPieces
        {
            get => _nbPieces;
            set
            {
                if (_nbPieces != value)
                {
                    // The value is clamped after the comparison. Setting 0 while it is 1 passes
                    // the check, stores Math.Max(1, 0) = 1 and still raises the notification, so a
                    // bound field showing 0 goes back to 1.
                    _nbPieces = Math.Max(1, value);
                    OnPropertyChanged(nameof(NbPieces));
                }
            }
        }

        // Volume/masse par pièce en entrée
        private decimal _masseFdmParPiece;
        public decimal MasseFdmParPiece
        {
            get => _masseFdmParPiece;
            set
            {
                if (_masseFdmParPiece != value)
                {
                    // Negative entries become 0, and Calculer treats 0 as no FDM material and
                    // prices resin instead.
                    _masseFdmParPiece = Math.Max(0m, value);
                    OnPropertyChanged(nameof(MasseFdmParPiece));
                }
            }
        }
        private decimal _volumeResineParPiece;
        public decimal VolumeResineParPiece
        {
            get => _volumeResineParPiece;
            set
            {
                if (_volumeResineParPiece != value)
                {
                    // Negative entries become 0. Calculer uses this volume only when the FDM mass
                    // is 0.
                    _volumeResineParPiece = Math.Max(0m, value);
                    OnPropertyChanged(nameof(VolumeResineParPiece));
                }
            }
        }
        /// <summary>
        /// These three results are plain stored values. Only Calculer sets them, rounded to three
        /// decimals, and they do not follow input changes until it runs again.
        /// </summary>
        private decimal _coutMatiereParPiece;
        public decimal CoutMatiereParPiece
        {
            get => _coutMatiereParPiece;
            set
            {
                if (_coutMatiereParPiece != value)
                {
                    _coutMatiereParPiece = value;
                    OnPropertyChanged(nameof(CoutMatiereParPiece));
                }
            }
        }
        // Helper arrondi
        private static decimal Round3(decimal v) => Math.Round(v, 3, MidpointRounding.AwayFromZero);
        private decimal _coutMainOeuvreParPiece;
        public decimal CoutMainOeuvreParPiece
        {
            get => _coutMainOeuvreParPiece;
            set
            {
                if (_coutMainOeuvreParPiece != value)
                {
                    _coutMainOeuvreParPiece = value;
                    OnPropertyChanged(nameof(CoutMainOeuvreParPiece));
                }
            }
        }
        private decimal _coutTotalParPiece;
        public decimal CoutTotalParPiece
        {
            get => _coutTotalParPiece;
            set
            {
                if (_coutTotalParPiece != value)
                {
                    _coutTotalParPiece = value;
                    OnPropertyChanged(nameof(CoutTotalParPiece));
                }
            }
        }
        private void Calculer()
        {
            try
            {
                // 1) COÛT MATIÈRE
                decimal matiereHT = 0m;
                // FDM mass takes priority, and resin is priced only when the mass is 0, so a piece
                // never gets both. Example: mass 50 at prixfdm 0.03 with a 10 % loss gives 50 ×
                // 0.03 × 1.10 = 1.65.
                if (MasseFdmParPiece > 0)
                    matiereHT = MasseFdmParPiece * Myprixfdm * (1 + (Mypertefdmpct / 100m));
                else if (VolumeResineParPiece > 0)
                    matiereHT = VolumeResineParPiece * Myprixresine * (1 + (Myperteresinepct / 100m));
                // Round3 rounds to three decimals with midpoints away from zero, so 1.2345 becomes
                // 1.235 and -1.2345 becomes -1.235.
                CoutMatiereParPiece = Round3(matiereHT);

                // 2) COÛT MAIN D'ŒUVRE
                decimal oeuvreHT = TempsImpressionPiece * Mytauxhoraire;
                // Labour uses the same print time as the machine. A time of 2 at Mytauxhoraire 25
                // gives 50.
                CoutMainOeuvreParPiece = Round3(oeuvreHT);

                // 3) COÛT MACHINE RÉEL (avec les taux réels calculés)
                decimal machineHT = TempsImpressionPiece * TauxHoraireComplet;
                // Reading CoutMachineParPiece back recomputes the unrounded product, so the total
                // adds, for example, 1.65 + 50 + 7.16 = 58.81 before rounding it.
                CoutMachineParPiece = Round3(machineHT);

                // 4) TOTAL (arrondi aussi)
                CoutTotalParPiece = Round3(CoutMatiereParPiece + CoutMainOeuvreParPiece + CoutMachineParPiece);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs the piece calculation with the values currently bound.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Calculer();
            }
            catch (Exception)
            {
            }
        }

        // Champs internes pour les valeurs calculées
        private decimal _Myprixtankml;
        /// <summary>
        /// Backing fields for the three parameters declared after the machine save handlers.
        /// </summary>
        private decimal _Myprixbuildtakh;
        private decimal _FDM_BuseParHeure;
        /// <summary>
        /// Caches for the derived rates. Each getter overwrites its field when read, and each
        /// setter compares against the field to decide whether to raise notifications.
        /// </summary>
        private decimal _TauxHorsElec;
        private decimal _ElecParHeure;

        private decimal _TauxHoraireComplet;
        private decimal _CoutMachineParPiece;
    }
}
