/*
 * Lists formula test (nomenclatureessai) records in a grid on top of the base collection view
 * model, which reads them from the department context unit of work. The constructor picks a saved
 * grid layout and a start date, but filtering waits until loadgrid receives the grid control, sets
 * _isloaded and runs Valider. Edit opens a detail tab that has its own unit of work. Delete asks
 * for confirmation and refuses when follow-up sheet versions point at the record. Otherwise it
 * removes the record through a new context and reloads the list. Once the grid is loaded, changing
 * Myviewid sends a "Myviewrefrech" message.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{ 
    public class nomenclatureessaiCollectionViewModel : CollectionViewModel<nomenclatureessai, int, IdepartmentContextUnitOfWork> {
        /// <summary>
        /// Stays false until loadgrid runs, so Valider does nothing before the grid exists.
        /// </summary>
        bool _isloaded;
        public static nomenclatureessaiCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new nomenclatureessaiCollectionViewModel(unitOfWorkFactory));
        }
        public System.Windows.Input.ICommand FilterCommand { get; set; }
        /// <summary>
        /// True until loadgrid runs, which keeps the Myviewid setter from sending the refresh
        /// message while the constructor assigns the initial layout.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// When true, Refresh reloads the layout list and Myviewid changes send the refresh
        /// message.
        /// </summary>
        bool refrechcolumns = true;
        protected nomenclatureessaiCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(),
                  x => x.nomenclatureessais, 
                  query => nomenclatureessai.GetnomenclatureessaiInfo(query)) {
            Classename = "nomenclatureessaiCollectionView";
            // Each read of Lookupviews queries the layouts again. A default layout wins, otherwise
            // the first standard one is used, and if neither exists Myviewid stays 0.
            var gg = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (gg!=null)
            {
                Myviewid = gg.masterviewid;

            }
            else
            {
                var oo = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (oo!=null)
                {
                    Myviewid = oo.masterviewid;
                    RaisePropertyChanged(x => x.Myviewid);
                }

            } 
            Showfiltre = false;
            // Myreculid is a look-back in days from the user's rights. With 30, datedebut becomes
            // now minus 30 days; with 0 or less it becomes January 1 of the current year.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            if (Myreculid > 0)
            {
                datedebut = (DateTime.Now.AddDays(-Myreculid));
                RaisePropertyChanged(x => x.datedebut);
            }
            else
            {

                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                RaisePropertyChanged(x => x.datedebut);
            }
            // Does nothing here because _isloaded is still false; the real first filtering happens
            // in loadgrid.
            Valider();
        }
    


        public override void OnLoaded()
        {
            try
            {
                // Any exception from the base load is swallowed, so the view still opens.
                base.OnLoaded();
            }
            catch (Exception)
            {
            }
        }
        public String TileClient { get; set; }
        protected override  void OnInitializeInRuntime() {
            base.OnInitializeInRuntime();
            
        }
        public override void New()
        {
            try
            {
               
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        public override void Edit(nomenclatureessai projectionEntity) {
            try
            {
                if (projectionEntity!=null)
                {
                    // The Individual policy gives the detail view model its own unit of work,
                    // which loads the entity by this primary key.
                    var initInfo = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.nomenclatureessaiid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    // For id 12 the uri is "nomenclatureessai 12". The same string is passed to
                    // the detail view model and to the tab, which ties the two together.
                    string uri = string.Format("nomenclatureessai {0}", projectionEntity.nomenclatureessaiid);
                    var detailviewModel = nomenclatureessaiViewModel.Create(null, initInfo, uri);
                    // Gives the detail view a link back to this list.
                    detailviewModel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new nomenclatureessaiView() { DataContext = detailviewModel }, String.Format("Formule Essai {0}", projectionEntity.nomenclatureessaiid), uri));
                }
            }
            catch (Exception)
            {
            }
        }
        public override void Delete(nomenclatureessai projectionEntity) {
            try
            {
                if (projectionEntity == null) return;
                // Only an explicit No cancels; any other result goes on with the deletion.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }
                // Looks in the view model's own context for any follow-up sheet version that
                // references this formula.
                if (mycontext.fichesuiveuseversions.Where(x => x.nomenclatureessaiid == projectionEntity.nomenclatureessaiid).FirstOrDefault()!=null)
                {
                    System.Windows.MessageBox.Show("Suppression impossible ,des fichesuiveuses affectés à cette formule", "Information");
                    return;
                }    
                
                // The entity is removed through a separate context. If the save fails, the error
                // is shown and the method still goes on to raise the deleted notification and
                // reload.
                using (var context=new departmentContext())
                {
                    try
                    {
                        context.nomenclatureessais.Remove(projectionEntity);
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }

                }    
                OnEntityDeleted(projectionEntity.nomenclatureessaiid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public override void Refresh() { 
        base.Refresh();
            if (refrechcolumns)
            {
                // The current id is captured before the layout list is reloaded, then assigned
                // again with a change notification so the bound selector shows it again. That
                // assignment can also send the refresh message.
                var actualid = Myviewid;
                _view = mydbinit.GetListMasterview("nomenclatureessaiCollectionView", mycontext);
                RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = actualid;
                RaisePropertyChanged(x => x.Myviewid);

            }
        }
        public GridControl grid_detail { get; set; }
        int _Myviewid;
        public int Myviewid
        { get { return _Myviewid; } 
            set { _Myviewid = value;
                RaisePropertyChanged(x => x.Myviewid);
                // The message goes out only after loadgrid has run and while refrechcolumns is
                // true.
                if (!_is_first && refrechcolumns)
                {
                    DevExpress.Mvvm.Messenger.Default.Send("Myviewrefrech");

                }
            }
        }
        masterview _Selectedview;
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set { _Selectedview = value; RaisePropertyChanged(x => x.Selectedview); }
        }
        List<masterview> _view;
        /// <summary>
        /// Every read reloads the list from the database and overwrites _view. A failure returns
        /// null, so callers use null-conditional access.
        /// </summary>
        public List<masterview> Lookupviews
        { get {
                try
                {
                    _view=mydbinit.GetListMasterview("nomenclatureessaiCollectionView",mycontext);
                    return _view;

                }
                catch (Exception)
                {
                    
                }
                return null;
                
            }
            set { _view = value; RaisePropertyChanged(x => x.Lookupviews); }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyReset()
        {
            try
            {
               
                // Clears the dates, the status and state selections and the status index, then
                // filters again with the emptied criteria.
                this.datedebut = null;
                this.datefin = null;
                this.Tilestatus = "";
                if (Selectedetats!=null)
                {
                    Selectedetats.Clear();
                }    
                this.Tileetat = "";
                indexstatus = 0;
                Valider();
            }
            catch (Exception)
            {
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Valider()
        {
            try
            {
                // Returns early until loadgrid has marked the view loaded.
                if (!_isloaded) return;
                ISOPEN = false;
                RaisePropertyChanged(x => x.ISOPEN);
                filternomenclatureessai();
                // Builds the summary shown on the filter tile from the current date filter text
                // and the state text.
                Tilefiltre = "Filtre         " + MycurrentFilterDate + "   " + Tileetat;
                RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void filternomenclatureessai()
        {
           
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                // The first non-null grid is kept and gets its columns from the chosen layout.
                // Later calls keep that grid and do not apply the columns again.
                if (obj != null && grid_detail == null)
                {
                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                }
                _is_first = false;
                // On the first call the view is marked loaded and the filtering skipped in the
                // constructor finally runs.
                if (!_isloaded)
                {
                    _isloaded = true;
                    Valider();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Print(String obj)
        {
          

           

        }

    }
}
