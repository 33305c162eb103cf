/*
 * Lists vcollbontransfertsview rows, projected through GetbtInfo with argument 2, in a DevExpress
 * grid, and lets the user filter, open, create, delete and print them. The constructor picks a
 * saved grid layout, sets a default start date from the current user's rights and calls Valider.
 * Valider turns the date fields into FilterExpression and rebuilds the Tilefiltre caption, and the
 * selection setters, reset, status filter and Refresh all go through it. The GridControl arrives
 * through loadgrid; after that, view changes send a "Myviewrefrech" message and reloaded entities
 * are rebound to the grid's ItemsSource. Edits and new records open as tabs of transfertbobineView
 * with this view model passed in, and mycontext serves the lookups until Dispose releases it.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views.Stock;
using MailKit.Net.Imap;
using MimeKit.Cryptography;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using System.Windows.Input;
using static System.Net.WebRequestMethods;

namespace Galvalia.ViewModels {
    public class btbobineCollectionViewModel : CollectionViewModel<vcollbontransfertsview, long, IdepartmentContextUnitOfWork>, IDisposable {


        /// <summary>
        /// Goes through ViewModelSource.Create so the POCO proxy supplies commands for the
        /// [Command] methods; a null factory falls back to UnitOfWorkSource's default in the
        /// constructor.
        /// </summary>
        public static btbobineCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new btbobineCollectionViewModel(unitOfWorkFactory));
        }
        public ICommand FilterCommand { get; set; }

        /// <summary>
        /// Starts as an empty collection, so Listefournisseurs returns null only if null is
        /// assigned through its setter.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid runs; while true, Myviewid changes send no "Myviewrefrech"
        /// message, so the constructor's view choice does not ask for a layout reload before a grid
        /// exists.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Gates both the view-list reload in Refresh and the message sent by the Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;
        #region Properties

        /// <summary>
        /// Entities are read from vcollbontransfertsviews and shaped by
        /// vcollbontransfertsview.GetbtInfo(query, 2).
        /// </summary>
        protected btbobineCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.vcollbontransfertsviews, query => vcollbontransfertsview.GetbtInfo(query, 2)) {
            Classename = "btbobineCollectionView";
            this.RaisePropertyChanged(x => x.Classename);

            // Reading Lookupviews queries the saved views and may create a class record and a
            // Standard view when none exist. A view flagged isdefault wins, then the standard one;
            // with neither, Myviewid keeps 0. No message is sent, because _is_first is still true.
            var ds = Lookupviews?.FirstOrDefault(x => x.isdefault);
            if (ds != null) {
                Myviewid = ds.masterviewid;
            } else {
                //si aucune vue est definir par defaut
                //on prend la vue standard
                ds = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (ds != null) {
                    Myviewid = ds.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;

            // reculachatid is used as a number of days to look back: with 30, datedebut becomes
            // now minus 30 days; zero or less falls back to January 1 of the current year. datefin
            // is not set, so only a lower bound applies at first.
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            if (Myreculid > 0) {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            } else {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }

            var count = Entities.Count;
            // Builds the initial FilterExpression and caption from that start date.
            Valider();

        }
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<vcollbontransfertsview> entities) {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        #endregion
        #region ComboGroup
        public string TypeGroupe { get; set; }
        /// <summary>
        /// When true, filterbontransfert leaves the filter and date caption unchanged until a
        /// Selectedfournisseur is chosen.
        /// </summary>
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        #endregion
        ObservableCollection<user> _myusers;
        /// <summary>
        /// Loaded from mycontext on first read without change tracking, then cached; a failed query
        /// returns null and leaves _myusers null, so the next read tries again.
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
        #region fournisseur
        bool _isloaded;
        /// <summary>
        /// An exception from the base OnLoaded is swallowed so the view still opens.
        /// </summary>
        public override void OnLoaded() {
            try {
                base.OnLoaded();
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


        #endregion
        mygroupeproduit mySelectedfournisseur;
        /// <summary>
        /// Assigning the same instance does nothing; a non-null choice reruns Valider, which lets
        /// the IsGroup guard in filterbontransfert pass; clearing to null only raises the change.
        /// </summary>
        public mygroupeproduit Selectedfournisseur {
            get { return mySelectedfournisseur; }
            set {
                if (mySelectedfournisseur == value)
                    return;
                mySelectedfournisseur = value;
                if (mySelectedfournisseur != null) {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
		#region typebl
		typefacture _SelectedTypefacture;
		/// <summary>
		/// Same pattern as Selectedfournisseur; a non-null type also makes Valider put "Type :" and
		/// its libelle at the front of Tilefiltre.
		/// </summary>
		public typefacture SelectedTypefacture {
			get { return _SelectedTypefacture; }
			set {
				if (_SelectedTypefacture == value) {
					return;
				}
				_SelectedTypefacture = value;
				if (_SelectedTypefacture != null)
				{
					Valider();
				}
				this.RaisePropertyChanged(x => x.SelectedTypefacture);
			}
		}
		ObservableCollection<typefacture> _ListeTypes;
        /// <summary>
        /// Built once from mycontext.typefactures, with a "Tous" entry of id 0 added at the end;
        /// later reads return the cached list until the setter replaces it.
        /// </summary>
        public ObservableCollection<typefacture> ListeTypes {
            get {
                try {
                    if (_ListeTypes == null) {
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous", description = "" });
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
        #endregion
        #region etat
        ObservableCollection<etatbl> _etats;
        /// <summary>
        /// Loaded once from mycontext and cached; unlike myusers, the query keeps change tracking,
        /// so these etatbl objects stay attached to mycontext.
        /// </summary>
        public ObservableCollection<etatbl> etats {
            get {
                try {
                    if (_etats == null) {
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls);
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
        #endregion
        public string Tilefournisseur { get; set; }
        int _Myviewid;
        masterview _Selectedview;
        /// <summary>
        /// Set by loadgrid from the view's GridControl; OnEntitiesAssigned checks it for null,
        /// while Print uses it directly.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        /// <summary>
        /// Every EntityMessage for creglement, whatever its sender or message type, triggers a full
        /// Refresh of this list.
        /// </summary>
        protected override void OnInitializeInRuntime() {
            base.OnInitializeInRuntime();
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, x =>
            {
                Refresh();
            });
        }
        public override void New() {
            try {
                // The name joins "transfertbobineViewNew" with the long date string, which carries
                // no time, so new documents opened on the same day get the same name.
                var documentname = "transfertbobineViewNew" + DateTime.Now.ToLongDateString();
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.transfertbobineView(null, documentname, this),
                      "Nouveau Transfert Bobines", documentname));
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        public override void Edit(vcollbontransfertsview projectionEntity) {
            try {
                if (projectionEntity == null) {
                    return;
                }
                // Loads the full bontransfert by id through GetbontransfertInfo instead of using
                // the grid row, then copies the row's etatlibelle into etatbontransfertlibelle.
                var entity = bontransfert.GetbontransfertInfo(mycontext.bontransferts.Where(x => x.bontransfertid == projectionEntity.bontransfertid)).FirstOrDefault();
                entity.etatbontransfertlibelle = projectionEntity.etatlibelle;
                // Depends only on the id, for example "bontransfertsview 42", while the tab title
                // shows bontransfertnumero.
                var documentname = $"bontransfertsview {entity.bontransfertid}";
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(
                     new Galvalia.Views.transfertbobineView(entity, documentname, this),
                     $"Transfert Bobines {entity.bontransfertnumero}", documentname));
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        public override void Delete(vcollbontransfertsview projectionEntity) {
            try {
                if (projectionEntity == null)
                    return;
                // A null row or a No answer ends the method with nothing changed.
                var result = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                    return;
                // The delete uses its own short-lived context, separate from mycontext. An error
                // while removing or saving is shown and stops the delete here, before the row
                // removal notice and reload below.
                using (var context = new departmentContext()) {
                    try {
                        var entity = context.bontransferts.Where(x => x.bontransfertid == projectionEntity.bontransfertid).FirstOrDefault();
                        context.bontransferts.Remove(entity);
                        context.SaveChanges();
                    } catch (Exception e) {
                        DXMessageBox.Show(e.Message);
                        return;
                    }
                }
                // Tells the base class the row is gone, then LoadEntities(true) reloads the list
                // from the database.
                OnEntityDeleted(projectionEntity.bontransfertid, projectionEntity);

                LoadEntities(true);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The base reload comes first, then Valider rebuilds the filter. The view list is read
        /// again from the "btCollectionView" class into _view, and Myviewid is saved and assigned
        /// back so its setter runs again; once loadgrid has run, that sends "Myviewrefrech" so
        /// listeners can reapply the layout.
        /// </summary>
        public override void Refresh() {
            base.Refresh();
            Valider();
            if (refrechcolumns) {
                var myview = Myviewid;
                _view = mydbinit.GetListMasterview("btCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = myview;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }

        #region lookview
        public int Myviewid {
            get { return _Myviewid; }
            // There is no equality check: each assignment raises the change and, after loadgrid,
            // sends the message, even when the id is the same.
            set {
                _Myviewid = value;
               this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns) {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        public masterview Selectedview {
            get { return _Selectedview; }
            set {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        List<masterview> _view;

        public List<masterview> Lookupviews {
            get {
                try {
                    // Each read runs the query again and overwrites _view, including any value set
                    // through the setter.
                    _view = mydbinit.GetListMasterview("btbobineCollectionView", mycontext);
                    if (!_view.Any()) {
                        // If the class record exists but has no views, the empty list is returned
                        // as is; creation is tried only when the class record is missing.
                        var ck = mycontext.masterviewclasses.AsNoTracking().FirstOrDefault(x => x.libelle == "btbobineCollectionView");
                        if (ck != null)
                            return _view;
                        try {
                            // Creation uses its own short-lived context; a failure is ignored, and
                            // the query below then returns whatever exists, which may still be
                            // empty.
                            using (var context = new departmentContext()) {
                                context.masterviewclasses.Add(new masterviewclasse() { libelle = "btbobineCollectionView", tablename = "vcollbontransfertsview", titre = "Bontransferts", isvisible = true });
                                context.masterviews.Add(new masterview() { classename = "btbobineCollectionView", libelle = "Standard", standard = true, ispublic = true, tablename = "vcollbontransfertsview" });
                                context.SaveChanges();
                            }
                        } catch (Exception) {

                        }
                        _view = mydbinit.GetListMasterview("btbobineCollectionView", mycontext);
                    }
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
        #endregion
        [Command]
        public void MyReset() {
            try {
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null)
                    Selectedetats.Clear();
                Tileetat = "";
                indexstatus = 0;
                Valider();
            } catch (Exception) {

            }
        }
        [Command]
        public void ValiderDate() {
            try {
                Valider();
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Valider() {
            try {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterbontransfert();
                if (SelectedTypefacture != null) {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }else
					{
					Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
				}
				this.RaisePropertyChanged(x => x.Tilefiltre);
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void FilterStatus(object obj) {
            try {
                if (obj == null)
                    return;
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

                    default:
                        break;
                }

                this.RaisePropertyChanged(x => x.Tilestatus);
                Valider();
            } catch (Exception) {

            }
        }

        /// <summary>
        /// Builds FilterExpression from datedebut and datefin. With IsGroup true and no supplier,
        /// it returns before MycurrentFilterDate is cleared, so the previous filter and caption
        /// stay.
        /// </summary>
        private void filterbontransfert() {
            try {
                if (IsGroup)
                    if (Selectedfournisseur == null)
                        return;

                Expression<Func<vcollbontransfertsview, bool>> filtdates = null;

                Expression<Func<vcollbontransfertsview, bool>> typefilter = m => true;


                MycurrentFilterDate = "";
				var currentCulture = CultureInfo.CurrentCulture;

				var list = new List<int>();
                if (Selectedetats != null)
                    foreach (etatbl items in Selectedetats) {
                        list.Add(items.etatblid);
                    }

                // With both dates the range is inclusive by whole days: a start on the 1st and an
                // end on the 10th keeps rows from midnight of the 1st through any time on the
                // 10th, because both sides are cut to .Date. A single date gives a one-sided bound
                // and a matching caption.
                if (datedebut != null && datefin != null) {
                    filtdates = m => m.bontransfertdate.Date >= Convert.ToDateTime(datedebut).Date
                                                    && m.bontransfertdate.Date <= Convert.ToDateTime(datefin).Date;

                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();

                } else if (datedebut != null) {
                    filtdates = m => m.bontransfertdate.Date >= Convert.ToDateTime(datedebut).Date;

                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                } else if (datefin != null) {
                    filtdates = m => m.bontransfertdate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                Expression<Func<vcollbontransfertsview, bool>> filter = null;
				// typefilter is always the always-true expression, so when a date bound exists the
				// two are joined through And; otherwise the filter is the always-true expression,
				// which keeps every row.
				if (typefilter != null && filtdates != null) {
                    filter = And(filtdates, typefilter);
				} else if (typefilter != null) {
					filter = typefilter;
				} else if (filtdates != null) {
					filter = filtdates;
				}

                FilterExpression = filter;
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After the base assigns the loaded entities, the grid, if loadgrid has stored it, is
        /// bound to the new Entities collection.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<vcollbontransfertsview> getSelectedEntityCallback) {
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
        [Command]
        public virtual void loadgrid(object obj) {
            try {
                MyfirstSorting = true;
                if (obj != null)
                    if (grid_detail == null) {
                        grid_detail = (GridControl)obj;
                        Affectcolumns(grid_detail, Myviewid, Classename);
                    }
                _is_first = false;
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }	
        
        [Command]
        public void Print(string obj) {
            try {
                var selpath = "";
                switch (obj) {
                    case "0":
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1) {
                            // SelectedItems is cast to ObservableCollection<object> and each item
                            // to vcollbontransfertsview; the first row's siteid and
                            // siterecepteurid are used for the whole selection.
                            ObservableCollection<vcollbontransfertsview> disge= new ObservableCollection<vcollbontransfertsview>((grid_detail.SelectedItems as ObservableCollection<object>)
                                                           .Select(x => x as vcollbontransfertsview).ToList());
							var th = disge.FirstOrDefault();
							var frmse = new printtransfertmultipleView(th.siteid,th.siterecepteurid,disge);

							frmse.ShowDialog();
						} else if (SelectedEntity != null) {
                            mycalcul.PrintMybontransfert(bontransfert.GetbontransfertInfo(mycontext.bontransferts.Where(x => x.bontransfertid == SelectedEntity.bontransfertid)).FirstOrDefault(),true);
                        }

                        break;
                    case "1":
                        if (datedebut!=null)
                            selpath += "Periode DU : " + datedebut.Value.ToShortDateString();
                        if (datefin != null)
                            selpath += " AU : " + datefin.Value.ToShortDateString();
                        var visibleItems = grid_detail.VisibleItems;
                        new ObservableCollection<vcollbontransfertsview>((visibleItems as ObservableCollection<object>)
                                                           .Select(x => x as vcollbontransfertsview).ToList());
                        break;
                    case "2":
                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1) {
                            ObservableCollection<vcollbontransfertsview> disge = new ObservableCollection<vcollbontransfertsview>((grid_detail.SelectedItems as ObservableCollection<object>)
															.Select(x => x as vcollbontransfertsview).ToList());
                            var th = disge.FirstOrDefault();
							var frmse = new printtransfertmultipleView(th.siteid, th.siterecepteurid, disge);
							frmse.ShowDialog();
						} else {
							var frmse = new printtransfertmultipleView(0, 0, null);
							frmse.ShowDialog();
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
        private bool disposedValue = false; // Pour détecter les appels redondants

        /// <summary>
        /// disposedValue turns repeat calls into no-ops. With disposing true, mycontext is disposed
        /// and set to null, so a lookup that has not cached its list yet fails on its next read and
        /// its catch returns null.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    mycontext.Dispose();
                    mycontext = null;
                }

                disposedValue = true;
            }
        }
        /// <summary>
        /// Runs the managed cleanup and tells the garbage collector that no finalization is needed.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion


        void heu(EntityMessage<creglement, long> x) {
            Refresh();
        }
    }
}
