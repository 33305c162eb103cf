/*
 * Lists prospects in a grid and opens editor tabs for creating or editing them. It uses the
 * DevExpress CollectionViewModel base over the prospects set, projected through
 * prospect.GetprospectInfo. New and Edit each build a prospectViewModel with its own unit of work,
 * point its ParentViewModel back here and hand a prospectView tab to DevAVDbViewModel.DefaultMenu.
 * Delete goes through a separate departmentContext and then reloads the list. Saved grid layouts
 * come from Lookupviews: the constructor picks a start view id, and loadgrid later captures the
 * grid, after which each change of Myviewid sends a "Myviewrefrech" message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.POCO;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using Galvalia.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System.Windows;
using System.IO;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Galvalia.ViewModels;

public class prospectCollectionViewModel : CollectionViewModel<prospect, long, IdepartmentContextUnitOfWork>
{
    departmentContext _context;
    /// <summary>
    /// Lazily creates one departmentContext on first read and reuses it for every later Lookupviews
    /// query.
    /// </summary>
    protected departmentContext mycontext
    {
        get { return _context ?? (_context = new departmentContext()); }
        set { _context = value; }
    }
    bool _isloaded;
    int _Myviewid;
    /// <summary>
    /// Stays true until loadgrid has run, so setting Myviewid from the constructor does not send
    /// the refresh message.
    /// </summary>
    private bool _is_first = true;
    private bool refrechcolumns = true;
    masterview _Selectedview;
    List<masterview> _view;
    bool Busy;

    public static new prospectCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
    {
        return ViewModelSource.Create(() => new prospectCollectionViewModel(unitOfWorkFactory));
    }
    protected prospectCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
              x => x.prospects,
              query => prospect.GetprospectInfo(query))
    {
        Classename = "prospectCollectionView";
        this.RaisePropertyChanged(x => x.Classename);

        // Each read of Lookupviews queries the database again, so this can query twice. The view
        // flagged isdefault wins, then the standard one; if neither exists, Myviewid stays 0.
        var mainview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
        if (mainview != null)
        {
            Myviewid = mainview.masterviewid;
        }
        else
        {
            mainview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
            if (mainview != null)
            {
                Myviewid = mainview.masterviewid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }            
    }
    public override void New()
    {
        try
        {
            var init = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual };
            // The tab id is a fixed prefix plus the current long date, so two New calls on the
            // same day produce the same id.
            var documentType = "prospectViewNew" + DateTime.Now.ToLongDateString();
            var detailViewModel = prospectViewModel.Create(null, init, documentType);
            detailViewModel.ParentViewModel = this;
            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.prospectView { DataContext = detailViewModel } , "Nouveau prospect", documentType));
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    public override void Edit(prospect projectionEntity)
    {
        try
        {
            if (projectionEntity != null)
            {
                var init = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, PrimaryKey = projectionEntity.prospectid };
                // For prospectid 42 the id is "prospect 42", which gives each prospect its own tab
                // id.
                var documentType = string.Format("prospect {0}", projectionEntity.prospectid);
                var detailViewModel = prospectViewModel.Create(null, init, documentType);
                detailViewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.prospectView { DataContext = detailViewModel },
                    string.Format("Prospect {0}", projectionEntity.libelle), documentType));
            }
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    public override void Delete(prospect projectionEntity)
    {
        try
        {
            if(projectionEntity == null)
                return;
            // Only an explicit No cancels; any other answer goes on to delete.
            if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            // A fresh context is used here; EF Core's Remove starts tracking the detached
            // projection as Deleted, so the entity only needs a valid key.
            using (var context = new Galvalia.Model.departmentContext())
            {
                try
                {
                    context.prospects.Remove(projectionEntity);
                    context.SaveChanges();
                }
                catch (Exception ex)
                {
                     DXMessageBox.Show(ex.Message);
                }     
            }

            // Runs even when SaveChanges failed above, because that error is caught and shown
            // inside the using block.
            OnEntityDeleted(projectionEntity.prospectid, projectionEntity);

            // Re-queries the grid so the removed row disappears.
            LoadEntities(true);     
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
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
            // Broadcast only after loadgrid has cleared _is_first and while refrechcolumns is
            // true.
            if (!_is_first && refrechcolumns)
            {
                Messenger.Default.Send<string>("Myviewrefrech");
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
    /// Each read queries the saved views for this class. If none exist and no masterviewclasse row
    /// named "prospectCollectionView" is found, it seeds that row plus a public "Standard" view
    /// through a separate context, then reads again.
    /// </summary>
    public List<masterview> Lookupviews
    {
        get
        {
            try
            {
                _view = mydbinit.GetListMasterview("prospectCollectionView", mycontext);
                if (!_view.Any())
                {
                    var vw = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "prospectCollectionView").FirstOrDefault();
                    if (vw == null)
                    {
                        try
                        {
                            using (var context = new Galvalia.Model.departmentContext())
                            {
                                context.masterviewclasses.Add(new masterviewclasse { libelle = "prospectCollectionView", tablename = "prospect", titre = "Prospects", isvisible=true});
                                context.masterviews.Add(new masterview { classename = "prospectCollectionView", libelle = "Standard", standard = true, ispublic =true });
                                context.SaveChanges();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // If seeding failed silently, this second read can still return an empty
                        // list.
                        _view = mydbinit.GetListMasterview("prospectCollectionView", mycontext);
                     }                   
                }
                return _view;
            }
            catch (Exception)
            {
                
            }
            // Reached only when a query throws; the constructor's null-conditional calls tolerate
            // this null.
            return null;
        }
        set
        {
            // Raising the notification makes bindings read the getter again, which re-queries the
            // database.
            _view = value;
            this.RaisePropertyChanged(x => x.Lookupviews);
        }
    }
    [Command]
    public virtual  void loadgrid(object obj)
    {
        try
        {
            MyfirstSorting = true;           
            if (obj != null && grid_detail == null)
            {
                grid_detail = (GridControl)obj;
                Affectcolumns(grid_detail, Myviewid, Classename);
            }
            // From here on, changing Myviewid broadcasts a refresh message.
            _is_first = false;
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    protected override void OnSelectedEntityChanged()
    {  
        base.OnSelectedEntityChanged();
    }
    public override void UpdateSelectedEntity()
    {
        try
        {
            base.UpdateSelectedEntity();
        }
        catch (Exception)
        {
        }
    }
   
}
