/*
 * Lists fournisseur entities in a grid, opens detail tabs to create or edit them, and deletes one
 * only when no ffactures, fbls, fcommandes, fdeviss or freglements row points to it. It also
 * handles the saved grid layouts (masterview records) for this view. The constructor picks the
 * default layout, or else the standard one. Refresh reloads the list and keeps the chosen id. The
 * grid control arrives through the loadgrid command, which applies the columns once and ends the
 * first-load phase. After that, changing Myviewid sends the "Myviewrefrech" message, and Print
 * reads the grid's visible rows.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Json;
using System.Data;
using System.Data.Common;
using Galvalia.Common;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using Galvalia.Views;
using DXMessageBox = DevExpress.Xpf.Core.DXMessageBox;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The base class is given Int64 keys and the department unit of work, so fournisseurid is the
    /// primary key passed to detail views.
    /// </summary>
    public class fournisseurCollectionViewModel : CollectionViewModel<fournisseur, Int64, IdepartmentContextUnitOfWork>
    {
        int _Myviewid;
        masterview _Selectedview;
        /// <summary>
        /// Cached layout list; the Lookupviews getter replaces it on every read.
        /// </summary>
        List<masterview> _view;

        /// <summary>
        /// Goes through ViewModelSource.Create so the POCO runtime builds the subclass that turns
        /// the [Command] methods into commands; this is why the constructor is protected.
        /// </summary>
        public static fournisseurCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new fournisseurCollectionViewModel(unitOfWorkFactory));
        }

        /// <summary>
        /// _is_first stays true until loadgrid runs, so Myviewid assignments made during
        /// construction raise PropertyChanged but send no message.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Gates both the layout reload in Refresh and the message sent by the Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;
        protected fournisseurCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) :
            base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                x => x.fournisseurs,
                query => fournisseur.GetfournisseurInfo(query),
                null
                , null, false)
        {

            // Passed to Affectcolumns in loadgrid along with the layout id.
            Classename = "fournisseurCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            Showfiltre = false;
            // Reading Lookupviews queries the database; if that query throws, the getter returns
            // null and the ?. leaves view null. When no layout is marked default or standard,
            // Myviewid stays 0.
            var view = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (view != null)
                Myviewid = view.masterviewid;
            else
            {
                var view2 = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (view2 != null)
                {
                    Myviewid = view2.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
        }

        public override void New()
        {
            try
            {
                // The Individual policy gives the detail view model its own unit of work instead
                // of sharing this list's.
                var parameters = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };
                // The key holds only the long date text and no time of day.
                string curruntpage = "fournisseurViewNew" + DateTime.Now.ToLongDateString();
                var ViewModel = fournisseurViewModel.Create(null, parameters, curruntpage);
                ViewModel.ParentViewModel = this;
                var Mydetailview = new fournisseurView(0);
                Mydetailview.DataContext = ViewModel;
                // New opens its tab through Adddetail, while Edit uses Showdetail.
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(Mydetailview, $"Nouveau Fournisseur", curruntpage));
            }
            catch (Exception er)
            {
                DXMessageBox.Show(er.Message);
            }
        }

        public override void Edit(fournisseur projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var parameters = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.fournisseurid,
                        UnitOfWorkFactory = null,  
                        IsSharedTreeRoot = false
                    };
                    // The key comes from the id, e.g. fournisseurid 42 gives "fournisseur 42", so
                    // editing the same record twice yields the same key.
                    string curruntpage = String.Format("fournisseur {0}", projectionEntity.fournisseurid);
                    var ViewModel = fournisseurViewModel.Create(null, parameters, curruntpage);
                    ViewModel.ParentViewModel = this;
                    var Mydetailview = new fournisseurView(0);
                    Mydetailview.DataContext = ViewModel;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(Mydetailview, $"Fournisseur {projectionEntity.nom}", curruntpage));
                }
            }
            catch (Exception er)
            {
                DXMessageBox.Show(er.Message);
            }
        }

        public override void Delete(fournisseur projectionEntity)
        {
            try
            {
                if (projectionEntity == null) return;
                // Any answer other than No goes ahead with the checks.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo)
                    == MessageBoxResult.No) return;
                // Each check is a separate FirstOrDefault query on mycontext. The first match
                // stops the delete with an information box, in the order ffactures, fbls,
                // fcommandes, fdeviss, freglements.
                var myitem = mycontext.ffactures.Where(x => x.fournisseurid == projectionEntity.fournisseurid).FirstOrDefault();
                if (myitem != null) { System.Windows.MessageBox.Show("Suppression impossible ,des factures affectés à ce Client", "Information"); return; }
                var myitem1 = mycontext.fbls.Where(x => x.fournisseurid == projectionEntity.fournisseurid).FirstOrDefault();
                if (myitem1 != null) { System.Windows.MessageBox.Show("Suppression impossible ,des BLS affectés à ce Client", "Information"); return; }
                var myitem2 = mycontext.fcommandes.Where(x => x.fournisseurid == projectionEntity.fournisseurid).FirstOrDefault();
                if (myitem2 != null) { System.Windows.MessageBox.Show("Suppression impossible ,des commandes affectés à ce Client", "Information"); return; }
                var myitem3 = mycontext.fdeviss.Where(x => x.fournisseurid == projectionEntity.fournisseurid).FirstOrDefault();
                if (myitem3 != null) { System.Windows.MessageBox.Show("Suppression impossible ,des devis affectés à ce Client", "Information"); return; }
                var myitem4 = mycontext.freglements.Where(x => x.fournisseurid == projectionEntity.fournisseurid).FirstOrDefault();
                if (myitem4 != null) { System.Windows.MessageBox.Show("Suppression impossible ,des reglements affectés à ce Client", "Information"); return; }



                // The removal uses a new departmentContext that is disposed here. The inner catch
                // shows any error and lets the method go on to the notification and reload below.
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.fournisseurs.Remove(projectionEntity);
                        context.SaveChanges();
                    }
                    catch (Exception er)
                    {
                        DXMessageBox.Show(er.Message);
                    }
                }
                            // Tells the base class about the deletion, then reloads the entity
                            // list.
                            OnEntityDeleted(projectionEntity.fournisseurid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception er)
            {
                DXMessageBox.Show(er.Message);
            }
        }
        /// <summary>
        /// After the base reload, the layout list is fetched again and the earlier id is assigned
        /// back, so the binding can re-select it. Once loadgrid has run, that assignment also sends
        /// the message.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                // Saved before the list is replaced, because bindings reacting to the new
                // Lookupviews could change Myviewid.
                int viewid = Myviewid;
                _view = null;
                _view = mydbinit.GetListMasterview(nameof(fournisseurCollectionView), mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = viewid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        /// <summary>
        /// Set once by loadgrid from the command parameter; option "1" of Print reads its visible
        /// rows.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }

        public int Myviewid
        {
            get { return _Myviewid; }
            // PropertyChanged is raised on every set. The message is sent only after loadgrid has
            // cleared _is_first and while refrechcolumns is true.
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns)
                    DevExpress.Mvvm.Messenger.Default.Send<string>("Myviewrefrech");
            }
        }
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }

        public List<masterview> Lookupviews
        {
            // Each read calls mydbinit.GetListMasterview again, so every PropertyChanged for
            // Lookupviews that a binding answers causes a new query. An exception is swallowed and
            // the getter returns null.
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview(nameof(fournisseurCollectionView), mycontext);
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

        /// <summary>
        /// Only the first non-null grid is stored and configured; later calls keep it. A parameter
        /// that is not a GridControl makes the cast throw, which skips clearing _is_first, and the
        /// error is shown.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void loadgrid(object obj)
        {

            try
            {
                MyfirstSorting = true;
                if (obj != null)
                    if (grid_detail == null)
                    {
                        grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                        Affectcolumns(grid_detail, Myviewid, Classename);
                    }
                _is_first = false;
            }
            catch (Exception er)
            {
                DXMessageBox.Show(er.Message);
            }
        }


        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Print(string obj)
        {
            try
            {
                switch (obj)
                {
                    case "0":
                        if (SelectedEntity == null) return;
                        mycalcul.PrintMyfrs(SelectedEntity);
                        break;
                    case "1":
                        // If VisibleItems is not an ObservableCollection<object>, the as cast
                        // gives null and Select throws; that error, and one from a grid not yet
                        // loaded, reaches the catch. Rows that are not fournisseur become null
                        // entries.
                        var myconnections = new ObservableCollection<fournisseur>((((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as fournisseur).ToList())));
                        mycalcul.PrintMyfrsliste(myconnections);
                        break;
                }
            }
            catch (Exception er)
            {
                DXMessageBox.Show(er.Message);
            }
        }
    }
}
