/*
 * A client list for the cash register module: rows load through the collection base with a client
 * projection, and edit, new and select actions each first pass a permission check. Editing and
 * creating open a modal client dialog; selecting hands the chosen client id to the shared register
 * instance and shows it. Saved list layouts are re-read from a lazily created database context,
 * and changing the layout id broadcasts a message once the grid has loaded. loadgrid should run
 * first: it stores the grid, refreshes, then clears the first-load flag that holds back that
 * broadcast.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.Xpf;
using Galvalia.Model;
using Galvalia.Views.Caisse;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Galvalia.ViewModels {
    public class clientlistViewModel : Galvalia.Common.CollectionViewModel<client, Int64, departmentContextDataModel.IdepartmentContextUnitOfWork> {
        caisseViewModel ParentViewModel1;
        bool _isTableView;
        private Galvalia.Model.departmentContext _context;

        public override void Edit(client projectionEntity) {
            try {

                // A false result from the permission check for code "014" returns before any
                // dialog is built.
                if (!mydbinit.verifdroitcaisse("014")) {
                    return;
                }
                if (projectionEntity != null) {
                    // The dialog gets its own unit of work keyed by the row's clientid instead of
                    // sharing the list's.
                    var info = new ViewModelInitInfo {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.clientid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false,
                    };
                    var documentTitle = $"client {projectionEntity.clientid}";
                    var vmcaisse = clientViewModel.Create(null, info, documentTitle);
                    // The dialog view model holds a reference back to this list, and ShowDialog
                    // blocks until the dialog closes.
                    vmcaisse.ParentViewModel = this;
                    new Galvalia.Views.Caisse.ClientCaisseView() { DataContext = vmcaisse }.ShowDialog();
                }
            } catch (Exception) {
            }
        }
        public override void New() {
            try {
                if (!mydbinit.verifdroitcaisse("013")) {
                    return;
                }

                var info = new ViewModelInitInfo {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = this.UnitOfWorkFactory,
                    IsSharedTreeRoot = false,
                };
                // A new client view model is built from the list's own factory with no primary
                // key.
                clientViewModel vmcaisse = clientViewModel.Create(this.UnitOfWorkFactory);
                new Galvalia.Views.Caisse.ClientCaisseView() { DataContext = vmcaisse }.ShowDialog();
            } catch (Exception) {
            }
        }

        public static clientlistViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new clientlistViewModel(unitOfWorkFactory));
        }
        bool _iscardview = true;

        bool refrechcolumns = true;
        bool _is_first = true;
        /// <summary>
        /// A null factory falls back to the default source, and rows come from the clients set
        /// through GetclientInfo with its flag set to true.
        /// </summary>
        protected clientlistViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.clients, query => client.GetclientInfo(query, true)) {
        }
        [Command]
        public void Cancel() {
            try {
                Galvalia.ViewModels.caisseViewModel.DefaultCaisse.ShowCaisse();
            } catch (Exception) {
            }
        }
        [Command]
        public void Valider(object code) {
            try {
                // The command parameter's text is the permission code to check.
                if (!mydbinit.verifdroitcaisse(code.ToString()))
                {
                    return;
                }
                // The selected row's clientid goes to the shared register before the register is
                // shown.
                Galvalia.ViewModels.caisseViewModel.DefaultCaisse.ReceptClient(this.SelectedEntity.clientid);
                Galvalia.ViewModels.caisseViewModel.DefaultCaisse.ShowCaisse();
            } catch (Exception) {
            }
        }
        public bool IsCardView {
            get {
                return _iscardview;
            }
            set {
                _iscardview = value;
                this.RaisePropertyChanged(x => x.IsCardView);
                // Setting true clears the other flag, whose setter then stops because its value is
                // false. Setting false leaves both flags false.
                if (IsCardView) {
                    IsTableView = false;
                }
            }
        }
        public bool IsTableView {
            get {
                return _isTableView;
            }
            set {
                _isTableView = value;
                this.RaisePropertyChanged(x => x.IsTableView);
                if (IsTableView) {
                    IsCardView = false;
                }
            }
        }
        protected Galvalia.Model.departmentContext mycontext {
            get {
                // The context is created on first access and reused afterwards.
                return _context ?? (_context = new Galvalia.Model.departmentContext());
            }
        }

        public override void Refresh() {
            base.Refresh();
            if (refrechcolumns) {

                // The current layout id is saved before the list reload and restored after it, so
                // the selection survives. The restore sends the refresh message once loading is
                // done.
                int id = Myviewid;
                _view = mydbinit.GetListMasterview("ListClientView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = id;
                this.RaisePropertyChanged(x => x.Myviewid);
            }

        }
        public int Myviewid {
            get {
                return _Myviewid;
            }
            set {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                // The first Refresh from loadgrid runs while _is_first is still true, so that
                // restore sends nothing. refrechcolumns is never set to false here.
                if (!_is_first && refrechcolumns) {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }

        public masterview Selectedview {
            get {
                return _Selectedview;
            }
            set {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        private masterview _Selectedview;

        private Int32 _Myviewid;
        public List<masterview> Lookupviews {
            get {
                try {


                    // Every read of this property queries the layouts again, and any failure
                    // returns null.
                    _view = mydbinit.GetListMasterview("ListClientView", mycontext);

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
        private List<masterview> _view;

        [Command]
        public void loadgrid(Object obj) {
            try {
                if (obj != null) {
                    // A non-grid argument fails the cast and its message is shown in a box.
                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;

                }
                Refresh();
                // The flag is cleared only after the initial Refresh, so later layout changes
                // broadcast.
                _is_first = false;
            } catch (Exception e) {
                System.Windows.MessageBox.Show(e.Message);
            }
        }
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
    }
}
