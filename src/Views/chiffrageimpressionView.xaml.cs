/*
 * Prices one 3D-print line of a quote and stores it as a detchiffrage row, with the line's
 * material components kept as composantchiffrage rows. The window is its own DataContext and
 * raises PropertyChanged for its cost inputs. Each input setter pushes the change through one of
 * the Calcultotal helpers into a per-part subtotal, and each subtotal's setter calls RecalcAll to
 * rebuild the per-part total and the HT and TTC boxes. The constructor fixes the quote and line
 * ids and seeds default rates. Window_Loaded fills the machine lists and replays a saved line's
 * inputs, and remplirgrid reloads the component grid from the database after every component add,
 * delete or cell edit.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour chiffrageimpressionView.xaml
    /// </summary>
    public partial class chiffrageimpressionView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Printing machine whose full hourly rate (tarifhorairecomplet) drives
        /// CoutMachineParPiece. It is picked from Machines, which only holds machines whose cure
        /// flag is false.
        /// </summary>
        private Galvalia.Model.machine _selectedMachine;
        /// <summary>
        /// Cure machine whose hourly rate drives CoutCureParPiece. It is picked from Machinecures,
        /// which only holds machines whose cure flag is true.
        /// </summary>
        private Galvalia.Model.machine _selectedMachinecure;
        /// <summary>
        /// With DataContext set to this window, bindings in the window listen to this event for
        /// every property raised below.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name. Most setters below call it only when the
        /// value really changes, so an unchanged value triggers neither a notification nor a
        /// recalculation.
        /// </summary>
        private void RaisePropertyChanged(string n)
           => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));

        /// <summary>
        /// Auto-property, so replacing the collection does not notify by itself; Window_Loaded
        /// raises "Machines" by hand after filling it with the non-cure machines.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Model.machine> Machines { get; set; }
        /// <summary>
        /// Filled in Window_Loaded with the machines whose cure flag is true, and raised by hand
        /// for the same reason as Machines.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Model.machine> Machinecures { get; set; }

        /// <summary>
        /// The guard compares by reference, not by machineid. Assigning the same instance again
        /// does nothing, while a different object for the same machine still recomputes the machine
        /// cost.
        /// </summary>
        public Galvalia.Model.machine SelectedMachine
        {
            get => _selectedMachine;
            set
            {
                if (!ReferenceEquals(_selectedMachine, value))
                {
                    _selectedMachine = value;
                    RaisePropertyChanged(nameof(SelectedMachine));
                    Calcultotalmachine();
                }
            }

        }
        /// <summary>
        /// Same pattern as SelectedMachine, but a change re-runs Calcultotalcure, so the cure cost
        /// follows the newly chosen cure machine's hourly rate.
        /// </summary>
        public Galvalia.Model.machine SelectedMachinecure
        {
            get => _selectedMachinecure;
            set
            {
                if (!ReferenceEquals(_selectedMachinecure, value))
                {
                    _selectedMachinecure = value;
                    RaisePropertyChanged(nameof(SelectedMachinecure));
                    Calcultotalcure();
                }
            }

        }

        //===============================================================
        //  ONGLETS
        private bool _isSLA = true;
        /// <summary>
        /// True for SLA printing and false for FDM; combotype_SelectedIndexChanged sets it. A
        /// change also re-raises IsFDM and recomputes the material cost, which adds the tank cost
        /// in SLA mode or the two FDM wear costs otherwise.
        /// </summary>
        public bool IsSLA
        {
            get => _isSLA;
            set
            {
                if (_isSLA != value)
                {
                    _isSLA = value;
                    RaisePropertyChanged(nameof(IsSLA));
                    RaisePropertyChanged(nameof(IsFDM));
                    Calcultotalmatiere();
                }
            }
        }
        /// <summary>
        /// Derived from IsSLA, so it has no field of its own. The IsSLA setter raises its change
        /// notification.
        /// </summary>
        public bool IsFDM => !IsSLA;
        //  NB & TEMPS
        private int _nbPieces = 1;
        /// <summary>
        /// Number of parts on the line. The stored value is never below 1, so 0 or a negative entry
        /// becomes 1. After RecalcAll, the HT box gets per-part price × count and the TTC box that
        /// amount raised by the product's VAT percentage. Example: 12.5 × 4 = 50 HT, and 59.5 TTC
        /// at 19 % VAT.
        /// </summary>
        public int NbPieces
        {
            get => _nbPieces;
            set
            {
                if (_nbPieces != value)
                {
                    _nbPieces = Math.Max(1, value);
                    RaisePropertyChanged(nameof(NbPieces));
                    RecalcAll();
                    txtcout.Value = _CoutTotalreelParPiece * NbPieces;
                    // myprod has to be loaded before the count changes, because its tvavente is
                    // read here. If it is null, the resulting exception propagates out of the
                    // setter.
                    txtcoutttc.Value = (_CoutTotalreelParPiece * NbPieces) * (1 + (myprod.tvavente / 100));
                }
            }
        }

        /// <summary>
        /// Print time per part in hours. Calcultotalmachine multiplies it by an hourly rate, and
        /// the save stores it as tempsprinth. A negative value is stored as 0, and the initial
        /// value is 1 hour.
        /// </summary>
        private decimal _tempsImpressionPiece = 1;
        public decimal TempsImpressionPiece
        {
            get => _tempsImpressionPiece;
            set
            {
                if (_tempsImpressionPiece != value)
                {
                    _tempsImpressionPiece = Math.Max(0, value);
                    RaisePropertyChanged(nameof(TempsImpressionPiece));
                    // The two FDM per-part wear costs scale with print time, so they are rebuilt
                    // before the machine cost. Their setters in turn recompute the material cost.
                    // Example: a build plate at 0.40 per hour and 2 h give 0.80 per part.
                    FDM_BuildTakParPce = FDM_BuildTakParHeure * TempsImpressionPiece;
                    FDM_BuseParPce = FDM_BuseParHeure * TempsImpressionPiece;
                    Calcultotalmachine();
                }
            }
        }

        // FRAIS
        private decimal _fraisGenerauxFixesOperation = 0; // €
        /// <summary>
        /// Added unchanged into TotalFraisParPiece by Calcultotalfrais. The constructor seeds it
        /// from mydbinit.fraisgenerauxpct, and a reopened line overwrites it with its saved
        /// fraisgeneral.
        /// </summary>
        public decimal FraisGenerauxFixesOperation
        {
            get => _fraisGenerauxFixesOperation;
            set { if (_fraisGenerauxFixesOperation != value) { _fraisGenerauxFixesOperation = value; RaisePropertyChanged(nameof(FraisGenerauxFixesOperation)); Calcultotalfrais(); } }
        }
        private decimal _moFixeParTypeOperation = 0; // €
        /// <summary>
        /// Another fee that Calcultotalfrais adds unchanged into the fees total. It is saved as
        /// fraismo and restored from it.
        /// </summary>
        public decimal MoFixeParTypeOperation
        {
            get => _moFixeParTypeOperation;
            set { if (_moFixeParTypeOperation != value) { _moFixeParTypeOperation = value; RaisePropertyChanged(nameof(MoFixeParTypeOperation)); Calcultotalfrais(); } }
        }

        // SLA - Matière
        private decimal _slaTankUsureParMl = 0; // €
        /// <summary>
        /// Tank wear rate. Setting it rebuilds SLA_Couttank as rate × totalqte × 1000, where
        /// totalqte is the sum of component quantities from the last grid load. Example: 0.002 ×
        /// 0.5 × 1000 = 1.0. Before any load totalqte is 0, so the constructor's seeding gives a
        /// tank cost of 0.
        /// </summary>
        public decimal SLA_TankUsureParMl
        {
            get => _slaTankUsureParMl;
            set { if (_slaTankUsureParMl != value) { _slaTankUsureParMl = value; RaisePropertyChanged(nameof(SLA_TankUsureParMl)); 
                    SLA_Couttank = (SLA_TankUsureParMl * totalqte*1000);
                    Calcultotalmatiere(); } }
        }

        // SLA - Cure
        private bool _slaIncludeCure = false;
        /// <summary>
        /// When true, RecalcAll adds CoutCureParPiece into the total; when false the cure cost is
        /// still computed but left out. While it is true, the save also requires a cure machine.
        /// </summary>
        public bool SLA_IncludeCure
        {
            get => _slaIncludeCure;
            set { if (_slaIncludeCure != value) { _slaIncludeCure = value; RaisePropertyChanged(nameof(SLA_IncludeCure)); RecalcAll(); } }
        }
        /// <summary>
        /// Cure time in minutes. Calcultotalcure divides it by 60 to get hours, and a negative
        /// value is stored as 0.
        /// </summary>
        private decimal _slaTempsCureMin = 0; // minutes (ou h) -> on prend minutes à convertir
        public decimal SLA_TempsCureMin
        {
            get => _slaTempsCureMin;
            set { if (_slaTempsCureMin != value) { _slaTempsCureMin = Math.Max(0, value); RaisePropertyChanged(nameof(SLA_TempsCureMin)); Calcultotalcure(); } }
        }
        private decimal _tauxHoraireCureMachine = 0; // € / h
        /// <summary>
        /// A change re-runs Calcultotalcure, but that method reads the hourly rate from
        /// SelectedMachinecure, not from this property.
        /// </summary>
        public decimal TauxHoraireCureMachine
        {
            get => _tauxHoraireCureMachine;
            set { if (_tauxHoraireCureMachine != value) { _tauxHoraireCureMachine = value; RaisePropertyChanged(nameof(TauxHoraireCureMachine)); Calcultotalcure(); } }
        }
        private decimal _slaFraisFinImpressionFixe = 0; // €
        /// <summary>
        /// Fixed end-of-print fee added into the fees total. It is saved as fraisformauto, and
        /// Calcultotalfrais adds it in FDM mode as well if it is non-zero.
        /// </summary>
        public decimal SLA_FraisFinImpressionFixe
        {
            get => _slaFraisFinImpressionFixe;
            set { if (_slaFraisFinImpressionFixe != value) { _slaFraisFinImpressionFixe = value; RaisePropertyChanged(nameof(SLA_FraisFinImpressionFixe)); Calcultotalfrais(); } }
        }

        // FDM - Matière
        private decimal _fdmBuildTakParHeure = 0; // €
        /// <summary>
        /// Hourly build-plate wear rate for FDM. The setter turns it into a per-part cost by
        /// multiplying by TempsImpressionPiece; it does not touch the material cost directly. It is
        /// seeded from mydbinit.prixbuildtakh and saved as prixubuildtak.
        /// </summary>
        public decimal FDM_BuildTakParHeure
        {
            get => _fdmBuildTakParHeure;
            set { if (_fdmBuildTakParHeure != value) { _fdmBuildTakParHeure = value; RaisePropertyChanged(nameof(FDM_BuildTakParHeure)); FDM_BuildTakParPce = FDM_BuildTakParHeure * TempsImpressionPiece; } }
        }
        private decimal _FDM_BuildTakParPce = 0;
        /// <summary>
        /// Per-part build-plate cost, derived by the setters of the hourly rate and of the print
        /// time. A change recomputes the material cost, where it only counts while IsFDM.
        /// </summary>
        public decimal FDM_BuildTakParPce
        {
            get => _FDM_BuildTakParPce;
            set
            {
                if (_FDM_BuildTakParPce != value)
                {
                    _FDM_BuildTakParPce = value;
                    RaisePropertyChanged(nameof(FDM_BuildTakParPce));

                    Calcultotalmatiere();
                }
            }
        }
        private decimal _Myrisquegeneral = 0;
        /// <summary>
        /// General risk percentage applied by RecalcAll to the whole per-part total. It is seeded
        /// from mydbinit.risquepct, and any change rebuilds the total.
        /// </summary>
        public decimal Myrisquegeneral
        {
            get => _Myrisquegeneral;
            set
            {
                if (_Myrisquegeneral != value)
                {
                    _Myrisquegeneral = value;
                    RaisePropertyChanged(nameof(Myrisquegeneral));
                    RecalcAll();
                }
            }
        }
        private decimal _Myrisque = 0;
        /// <summary>
        /// Risk percentage of the component being entered. Together with Myperte it raises that
        /// component's cost in Calculprixmatiere. lookproduct_SelectedIndexChanged sets it from the
        /// picked product, and btadd_Click stores it as tauxrisque.
        /// </summary>
        public decimal Myrisque
        {
            get => _Myrisque;
            set
            {
                if (_Myrisque != value)
                {
                    _Myrisque = value;
                    RaisePropertyChanged(nameof(Myrisque));
                    Calculprixmatiere();
                }
            }
        }
        private decimal _Mycoutmatiere = 0;
        /// <summary>
        /// Cost of the component being entered, as computed by Calculprixmatiere; btadd_Click
        /// stores it as the new row's coutht. Setting it triggers no further calculation.
        /// </summary>
        public decimal Mycoutmatiere
        {
            get => _Mycoutmatiere;
            set
            {
                if (_Mycoutmatiere != value)
                {
                    _Mycoutmatiere = value;
                    RaisePropertyChanged(nameof(Mycoutmatiere));
                }
            }
        }
        private decimal _Myperte = 0;
        /// <summary>
        /// Loss percentage of the component being entered. It is taken from the product's tauxperte
        /// and added to Myrisque in the cost formula.
        /// </summary>
        public decimal Myperte
        {
            get => _Myperte;
            set
            {
                if (_Myperte != value)
                {
                    _Myperte = value;
                    RaisePropertyChanged(nameof(Myperte));
                    Calculprixmatiere();
                }
            }
        }
        private decimal _Myqte = 0;
        /// <summary>
        /// Quantity that Calculprixmatiere multiplies by the entry price. btadd_Click reads the row
        /// quantity from txtqte, not from this property.
        /// </summary>
        public decimal Myqte
        {
            get => _Myqte;
            set
            {
                if (_Myqte != value)
                {
                    _Myqte = value;
                    RaisePropertyChanged(nameof(Myqte));
                    Calculprixmatiere();
                }
            }
        }
        private decimal _Myprixht = 0;
        /// <summary>
        /// A change re-runs Calculprixmatiere, but that formula reads the unit price from
        /// txtprixht, not from this property.
        /// </summary>
        public decimal Myprixht
        {
            get => _Myprixht;
            set
            {
                if (_Myprixht != value)
                {
                    _Myprixht = value;
                    RaisePropertyChanged(nameof(Myprixht));
                    Calculprixmatiere();
                }
            }
        }
        private decimal _fdmBuseParHeure = 0; // €
        /// <summary>
        /// Hourly nozzle wear rate for FDM. Like the build-plate rate, it is turned into a per-part
        /// cost with TempsImpressionPiece; it is seeded from mydbinit.FDM_BuseParHeure and saved as
        /// prixubuse.
        /// </summary>
        public decimal FDM_BuseParHeure { get => _fdmBuseParHeure; set { if (_fdmBuseParHeure != value) { _fdmBuseParHeure = value; RaisePropertyChanged(nameof(FDM_BuseParHeure)); FDM_BuseParPce = FDM_BuseParHeure * TempsImpressionPiece; } } }
        private decimal _FDM_BuseParPce = 0;
        /// <summary>
        /// Per-part nozzle cost. It only enters the material cost while IsFDM.
        /// </summary>
        public decimal FDM_BuseParPce
        {
            get => _FDM_BuseParPce;
            set
            {
                if (_FDM_BuseParPce != value)
                {
                    _FDM_BuseParPce = value;
                    RaisePropertyChanged(nameof(FDM_BuseParPce));

                    Calcultotalmatiere();
                }
            }
        }

        // Totaux (propagation)
        private decimal _coutMatiereParPiece;
        /// <summary>
        /// Material cost per part, written by Calcultotalmatiere and already rounded to 3 decimals.
        /// A change rebuilds the total through RecalcAll.
        /// </summary>
        public decimal CoutMatiereParPiece
        {
            get => _coutMatiereParPiece;
            set
            {
                if (_coutMatiereParPiece != value)
                {
                    _coutMatiereParPiece = value;
                    RaisePropertyChanged(nameof(CoutMatiereParPiece));
                    RecalcAll();
                }
            }
        }

        private decimal _coutMachineParPiece;
        /// <summary>
        /// Machine cost per part, written by Calcultotalmachine. A change rebuilds the total
        /// through RecalcAll.
        /// </summary>
        public decimal CoutMachineParPiece
        {
            get => _coutMachineParPiece;
            set
            {
                if (_coutMachineParPiece != value)
                {
                    _coutMachineParPiece = value;
                    RaisePropertyChanged(nameof(CoutMachineParPiece));
                    RecalcAll();
                }
            }
        }
        private decimal _SLA_Couttank = 0;
        /// <summary>
        /// Tank cost per part, used only in SLA mode. It is rebuilt from the wear rate by that
        /// rate's setter and at the end of every remplirgrid. Window_Loaded sets it from the saved
        /// prixutank, but the grid reload that follows replaces it with rate × totalqte × 1000.
        /// </summary>
        public decimal SLA_Couttank
        {
            get => _SLA_Couttank;
            set
            {
                if (_SLA_Couttank != value)
                {
                    _SLA_Couttank = value;
                    RaisePropertyChanged(nameof(SLA_Couttank));

                    Calcultotalmatiere();
                }
            }
        }
        private decimal _SLA_WashFraisFixe = 0;
        /// <summary>
        /// Fixed wash fee added into the fees total. It is saved as fraiswash.
        /// </summary>
        public decimal SLA_WashFraisFixe
        {
            get => _SLA_WashFraisFixe;
            set
            {
                if (_SLA_WashFraisFixe != value)
                {
                    _SLA_WashFraisFixe = value;
                    RaisePropertyChanged(nameof(SLA_WashFraisFixe));
                    Calcultotalfrais();
                }
            }
        }

        private decimal _coutCureParPiece;
        /// <summary>
        /// Cure cost per part from Calcultotalcure. RecalcAll only counts it while SLA_IncludeCure
        /// is true.
        /// </summary>
        public decimal CoutCureParPiece
        {
            get => _coutCureParPiece;
            set
            {
                if (_coutCureParPiece != value)
                {
                    _coutCureParPiece = value;
                    RaisePropertyChanged(nameof(CoutCureParPiece));
                    RecalcAll();
                }
            }
        }

        // Ces frais se saisissent directement en €/pièce
        private decimal _coutConsommablesParPiece;
        /// <summary>
        /// Added unchanged into TotalFraisParPiece, and saved as fraisconsommable.
        /// </summary>
        public decimal CoutConsommablesParPiece
        {
            get => _coutConsommablesParPiece;
            set
            {
                if (_coutConsommablesParPiece != value)
                {
                    _coutConsommablesParPiece = value;
                    RaisePropertyChanged(nameof(CoutConsommablesParPiece));
                    Calcultotalfrais();
                }
            }
        }

        private decimal _coutFraisFixesParPiece;
        /// <summary>
        /// Added unchanged into TotalFraisParPiece, and saved as fraisfixe.
        /// </summary>
        public decimal CoutFraisFixesParPiece
        {
            get => _coutFraisFixesParPiece;
            set
            {
                if (_coutFraisFixesParPiece != value)
                {
                    _coutFraisFixesParPiece = value;
                    RaisePropertyChanged(nameof(CoutFraisFixesParPiece));
                    Calcultotalfrais();
                }
            }
        }

        private decimal _coutTotalParPiece;
        /// <summary>
        /// Computed per-part total from RecalcAll. Setting it drives nothing else; the price that
        /// is shown and saved comes from CoutTotalreelParPiece.
        /// </summary>
        public decimal CoutTotalParPiece
        {
            get => _coutTotalParPiece;
            set
            {
                if (_coutTotalParPiece != value)
                {
                    _coutTotalParPiece = value;
                    RaisePropertyChanged(nameof(CoutTotalParPiece));
                }
            }
        }
        private decimal _CoutTotalreelParPiece;
        /// <summary>
        /// Per-part price that the save writes as htachat and uses for the line totals. RecalcAll
        /// copies CoutTotalParPiece into it, and Window_Loaded finally sets it from the stored
        /// htachat, so a reopened line shows its saved price.
        /// </summary>
        public decimal CoutTotalreelParPiece
        {
            get => _CoutTotalreelParPiece;
            set
            {
                if (_CoutTotalreelParPiece != value)
                {
                    _CoutTotalreelParPiece = value;
                    RaisePropertyChanged(nameof(CoutTotalreelParPiece));
                    // The HT and TTC boxes have no binding. They are filled here, in the NbPieces
                    // setter and in remplirgrid.
                    txtcout.Value = _CoutTotalreelParPiece * NbPieces;
                    txtcoutttc.Value = (_CoutTotalreelParPiece * NbPieces) * (1 + (myprod.tvavente / 100));
                }
            }
        }

        // ---------- Sélecteurs
        private System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produit> _LookUpproduits;
        /// <summary>
        /// Products offered as components, rebuilt on every SLA/FDM switch. When a component is
        /// swapped, TableView_ValidateCell searches this list by reference.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produit> LookUpproduits
        {
            get => _LookUpproduits;
            set
            {
                if (!ReferenceEquals(_LookUpproduits, value))
                {
                    _LookUpproduits = value;
                    RaisePropertyChanged(nameof(LookUpproduits));
                }
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produit> LookUppfs { get; set; }
        /// <summary>
        /// Product whose reference is "3D", read in the constructor or again at save time. Its VAT
        /// and tax fields feed the TTC figures and the saved line, and its id is written into every
        /// line and component.
        /// </summary>
        private Galvalia.Model.produit myprod;

        /// <summary>
        /// Id of that "3D" product. Every grid query filters on it, so lines and components of any
        /// other product are not shown here.
        /// </summary>
        public long? Myproduitid { get; set; }

        private Galvalia.Model.departmentContext _context;

        public Galvalia.Model.composantchiffrage MyCurrentItem { get; set; }
        public Galvalia.Model.produit Selectedcomposant { get; set; }
        public long Mycomposantid { get; set; }

        /// <summary>
        /// Created on first use and kept for the window's lifetime. It serves untracked reads
        /// (machines, product lists, existence checks), while each write opens its own short-lived
        /// departmentContext.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new Galvalia.Model.departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        protected int Mymachinecureid
        {
            get
            {
                return _Mymachinecureid;
            }
            set
            {
                if (_Mymachinecureid != value)
                {
                    _Mymachinecureid = value;
                    RaisePropertyChanged("Mymachinecureid");
                }
            }
        }
        protected int Mymachineid
        {
            get
            {
                return _Mymachineid;
            }
            set
            {
                if (_Mymachineid != value)
                {
                    _Mymachineid = value;
                    RaisePropertyChanged("Mymachineid");
                }
            }
        }

        int _Mymachinecureid;
        int _Mymachineid;

        public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.vdetficheprodchiffrage> Listemanques { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.vdetficheprodchiffrage> Listedetprods { get; set; }
        /// <summary>
        /// Components of the current line, replaced on every remplirgrid. Calcultotalmatiere sums
        /// their couttotal. Until the first load the property is null, so a material-cost
        /// calculation before then throws and is caught, and CoutMatiereParPiece keeps its value.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.composantchiffrage> Listecomposants { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.detchiffrage> Listedetchiffrages { get; set; }
        /// <summary>
        /// The three flags are plain auto-properties and raise no change notifications.
        /// </summary>
        public bool ISNEWARTICLE { get; set; }
        public bool ISARTICLE { get; set; }
        /// <summary>
        /// True while the line has no saved id. The save clears it once a row is inserted, and
        /// btadd_Click refuses components while it is true, because a component needs the line's
        /// id.
        /// </summary>
        public bool ISADD { get; set; }
        /// <summary>
        /// Id of the line being edited; 0 or less means a new line. The save sets it from the
        /// inserted row, and every component query filters on it.
        /// </summary>
        long detchiffrageid;
        /// <summary>
        /// Id of the quote the line belongs to, fixed by the constructor and used in every query
        /// and write.
        /// </summary>
        long chiffrageid;
        /// <summary>
        /// Last line row read back from the database with its product info. Window_Loaded and
        /// remplirgrid refresh it.
        /// </summary>
        Galvalia.Model.detchiffrage detrow;
        private Galvalia.Model.chiffrage Mychiffrage { get; set; }
        Galvalia.ViewModels.chiffrageViewModel Myfichemodel;
        /// <summary>
        /// docid is the quote id and _detid the line id, with 0 or less opening a blank new line.
        /// InitializeComponent runs first so that the named controls exist before setters that
        /// write txtcout and txtcoutttc fire. Any exception during setup is caught and ignored, and
        /// the window then opens with whatever state was reached.
        /// </summary>
        public chiffrageimpressionView(chiffrageViewModel myfiche, long docid, long _detid)
        {
            try
            {
                InitializeComponent();
                Myfichemodel = myfiche;
                detchiffrageid = _detid;
                chiffrageid = docid;
                Mychiffrage = myfiche.Entity;
                // A new line is assumed whenever no positive line id was given.
                ISADD = detchiffrageid > 0 ? false : true;
                // Set before the defaults below, so bindings already see the values the setters
                // raise.
                DataContext = this;
                using (Galvalia.Model.departmentContext dbx = new Galvalia.Model.departmentContext())
                {
                    // Looks up the product by its reference "3D". If there is none, Myproduitid
                    // stays null and the save tries the lookup again.
                    var rowmyprod = dbx.produits.Where(x => x.reference == "3D").FirstOrDefault();
                    if (rowmyprod != null)
                    {
                        Myproduitid = rowmyprod.produitid;
                        myprod = dbx.produits.Where(x => x.produitid == Myproduitid).FirstOrDefault();
                    }
                    // IsSLA still has its initial value true here, so this always loads the
                    // type-33 list. combotype_SelectedIndexChanged reloads the list whenever the
                    // type changes.
                    if (IsSLA)
                    {
                        LookUpproduits = new System.Collections.ObjectModel.ObservableCollection<Model.produit>(mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 33).Where(x => x.ismasque == false).OrderBy(x => x.produitlibelle));
                    }
                    else
                    {
                        LookUpproduits = new System.Collections.ObjectModel.ObservableCollection<Model.produit>(mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 34).Where(x => x.ismasque == false).OrderBy(x => x.produitlibelle));
                    }
                   
                    // Each default's setter runs its own partial calculation as it is assigned.
                    // RecalcAll then rebuilds the total once all of them are in place.
                    Myrisquegeneral = mydbinit.risquepct;
                    FraisGenerauxFixesOperation = mydbinit.fraisgenerauxpct;
                    SLA_TankUsureParMl = mydbinit.prixtankml;
                    FDM_BuildTakParHeure = mydbinit.prixbuildtakh;
                    FDM_BuseParHeure = mydbinit.FDM_BuseParHeure;
                    RecalcAll();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Rounds to 3 decimals with halves going away from zero: 1.2345 becomes 1.235 and -1.2345
        /// becomes -1.235.
        /// </summary>
        static decimal R3(decimal v) => Math.Round(v, 3, MidpointRounding.AwayFromZero);
        /// <summary>
        /// Machine cost per part = print hours × full hourly rate of the selected machine, or 0
        /// when no machine is selected. Example: 2.5 h at 12 per hour gives 30.000.
        /// </summary>
        private void Calcultotalmachine()
        {
            try
            {
                var machine = SelectedMachine != null ? SelectedMachine.tarifhorairecomplet : decimal.Zero;
                var valuee = TempsImpressionPiece * machine;
                CoutMachineParPiece = R3(valuee);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Cure cost per part = cure minutes / 60 × full hourly rate of the selected cure machine,
        /// or 0 when there is none. Example: 30 min at 8 per hour gives 4.000.
        /// </summary>
        private void Calcultotalcure()
        {
            try
            {
                var machine = SelectedMachinecure != null ? SelectedMachinecure.tarifhorairecomplet : decimal.Zero;
                var valuee = SLA_TempsCureMin / 60m * machine;
                CoutCureParPiece = R3(valuee);
            }
            catch (Exception ex)
            {
            }
        }
        decimal _TotalFraisParPiece;
        /// <summary>
        /// Sum of all fee inputs from Calcultotalfrais, not rounded. A change rebuilds the total
        /// through RecalcAll.
        /// </summary>
        public decimal TotalFraisParPiece
        {
            get => _TotalFraisParPiece;
            set
            {
                if (_TotalFraisParPiece != value)
                {
                    _TotalFraisParPiece = value;
                    RaisePropertyChanged(nameof(TotalFraisParPiece));
                    RecalcAll();
                }
            }
        }
        decimal _CoutautreParPiece;
        /// <summary>
        /// Free extra fee per part, added into the fees total and saved as fraisautre.
        /// </summary>
        public decimal CoutautreParPiece
        {
            get => _CoutautreParPiece;
            set
            {
                if (_CoutautreParPiece != value)
                {
                    _CoutautreParPiece = value;
                    RaisePropertyChanged(nameof(CoutautreParPiece));
                    Calcultotalfrais();
                }
            }
        }
        /// <summary>
        /// Adds the seven fee inputs with no rounding and no split by print type, so the SLA wash
        /// and end-of-print fees count in FDM mode too. Example: 1 + 0.5 + 2 + 0.3 + 4 + 1.2 + 0 =
        /// 9.
        /// </summary>
        void Calcultotalfrais()
        {
            try
            {
                TotalFraisParPiece = SLA_WashFraisFixe + SLA_FraisFinImpressionFixe + CoutFraisFixesParPiece + CoutConsommablesParPiece + FraisGenerauxFixesOperation + MoFixeParTypeOperation + CoutautreParPiece;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Entry cost = price in txtprixht × Myqte, raised by the risk and loss percentages
        /// together. Example: 20 × 0.5 × (1 + (5 + 10) / 100) = 11.5. If this throws, the exception
        /// is caught and Mycoutmatiere keeps its previous value.
        /// </summary>
        private void Calculprixmatiere()
        {
            try
            {
                Mycoutmatiere = txtprixht.Value * Myqte * (1 + ((Myrisque + Myperte) / 100));
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Sum of the component quantities from the last remplirgrid, which resets it to 0 first.
        /// The tank cost multiplies by it.
        /// </summary>
        decimal totalqte = decimal.Zero;
        /// <summary>
        /// Adds the couttotal of every loaded component to the mode-specific cost, then rounds to 3
        /// decimals. Example: components 6.2 + 3.8 plus an SLA tank cost of 1.0 give 11.000.
        /// </summary>
        private void Calcultotalmatiere()
        {
            try
            {
                var rr = Listecomposants.Sum(x => x.couttotal);
                // The material cost per piece sums the components with the SLA tank cost in SLA
                // mode, or with the two FDM per-piece wear costs in FDM mode.
                CoutMatiereParPiece = R3(rr + (IsSLA ? SLA_Couttank : FDM_BuildTakParPce + FDM_BuseParPce));
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// RecalcAll returns at once while this is true, and resets it to false when it finishes.
        /// </summary>
        private bool _currentrecalcul;
        /// <summary>
        /// Called from the setter of every subtotal, so one input change can run it several times
        /// in a row. Each run reads the current values and overwrites the totals, so the last run
        /// is what remains.
        /// </summary>
        private void RecalcAll()
        {
            try
            {
                if (_currentrecalcul) return;
                // The per-piece total is materials + machine + cure (when ticked) + fees, all raised by the
                // general risk percentage and rounded to 3 decimals. Example: 10 + 5 + 1 + 4 = 20,
                // and with 10 % risk that gives 22.000.
                CoutTotalParPiece = R3((CoutMatiereParPiece + CoutMachineParPiece + (SLA_IncludeCure ? CoutCureParPiece : 0) + TotalFraisParPiece) * (1 + (Myrisquegeneral / 100)));
                // Copying the total into the real price also refreshes the HT and TTC boxes
                // through that property's setter.
                CoutTotalreelParPiece = CoutTotalParPiece;
                _currentrecalcul = false;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Loads the two machine lists, then, for an existing line, reads it back and replays its
        /// saved inputs into the properties. The order matters: machines are selected before their
        /// rates are overridden, and the print time is set after the FDM hourly rates so the
        /// per-part wear costs use the saved time. Components are reloaded before the stored price
        /// is applied.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Read with AsNoTracking, so mycontext does not track these machine objects or the
                // rate changes made to them below.
                Machines = new System.Collections.ObjectModel.ObservableCollection<Model.machine>(mycontext.machines.AsNoTracking().Where(x => x.cure == false).ToList());
                RaisePropertyChanged("Machines");

                Machinecures = new System.Collections.ObjectModel.ObservableCollection<Model.machine>(mycontext.machines.AsNoTracking().Where(x => x.cure == true).ToList());
                RaisePropertyChanged("Machinecures");


                if (!ISADD)
                {
                    // Only an existing line is read back; for a new line detrow stays null and the
                    // whole restore below is skipped.
                    detrow = Galvalia.Model.detchiffrage.GetProduitInfo(mycontext.detchiffrages.AsNoTracking().Where(x => x.detchiffrageid == detchiffrageid)).FirstOrDefault();
                }
                if (detrow != null)
                {
                    txtpf.Text = ISADD ? "" : detrow.description;
                    txtdescription.Text = detrow.descriptiontechnique;
                    txtqtepf.Value = ISADD ? 1 : detrow.qte;
                    combotype.SelectedIndex = detrow.typeprint3d;

                    try
                    {
                        // Saved machines are matched by id against the lists just loaded. A
                        // machine that is no longer listed leaves the selection null, and the save
                        // then asks for a machine again.
                        if (detrow.machineid.HasValue)
                            SelectedMachine = Machines.FirstOrDefault(m => m.machineid == detrow.machineid.Value);
                        if (detrow.machinecureid.HasValue)
                            SelectedMachinecure = Machinecures.FirstOrDefault(m => m.machineid == detrow.machinecureid.Value);
                    }
                    catch (Exception ex)
                    {
                    }
                    // The rate stored with the line replaces the rate on the listed machine
                    // object, so the line is priced at its saved hourly rate. The machine cost
                    // only picks up this rate when TempsImpressionPiece is set below, if that
                    // value differs from the current one.
                    if (SelectedMachine != null)
                        SelectedMachine.tarifhorairecomplet = detrow.coutmachineh;
                    SLA_IncludeCure = detrow.cure;
                    if (SelectedMachinecure != null)
                        SelectedMachinecure.tarifhorairecomplet = detrow.coutmachinecureh;
                    FraisGenerauxFixesOperation = detrow.fraisgeneral;
                    MoFixeParTypeOperation = detrow.fraismo;
                    CoutFraisFixesParPiece = detrow.fraisfixe;
                    CoutautreParPiece = detrow.fraisautre;
                    CoutConsommablesParPiece = detrow.fraisconsommable;
                    FDM_BuildTakParHeure = detrow.prixubuildtak;
                    FDM_BuseParHeure = detrow.prixubuse;
                    SLA_Couttank = detrow.prixutank;
                    SLA_WashFraisFixe = detrow.fraiswash;
                    SLA_FraisFinImpressionFixe = detrow.fraisformauto;
                    // Set after the two FDM hourly rates, so both per-part wear costs are rebuilt
                    // with the saved print time and the machine cost is recomputed.
                    TempsImpressionPiece = detrow.tempsprinth;
                    SLA_TempsCureMin = detrow.tempsprintcuremn;
                    // Loads the components and recomputes the material and tank costs. It also
                    // writes the stored HT, TTC and quantity into the boxes.
                    remplirgrid();
                    // Set last, so the price saved with the line is what the boxes show and what a
                    // later save writes, until some input changes and RecalcAll replaces it.
                    CoutTotalreelParPiece = detrow.htachat;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Rebuilds the per-part total whenever the line quantity box changes; an exception is
        /// caught and ignored.
        /// </summary>
        private void txtqtepf_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                RecalcAll();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Line quantity read from txtqtepf. A value of 0 or less is replaced by 1.
        /// </summary>
        decimal qtepf { get; set; }
        /// <summary>
        /// Validates the form, then inserts a new line or updates the existing one in a transaction
        /// on a fresh departmentContext. HT and TTC are computed from CoutTotalreelParPiece and
        /// NbPieces, not read from the boxes. On an error the message is shown, ISADD and
        /// detchiffrageid get back their earlier values, and the transaction is rolled back.
        /// </summary>
        private void btsavechiffrageClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtpf.Text))
                {
                    DXMessageBox.Show("Libelle Produit Vide !");
                    return;
                }
                if (SelectedMachine == null)
                {
                    DXMessageBox.Show("Veuillez selectionner machine !");
                    return; 
                }
                if (SLA_IncludeCure==true && SelectedMachinecure == null)
                {
                    DXMessageBox.Show("Veuillez selectionner machine Cure !");
                    return;
                }
                // A print time of 0 would give a machine cost of 0, so it is rejected here.
                if (TempsImpressionPiece <= 0)
                {
                    DXMessageBox.Show("TempsImpression non valide !");
                  return;
                }
                if ( ISADD==false && string.IsNullOrEmpty(txtpf.Text))
                {
                    DXMessageBox.Show("Libelle Produit Vide !");
                    return;
                }
                decimal coutt = txtcout.Value;
                qtepf = txtqtepf.Value;
                if (qtepf <= 0)
                {
                    qtepf = 1;
                }
                var ordreligne = 0;
                // Saved so that the catch below can undo the flag and id changes made after an
                // insert whose transaction then fails.
                var wasadd = ISADD;
                var oldid = detchiffrageid;
                using (Galvalia.Model.departmentContext dbx = new Galvalia.Model.departmentContext())
                {
                    try
                    {

                        // For a new line, the order number is one more than the highest order
                        // already used in this quote, or 1 if the quote has no lines yet.
                        if (ISADD && ordreligne <= 0)
                        {
                            var lastline = dbx.detchiffrages.Where(x => x.chiffrageid == chiffrageid).OrderByDescending(x => x.ordre).FirstOrDefault();
                            if (lastline != null)
                            {
                                ordreligne = lastline.ordre + 1;
                            }
                            else
                            {
                                ordreligne = 1;
                            }
                        }
                        int? Ptchosenmachineid = SelectedMachine?.machineid;
                        int? PtchosenmachinecureID = SelectedMachinecure?.machineid;

                        if (ISADD)
                        {
                            // Refuses the add if another line of the same quote already has the
                            // chosen order number.
                            var rowexiste = dbx.detchiffrages.Where(x => x.chiffrageid == chiffrageid && x.ordre == ordreligne).FirstOrDefault();
                            if (rowexiste !=null)
                            {
                                DXMessageBox.Show("Numero existe déja");
                                return;
                            }
                        }
                        // Opens the transaction on dbx. The insert and the update below both run
                        // inside it, and CommitTransaction after them makes the changes final.
                        dbx.Database.BeginTransaction();
                        if (ISADD)
                        {
                            if (detchiffrageid <= 0 && ordreligne <= 0)
                            {
                                ordreligne = mycalcul.Count(dbx.detchiffrages.Where(x => x.chiffrageid == chiffrageid));
                                ordreligne++;
                            }
                            // If the constructor found no "3D" product, the lookup is tried again
                            // here. Without that product the line is not saved.
                            if (Myproduitid.HasValue == false)
                            {
                                var rowmyprod = dbx.produits.Where(x => x.reference == "3D").FirstOrDefault();
                                if (rowmyprod != null)
                                {
                                    Myproduitid = rowmyprod.produitid;
                                    myprod = dbx.produits.Where(x => x.produitid == Myproduitid).FirstOrDefault();
                                }
                                else
                                {
                                    DXMessageBox.Show("produit non Valide !");
                                    return;

                                }
                            }
                            // Line HT = per-part price × parts, rounded to 3 decimals; the unit
                            // TTC adds the product's VAT percentage. Example: 12.5 × 4 = 50.000
                            // HT, and at 19 % VAT the unit TTC is 14.875 and the line TTC 59.500.
                            decimal priceht = Math.Round((CoutTotalreelParPiece) * NbPieces, 3);
                            decimal pricettc = CoutTotalreelParPiece * (1 + (myprod.tvavente / 100));

                            if (detchiffrageid <= 0)
                            {
                                // The new row stores every cost input next to its totals, so that
                                // Window_Loaded can replay them when the line is reopened. On
                                // insert the net totals are set equal to the gross totals; the
                                // update path applies the row's remise.
                                var entreedetail = dbx.detchiffrages.Add(new Galvalia.Model.detchiffrage
                                {
                                    taxefamilleid = myprod.taxefamilleid,
                                    qte = NbPieces,
                                    htachat = CoutTotalreelParPiece,
                                    ttcachat = pricettc,
                                    totalht = priceht,
                                    totalhtnet = Math.Round(priceht, 3),
                                    totalttc = Math.Round(pricettc * NbPieces, 3),
                                    totalttcnet = Math.Round(pricettc * NbPieces, 3),
                                    tva = myprod.tvavente,
                                    taxe1 = myprod.dcvente,
                                    taxe2 = myprod.fodecvente,
                                    chiffrageid = chiffrageid,
                                    produitid = myprod.produitid,
                                    description = txtpf.Text,
                                    descriptiontechnique = txtdescription.Text,
                                    ordre = ordreligne,
                                    typeprint3d = combotype.SelectedIndex,
                                    coutmachineh = SelectedMachine.tarifhorairecomplet,
                                    cure = SLA_IncludeCure,
                                    coutmachinecureh = SelectedMachinecure != null ? SelectedMachinecure.tarifhorairecomplet : 0,
                                    fraisgeneral = FraisGenerauxFixesOperation,
                                    fraismo = MoFixeParTypeOperation,
                                    fraisfixe = CoutFraisFixesParPiece,
                                    fraisautre = CoutautreParPiece,
                                    fraisconsommable = CoutConsommablesParPiece,
                                    prixubuildtak =  FDM_BuildTakParHeure,
                                    prixubuse =  FDM_BuseParHeure,
                                    prixutank =  SLA_Couttank,
                                    fraiswash =  SLA_WashFraisFixe,
                                    fraisformauto =  SLA_FraisFinImpressionFixe,
                                    tempsprintcuremn =  SLA_TempsCureMin,
                                    tempsprinth =  TempsImpressionPiece,
                                    machineid = Ptchosenmachineid,
                                    machinecureid= PtchosenmachinecureID
                                });
                                // SaveChanges fills the generated key on the tracked entity. The
                                // key is read back next, so later component adds attach to this
                                // line.
                                dbx.SaveChanges();
                                if (entreedetail != null)
                                {
                                    detchiffrageid = entreedetail.Entity.detchiffrageid;
                                }
                                else
                                {
                                    DXMessageBox.Show("Ajout non Valide !");
                                    return;
                                }


                            }


                            // Once the row exists, later saves from this window take the update
                            // path.
                            ISADD = false;
                        }
                        else
                        {
                            // The row is matched on line id, product and quote together. If
                            // nothing matches, no field is changed, but SaveChanges and the commit
                            // still run.
                            var rr = dbx.detchiffrages.Where(x => x.detchiffrageid == detchiffrageid && x.produitid == Myproduitid && x.chiffrageid == chiffrageid).FirstOrDefault();
                            if (rr != null)
                            {
                                decimal priceht = Math.Round(CoutTotalreelParPiece * NbPieces, 3);
                                decimal pricettc = CoutTotalreelParPiece * (1 + (myprod.tvavente / 100));
                                rr.qte = NbPieces;
                                rr.totalht = priceht;
                                rr.htachat = CoutTotalreelParPiece;
                                rr.ttcachat = pricettc;
                                // Net totals apply the discount percentage stored on the row.
                                // Example: 50.000 HT with remise 10 gives 45.000 net.
                                rr.totalhtnet = Math.Round(rr.totalht * (1 - (rr.remise / 100)), 3);
                                rr.totalttc = Math.Round(pricettc * NbPieces, 3);
                                rr.totalttcnet = Math.Round((rr.totalttc) * (1 - (rr.remise / 100)), 3);
                                // The line keeps its stored order; a new order is computed only
                                // when adding a line.
                                if (ordreligne > 0) rr.ordre = ordreligne;
                                rr.typeprint3d = combotype.SelectedIndex;
                                rr.coutmachineh = SelectedMachine.tarifhorairecomplet;
                                rr.cure = SLA_IncludeCure;
                                rr.coutmachinecureh = SelectedMachinecure != null ? SelectedMachinecure.tarifhorairecomplet : 0;
                                rr.fraisgeneral = FraisGenerauxFixesOperation;
                                rr.fraismo = MoFixeParTypeOperation;
                                rr.fraisfixe = CoutFraisFixesParPiece;
                                rr.fraisautre = CoutautreParPiece;
                                rr.fraisconsommable = CoutConsommablesParPiece;
                                rr.prixubuildtak = FDM_BuildTakParHeure;
                                rr.prixubuse = FDM_BuseParHeure;
                                rr.prixutank = SLA_Couttank;
                                rr.fraiswash = SLA_WashFraisFixe;
                                rr.fraisformauto =SLA_FraisFinImpressionFixe;
                                rr.tempsprintcuremn = SLA_TempsCureMin;
                                rr.tempsprinth = TempsImpressionPiece;
                                rr.machineid=Ptchosenmachineid;
                                rr.machinecureid= PtchosenmachinecureID;
                                dbx.detchiffrages.Attach(rr);
                                // Marking the entry Modified makes SaveChanges update every mapped
                                // column of the row, not only the ones assigned above.
                                dbx.Entry(rr).State = (EntityState.Modified);                         
                            }
                            dbx.SaveChanges();

                        }
                        dbx.Database.CommitTransaction();

                    }

                    catch (Exception ex)
                    {
                        // The database error text is shown as it is, before the state is restored
                        // and the transaction rolled back.
                        DXMessageBox.Show(ex.Message);
                        ISADD = wasadd;
                        detchiffrageid = oldid;
                        dbx.Database.RollbackTransaction();
                        return;
                    }
                }
                // This is reached on every path that did not return early; a rolled-back save
                // returns from the catch above.
                ISADD = false;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Deletes the focused grid component (MyCurrentItem). No production sheet
        /// (ficheprodchiffrages row) may reference the line, and the user must confirm first. The
        /// delete runs as raw SQL in a transaction and the grid is then reloaded. A failed delete
        /// is rolled back with no message.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem == null)
                {
                    return;
                }
                // The check is on the whole line, not on the component: once any production sheet
                // exists for the line, none of its components can be deleted.
                if(mycontext.ficheprodchiffrages.AsNoTracking().Where(x=>x.detchiffrageid== detchiffrageid).FirstOrDefault() !=null)
                {
                    DXMessageBox.Show("Suppression impossible production en cours ");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                using (Galvalia.Model.departmentContext dbx = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        dbx.Database.BeginTransaction();          
                            // ExecuteSqlRaw turns {0} into a database parameter holding the id, so
                            // the value is not pasted into the SQL text.
                            dbx.Database.ExecuteSqlRaw("delete from composantchiffrages  where composantchiffrageid={0}", MyCurrentItem.composantchiffrageid);
                        dbx.Database.CommitTransaction();
                        remplirgrid();
                    }

                    catch (Exception ex)
                    {
                        dbx.Database.RollbackTransaction();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void btsearch_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Any key pressed on the search button opens the product finder; the key is not checked.
        /// </summary>
        private void btsearch_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                Search();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Turns the picked component into a unit purchase cost, with the method chosen by
        /// mydbinit.modecout. Mode 0 uses pamp and mode 1 uses dernachat; each falls back to the
        /// list purchase price less its purchase discount when that value is 0 or less. Any other
        /// mode uses the list price directly. The cost is then raised by the dcachat and fodecachat
        /// percentages and rounded to 3 decimals.
        /// </summary>
        private void lookproduct_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lookproduct.SelectedIndex < 0)
                {
                    return;
                }
                if (lookproduct.SelectedItem != null)
                {
                  decimal pa = 0;
                    if (mydbinit.modecout == 0)
                    {
                        // Example in mode 0: pamp 10 with dcachat 1 and fodecachat 1 gives 10 ×
                        // 1.02 = 10.200. With pamp 0, ht_achat 12 and remise_achat 25 it gives 12
                        // × 0.75 × 1.02 = 9.180.
                        pa = Selectedcomposant.pamp > 0 ? Selectedcomposant.pamp * (1 + (Selectedcomposant.fodecachat + Selectedcomposant.dcachat) / 100) : Selectedcomposant.ht_achat * (1 - Selectedcomposant.remise_achat / 100) * (1 + (Selectedcomposant.fodecachat + Selectedcomposant.dcachat) / 100);
                    }
                    else if (mydbinit.modecout == 1)
                    {
                        pa = Selectedcomposant.dernachat > 0 ? Selectedcomposant.dernachat * (1 + (Selectedcomposant.fodecachat + Selectedcomposant.dcachat) / 100) : Selectedcomposant.ht_achat * (1 - Selectedcomposant.remise_achat / 100) * (1 + (Selectedcomposant.fodecachat + Selectedcomposant.dcachat) / 100);
                    }
                    else
                    {
                        pa = Selectedcomposant.ht_achat * (1 - Selectedcomposant.remise_achat / 100) * (1 + (Selectedcomposant.fodecachat + Selectedcomposant.dcachat) / 100);
                    }
                    // Rounded before it reaches the box, so the stored prixuht and the later cost
                    // use the same 3-decimal value.
                    pa = decimal.Round(pa, 3);
                    txtprixht.Value = pa;
                    // The product's loss and risk rates are applied after the price is in
                    // txtprixht, so their setters recompute the entry cost with the new price.
                    Myperte = Selectedcomposant.tauxperte;
                    Myrisque = Selectedcomposant.tauxrisque;
                }
                else
                {
                    // With nothing picked, the entry price and both rates go back to 0.
                    txtprixht.Value = decimal.Zero;
                    Myperte = 0;
                    Myrisque = 0;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the product finder through mydbinit.Showwindow. The choice comes back through the
        /// Closed event, not through a return value.
        /// </summary>
        private void Search()
        {
            try
            {

                produitfindView ccpf = new produitfindView();
                ccpf.Closed += Produitfind_Closed;
                mydbinit.Showwindow(ccpf);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Applies the chosen product only when the finder closed with DialogResult true; null or
        /// false is ignored.
        /// </summary>
        private void Produitfind_Closed(object sender, EventArgs e)
        {
            try
            {
                produitfindView ccpf = sender as produitfindView;
                if (ccpf.DialogResult.GetValueOrDefault())
                {
                    setproduct(ccpf.SelectedProduct);
                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Accepts either a bare product id (long) or an object carrying produitid, which is why
        /// the parameter is dynamic. The lookup's EditValue is set to the id as a string. Focus
        /// then moves to the price box, or back to the open lookup if no value was taken.
        /// </summary>
        public void setproduct(dynamic prodselected)
        {
            try
            {
                if (prodselected is long)
                {
                    lookproduct.EditValue = prodselected.ToString();
                }
                else
                {
                    lookproduct.EditValue = prodselected.produitid.ToString();
                }
                if (lookproduct.EditValue != null)
                {
                    txtprixht.Focus();

                }
                else
                {
                    lookproduct.Focus();
                    lookproduct.IsPopupOpen = true;
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clears the component entry (no product, quantity 0) and puts focus on the lookup, ready
        /// for the next component.
        /// </summary>
        private void focusnewrow()
        {
            try
            {
                lookproduct.SelectedIndex = -1;
                txtqte.Value = 0;
                lookproduct.Focus();

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Window-level shortcuts: Enter moves focus to the next control, Delete removes the
        /// focused grid component, Escape clears the entry and opens the product lookup, and F2
        /// opens the finder. A key that is handled is marked Handled, so the focused control does
        /// not act on it as well.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                if (e.Key == Key.Return)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(tRequest);
                    // Marked handled so Enter only moves focus and does not also reach the focused
                    // control.
                    e.Handled = true;
                }
                else
                {
                    if (e.Key == Key.Delete)
                    {

                        Galvalia.Model.composantchiffrage catego = gridControl.CurrentItem as Galvalia.Model.composantchiffrage;
                        if (catego == null)
                        {
                            return;
                        }
                        e.Handled = true;
                        // The focused row handle is saved before the reload and put back
                        // afterwards when it was 0 or more, so focus stays at the same row
                        // position.
                        var lignefocus = TableView.FocusedRowHandle;
                        // Same production-sheet check as btdelete_Click: a line already in
                        // production keeps all its components.
                        if (mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.detchiffrageid == detchiffrageid).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Suppression impossible production en cours ");
                            return;
                        }
                        using (Galvalia.Model.departmentContext dbx = new Galvalia.Model.departmentContext())
                        {
                            try
                            {
                                dbx.Database.BeginTransaction();
                                dbx.Database.ExecuteSqlRaw("delete from composantchiffrages  where composantchiffrageid={0}", catego.composantchiffrageid);
                                dbx.Database.CommitTransaction();
                                remplirgrid();
                                if (lignefocus >= 0)
                                {
                                    TableView.FocusedRowHandle = lignefocus;
                                }
                            }

                            catch (Exception ex)
                            {
                                dbx.Database.RollbackTransaction();
                            }
                        }

                    }
                    else
                    {
                        if (e.Key == Key.Escape)
                        {
                            e.Handled = true;
                            focusnewrow();
                            lookproduct.IsPopupOpen = true;

                        }
                        else
                        {
                            if (e.Key == Key.F2)
                            {
                                e.Handled = true;
                                Search();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adds the entered component to the saved line. It needs a product label, a positive
        /// quantity and a picked component, and refuses a component already on the line. The row
        /// stores the entry price, the cost last computed in Mycoutmatiere and the product's sale
        /// prices. The finally block reopens the product lookup on every exit, early returns
        /// included.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtpf.Text))
                {
                    DXMessageBox.Show("Libelle Produit Vide !");
                    return;
                }
                if (txtqte.Value <= 0)
                {
                    DXMessageBox.Show("Qte non valide");
                    return;
                }
                // Mycomposantid and Selectedcomposant are not set in this window's code and must
                // both hold the picked product, otherwise the add stops here without a message.
                if (Mycomposantid <= 0 || Selectedcomposant == null)
                {
                    return;
                }
                decimal coutt = Mycoutmatiere;
                qtepf = txtqtepf.Value;
                if (qtepf <= 0)
                {
                    qtepf = 1;
                }
                // The duplicate check only runs for a saved line, and it matches on the
                // component's product id within this quote and line.
                if (detchiffrageid > 0)
                {
                    var checkexiste = mycontext.composantchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid && x.produitcmpid == Mycomposantid).FirstOrDefault();
                    if (checkexiste != null)
                    {
                        DXMessageBox.Show("Composant existe déja");
                        return;
                    }
                }
                using (Galvalia.Model.departmentContext dbx = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        var priority = 0;
                        // Takes the row with the highest priority, ties broken by lowest id; the
                        // new component gets that priority + 1. Example: priorities 0, 1 and 4
                        // give 5, and an empty line gives 0.
                        var last = dbx.composantchiffrages.Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).OrderByDescending(x => x.priorite).ThenBy(x => x.composantchiffrageid).FirstOrDefault();
                        if (last != null)
                        {
                            priority = last.priorite + 1;
                        }
                        // An unsaved line has no detchiffrageid for components to point to, so the
                        // add stops before any write; the finally still reopens the lookup.
                        if (ISADD == true)
                        {
                            return;
                        }
                    
                            // The insert runs in its own transaction. On failure it is rolled
                            // back, the message is shown, and the grid is not reloaded.
                            dbx.Database.BeginTransaction();
                            dbx.composantchiffrages.Add(new composantchiffrage
                            {
                                chiffrageid = chiffrageid,
                                detchiffrageid = detchiffrageid,
                                produitid = Myproduitid.Value,
                                produitcmpid = Mycomposantid,
                                qte = txtqte.Value,
                                prixuht = txtprixht.Value,
                                coutht = coutt,
                                prixuvht = Selectedcomposant.ht_vente,
                                prixuvttc = Selectedcomposant.ttc_vente,
                                priorite = priority,
                                tauxrisque = Myrisque,
                                tauxperte= Myperte,
                            });
                            dbx.SaveChanges();
                            dbx.Database.CommitTransaction();
                        
                       

                    }

                    catch (Exception ex)
                    {
                        dbx.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }
                // The reload and the entry reset run only after a successful insert.
                remplirgrid();
                lookproduct.SelectedIndex = -1;
                txtqte.Value = 0;
                lookproduct.Focus();
                return;
            }
            catch (Exception ex)
            {
                // Any other error only returns focus to the lookup, with no message.
                lookproduct.Focus();
                return;
            }
            finally
            {
                lookproduct.IsPopupOpen = true;
            }

        }

        /// <summary>
        /// Reloads the components and the line row for the current line, writes the stored totals
        /// into the boxes, then recomputes the material cost. For an unsaved line (id 0 or less) it
        /// returns at once and leaves the grid as it was. Because totalqte was cleared first, the
        /// finally block then sets the tank cost to 0.
        /// </summary>
        private void remplirgrid()
        {
            try
            {
                totalqte = 0;
                if (detchiffrageid <= 0)
                {
                    return;
                }
                // Reads through mydbinit.mycontext rather than this window's mycontext, and sorts
                // by priorite after GetInfo. The grid's ItemsSource is set directly, because
                // replacing the auto-property raises no change notification.
                Listecomposants = new System.Collections.ObjectModel.ObservableCollection<Model.composantchiffrage>(Model.composantchiffrage.GetInfo(mydbinit.mycontext.composantchiffrages.AsNoTracking().Where(x => x.produitid == Myproduitid && x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid)).OrderBy(x => x.priorite));
                gridControl.ItemsSource = Listecomposants;

                // The stored line's HT, TTC and quantity go into the boxes first. If the material
                // cost recomputed below changes the per-part total, the setter of
                // CoutTotalreelParPiece overwrites HT and TTC again.
                detrow = Galvalia.Model.detchiffrage.GetProduitInfo(mycontext.detchiffrages.AsNoTracking().Where(x => x.produitid == Myproduitid && x.detchiffrageid == detchiffrageid && x.chiffrageid == chiffrageid)).FirstOrDefault();
                if (detrow != null)
                {
                    txtcout.Value = detrow.totalht;
                    txtcoutttc.Value = detrow.totalttc;
                    txtqtepf.Value = detrow.qte;


                }

                // The tank cost in the finally block multiplies by this sum.
                totalqte = Listecomposants.Sum(x => x.qte);

                var res = Listecomposants.Any() && Listecomposants.Where(x => x.priorite <= 0).Count() > 1;
                Calcultotalmatiere();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs on every exit, the early return included, so the tank cost follows the
                // latest totalqte. Example: a rate of 0.002 and a total quantity of 0.75 give 1.5.
                SLA_Couttank =SLA_TankUsureParMl * totalqte * 1000;
            }
        }
       

        private void gridControl_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Tracks the focused component for btdelete_Click. A current item that is not a
        /// composantchiffrage turns into null through the as cast.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem != null)
                {
                    MyCurrentItem = gridControl.CurrentItem as Galvalia.Model.composantchiffrage;
                }
                else
                {
                    MyCurrentItem = null;
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Validates an edited component cell and writes it straight to the database in its own
        /// transaction, then reloads the grid when the value was accepted. Only the qte,
        /// produitcmp.reference, qteteste and prixuht columns are handled; any other column returns
        /// at once. A failed write is rolled back without a message, and the reload then shows the
        /// stored value.
        /// </summary>
        private void TableView_ValidateCell(object sender,GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName != "qte" && e.Column.FieldName != "produitcmp.reference" && e.Column.FieldName != "qteteste" && e.Column.FieldName != "prixuht")
                {
                    return;
                }
                bool checkdecimax = false;
                try
                {
                    var rr = e.Row as Galvalia.Model.composantchiffrage;

                    // New quantity: it must parse and be greater than 0. The cost written =
                    // quantity × unit price × (1 + (risk + loss) / 100). Example: 3 × 4.000 with 5
                    // % and 10 % gives 13.800.
                    if (e.Column.FieldName == "qte")
                    {
                        if (e.CellValue != null)
                        {
                            decimal qteh;
                            checkdecimax = decimal.TryParse(e.Value.ToString(), out qteh);
                            // A quantity is valid only if it parses and is greater than 0. The
                            // database write below runs only for a valid quantity.
                            e.IsValid = (checkdecimax == true && qteh>0);
                            if (!e.IsValid) return;
                            var qteh2 = Convert.ToDecimal(e.Value);
                            decimal coutht = (qteh2 * rr.prixuht) * (1 + ((rr.tauxrisque + rr.tauxperte) / 100));
                            using (Galvalia.Model.departmentContext dbx = new Galvalia.Model.departmentContext())
                            {

                                try
                                {
                                    dbx.Database.BeginTransaction();
                                    // The values travel as parameters, and the update touches only
                                    // this component's quantity and cost.
                                    dbx.Database.ExecuteSqlRaw("update composantchiffrages set qte={0},coutht={1} where composantchiffrageid={2}", qteh2, coutht, rr.composantchiffrageid);
                                    dbx.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbx.Database.RollbackTransaction();
                                }
                                rr.coutht = qteh2 * rr.prixuht;

                            }
                        }
                        else
                        {
                            e.IsValid = false;
                        }

                    }
                    else
                    {

                        // Typing another product's reference swaps the component. The new product
                        // is looked up in LookUpproduits by case-insensitive reference, leaving
                        // out the current product. A non-empty reference that matches nothing
                        // still passes validation but changes nothing.
                        if (e.Column.FieldName == "produitcmp.reference")
                        {
                            if (e.CellValue != null)
                            {
                                checkdecimax = !string.IsNullOrEmpty(e.Value.ToString());
                                e.IsValid = checkdecimax == true && e.Value.ToString().Length > 0;
                                long compid = rr.produitcmpid;
                                string reftext= e.Value.ToString().ToLower();
                                var newcomp = LookUpproduits.Where(x => x.produitid != compid && x.reference != null && x.reference.ToLower()==reftext).FirstOrDefault();
                                if (newcomp != null)
                                {
                                    using (Galvalia.Model.departmentContext dbx = new Galvalia.Model.departmentContext())
                                    {

                                        try
                                        {
                                            // Same purchase-cost rule as
                                            // lookproduct_SelectedIndexChanged: mode 0 uses pamp,
                                            // mode 1 uses dernachat, with the discounted list
                                            // price as fallback, then the tax percentages are
                                            // added and the result is rounded to 3 decimals.
                                            decimal pricevalue = 0;
                                           
                                            if (mydbinit.modecout == 0)
                                            {
                                                pricevalue = newcomp.pamp > 0 ? newcomp.pamp * (1 + (newcomp.fodecachat + newcomp.dcachat) / 100) : newcomp.ht_achat * (1 - newcomp.remise_achat / 100) * (1 + ((newcomp.fodecachat + newcomp.dcachat) / 100));
                                            }
                                            else if (mydbinit.modecout == 1)
                                            {
                                                pricevalue = newcomp.dernachat > 0 ? newcomp.dernachat * (1 + (newcomp.fodecachat + newcomp.dcachat) / 100) : newcomp.ht_achat * (1 - newcomp.remise_achat / 100) * (1 + ((newcomp.fodecachat + newcomp.dcachat) / 100));
                                            }
                                            else
                                            {
                                                pricevalue = newcomp.ht_achat * (1 - newcomp.remise_achat / 100) * (1 + ((newcomp.fodecachat + newcomp.dcachat) / 100));
                                            }
                                            pricevalue = decimal.Round(pricevalue, 3);
                                            // The row is read back on dbx by quote, line and
                                            // component id, so the swap goes through a tracked
                                            // entity and keeps the row's quantity, priority and
                                            // rates.
                                            var composantexistant = dbx.composantchiffrages.Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid && x.composantchiffrageid == rr.composantchiffrageid).FirstOrDefault();
                                            if (composantexistant != null)
                                            {
                                                dbx.Database.BeginTransaction();
                                                composantexistant.produitcmpid = newcomp.produitid;
                                                composantexistant.prixuht = pricevalue;
                                                composantexistant.prixuvht = newcomp.ht_vente;
                                                composantexistant.prixuvttc = newcomp.ttc_vente;
                                                // After a component swap the cost is the new price ×
                                                // quantity, raised by the risk and loss percentages
                                                // the row keeps.
                                                composantexistant.coutht = pricevalue * composantexistant.qte * (1 + ((composantexistant.tauxrisque + composantexistant.tauxperte) / 100));
                                                dbx.composantchiffrages.Attach(composantexistant);
                                                dbx.Entry(composantexistant).State = EntityState.Modified;
                                                dbx.SaveChanges();
                                                dbx.Database.CommitTransaction();
                                                // The grid row is given the new product id at once;
                                                // the reload that follows replaces the row anyway.
                                                rr.produitcmpid = newcomp.produitid;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            dbx.Database.RollbackTransaction();
                                        }
                                    }

                                }

                            }
                            else
                            {
                                e.IsValid = false;
                            }

                        }
                        else
                        {
                            if (e.Column.FieldName == "qtevalide")
                            {
                                if (e.CellValue != null)
                                {
                                    decimal qteh;
                                    checkdecimax = decimal.TryParse(e.CellValue.ToString(), out qteh);
                                    e.IsValid = (checkdecimax == true && qteh > 0);
                                    var qteh2 = Convert.ToDecimal(e.Value);
                                    var coutht = qteh2 * rr.prixuht;
                                    using (Galvalia.Model.departmentContext dbx = new Galvalia.Model.departmentContext())
                                    {

                                        try
                                        {
                                            dbx.Database.BeginTransaction();
                                            dbx.Database.ExecuteSqlRaw("update composantchiffrages set qtevalide={0} where composantchiffrageid={1}", qteh2, rr.composantchiffrageid);
                                            dbx.Database.CommitTransaction();
                                        }
                                        catch (Exception ex)
                                        {
                                            dbx.Database.RollbackTransaction();
                                        }
                                        rr.coutht = qteh2 * rr.prixuht;

                                    }
                                }
                                else
                                {
                                    e.IsValid = false;
                                }

                            }
                            else
                            {
                                // Tested quantity: only the qteteste column is written, and coutht
                                // is not part of this update.
                                if (e.Column.FieldName == "qteteste")
                                {
                                    if (e.CellValue != null)
                                    {
                                        decimal qteh;
                                        checkdecimax = decimal.TryParse(e.CellValue.ToString(), out qteh);
                                        e.IsValid = (checkdecimax == true && qteh > 0);
                                        var qteh2 = Convert.ToDecimal(e.Value);
                                        var coutht = qteh2 * rr.prixuht;
                                        using (Galvalia.Model.departmentContext dbx = new Galvalia.Model.departmentContext())
                                        {

                                            try
                                            {
                                                dbx.Database.BeginTransaction();
                                                dbx.Database.ExecuteSqlRaw("update composantchiffrages set qteteste={0} where composantchiffrageid={1}", qteh2, rr.composantchiffrageid);
                                                dbx.Database.CommitTransaction();
                                            }
                                            catch (Exception ex)
                                            {
                                                dbx.Database.RollbackTransaction();
                                            }
                                            rr.coutht = qteh2 * rr.prixuht;

                                        }
                                    }
                                    else
                                    {
                                        e.IsValid = false;
                                    }

                                }
                                else
                                {
                                    // New unit price: it must parse and be greater than 0. The
                                    // cost written = price × stored quantity × (1 + (risk + loss)
                                    // / 100), and the update is also limited to the current quote.
                                    // Example: price 5, quantity 2 and 0 % rates give 10.
                                    if (e.Column.FieldName == "prixuht")
                                    {
                                        if (e.CellValue != null)
                                        {
                                            decimal qteh;
                                            checkdecimax = decimal.TryParse(e.Value.ToString(), out qteh);
                                            e.IsValid = (checkdecimax == true && qteh > 0);
                                            if (!e.IsValid) return;
                                            var qteh2 = Convert.ToDecimal(e.Value);
                                            decimal coutht = qteh2 * rr.qte * (1 + ((rr.tauxrisque + rr.tauxperte) / 100));
                                            using (Galvalia.Model.departmentContext dbx = new Galvalia.Model.departmentContext())
                                            {

                                                try
                                                {
                                                    dbx.Database.BeginTransaction();
                                                    dbx.Database.ExecuteSqlRaw("update composantchiffrages set prixuht={0},coutht={1} where composantchiffrageid={2} and  chiffrageid={3}", qteh2, coutht, rr.composantchiffrageid, chiffrageid);
                                                    dbx.Database.CommitTransaction();
                                                }
                                                catch (Exception ex)
                                                {
                                                    dbx.Database.RollbackTransaction();
                                                }
                                                rr.coutht = qteh2 * rr.prixuht;

                                            }


                                        }
                                        else
                                        {
                                            e.IsValid = false;
                                        }

                                    }
                                }
                            }
                        }
                    }

                    // Only an accepted value reloads the grid, and the reload recomputes the
                    // material and tank costs and so the total.
                    if (e.IsValid)
                    {
                        remplirgrid();
                    }
                   
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Cancels editing of any component row whose etatchiffrageid equals the Valide state, so
        /// validated components cannot be changed in the grid.
        /// </summary>
        private void TableView_RowEditStarting(object sender, RowEditStartingEventArgs e)
        {
            try
            {
                Galvalia.Model.composantchiffrage catego = e.Row as Galvalia.Model.composantchiffrage;
                if (catego != null)
                {
                    if (catego.etatchiffrageid == (int)Helpers.AppEnumerations.etatchiffrage.Valide)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same Delete, Escape and F2 handling as Window_KeyDown, but on the grid's preview event,
        /// so the grid sees these keys before its own handling. Enter is not handled here.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                GridControl gridview = (GridControl)sender;
                if (e.Key == Key.Delete)
                {

                    Galvalia.Model.composantchiffrage catego = gridControl.CurrentItem as Galvalia.Model.composantchiffrage;
                    if (catego == null)
                    {
                        return;
                    }
                    e.Handled = true;
                    var lignefocus = TableView.FocusedRowHandle;
                    // Deletion is blocked for the whole line as soon as a production sheet
                    // references it.
                    if (mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.detchiffrageid == detchiffrageid).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Suppression impossible production en cours ");
                        return;
                    }
                    using (Galvalia.Model.departmentContext dbx = new Galvalia.Model.departmentContext())
                    {
                        try
                        {
                            dbx.Database.BeginTransaction();
                            dbx.Database.ExecuteSqlRaw("delete from composantchiffrages  where composantchiffrageid={0}", catego.composantchiffrageid);
                            dbx.Database.CommitTransaction();
                            remplirgrid();
                            if (lignefocus >= 0)
                            {
                                TableView.FocusedRowHandle = lignefocus;
                            }
                        }

                        catch (Exception ex)
                        {
                            dbx.Database.RollbackTransaction();
                        }
                    }

                }
                else
                {
                    if (e.Key == Key.Escape)
                    {
                        e.Handled = true;
                        focusnewrow();
                        lookproduct.IsPopupOpen = true;

                    }
                    else
                    {
                        if (e.Key == Key.F2)
                        {
                            e.Handled = true;
                            Search();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Switches between SLA and FDM and reloads the component product list from mycontext, type
        /// 33 for SLA and 34 for FDM. Components already on the line are left as they are; later
        /// reference swaps in the grid only match the new list. An index of -1, meaning nothing
        /// selected, also counts as SLA.
        /// </summary>
        private void combotype_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // 0=SLA, sinon FDM
              IsSLA = combotype.SelectedIndex <= 0;
                  if (IsSLA){
                    LookUpproduits = new System.Collections.ObjectModel.ObservableCollection<Model.produit>(mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 33).Where(x => x.ismasque == false).OrderBy(x => x.produitlibelle));
                }
                else
                {
                    LookUpproduits = new System.Collections.ObjectModel.ObservableCollection<Model.produit>(mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 34).Where(x => x.ismasque == false).OrderBy(x => x.produitlibelle));
                }
                // Case cuisson visible uniquement en SLA
              chkcure.Visibility = IsSLA ? Visibility.Visible : Visibility.Collapsed;
                // Label quantité avec unité
                lbqte.Label = "Quantité " + (IsSLA ? " (L)" : " (KG)");
            }
            catch (Exception ex)
            {
            }
        }
    }
}
