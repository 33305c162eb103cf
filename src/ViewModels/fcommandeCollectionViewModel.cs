/*
 * Lists purchase orders (fcommande) in a grid and narrows them by date range, order states,
 * payment status and an optional grouping by supplier or month. The constructor and OnLoaded take
 * the starting date and grouping mode from the current user's rights. RemplirGroupe then fills
 * Listefournisseurs with group entries and selects one. Setting Selectedfournisseur or
 * SelectedTypefacture, or running a filter command, leads to Valider, which calls filterfcommande
 * to compose FilterExpression and then updates grid columns and the Tilefiltre summary. New and
 * Edit open detail tabs whose form depends on mydbinit.saisiegridrow. Delete refuses orders that
 * have payments, and Refresh rereads the masterview list while keeping the chosen Myviewid.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Services;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Galvalia.Localization;

namespace Galvalia.ViewModels {
    /// <summary>
    /// Works on one mycontext for lookups and delete checks and releases it in Dispose. The base
    /// CollectionViewModel gets the fcommandes set and fcommande.GetcommandeInfo as its projection.
    /// </summary>
    public class fcommandeCollectionViewModel : Galvalia.Common.CollectionViewModel<fcommande, long, IdepartmentContextUnitOfWork>, IDisposable {
        /// <summary>
        /// Builds the instance through ViewModelSource so the [Command] methods get generated
        /// commands. A null factory falls back to UnitOfWorkSource's default.
        /// </summary>
        public static fcommandeCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new fcommandeCollectionViewModel(unitOfWorkFactory)); ;
        }
        public ICommand FilterCommand { get; set; }
        protected fcommandeCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fcommandes, query => fcommande.GetcommandeInfo(query)) {
            Classename = "fcommandeCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Picks the starting layout. A masterview flagged isdefault wins; otherwise one
            // flagged standard is used; if neither exists Myviewid stays 0. Lookupviews queries on
            // each read, so these two lookups load the list separately.
            masterview defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null)
            {
                Myviewid = defaultview.masterviewid;
            }
            else
            {
                masterview standard = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standard != null)
                {
                    Myviewid = standard.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // Myafficheid chooses the grouping mode that OnLoaded applies on first load. Myreculid
            // is a look-back in days.
            Myafficheid = mydbinit.CurrentUser.userdroit.modecommandeid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // With a look-back of 30, datedebut is set to 30 days before now. With 0 or less, the
            // range starts on 1 January of the current year. The time of day kept here does not
            // matter because filterfcommande compares only dates.
            if (Myreculid > 0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            // Builds the first FilterExpression before the view loads. grid_detail is still null,
            // so only the filter and Tilefiltre are produced.
            Valider();
        }
        /// <summary>
        /// Cache for myusers, filled on the first read without change tracking.
        /// </summary>
        ObservableCollection<user> _myusers;
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<fcommande> entities) {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        /// <summary>
        /// A query failure is swallowed and the getter returns null, so the binding gets no source.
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
        /// Set by the first OnLoaded so the user-rights grouping is applied once; later loads keep
        /// the user's own choice.
        /// </summary>
        bool _isloaded = false;
        /// <summary>
        /// Rebuilds the group list for the grouping named by obj and switches grouping on or off;
        /// each path ends in Valider.
        /// </summary>
        [Command]
        public void RemplirGroupe(object obj) {
            try {
                if (obj == null) {
                    TypeGroupe = "Tous";
                } else {
                    TypeGroupe = obj.ToString();
                }
                // Strips the ComboBoxEditItem prefix that a combo item's text can carry, leaving
                // only a caption such as Fournisseur. Plain strings pass through unchanged.
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                if (obj == null || TypeGroupe == "Tous") {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                } else {
                    // Assigning through the property raises a change notification with an empty
                    // list before the group is refilled.
                    Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                    switch (TypeGroupe) {
                        case "Fournisseur":
                            // Only suppliers with at least one order in the current date range
                            // become groups. Each bound is skipped when its date is null.
                            List<long> distclt = mycontext.fcommandes.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.fcommandedate.Date >= datedebut : true) && (datefin.HasValue ? x.fcommandedate.Date <= datefin : true)).Select(x => x.fournisseurid).Distinct().ToList();
                            if (distclt != null) {
                                // Suppliers are ordered by solde, largest first, so the entry
                                // selected below is the supplier with the highest balance.
                                IOrderedQueryable<fournisseur> invtypezone = mycontext.fournisseurs.AsNoTracking().Where(x => distclt.Contains(x.fournisseurid)).OrderByDescending(x => x.solde);
                                _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                                foreach (fournisseur tr in invtypezone) {
                                    _Listefournisseurs.Add(new mygroupeproduit() {
                                        id = tr.fournisseurid,
                                        libelle = tr.nom
                                    });
                                }
                            } else {
                                _Listefournisseurs.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listefournisseurs);
                            // Setting Selectedfournisseur runs Valider when the new value is
                            // non-null and differs from the previous one.
                            Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                            break;
                        case "Mois":
                            // Groups the orders in range by calendar month. The id concatenates
                            // the year with a two-digit month: March 2024 gives the string 202403
                            // and the number 202403. Sorting ids ascending therefore puts months
                            // in chronological order.
                            var cdatta = mycontext.fcommandes.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.fcommandedate.Date >= datedebut : true) && (datefin.HasValue ? x.fcommandedate.Date <= datefin : true)).GroupBy(x => new { x.fcommandedate.Year, x.fcommandedate.Month }).
                            Select(x => new {
                                moisannee = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year,
                                id = Convert.ToInt32(x.Key.Year + x.Key.Month.ToString("00")),
                            }).ToList();
                            if (cdatta != null) {
                                _Listefournisseurs = new ObservableCollection<mygroupeproduit>(cdatta.Select(x => new mygroupeproduit() {
                                    id = x.id,
                                    libelle = x.moisannee
                                }).OrderBy(x => x.id));
                            } else {
                                _Listefournisseurs.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listefournisseurs);
                            // Prefers the current month, whose id is computed the same way. It
                            // falls back to the earliest month when no order in range falls in
                            // this month.
                            var mycurrentpplmois = Listefournisseurs.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                            if (mycurrentpplmois != null) {
                                Selectedfournisseur = mycurrentpplmois;
                            } else {
                                Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                            }
                            break;
                        // Any other caption, including Utilisateur and Commercial, turns grouping
                        // off here and refilters without a group list.
                        default:
                            IsGroup = false;
                            this.RaisePropertyChanged(x => x.IsGroup);
                            Valider();
                            return;
                    }
                    // Reached only for Fournisseur and Mois.
                    IsGroup = true;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }

            } catch (Exception ex) {
                // Failures such as a query error are shown to the user instead of propagating to
                // the binding.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs on every load of the view. The first load maps modecommandeid to a grouping: 1
        /// Tous, 0 Fournisseur, 2 Utilisateur, 3 Commercial, 4 Mois. Any other value leaves
        /// TypeGroupe unchanged. Later loads only restore the previous group selection.
        /// </summary>
        public override void OnLoaded() {
            try {
                base.OnLoaded();
                // On the first load there is nothing to restore, so exitem is cleared.
                mygroupeproduit exitem = Selectedfournisseur;
                if (!_isloaded) {
                    exitem = null;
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
                    // RemplirGroupe recomputes IsGroup from TypeGroupe, so it overrides the flag
                    // set above for any caption it has no case for.
                    RemplirGroupe(TypeGroupe);
                    Valider();
                }
                // Reassigning the same item returns early in the setter, so this causes no extra
                // refilter.
                if (exitem != null) {
                    Selectedfournisseur = exitem;
                }
                // Keeps an entry selected while grouped, because filterfcommande does nothing when
                // grouping has no selected entry.
                if (IsGroup && Selectedfournisseur == null) {
                    Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                }
            } catch (Exception) {

            }
        }

        /// <summary>
        /// Group entries for the current TypeGroupe, each with an id and a caption. In Mois mode it
        /// holds months rather than suppliers.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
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
        mygroupeproduit mySelectedfournisseur;
        public mygroupeproduit Selectedfournisseur {
            get {
                return mySelectedfournisseur;
            }
            set {
                // The equality check stops a rebind of the same item from refiltering. A null
                // selection updates the property but keeps the last filter.
                if (mySelectedfournisseur == value) return;
                mySelectedfournisseur = value;
                if (mySelectedfournisseur != null) Valider();
                this.RaisePropertyChanged(x => x.Selectedfournisseur);

            }
        }

        /// <summary>
        /// Selected invoice type. Setting a non-null value refilters, and its libelle appears at
        /// the start of Tilefiltre.
        /// </summary>
        typefacture _SelectedTypefacture;
        public typefacture SelectedTypefacture {
            get {
                return _SelectedTypefacture;
            }
            set {
                if (_SelectedTypefacture == value) return;
                _SelectedTypefacture = value;
                if (_SelectedTypefacture != null) Valider();
                this.RaisePropertyChanged(x => x.SelectedTypefacture);

            }
        }
        /// <summary>
        /// _is_first stays true until loadgrid runs, which keeps Myviewid changes during
        /// construction from sending Myviewrefrech. refrechcolumns gates both that message and the
        /// masterview reload in Refresh.
        /// </summary>
        bool _is_first = true;
        bool refrechcolumns = true;
        ObservableCollection<typefacture> _ListeTypes;
        public ObservableCollection<typefacture> ListeTypes {
            get {
                try {
                    if (_ListeTypes == null) {
                        // Loaded once from the context. A Tous entry with id 0 is appended last to
                        // stand for all types.
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous", description = "" });

                    }
                    return _ListeTypes;
                } catch (Exception) {
                    return null;
                }

            }
            set {
                _ListeTypes = value;
                this.RaisePropertyChanged(x => x.ListeTypes);
            }
        }
        /// <summary>
        /// All order states, loaded once. filterfcommande compares the selection count with this
        /// count to tell whether every state is chosen.
        /// </summary>
        private ObservableCollection<etatcommande> _etats;
        public ObservableCollection<etatcommande> etats {
            get {
                try {
                    if (_etats == null) {
                        _etats = new ObservableCollection<etatcommande>(mycontext.etatcommandes);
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
        protected override void OnInitializeInRuntime() {
            base.OnInitializeInRuntime();
            // Any message about a supplier payment entity reloads this list, since payments change
            // balances and statuses.
            Messenger.Default.Register<EntityMessage<freglement, long>>(this, x => {
                Refresh();
            });
        }
        /// <summary>
        /// Opens an empty order form in a new tab, with ParentViewModel linking the form back to
        /// this list.
        /// </summary>
        public override void New() {
            try {
                var viewModelInitInfo = new ViewModelInitInfo {
                    UnitOfWorkPolicy = default(UnitOfWorkPolicy),
                };
                // ToLongDateString has no time part, so every New on the same day produces the
                // same key.
                string tabKey = "fcommandeViewNew" + DateTime.Now.ToLongDateString();
                var viewmodel = fcommandeViewModel.Create(null, viewModelInitInfo, tabKey);
                viewmodel.ParentViewModel = this;
                // saisiegridrow selects the form: fcommandewindowView, which also takes the view
                // model in its constructor, or the plain fcommandeView bound only through
                // DataContext.
                if (mydbinit.saisiegridrow) {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fcommandewindowView(viewmodel) { DataContext = viewmodel }, "Nouveau Commande Achat", tabKey));
                } else {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fcommandeView() { DataContext = viewmodel }, "Nouveau Commande Achat", tabKey));
                }

            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the given order keyed by its id; id 42 gives the tab key "fcommande 42". A null
        /// entity does nothing.
        /// </summary>
        public override void Edit(fcommande projectionEntity) {
            try {
                if (projectionEntity != null) {
                    var viewModelInitInfo = new ViewModelInitInfo {
                        UnitOfWorkPolicy = default(UnitOfWorkPolicy),
                        PrimaryKey = projectionEntity.fcommandeid,
                    };
                    var tabKey = string.Format("fcommande {0}", projectionEntity.fcommandeid);
                    var viewmodel = fcommandeViewModel.Create(null, viewModelInitInfo, tabKey);
                    viewmodel.ParentViewModel = this;
                    if (mydbinit.saisiegridrow) {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fcommandewindowView(viewmodel) { DataContext = viewmodel }, "Commande Achat " + projectionEntity.fcommandenumero, tabKey));
                    } else {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fcommandeView() { DataContext = viewmodel }, "Commande Achat " + projectionEntity.fcommandenumero, tabKey));
                    }
                }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deletes an order after confirmation, unless it is transferred or has payments. Only the
        /// payment checks explain a refusal to the user.
        /// </summary>
        public override void Delete(fcommande projectionEntity) {
            try {
                if (projectionEntity == null) {
                    return;
                }
                // A transferred order returns silently, before the confirmation box is shown.
                if (projectionEntity.transfere)
                    return;
                {
                    MessageBoxResult dialogResult = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                    if (dialogResult == MessageBoxResult.No) {
                        return;
                    }
                }
                // Deletion is blocked by a payment header with typeid 2 for this supplier and
                // document, or by a payment detail with typeid 2 for this document. The detail
                // check does not filter by supplier.
                var mnt = mycontext.freglements.Where(x => x.fournisseurid == projectionEntity.fournisseurid && x.typeid == 2 && x.documentid == projectionEntity.fcommandeid).FirstOrDefault();
                if (mnt != null) {
                    MessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
                    return;
                }
                var mnt1 = mycontext.freglementdets.Where(x => x.typeid == 2 && x.documentid == projectionEntity.fcommandeid).FirstOrDefault();
                if (mnt1 != null) {
                    MessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
                    return;
                }
             
                // The removal runs in a new departmentContext, separate from mycontext. EF Core's
                // Remove attaches the untracked entity as Deleted, and SaveChanges issues the
                // delete. On error the inner exception's message is shown when there is one.
                using (var dc = new departmentContext()) {
                    try {
                        dc.fcommandes.Remove(projectionEntity);
                        dc.SaveChanges();
                    } catch (Exception ex) {
                        DXMessageBox.Show(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                        return;
                    }
                }
                // The deleted notice and the reload happen only when SaveChanges succeeded above.
                OnEntityDeleted(projectionEntity.fcommandeid, projectionEntity);
                this.LoadEntities(true);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After the base reload, the masterview list is reread and Myviewid is restored from the
        /// saved copy, so the chosen layout survives the refresh.
        /// </summary>
        public override void Refresh() {
            base.Refresh();
            if (refrechcolumns) {
                int myvid = this.Myviewid;
                _view = mydbinit.GetListMasterview("fcommandeCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = myvid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        public GridControl grid_detail { get; set; }
        private int _Myviewid;
        public int Myviewid {
            get {
                return _Myviewid;
            }
            // After loadgrid has run, every assignment sends Myviewrefrech through the default
            // messenger, even when the value is unchanged.
            set {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns) {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        private masterview _Selectedview;
        public masterview Selectedview {
            get {
                return _Selectedview;
            }
            set {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        List<masterview> _view;
        /// <summary>
        /// Each read queries GetListMasterview again and overwrites _view; a failure returns null.
        /// </summary>
        public List<masterview> Lookupviews {
            get {
                try {
                    _view = mydbinit.GetListMasterview("fcommandeCollectionView", mycontext);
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
        /// Clears the dates, state selection and status, then refilters. Grouping and the selected
        /// type are kept, so a grouped view stays grouped. With both dates null, no date predicate
        /// is built.
        /// </summary>
        [Command]
        public void MyReset() {
            try {
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null) {
                    Selectedetats.Clear();
                }
                Tileetat = "";
                indexstatus = 0;
                Valider();
            } catch (Exception ex) {

            }
        }
        /// <summary>
        /// The Fournisseur and Mois group lists depend on the date range, so they are rebuilt.
        /// RemplirGroupe also calls Valider, so the filter follows.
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
        /// Closes the filter popup through ISOPEN, applies the filter, sets grid column visibility
        /// and rebuilds Tilefiltre. filterfcommande sets Tilefournisseur and MycurrentFilterDate,
        /// so it must run before the text is built.
        /// </summary>
        [Command]
        public void Valider() {
            try {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterfcommande();
                if (grid_detail != null) {
                    // The supplier, employee and user columns are hidden when TypeGroupe equals
                    // the caption compared against, and shown otherwise.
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
                if (SelectedTypefacture != null) {
                    Tilefiltre = "Filtre    Type : " + this.SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                } else {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                this.RaisePropertyChanged(x => x.Tilefiltre);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// obj is a status index from the view. The index drives the predicate in filterfcommande,
        /// and the label goes to Tilestatus. Null does nothing, and a non-numeric value fails in
        /// Convert and is swallowed.
        /// </summary>
        [Command]
        public void FilterStatus(object obj) {
            try {
                if (obj == null) return;
                indexstatus = Convert.ToInt32(obj);
                switch (obj.ToString()) {
                    case "0":
                        Tilestatus = "Status : Tous";
                        /*Afficher Tous les factures */
                        break;
                    case "1":
                        Tilestatus = "Status : Soldée";
                        /*Afficher Tous les credits soldées*/
                        break;
                    case "2":
                        Tilestatus = "Status : Acompte";
                        /*Afficher Tous les factures paiement partiel*/
                        break;
                    case "3":
                        Tilestatus = "Status : Non Soldée";
                        /*Afficher Tous les credits non soldées */
                        break;
                }
                this.RaisePropertyChanged(x => x.Tilestatus);
                Valider();
            } catch (Exception ex) {
            }
        }

        /// <summary>
        /// Composes the grid filter from state and payment status, date range and the selected
        /// group entry. When grouping is on with nothing selected, it returns early and the
        /// previous FilterExpression stays.
        /// </summary>
        void filterfcommande() {
            try {
                if (IsGroup && Selectedfournisseur == null) {
                    return;
                }
                Expression<Func<fcommande, bool>> first = null;
                Expression<Func<fcommande, bool>> second = null;
                MycurrentFilterDate = "";
                CultureInfo cultures = CultureInfo.CurrentCulture;
                var distetatid = new List<int>();
                if (Selectedetats != null) {
                    foreach (etatcommande gm in Selectedetats) {
                        distetatid.Add(gm.etatcommandeid);
                    }
                }
                bool isetat = true;
                // Choosing no state or every state means no state filter; for example, 3 of 3
                // selected is treated like none.
                if (distetatid.Count == 0 || distetatid.Count == etats.Count) {
                    isetat = false;
                }
                if (isetat) {
                    Tileetat = "Etat :";
                    foreach (etatcommande gm in etats.Where(x => distetatid.Contains(x.etatcommandeid))) {
                        Tileetat = Tileetat + " " + gm.libelle;
                    }
                    this.RaisePropertyChanged(x => x.Tileetat);
                } else {
                    Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);

                }

                // Amounts within 0.09 count as zero. Soldée keeps netapayer of 0.09 or less, so
                // 0.05 still owed counts as settled. Non Soldée keeps netapayer above 0.09.
                // Acompte keeps a positive acompte that differs from totalttc by more than 0.09,
                // such as 100 paid of 250. An index outside 0–3 leaves second null.
                switch (indexstatus) {
                    case 0:
                        second = m => /*Afficher Tous les factures */ isetat ? distetatid.Contains(m.etatcommandeid) : true;
                        break;
                    case 1:
                        /*Afficher Tous les credits soldées*/
                        second = m => ((isetat ? distetatid.Contains(m.etatcommandeid) : true) && m.netapayer <= 0.09M);
                        break;
                    case 2:
                        /*Afficher Tous les factures paiement partiel*/
                        second = m => ((isetat ? distetatid.Contains(m.etatcommandeid) : true) && m.acompte > 0 && Math.Abs(m.acompte - m.totalttc) > 0.09M);
                        break;
                    case 3:
                        /*Afficher Tous les credits non soldées */
                        second = m => ((isetat ? distetatid.Contains(m.etatcommandeid) : true) && m.netapayer > 0.09M);

                        break;
                }
                //chargement filtre date
                if (datedebut.HasValue) {
                    // Bounds are inclusive and compare dates only, so an order at 18:00 on datefin
                    // is kept. MycurrentFilterDate mirrors whichever bounds are set, for use in
                    // Tilefiltre.
                    if (datefin.HasValue) {
                        first = m => m.fcommandedate.Date >= Convert.ToDateTime(datedebut).Date && m.fcommandedate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    } else {
                        first = m => m.fcommandedate.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                } else if (datefin.HasValue) {
                    first = m => m.fcommandedate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                //fin date
                Expression<Func<fcommande, bool>> fil = null;
                // Combines whichever parts exist; fil stays null when neither does.
                if (second != null && first != null) {
                    fil = And(first, second);
                } else if (second != null) {
                    fil = second;
                } else if (first != null) {
                    fil = first;
                }

                Expression<Func<fcommande, bool>> second1 = null;
                // Reset on each run so an old group caption does not remain once grouping is off.
                // Commercial has no case below, so it adds no group predicate.
                Tilefournisseur = "";
                if (IsGroup) {
                    switch (TypeGroupe) {
                        case "Fournisseur":
                            Tilefournisseur = "fournisseur :" + Selectedfournisseur.libelle;
                            // The id is copied to a local so the expression holds that value
                            // instead of reading Selectedfournisseur when it is evaluated.
                            var selectedfournisseurid = Selectedfournisseur.id;
                            second1 = m => m.fournisseurid == selectedfournisseurid;
                            fil = And(fil, second1);
                            break;
                        case "Utilisateur":
                            Tilefournisseur = "User :" + Selectedfournisseur.libelle;
                            // An id of 0 or less matches orders with a null userid. This lambda
                            // reads Selectedfournisseur each time it is evaluated.
                            second1 = m => Selectedfournisseur.id > 0 ? m.userid == Selectedfournisseur.id : m.userid == null ;
                            fil = And(fil, second1);
                            break;
                        case "Mois":
                            // The month id splits back into year and month: 202403 gives 2024 and
                            // 3. The starting values are overwritten before use.
                            int annee = 222, mois = 44;
                            var idmois = Selectedfournisseur.id.ToString();
                            annee = Convert.ToInt32(idmois.Substring(0, 4));
                            mois = Convert.ToInt32(idmois.Substring(4, 2));

                            Tilefournisseur = "Mois :" + Selectedfournisseur.libelle;
                            second1 = m => m.fcommandedate.Year == annee && m.fcommandedate.Month == mois;
                            fil = And(fil, second1);
                            break;
                    }
                }
                // Hands the combined predicate to the base collection view model.
                FilterExpression = fil;
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After the base assigns entities, the grid's ItemsSource is set directly to Entities once
        /// a grid is known.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<fcommande> getSelectedEntityCallback) {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try {
                if (grid_detail != null) {
                    grid_detail.ItemsSource = this.Entities;
                }
                }
            catch (Exception ex) {
            }
        }

        protected override void OnFilterExpressionChanged() {
            base.OnFilterExpressionChanged();
        }
        /// <summary>
        /// Called with the grid control when the view loads. Only the first non-null grid is kept,
        /// and Affectcolumns lays out its columns for the current Myviewid. Clearing _is_first
        /// afterwards lets later Myviewid changes send Myviewrefrech.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj) {
            try {
                MyfirstSorting = true;
                if (obj != null && grid_detail == null) {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(this.grid_detail, Myviewid, Classename);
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
                }
                _is_first = false;
            } catch (Exception EE) {
                DXMessageBox.Show(EE.Message);
            }
        }
        /// <summary>
        /// Mode 0 prints the selected order through PrintMyfcommande and does nothing without a
        /// selection. Modes 1 and 2 build a period caption such as "Periode DU : d1 AU : d2" and
        /// copy the grid's visible rows as fcommande.
        /// </summary>
        [Command]
        public void Print(string obj) {
            try {
                string filtertext = "";
                switch (obj) {
                    case "0":
                        if (SelectedEntity != null) {
                            mycalcul.PrintMyfcommande(SelectedEntity, false);
                        }
                        break;
                    case "1":
                        if (datedebut.HasValue) {
                            filtertext = filtertext + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue) {
                            filtertext = filtertext + " AU : " + datefin.Value.ToShortDateString();
                        }
                        {
                            // VisibleItems is cast with as, so a different collection type gives
                            // null, and the outer catch reports the resulting exception.
                            var list = (grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as fcommande).ToList();
                            var temp = new ObservableCollection<fcommande>(list);
                        }
                        break;
                    case "2":
                        if (datedebut.HasValue) {
                            filtertext = filtertext + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue) {
                            filtertext = filtertext + " AU : " + datefin.Value.ToShortDateString();
                        }
                        {
                            var list = (grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as fcommande).ToList();
                            var temp = new ObservableCollection<fcommande>(list);
                        }
                        break;
                }
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        #region "IDisposable Support"
        /// <summary>
        /// Stops the context from being disposed twice.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Disposes mycontext and sets it to null. A lazy getter whose cache is still empty then
        /// fails, lands in its catch and returns null.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!(disposedValue)) {
                if (disposing) {
                    mycontext?.Dispose();
                    this.mycontext = null;
                }
            }
            disposedValue = true;
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
