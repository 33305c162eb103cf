/*
 * Backs a grid of purchase credit notes (favoir rows) with filters for date range, document state,
 * settlement status and an optional grouping by supplier, user, sales employee or month. When the
 * filter inputs change, Valider runs filterfavoir, which builds one combined expression and
 * assigns it to the base FilterExpression; Valider then hides the grid column that matches the
 * grouping and rebuilds the Tilefiltre summary text. The grid control arrives through loadgrid and
 * is then shared by Valider, OnEntitiesAssigned and Print. The first OnLoaded sets the grouping
 * from the user's rights and calls RemplirGroupe, which fills the group list, picks a group and
 * reloads the filter. New and Edit open detail tabs whose view models point back here as their
 * parent.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using Galvalia.Localization;
using Color = System.Windows.Media.Color;
using GridColumn = DevExpress.Xpf.Grid.GridColumn;
using GridControl = DevExpress.Xpf.Grid.GridControl;
using MessageBoxButton = System.Windows.MessageBoxButton;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace Galvalia.ViewModels {
    public class favoirCollectionViewModel : CollectionViewModel<favoir, long, IdepartmentContextUnitOfWork>, IDisposable {
        ObservableCollection<user> _myusers;
        bool _isloaded;
        mygroupeproduit mySelectedfournisseur;
        typefacture _SelectedTypefacture;
        ObservableCollection<typefacture> _ListeTypes;
        private ObservableCollection<etatfacture> _etats;
        /// <summary>
        /// Builds the instance through ViewModelSource so that the [Command] methods are exposed as
        /// commands; when no factory is passed, the constructor falls back to the default
        /// unit-of-work factory.
        /// </summary>
        public static favoirCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new favoirCollectionViewModel(unitOfWorkFactory));
        }
        public ICommand FilterCommand { get; set; }
        private ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        private bool _is_first = true;
        private bool refrechcolumns = true;
        /// <summary>
        /// Sets up the saved grid layout, the grouping mode, the default start date and an initial
        /// filter, all before any view is attached.
        /// </summary>
        protected favoirCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.favoirs, query => favoir.GetfactureInfo(query)) {
            Classename = "favoirCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Prefers the view the user marked as default; if there is none, it falls back to the
            // first standard view, and otherwise Myviewid stays 0. _is_first is still true at this
            // point, so setting Myviewid here does not broadcast a refresh message.
            var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null) {
                Myviewid = defaultview.masterviewid;
            } else {
                var standard = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standard != null) {
                    Myviewid = standard.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // Both values come from the current user's rights: Myafficheid later picks the
            // grouping in OnLoaded, and Myreculid is a look-back in days.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // A positive look-back moves the start date back by that many days from now (for
            // example 30 gives today minus 30 days); zero or a negative value starts at January 1
            // of the current year.
            if (Myreculid > 0) {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            } else {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            // Applies the start date as the first filter, so the first load is already limited to
            // this period.
            Valider();
        }
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<favoir> entities) {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }

        /// <summary>
        /// Lazily loads all users without change tracking on first read; if the query throws, the
        /// getter returns null and the next read tries again.
        /// </summary>
        public ObservableCollection<user> myusers {
            get {
                try {
                    if (_myusers == null) {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                } catch (Exception) {
                }
                return null;
            }
            set {
                _myusers = value;
                this.RaisePropertyChanged(x => x.myusers);
            }
        }
        /// <summary>
        /// Takes the chosen grouping from a combo item or a string, rebuilds the list of groups for
        /// the current date range, selects one, and reapplies the filter.
        /// </summary>
        [Command]
        public void RemplirGroupe(object obj) {
            try {
                if (obj == null) {
                    TypeGroupe = "Tous";
                } else {
                    TypeGroupe = obj.ToString();
                }
                // ToString on a DevExpress ComboBoxEditItem yields its type name, a non-breaking
                // space and ": " before the label, so this strips that prefix and leaves only the
                // label, such as "Mois".
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem" + Convert.ToChar(0xA0) + ": ", "");
                // "Tous" means no grouping; the filter is reapplied without a group restriction.
                if (obj == null || TypeGroupe == "Tous") {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                } else {
                    // Starts from an empty list so that a grouping with no matches ends with an
                    // empty list rather than stale groups.
                    Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                    switch (TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem" + Convert.ToChar(0xA0) + ": ", "")) {
                        case "Fournisseur":
                            // Collects the distinct supplier ids that have credit notes inside the
                            // current date range; a date bound left unset does not limit the
                            // query.
                            var distclt = mycontext.favoirs.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.favoirdate.Date >= datedebut : true) && (datefin.HasValue ? x.favoirdate.Date <= datefin : true)).Select(x => x.fournisseurid).Distinct().ToList();
                            if (distclt != null) {
                                // Only suppliers with at least one credit note in the period are
                                // listed, with the highest balance (solde) first, so the first
                                // entry selected below is the supplier with the largest balance.
                                var fournisseurs = mycontext.fournisseurs.AsNoTracking().Where(x => distclt.Contains(x.fournisseurid)).OrderByDescending(x => x.solde);
                                _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                                foreach (var fournisseur in fournisseurs) {
                                    _Listefournisseurs.Add(new mygroupeproduit() { id = fournisseur.fournisseurid, libelle = fournisseur.nom });
                                }
                            } else {
                                _Listefournisseurs.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listefournisseurs);
                            // Setting a non-null selection runs Valider through the property
                            // setter, and Valider runs again after the switch.
                            Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                            break;
                        case "Mois":
                            // Groups the credit notes by year and month; each group's id is the
                            // year followed by the two-digit month, so March 2024 becomes
                            // "2024"+"03" = 202403, and filterfavoir later splits that number back
                            // apart.
                            var grp = mycontext.favoirs.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.favoirdate.Date >= datedebut : true) && (datefin.HasValue ? x.favoirdate.Date <= datefin : true)).GroupBy(x => new { annee = x.favoirdate.Year, mois = x.favoirdate.Month }).Select(x => new { moisannee = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(x.Key.mois) + " " + x.Key.annee, id = Convert.ToInt32(x.Key.annee + "" + x.Key.mois.ToString("00")) }).ToList();
                            if (grp != null) {
                                _Listefournisseurs = new ObservableCollection<mygroupeproduit>(grp.Select(x => new mygroupeproduit() { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));
                            } else {
                                _Listefournisseurs.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listefournisseurs);
                            // Selects the current month when it has credit notes; otherwise it
                            // selects the first entry, which is the earliest month because the
                            // list is sorted by id in ascending order.
                            var moiseannee = Listefournisseurs.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year + "" + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                            if (moiseannee != null) {
                                Selectedfournisseur = moiseannee;
                            } else {
                                Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                            }
                            break;
                        // Any other label, including "Utilisateur" and "Commercial", ends here
                        // with grouping turned off and the group list left empty.
                        default:
                            IsGroup = false;
                            this.RaisePropertyChanged(x => x.IsGroup);
                            Valider();
                            return;
                    }

                    // This line is reached only for "Fournisseur" and "Mois"; the group filter in
                    // filterfavoir applies only while IsGroup is true.
                    IsGroup = true;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// On the first load it sets the grouping from Myafficheid (1 Tous, 0 Fournisseur, 2
        /// Utilisateur, 3 Commercial, 4 Mois) and builds the group list. On later loads it keeps
        /// the group the user had selected. Both try blocks discard any exception.
        /// </summary>
        public override void OnLoaded() {
            try {
                try {
                    base.OnLoaded();
                    // Saves the current selection because RemplirGroupe replaces the selection
                    // while it rebuilds the list; the saved value is dropped on the first load,
                    // when there is nothing to restore.
                    var selectedfournisseur = Selectedfournisseur;
                    if (!_isloaded) {
                        selectedfournisseur = null;
                    }
                    if (!_isloaded) {
                        _isloaded = true;
                        if (Myafficheid == 1) {
                            IsGroup = false;
                            TypeGroupe = "Tous";
                        } else if (Myafficheid == 0) {
                            IsGroup = true;
                            TypeGroupe = "Fournisseur";
                        } else if (Myafficheid == 2) {
                            IsGroup = true;
                            TypeGroupe = "Utilisateur";
                        } else if (Myafficheid == 3) {
                            IsGroup = true;
                            TypeGroupe = "Commercial";
                        } else if (Myafficheid == 4) {
                            IsGroup = true;
                            TypeGroupe = "Mois";
                        }
                        this.RaisePropertyChanged(x => x.TypeGroupe);
                        RemplirGroupe(TypeGroupe);
                        Valider();
                    }
                    // Restores the earlier group. Because the setter compares references, this
                    // reruns Valider only when the object differs from the one now selected.
                    if (selectedfournisseur != null) {
                        Selectedfournisseur = selectedfournisseur;
                    }
                    // Guarantees a selection while grouping is on; without one, filterfavoir
                    // returns without changing the filter.
                    if (IsGroup && Selectedfournisseur == null) {
                        Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                    }
                } catch (Exception) {

                }
            } catch (Exception) {
            }
        }
        public ObservableCollection<mygroupeproduit> Listefournisseurs {
            get {
                try {
                    return _Listefournisseurs;
                } catch (Exception) {
                }
                return null;
            }
            set {
                _Listefournisseurs = value;
                this.RaisePropertyChanged(x => x.Listefournisseurs);
            }
        }
        /// <summary>
        /// The reference check stops a repeat of the same group from refiltering. A null value is
        /// stored and notified but does not run Valider.
        /// </summary>
        public mygroupeproduit Selectedfournisseur {
            get { return mySelectedfournisseur; }
            set {
                if (mySelectedfournisseur == value)
                    return;
                mySelectedfournisseur = value;
                if(mySelectedfournisseur != null) {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }

        /// <summary>
        /// Works like Selectedfournisseur: only a change to a non-null type runs Valider.
        /// filterfavoir does not read this value; Valider uses only its label in Tilefiltre.
        /// </summary>
        public typefacture SelectedTypefacture {
            get { return _SelectedTypefacture; }
            set {
                if (_SelectedTypefacture == value)
                    return;
                _SelectedTypefacture = value;
                if (_SelectedTypefacture != null) {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        /// <summary>
        /// Loads the invoice types once and appends a "Tous" entry with id 0 at the end of the
        /// list; if the load throws, the getter returns null.
        /// </summary>
        public ObservableCollection<typefacture> ListeTypes {
            get {
                try {
                    if (_ListeTypes == null) {
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture { typefactureid = 0, libelle = "Tous", description = "" });
                    }
                    return _ListeTypes;
                } catch (Exception) {
                }
                return null;
            }
            set {
                _ListeTypes = value;
                this.RaisePropertyChanged(x => x.ListeTypes);
            }
        }
        /// <summary>
        /// Loads the invoice states once; filterfavoir compares the number selected against this
        /// list to decide whether the state filter applies.
        /// </summary>
        public ObservableCollection<etatfacture> etats {
            get {
                try {
                    if (_etats == null) {
                        _etats = new ObservableCollection<etatfacture>(mycontext.etatfactures);
                    }
                    return _etats;
                } catch (Exception) {
                }
                return null;
            }
            set {
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);
            }
        }

        public string Tilefournisseur { get; set; }
        /// <summary>
        /// Any EntityMessage about a freglement (a supplier payment) reloads this list, so that
        /// amounts and statuses that depend on payments stay current.
        /// </summary>
        protected override void OnInitializeInRuntime() {
            base.OnInitializeInRuntime();
            Messenger.Default.Register<DevExpress.Mvvm.ViewModel.EntityMessage<freglement, long>>(
                    this, Entity => {
                        base.Refresh();
                    });
        }
        /// <summary>
        /// Opens an empty credit-note editor in its own unit of work and links it back to this list
        /// through ParentViewModel.
        /// </summary>
        public override void New() {
            try {
                var p = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                // The tab key is a fixed prefix plus today's long date string.
                var key = "favoirViewNew" + DateTime.Now.ToLongDateString();
                var viewModels = Galvalia.ViewModels.favoirViewModel.Create(null, p, key);
                viewModels.ParentViewModel = this;
                // The saisiegridrow setting chooses between the window-style editor, which also
                // receives the view model in its constructor, and the plain view.
                if (mydbinit.saisiegridrow) {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.favoirwindowView(viewModels) { DataContext = viewModels }, "Nouveau Avoir Achat", key));
                } else {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.favoirView() { DataContext = viewModels }, "Nouveau Avoir achat", key));
                }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the chosen credit note in its own unit of work, using its favoirid as the primary
        /// key; a null entity does nothing.
        /// </summary>
        public override void Edit(favoir projectionEntity) {
            try {
                if (projectionEntity != null) {
                    var p = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Individual, PrimaryKey = projectionEntity.favoirid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    // The key contains the note's id, so each credit note gets a stable key for
                    // its tab.
                    var key = string.Format("favoir {0}", projectionEntity.favoirid);
                    var viewModels = Galvalia.ViewModels.favoirViewModel.Create(null, p, key);
                    viewModels.ParentViewModel = this;
                    if (mydbinit.saisiegridrow) {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.favoirwindowView(viewModels) { DataContext = viewModels }, string.Format("Avoir Achat {0}", projectionEntity.favoirnumero), key));
                    } else {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.favoirView() { DataContext = viewModels }, string.Format("Avoir Achat {0}", projectionEntity.favoirnumero), key));
                    }
                }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deletes a credit note after the user confirms, but only when no supplier payment is
        /// allocated to it; on success, the list is notified and reloaded.
        /// </summary>
        public override void Delete(favoir projectionEntity) {
            try {
                if (projectionEntity == null)
                    return;
                // Only an explicit No cancels; every other result goes on to the deletion check.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                // A payment blocks the deletion when it has the same supplier, typeid 0 and
                // documentavid equal to this note's id.
                var clt = mycontext.freglements.Where(x => x.fournisseurid == projectionEntity.fournisseurid && x.typeid == 0 && x.documentavid == projectionEntity.favoirid).FirstOrDefault();
                if (clt != null) {
                    System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés à cet avoir", "Information");
                } else {
                    // Removes the note through a separate, short-lived context rather than
                    // mycontext or the base unit of work.
                    using (departmentContext context = new departmentContext()) {
                        try {
                            context.favoirs.Remove(projectionEntity);
                            context.SaveChanges();
                        } catch (Exception ex) {
                            // Shows the inner exception's message when there is one and returns,
                            // so a failed save does not send a deletion notice or reload the list.
                            DXMessageBox.Show(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                            return;
                        }
                    }
                    // Notifies listeners about the deleted key and then forces a reload, so the
                    // grid drops the row.
                    OnEntityDeleted(projectionEntity.favoirid, projectionEntity);
                    LoadEntities(true);
                }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After the base reload, it refetches the saved layouts and puts back the current layout
        /// id, so the combo keeps its selection even though the layout list was replaced.
        /// </summary>
        public override void Refresh() {
            base.Refresh();
            // refrechcolumns is set only at its declaration, so this block always runs.
            if (refrechcolumns) {
                var myresult = Myviewid;
                _view = mydbinit.GetListMasterview("favoirCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = myresult;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        public GridControl grid_detail { get; set; }
        int _Myviewid = 0;
        /// <summary>
        /// Once the grid is attached (_is_first is false), a change of layout broadcasts
        /// "Myviewrefrech" so that listeners can apply the new columns.
        /// </summary>
        public int Myviewid {
            get { return _Myviewid; }
            set {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns) {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        masterview _Selectedview;
        public masterview Selectedview {
            get { return _Selectedview; }
            set {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        private List<masterview> _view;

        /// <summary>
        /// Each read queries the saved layouts for this screen again, through mydbinit and
        /// mycontext; any error gives null.
        /// </summary>
        public List<masterview> Lookupviews {
            get {
                try {
                    _view = mydbinit.GetListMasterview("favoirCollectionView", mycontext);
                    return _view;
                } catch (Exception) {
                }
                return null;
            }
            set {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        /// <summary>
        /// Clears both dates, the states and the status, returns the status to 0 (Tous) and
        /// refilters. The grouping is kept, but its list is not rebuilt for the wider period.
        /// </summary>
        [Command]
        public void MyReset() {
            try {
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null) Selectedetats.Clear();
                Tileetat = "";
                indexstatus = 0;
                Valider();
            } catch (Exception) {
            }
        }
        /// <summary>
        /// The group list depends on the date range, so a date change rebuilds it through
        /// RemplirGroupe, which then refilters.
        /// </summary>
        [Command]
        public void ValiderDate() {
            try {
                RemplirGroupe(TypeGroupe);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Closes the popup flagged by ISOPEN, rebuilds the filter, shows or hides the grouped
        /// column and refreshes the filter summary.
        /// </summary>
        [Command]
        public void Valider() {
            try {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterfavoir();

                // Hides the grid column for the field that is being grouped on, since it would
                // show the same value on every row; the comparisons are exact string matches
                // against TypeGroupe.
                if (grid_detail != null) {
                    if (grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null) {
                        grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "fournisseur";
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null) {
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null) {
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                    }
                }
                // The pieces Tilefournisseur, MycurrentFilterDate and Tileetat are set by
                // filterfavoir, which has just run; Tilestatus is set by FilterStatus.
                if (SelectedTypefacture != null) {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle+" "+Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                } else {
                    Tilefiltre = "Filtre     " + Tilefournisseur +"    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                this.RaisePropertyChanged(x => x.Tilefiltre);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Takes the status index from the command parameter: 0 Tous, 1 settled, 2 down payment, 3
        /// not settled. A null parameter does nothing.
        /// </summary>
        [Command]
        public void FilterStatus(object obj) {
            try {
                if (obj == null) return;
                // Converts before the switch, so a value that is not numeric throws here; the
                // exception is swallowed and nothing changes.
                indexstatus = Convert.ToInt32(obj);
                switch (obj.ToString()) {
                    case "0":
                        Tilestatus = "Status : Tous";
                        break;
                    case "1":
                        Tilestatus = "Status : Soldée";
                        break;
                    case "2":
                        Tilestatus = "Status : Acompte";
                        break;
                    case "3":
                        Tilestatus = "Status : Non Soldée";
                        break;
                    // Another number is still stored in indexstatus, but filterfavoir then adds no
                    // status or state condition, and the old Tilestatus text stays.
                    default:
                        break;
                }
                this.RaisePropertyChanged(x => x.Tilestatus);
                Valider();
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Combines the date, state, status and group conditions into one expression and assigns it
        /// to the base FilterExpression, which runs the query.
        /// </summary>
        private void filterfavoir() {
            try {
                // With grouping on and no group selected, it leaves the current filter in place
                // instead of widening it.
                if (IsGroup && Selectedfournisseur == null) return;
                Expression<Func<favoir, bool>> FilterExpression = null;
                Expression<Func<favoir, bool>> filterby = null;
                MycurrentFilterDate = "";

                // Collects the ids of the selected states. Selecting none or all of them means no
                // state restriction; for example, 2 selected out of 5 keeps the restriction.
                List<int> distetatid = new List<int>();
                if (Selectedetats != null) {
                    foreach (etatfacture item in Selectedetats) {
                        distetatid.Add(item.etatfactureid);
                    }
                }
                var isetat = true;
                if (distetatid.Count() == 0 || distetatid.Count() == etats.Count()) {
                    isetat = false;
                }
                if (isetat) {
                    Tileetat = "Etat :";
                    foreach (var item in etats.Where(x => distetatid.Contains(x.etatfactureid))) {
                        Tileetat = Tileetat + " " + item.libelle;
                    }
                    this.RaisePropertyChanged(x => x.Tileetat);
                } else {
                    Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                // The status filters use 0.09 as a rounding tolerance: settled means netapayer is
                // 0.09 or less, and not settled means it is above 0.09.
                switch (indexstatus) {
                    case 0:
                        filterby = m => (isetat ? distetatid.Contains(m.etatfactureid) : true);
                        break;
                    case 1:
                        filterby = m => (isetat ? distetatid.Contains(m.etatfactureid) : true) && m.netapayer <= 0.09M;
                        break;
                    case 2:
                        // A down-payment note has a positive acompte that differs from totalttc by
                        // more than 0.09, which excludes notes that are fully covered by their
                        // down payment.
                        filterby = m => (isetat ? distetatid.Contains(m.etatfactureid) : true) && m.acompte > 0 && Math.Abs((m.acompte - m.totalttc)) > 0.09M;
                        break;
                    case 3:
                        filterby = m => (isetat ? distetatid.Contains(m.etatfactureid) : true) && m.netapayer > 0.09M;
                        break;
                    default:
                        break;
                }
                // Both bounds compare dates only, without the time, and both are inclusive; when
                // only one bound is set, only that side is limited.
                if (datedebut.HasValue && datefin.HasValue) {
                    FilterExpression = m => m.favoirdate.Date >= Convert.ToDateTime(datedebut).Date && m.favoirdate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                } else if (datedebut.HasValue) {
                    FilterExpression = m => m.favoirdate.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                } else if (datefin.HasValue) {
                    FilterExpression = m => m.favoirdate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                // Joins the date and status parts. When neither is set, FilterExpression stays
                // null and only a group condition can be added below.
                if (filterby != null && FilterExpression != null) {
                    FilterExpression = And(FilterExpression, filterby);
                } else if (filterby != null) {
                    FilterExpression = filterby;
                } else if (FilterExpression != null) {
                    FilterExpression = FilterExpression;
                }
                Expression<Func<favoir, bool>> filtergroup = null;
                Tilefournisseur = "";
                // Adds the condition for the selected group and the matching summary text. Other
                // grouping names leave Tilefournisseur empty and add no group condition.
                if (IsGroup) {
                    switch (TypeGroupe) {
                        case "Fournisseur":
                            Tilefournisseur = "fournisseur :"+Selectedfournisseur.libelle;
                            // Copies the id into a local, so the expression holds a fixed value
                            // rather than a reference back to the selection.
                            var selectedfournisseurid = Selectedfournisseur.id;
                            filtergroup = m => m.fournisseurid == selectedfournisseurid;
                            FilterExpression = And(FilterExpression, filtergroup);
                            break;
                        case "Utilisateur":
                            Tilefournisseur = "User :" + Selectedfournisseur.libelle;
                            // A group with a positive id matches that user's notes; an id of 0 or
                            // below matches notes that have no user.
                            filtergroup = m => (Selectedfournisseur.id > 0 ? m.userid == Selectedfournisseur.id : m.userid == null);
                            FilterExpression = And(FilterExpression, filtergroup);
                            break;
                        case "Mois":
                            int annee = 222;
                            int mois = 44;
                            // Splits the id back into its parts: 202403 gives year 2024 from the
                            // first four digits and month 3 from the next two.
                            var val = Selectedfournisseur.id.ToString();
                            annee = Convert.ToInt32(val.Substring(0, 4));
                            mois = Convert.ToInt32(val.Substring(4, 2));
                            Tilefournisseur = "Mois :" + Selectedfournisseur.libelle;
                            filtergroup = m => m.favoirdate.Year == annee && m.favoirdate.Month == mois;
                            FilterExpression = And(FilterExpression, filtergroup);
                            break;
                        default:
                            break;
                    }
                }
                this.RaisePropertyChanged(x => x.Tilefournisseur);
                this.FilterExpression = FilterExpression;
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The grid is bound by code here, so each time new entities are assigned, they are pushed
        /// straight into the attached grid's ItemsSource.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<favoir> getSelectedEntityCallback) {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try {
                if (grid_detail != null) {
                    grid_detail.ItemsSource = Entities;
                }
            } catch (Exception) {
            }
        }
        protected override void OnFilterExpressionChanged() {
            base.OnFilterExpressionChanged();
        }
        /// <summary>
        /// Receives the grid control from the view. Only the first non-null grid is stored and gets
        /// its columns from the saved layout; later calls keep the first grid.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj) {
            try {
                MyfirstSorting = true;
                // Affectcolumns applies the layout chosen by Myviewid for this screen name to the
                // grid's columns.
                if (obj != null && grid_detail == null) {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                    if (grid_detail != null) {
                        if (grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null) {
                            grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "fournisseur";
                        }
                        if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null) {
                            grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                        }
                    }
                }
                // From now on, a change to Myviewid broadcasts the column refresh message.
                _is_first = false;
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The parameter picks the printout: "0" prints the selected note; "1" to "3" print several
        /// notes or a list. Those three use the grid's selected rows when more than one is
        /// selected, and otherwise all visible rows.
        /// </summary>
        [Command]
        public void Print(string obj) {
            try {
                var theformule = "";
                switch (obj) {
                    case "0":
                        if (SelectedEntity != null)
                            mycalcul.PrintMyfavoir(SelectedEntity);
                        break;
                    case "1":
                        if (datedebut.HasValue) {
                            theformule = theformule + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue) {
                            theformule = theformule + " AU : " + datefin.Value.ToShortDateString();
                        }
                        // With one row or no row selected, every row visible under the current
                        // filter is printed instead.
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1) {
                            mycalcul.PrintMyfavoirmultiple(new ObservableCollection<favoir>(((System.Collections.ObjectModel.ObservableCollection<object>)grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as favoir).ToList()));
                        } else {
                            mycalcul.PrintMyfavoirmultiple(new ObservableCollection<favoir>(((System.Collections.ObjectModel.ObservableCollection<object>)grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as favoir).ToList()));
                        }
                        break;
                    // Prints a list titled with the period text built above, with the last
                    // argument set to false.
                    case "2":
                        if (datedebut.HasValue) {
                            theformule = theformule + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue) {
                            theformule = theformule + " AU : " + datefin.Value.ToShortDateString();
                        }
                        var clist = grid_detail.VisibleItems;
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1) {
                            mycalcul.PrintMyfavoirliste(new ObservableCollection<favoir>(((System.Collections.ObjectModel.ObservableCollection<object>)grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as favoir).ToList()), theformule, false);
                        } else {
                            mycalcul.PrintMyfavoirliste(new ObservableCollection<favoir>(((System.Collections.ObjectModel.ObservableCollection<object>)grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as favoir).ToList()), theformule, false);
                        }
                        break;
                    // Does the same as "2", but passes true as the last argument to
                    // PrintMyfavoirliste.
                    case "3":
                        if (datedebut.HasValue) {
                            theformule = theformule + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue) {
                            theformule = theformule + " AU : " + datefin.Value.ToShortDateString();
                        }
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1) {
                            mycalcul.PrintMyfavoirliste(new ObservableCollection<favoir>(((System.Collections.ObjectModel.ObservableCollection<object>)grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as favoir).ToList()), theformule, true);
                        } else {
                            mycalcul.PrintMyfavoirliste(new ObservableCollection<favoir>(((System.Collections.ObjectModel.ObservableCollection<object>)grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as favoir).ToList()), theformule, true);
                        }
                        break;
                    default:
                        break;
                }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        #region IDisposable Support
        /// <summary>
        /// Guards Dispose so that the context is disposed only once, however many times Dispose is
        /// called.
        /// </summary>
        private bool disposedValue = false;
        /// <summary>
        /// Releases the shared context only when called from Dispose and sets it to null; no
        /// finalizer path frees anything.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    mycontext?.Dispose();
                    mycontext = null;
                }
                disposedValue = true;
            }
        }
        /// <summary>
        /// Standard dispose pattern: it frees the context and tells the garbage collector to skip
        /// finalization.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
