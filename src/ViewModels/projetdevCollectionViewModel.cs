/*
 * Lists projetdev records for a grid through a DevExpress unit of work, opens a detail tab for a
 * new or chosen record, deletes rows after confirmation, and filters rows by archive state. Saved
 * grid layouts (masterview rows) are read from the database each time Lookupviews is read, and a
 * class entry with a public Standard view is seeded when no layout exists. The constructor picks
 * the starting layout. loadgrid later binds the grid and applies the default filter. Changes to
 * Myviewid broadcast a refresh message only once loadgrid has run.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using Galvalia;
using System.Linq.Expressions;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Syncfusion.XlsIO;
using DevExpress.Utils;
using System.Data.Common;
using Galvalia.Common;
using System.Net.Sockets;
using System.Windows.Forms;
using Binding = System.Windows.Data.Binding;
using UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy;
using ViewModelInitInfo = DevExpress.Mvvm.ViewModel.ViewModelInitInfo;
using System.IO;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Entities are keyed by long, and base queries are projected through
    /// projetdev.GetprojetdevInfo with this view model owning its unit of work.
    /// </summary>
    public class projetdevCollectionViewModel : CollectionViewModel<projetdev, long, IdepartmentContextUnitOfWork>
    {
        departmentContext _context;
        /// <summary>
        /// Creates one departmentContext on first read and keeps it for the life of the view model;
        /// Lookupviews queries go through it.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; }
        }
        /// <summary>
        /// _isloaded turns true at the end of the constructor, so Validerfiltre does nothing during
        /// construction; _is_first is cleared by loadgrid and, with refrechcolumns, gates the
        /// refresh message in Myviewid.
        /// </summary>
        bool _isloaded = false;
        bool _is_first = true;
        bool refrechcolumns = true;
        public static projetdevCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new projetdevCollectionViewModel(unitOfWorkFactory));
        }

        protected projetdevCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                x => x.projetdevs,
                query => projetdev.GetprojetdevInfo(query),
                null, null, false,
                UnitOfWorkPolicy.UseOwnUnitOfWork)
        {
            Classename = "projetdevCollectionView";
            this.RaisePropertyChanged(x => x.Classename);

            // Prefers the view flagged isdefault and falls back to the standard one; each
            // Lookupviews read queries the database again, so the fallback path queries twice.
            var a = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (a != null)
            {
                // No refresh message goes out here because _is_first is still true.
                Myviewid = a.masterviewid;
            }
            else
            {
                var b = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (b != null)
                {
                    Myviewid = b.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

            _isloaded = true;
        }
        public override void New()
        {
            try
            {
                var _init_info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.UseOwnUnitOfWork,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The time suffix makes the tab identifier differ between New calls made at
                // different times, e.g. "projetdevViewNew" followed by the long time string.
                var myguid = "projetdevViewNew" + DateTime.Now.ToLongTimeString();
                var _pviewmodel = projetdevViewModel.Create(null, _init_info, myguid);
                _pviewmodel.ParentViewModel = this;
                var detailmodel = new TabItem(new projetdevView { DataContext = _pviewmodel }, "Nouveau Projet Dev", myguid);
                DevAVDbViewModel.DefaultMenu.Adddetail(detailmodel);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        public override void Edit(projetdev projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var _init_info = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.UseOwnUnitOfWork,
                        PrimaryKey = projectionEntity.projetdevid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    // The identifier depends only on the key, so key 42 always yields "projetdev
                    // 42" for every edit of that record.
                    var myguid = $"projetdev {projectionEntity.projetdevid}";
                    var _pviewmodel = projetdevViewModel.Create(null, _init_info, myguid);
                    _pviewmodel.ParentViewModel = this;
                    var detailmodel = new TabItem(new projetdevView { DataContext = _pviewmodel }, $"projetdev {projectionEntity.descriptionproduit}", myguid);
                    DevAVDbViewModel.DefaultMenu.Showdetail(detailmodel);
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        public override void Delete(projetdev projectionEntity)
        {
            try
            {
                // A null entity or a No answer leaves before any database work.
                if (projectionEntity == null)
                    return;
                var mboxresult = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                if (mboxresult == MessageBoxResult.No)
                    return;
                // Deletion uses a fresh context separate from the view model's unit of work; an
                // error from Remove or SaveChanges is shown, and execution still continues to the
                // notification and reload below.
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.projetdevs.Remove(projectionEntity);
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // Reports the deleted key to the base class, then reloads the entities so the grid
                // reflects the database.
                OnEntityDeleted(projectionEntity.projetdevid, projectionEntity);
                LoadEntities(true);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Set by loadgrid from its command parameter; once set, later loadgrid calls do not
        /// reapply columns.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }

        /// <summary>
        /// Besides raising the change, the setter sends "Myviewrefrech" through the default
        /// Messenger when _is_first is false and refrechcolumns is true, so layout switches made
        /// after loading reach listeners.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (_is_first == false && refrechcolumns == true)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        int _Myviewid;
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        masterview _Selectedview;

        /// <summary>
        /// If no views exist for this class and no masterviewclasse named projetdevCollectionView
        /// exists, the class and a public Standard view are inserted and the list is read again; if
        /// the class row exists without views, the empty list is returned.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("projetdevCollectionView", mycontext);
                    if (_view.Any() == false)
                    {
                        var a = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "projetdevCollectionView").FirstOrDefault();
                        if (a == null)
                        {
                            try
                            {
                                using (var context = new departmentContext())
                                {
                                    var classview = new masterviewclasse { libelle = "projetdevCollectionView", tablename = "projetdev", titre = "Developpements", isvisible = true };
                                    context.masterviewclasses.Add(classview);
                                    var masterview = new masterview { classename = "projetdevCollectionView", libelle = "Standard", standard = true, ispublic = true };
                                    context.masterviews.Add(masterview);
                                    context.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                            _view = mydbinit.GetListMasterview("projetdevCollectionView", mycontext);
                        }
                    }
                    return _view;
                }
                catch (Exception ex)
                {

                }
                // Any failure while loading views yields null; a null list leaves the
                // constructor's Myviewid at 0.
                return null;
            }
            // The stored value lasts only until the next read, because the getter replaces _view
            // from the database.
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        List<masterview> _view;

        bool Busy = false;
        /// <summary>
        /// The parameter text "1" keeps archived rows only, "2" keeps every row, and anything else,
        /// including null or "0", keeps non-archived rows.
        /// </summary>
        [Command()]
        public void Validerfiltre(object obj)
        {
            try
            {
                if (_isloaded == false)
                    return;
                int modearchive = 0;

                if (obj != null)
                {
                    switch (obj.ToString())
                    {
                        case "1":
                            modearchive = 1;
                            break;
                        case "2":

                            modearchive = 2;
                            break;
                    }
                }
                // modearchive is captured by the expression; e.g. "2" sets it to 2, so both
                // conditions fail and the expression yields true for every row.
                Expression<Func<projetdev, bool>> filter = (m) => modearchive <= 0 ? m.archive == false : modearchive == 1 ? m.archive == true : true;
                // Assigning FilterExpression hands the predicate to the base collection, which
                // applies it to the loaded entities.
                this.FilterExpression = filter;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command()]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                // Only the first call with a non-null grid applies the columns stored for the
                // current Myviewid and Classename, then applies the non-archived filter.
                if (obj != null && grid_detail == null)
                {

                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;

                    Affectcolumns(grid_detail, Myviewid, Classename);
                    Validerfiltre("0");

                }
                // Cleared even when obj is null, so later Myviewid changes send the refresh
                // message from here on.
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Adds nothing to the base behaviour; it only defers to it.
        /// </summary>
        protected override void OnSelectedEntityChanged()
        {

            base.OnSelectedEntityChanged();
        }

        public override void UpdateSelectedEntity()
        {
            try
            {
                // Exceptions from the base update are caught and discarded without a message,
                // unlike the other commands in this class.
                base.UpdateSelectedEntity();
            }
            catch (Exception ex)
            {

            }

        }
    }
}
