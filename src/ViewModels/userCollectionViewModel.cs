/*
 * Backs a DevExpress grid of user records, loading users through the unit of work with the
 * user.Getinfo projection and opening detail tabs to create or edit one. A user can be deleted
 * only when no row in cfactures, cbls, ccommandes, cdeviss, creglements (and ctickets unless
 * ignoreticket is set) refers to it; the matching database role is then revoked and dropped.
 * Lookupviews reads the saved grid layouts (masterview rows) for "userCollectionView" and seeds a
 * standard one when none exist, and Myviewid picks among them. loadgrid hands over the
 * GridControl, after which reloaded entities flow into it and every change of Myviewid broadcasts
 * "Myviewrefrech".
 */
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using System.Collections.Generic;
using System.Linq;
using Galvalia.Model;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using System;
using System.Data.Common;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using DevExpress.Mvvm;
using Galvalia.Views;
using Galvalia.departmentContextDataModel;

namespace Galvalia.ViewModels
{
    public class userCollectionViewModel : Galvalia.Common.CollectionViewModel<user, int, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Id of the masterview layout currently chosen for the grid.
        /// </summary>
        private int _Myviewid;
        private masterview _Selectedview;
        /// <summary>
        /// Last list of layouts read by Lookupviews or Refresh.
        /// </summary>
        private List<masterview> _view;
        /// <summary>
        /// Stays true until loadgrid first runs, so choosing a layout during construction sends no
        /// refresh message.
        /// </summary>
        bool _is_first = true;
        bool refrechcolumns = true;
        /// <summary>
        /// The constructor is protected, so instances come from here; ViewModelSource.Create builds
        /// a runtime subclass in which the virtual loadgrid becomes a command and properties notify
        /// bindings.
        /// </summary>
        public static userCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new userCollectionViewModel(unitOfWorkFactory));
        }
        /// <summary>
        /// A null factory falls back to UnitOfWorkSource's default. The start layout is the first
        /// view flagged isdefault, otherwise the first flagged standard; e.g. views [A standard, B
        /// isdefault] give B. When Lookupviews returns null, Myviewid stays 0.
        /// </summary>
        protected userCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.users, query => user.Getinfo(query))
        {
            Classename = "userCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            Showfiltre = false;
            // Reading Lookupviews here may seed the default layout rows on first use.
            var px = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (px != null)
            {
                Myviewid = px.masterviewid;
            }
            else
            {
                var pxt = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (pxt != null)
                {
                    Myviewid = pxt.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
        }
        /// <summary>
        /// Entities is replaced on each load, so the new collection is pushed into the grid once
        /// loadgrid has attached it; before that grid_detail is null and only the base runs.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<user> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Only a current user whose userid is at most 1 may create users; others get no tab and no
        /// message.
        /// </summary>
        public override void New()
        {
            try
            {
                if (mydbinit.CurrentUser.userid > 1)
                {
                    return;
                }
                var ret = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                // The tab key combines a fixed prefix with today's long date string, which
                // Adddetail uses to identify the tab.
                var classe = "userViewNew" + DateTime.Now.ToLongDateString();
                var detail = userViewModel.Create(null, ret, classe);
                detail.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new userView { DataContext = detail }, "Nouveau user", classe));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// The tab key "user {id}" is the same each time for a given user, so Showdetail can tell
        /// tabs apart by user.
        /// </summary>
        public override void Edit(user projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var ret = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, PrimaryKey = projectionEntity.userid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    var classe = string.Format("user {0}", projectionEntity.userid);
                    var detail = userViewModel.Create(null, ret, classe);
                    detail.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new userView { DataContext = detail }, $"Utilisateur {projectionEntity.login}", classe));
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Guards run in order: null entity, user rights (userid at most 1), confirmation, then
        /// reference checks; the first one that fails ends the method after its message.
        /// </summary>
        public override void Delete(user projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                {
                    return;
                }
                if (mydbinit.CurrentUser.userid > 1)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                var usertorem = mycontext.cfactures.Where(x => x.userid == projectionEntity.userid).FirstOrDefault();
                if (usertorem != null)
                {
                    MessageBox.Show("Suppression impossible ,des factures affectés à ce user", "Information");
                    return;
                }
                var blstorem = mycontext.cbls.Where(x => x.userid == projectionEntity.userid).FirstOrDefault();
                if (blstorem != null)
                {
                    MessageBox.Show("Suppression impossible ,des BLS affectés à ce user", "Information");
                    return;
                }
                var commtorem = mycontext.ccommandes.Where(x => x.userid == projectionEntity.userid).FirstOrDefault();
                if (commtorem != null)
                {
                    MessageBox.Show("Suppression impossible ,des commandes affectés à ce user", "Information");
                    return;
                }
                var devtorem = mycontext.cdeviss.Where(x => x.userid == projectionEntity.userid).FirstOrDefault();
                if (devtorem != null)
                {
                    MessageBox.Show("Suppression impossible ,des devis affectés à ce user", "Information");
                    return;
                }
                if (mydbinit.ignoreticket == false)
                {
                    var tictorem = mycontext.ctickets.Where(x => x.userid == projectionEntity.userid).FirstOrDefault();
                    if (tictorem != null)
                    {
                        MessageBox.Show("Suppression impossible ,des tickets affectés à ce user", "Information");
                        return;
                    }
                }
                var reglement = mycontext.creglements.Where(x => x.userid == projectionEntity.userid).FirstOrDefault();
                if (reglement != null)
                {
                    MessageBox.Show("Suppression impossible ,des reglements affectés à ce user", "Information");
                    return;
                }
                // Reaching this point requires that every reference check above found no row. A
                // separate context is used for the removal, apart from the shared mycontext.
                // As in mydbinit.changeuser, it connects with the built-in account, which alone may drop roles.
                var current = mydbinit.userconnection;
                // Restoring userconnection right after the connection is taken leaves the shared
                // setting unchanged for every other context.
                mydbinit.userconnection = null;
                using (var context = new departmentContext() { })
                {
                    var con = context.Database.GetDbConnection();
                    mydbinit.userconnection = current;
                    try
                    {
                        try
                        {
                            // The user row is saved before the link rows are queried. The
                            // database deletes the link rows with the user (ON DELETE CASCADE),
                            // so the removals marked here need no later SaveChanges.
                            context.users.Remove(projectionEntity);
                            context.SaveChanges();
                            var liens = context.userbackgrlinks.Where(x => x.userid == projectionEntity.userid).ToList();
                            context.userbackgrlinks.RemoveRange(liens);
                            var tosus2 = context.userbacklinks.Where(x => x.userid == projectionEntity.userid).ToList();
                            context.userbacklinks.RemoveRange(tosus2);
                            OnEntityDeleted(projectionEntity.userid, projectionEntity);
                            base.LoadEntities(true);
                        }
                        catch (Exception)
                        {
                            DXMessageBox.Show("impossible de supprimer utilisateur");
                            return;
                        }
                        // The connection stays open across both statements, so they run on the
                        // same session.
                        con.Open();
                        // Identifiers cannot be passed as SQL parameters, so the database and role
                        // names are embedded through QuoteIdentifier. The login is lowercased
                        // first because a quoted name is matched case-sensitively.
                        context.Database.ExecuteSqlRaw($"REVOKE ALL PRIVILEGES ON DATABASE {QuoteIdentifier(con.Database)} from {QuoteIdentifier(projectionEntity.login.ToLower())}");
                        context.Database.ExecuteSqlRaw($"DROP  Role {QuoteIdentifier(projectionEntity.login.ToLower())}");
                        con.Close();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // This also runs when revoking or dropping the role failed and was reported above,
                // so the list still reflects the removed row.
                OnEntityDeleted(projectionEntity.userid, projectionEntity);
                base.LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any inner double quote, so it reads as one
        /// identifier; e.g. ab"c becomes "ab""c".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Re-reads the layouts and then sets Myviewid again to its earlier value, which, once
        /// loadgrid has run, makes the setter broadcast "Myviewrefrech" so listeners reapply the
        /// layout.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns == true)
            {
                var p = Myviewid;
                this._view = mydbinit.GetListMasterview("userCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                this.Myviewid = p;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        public GridControl grid_detail { get; set; }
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
                // Both conditions are needed: no message goes out before the grid exists.
                if (_is_first == false & refrechcolumns == true)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        /// <summary>
        /// Every read queries the database again. When no layout is returned, the masterviewclasse
        /// and a public standard view are created if the class row is missing, or just the view if
        /// the class exists without any view; the list is then reloaded.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("userCollectionView", mycontext);

                    if (!_view.Any())
                    {
                        //rajout d'une vue standard ligne
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "userCollectionView").FirstOrDefault() == null)
                        {
                            try
                            {
                                // The rows are added through a separate context, so a failed save
                                // leaves mycontext untouched; failures are ignored and the reload
                                // below may still come back empty.
                                using (var contex = new departmentContext())
                                {
                                    var newmaster = new masterviewclasse
                                    {
                                        libelle = "userCollectionView",
                                        tablename = "user",
                                        titre = "Promotions",
                                        isvisible = true,
                                    };
                                    contex.masterviewclasses.Add(newmaster);
                                    var newview = new masterview
                                    {
                                        classename = "userCollectionView",
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic = true
                                    };
                                    contex.masterviews.Add(newview);
                                    contex.SaveChanges();
                                }
                            }
                            catch (Exception)
                            {
                            }
                            this._view = mydbinit.GetListMasterview("userCollectionView", mycontext);
                        }
                        else if (mycontext.masterviews.AsNoTracking().Where(x => x.classename == "userCollectionView").FirstOrDefault() == null)
                        {
                            try
                            {
                                using (var contex = new departmentContext())
                                {
                                    var newview = new masterview
                                    {
                                        classename = "userCollectionView",
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic = true
                                    };
                                    contex.masterviews.Add(newview);
                                    contex.SaveChanges();
                                }
                            }
                            catch (Exception)
                            {
                            }
                            this._view = mydbinit.GetListMasterview("userCollectionView", mycontext);
                        }
                    }
                    return _view;
                }
                catch (Exception)
                {
                }
                // Any failure while reading or seeding ends with null, which callers such as the
                // constructor check for.
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }

        /// <summary>
        /// Bound from the view with the GridControl as parameter. Only the first non-null grid is
        /// kept and gets the columns of the current layout through Affectcolumns; later calls leave
        /// it alone. A parameter that is not a GridControl fails the cast and its message is shown.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if ((obj != null) & (grid_detail == null))
                {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                }
                // Set even when no grid was passed, so from now on every change of Myviewid
                // broadcasts the refresh message.
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

    }
}
