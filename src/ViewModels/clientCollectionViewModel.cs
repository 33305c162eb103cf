/*
 * A list of clients built on DevExpress's generic CollectionViewModel. It loads clients through a
 * unit of work, shaped by client.GetclientInfo, and pushes them into a grid that the view hands
 * over through loadgrid. It opens editor tabs for new and existing clients, and deletes a client
 * only when no linked documents exist. The saved column layout, Myviewid, is picked from the
 * master view list at construction. Later changes to it broadcast a "Myviewrefrech" message, but
 * only once loadgrid has run. Print turns a string code into one of several report calls.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Galvalia.ViewModels
{
    public class clientCollectionViewModel : CollectionViewModel<client, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Stays true until loadgrid finishes, so the Myviewid assignment in the constructor sends
        /// no refresh message before any grid exists.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Gates both the message in the Myviewid setter and the reload of the lookup list in
        /// Refresh.
        /// </summary>
        private bool refrechcolumns = true;
        private int _Myviewid;
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                // Both conditions must hold: after the first loadgrid, and while column refreshing
                // is enabled. Listeners react to the string token, not to a typed message.
                if (!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        private masterview _Selectedview;

        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {

                this._Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);

            }
        }
        private List<masterview> _view;
        /// <summary>
        /// Each read calls GetListMasterview again and overwrites _view, so the two reads in the
        /// constructor mean two queries. A value assigned through the setter is replaced on the
        /// next read.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                // Any failure in the lookup is swallowed and the getter returns null, which is why
                // callers use the null-conditional operator.
                try
                {
                    _view = mydbinit.GetListMasterview("clientCollectionView", mycontext);
                    return _view;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }

        public static clientCollectionViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            // ViewModelSource builds a runtime POCO descendant of this class, so instances come
            // through this factory and the constructor stays protected.
            return ViewModelSource.Create(() => new clientCollectionViewModel(unitOfWorkFactory));
        }
        /// <summary>
        /// When no factory is passed, the base gets departmentContextDataModel's default factory,
        /// the clients set and a projection through GetclientInfo with false.
        /// </summary>
        protected clientCollectionViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.clients, query => client.GetclientInfo(query, false))
        {
            // Classename is the key for the master view lookup and is also passed to Affectcolumns
            // when the grid is set up.
            this.Classename = "clientCollectionView";
            this.RaisePropertyChanged(x => x.Classename);

            this.Showfiltre = false;
            // The default view wins over the standard view; if neither exists, Myviewid stays 0.
            // A failed lookup (null) leaves Myviewid at 0.
            masterview defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();

            // Example: if the list holds a default view with id 5 and a standard view with id 3,
            // Myviewid becomes 5 and the constructor stops here.
            if (defaultview != null) { Myviewid = defaultview.masterviewid; return; }
            masterview standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();

            if (standardview != null)
            {
                Myviewid = standardview.masterviewid;
                this.RaisePropertyChanged(x => x.Myviewid);
                return;
            }
        }
        /// <summary>
        /// Set only by loadgrid. It stays null until then, so code that touches it earlier must
        /// check for null.
        /// </summary>
        public GridControl grid_detail { get; set; }

        /// <summary>
        /// The grid is fed directly rather than through binding, so each time the base assigns
        /// Entities the new collection is copied to ItemsSource. Before loadgrid the grid is null
        /// and nothing happens; errors are swallowed.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<client> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null) grid_detail.ItemsSource = Entities;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Only the first non-null grid is kept and gets its columns from Myviewid; later calls
        /// keep that grid. Clearing _is_first afterwards lets later Myviewid changes send refresh
        /// messages.
        /// </summary>
        [Command()]
        public virtual void loadgrid(object obj)
        {
            try
            {
                this.MyfirstSorting = true;
                if (obj != null && this.grid_detail == null)
                {
                    grid_detail = (GridControl)obj;
                    this.Affectcolumns(grid_detail, Myviewid, this.Classename);
                }
                _is_first = false;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        #region Action CRUD
        public override void New()
        {
            try
            {
                // The tab identifier is built from today's long date string.
                string name = "clientViewNew" + DateTime.Now.ToLongDateString();
                // No PrimaryKey is given, so the editor starts on a new client while reusing a
                // single unit of work.
                var viewModelInitInfo = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.ReuseSingleUnitOfWork,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                var versionedModel = clientViewModel.Create(null, viewModelInitInfo, name);
                versionedModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientView(0, null) { DataContext = versionedModel }, "Nouveau Client", name));

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Does nothing for a null entity. The tab identifier comes from clientid and the caption
        /// from nom.
        /// </summary>
        public override void Edit(client projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var viewModelInitInfo = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.ReuseSingleUnitOfWork,
                        PrimaryKey = projectionEntity.clientid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    string name = String.Format("client {0}", projectionEntity.clientid);

                    var versionedModel = clientViewModel.Create(null, viewModelInitInfo, name);
                    versionedModel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new clientView(0, null) { DataContext = versionedModel }, String.Format("CLient {0}", projectionEntity.nom), name));


                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Checks run in order: null, user confirmation, then each related set for this clientid.
        /// The first set with a match shows its message and stops the delete.
        /// </summary>
        public override void Delete(client projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                if (mycontext.cfactures.Where(x => x.clientid == projectionEntity.clientid).FirstOrDefault() != null)
                {
                    MessageBox.Show("Suppression impossible ,des factures affectés à ce Client", "Information");
                    return;
                }
                if (mycontext.cbls.Where(x => x.clientid == projectionEntity.clientid).FirstOrDefault() != null)
                {
                    MessageBox.Show("Suppression impossible ,des BLS affectés à ce Client", "Information");
                    return;
                }
                if (mycontext.ccommandes.Where(x => x.clientid == projectionEntity.clientid).FirstOrDefault() != null)
                {
                    MessageBox.Show("Suppression impossible ,des commandes affectés à ce Client", "Information");
                    return;
                }
                if (mycontext.cdeviss.Where(x => x.clientid == projectionEntity.clientid).FirstOrDefault() != null)
                {
                    MessageBox.Show("Suppression impossible ,des devis affectés à ce Client", "Information");
                    return;
                }
                // Tickets are checked only when mydbinit.ignoreticket is false.
                if (!mydbinit.ignoreticket)
                {
                    if (mycontext.ctickets.Where(x => x.clientid == projectionEntity.clientid).FirstOrDefault() != null)
                    {
                        MessageBox.Show("Suppression impossible ,des tickets affectés à ce Client", "Information");
                        return;
                    }
                }
                if (mycontext.bonsorties.Where(x => x.clientid == projectionEntity.clientid).FirstOrDefault() != null)
                {
                    MessageBox.Show("Suppression impossible ,des bons sorties affectés à ce Client", "Information");
                    return;
                }
                if (mycontext.creglements.Where(x => x.clientid == projectionEntity.clientid).FirstOrDefault() != null)
                {
                    MessageBox.Show("Suppression impossible ,des reglements affectés à ce Client", "Information");
                    return;
                }
                // Removal runs on a fresh departmentContext, not on mycontext. A failed save is
                // reported here, and the notification and reload below still run.
                using (var dbcontext = new departmentContext())
                {
                    try
                    {
                        dbcontext.clients.Remove(projectionEntity);
                        dbcontext.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                OnEntityDeleted(projectionEntity.clientid, projectionEntity);
                this.LoadEntities(true);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After the base reload, the master view list is fetched again and the current Myviewid is
        /// assigned back. That assignment sends Myviewrefrech once loadgrid has run.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            if (this.refrechcolumns)
            {
                var mystatus = Myviewid;
                _view = mydbinit.GetListMasterview("clientCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = mystatus;
                this.RaisePropertyChanged(x => x.Myviewid);

            }

        }
        #endregion


        [Command()]
        public void Print(string obj)
        {
            try
            {
                // "0" prints the selected client, "1" the visible grid rows, "3" the visible rows
                // with positive solde sorted highest first, and "2" a follow-up of debtor clients.
                switch (obj)
                {
                    case "0":
                        if (SelectedEntity != null) mycalcul.PrintMyclient(SelectedEntity);
                        break;

                    case "1":
                        // VisibleItems gives the rows in the grid's current filter and sort order.
                        // Each row is cast to client.
                        mycalcul.PrintMyclientliste(new ObservableCollection<client>(
                            (this.grid_detail.VisibleItems as ObservableCollection<object>)
                            .Select(x => x as client).ToList()));
                        break;
                    case "3":
                        mycalcul.PrintMyclientliste(new ObservableCollection<client>((this.grid_detail.VisibleItems as ObservableCollection<object>)
                        .Select(x => x as client).ToList().Where(x => x.solde > 0).OrderByDescending(x => x.solde).ToList()));
                        break;
                    case "2":
                        var t6 = (this.grid_detail.VisibleItems as ObservableCollection<object>)
                        .Select(x => x as client).ToList();
                        // Only the date part of the current time is used as the cutoff.
                        var datauj = DateTime.Now.Date;
                        // Both queries are deferred and untracked. They cover documents dated
                        // today or later with a positive netapayer, and for cbls only those not
                        // transfere.
                        var vtc = mycontext.cfactures.AsNoTracking().Where(x => x.cfacturedate.Date >= datauj.Date && x.netapayer > 0);
                        var bllist = mycontext.cbls.AsNoTracking().Where(x => x.cbldate.Date >= datauj.Date && !x.transfere && x.netapayer > 0);
                        var distclt = t6.Select(vv => vv.clientid).ToList();

                        // Keeps only clients shown in the grid with a positive solde that are not
                        // isventecomptoir, highest solde first.
                        var clientsdebiteurs = new ObservableCollection<client>(mycontext.clients.AsNoTracking().Where(x => x.solde > 0 && x.isventecomptoir == false
                       && distclt.Contains(x.clientid)).OrderByDescending(x => x.solde));
                        foreach (var cc in clientsdebiteurs)
                        {
                            // Each client runs two sum queries. Example: solde 1500 with today's
                            // invoices of 300 and cbls of 200 gives cajournalier 500 and
                            // anciensolde 1000.
                            cc.cajournalier = vtc.Where(x => x.clientid == cc.clientid).Sum(x => x.netapayer) + bllist.Where(x => x.clientid == cc.clientid).Sum(x => x.netapayer);
                            cc.anciensolde = cc.solde - cc.cajournalier;
                        }
                        mycalcul.Printsuivieclient(clientsdebiteurs);
                        break;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

    }
}
