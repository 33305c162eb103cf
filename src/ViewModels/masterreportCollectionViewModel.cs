/*
 * Lists master report templates and previews the selected one with FastReport. The view passes in
 * its grid through Getgriddet and its preview control through ViewLoaded. The preview control is
 * attached at selection time, so ViewLoaded must have supplied it before an item is chosen.
 * Setting MyCurrentItem builds a fresh report, registers a one-item data source that holds the
 * current company, loads the layout text stored in the item and shows it. Edit and New open a
 * masterreportViewModel in a tab of the default menu, each with its own unit of work.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FastReport;
using FastReport.Export.Pdf;
using System.Collections.ObjectModel;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Data;
using Galvalia.Model;

namespace Galvalia.ViewModels
{
    public class masterreportCollectionViewModel : Common.CollectionViewModel<masterreport, int, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        departmentContext _context;
        Syncfusion.UI.Xaml.Grid.SfDataGrid _mygrid;
        string mydescription;
        FastReport.Report m_FReport;
        masterreport myCurrentItem;
        FastReport.Preview.PreviewControl _myreviewcontrol;
        public static masterreportCollectionViewModel Create(DevExpress.Mvvm.DataModel.IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new masterreportCollectionViewModel(unitOfWorkFactory));
        }
        /// <summary>
        /// When no factory is passed, the default factory is used, and rows are projected through
        /// GetmasterreportInfo.
        /// </summary>
        protected masterreportCollectionViewModel(DevExpress.Mvvm.DataModel.IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.masterreports, repository => Galvalia.Model.masterreport.GetmasterreportInfo(repository))
        {
           
        }

        /// <summary>
        /// The context is created on first use and then reused; it is separate from the base
        /// class's unit of work and here only reads fdeviss.
        /// </summary>
        protected departmentContext mycontext
        {
            get {
                if (_context == null)
                {
                    _context = new departmentContext();
                }
                return _context;
                    
                }
            
        }
       
        /// <summary>
        /// The flag marks whether the view has loaded before, so that only later loads refresh the
        /// list.
        /// </summary>
        bool _isfirst = true;
        [Command]
        public void Getgriddet(object obj)
        {
            try { 
            if (obj != null)
            {
                // Because of the `as` cast, an argument that is not an SfDataGrid sets _mygrid to
                // null.
                _mygrid = obj as SfDataGrid;
            }
            }
            catch(Exception) { }
        }

        public string Mydescription
        {
            get => mydescription;
            set
            {
                if (mydescription != value)
                {
                    mydescription = value;
                }
                this.RaisePropertyChanged(x => x.Mydescription);
            }
        }
        protected FastReport.Report CurrentReport
        {
            get => m_FReport;
           
        }
        public masterreport MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
           
            set
            {
                // The comparison is by reference, so selecting the same item again does not
                // rebuild or re-show the report.
                if (myCurrentItem == value)
                {
                    return;
                }
               
                myCurrentItem = value;

                // Keeps the base class selection in step with the preview selection.
                this.SelectedEntity = myCurrentItem;
                if (myCurrentItem != null)
                {
                    // Every selection gets a new Report instance; the previous report is not
                    // reused.
                    m_FReport = new Report();
                    
                    MyMasterObjectSource myobj = new MyMasterObjectSource();
                    List<MyMasterObjectSource> myprofitreports = new List<MyMasterObjectSource>();
                    ObservableCollection<fdevis> devise = new ObservableCollection<fdevis>();
                    
                    devise.Add(mycontext.fdeviss.FirstOrDefault());
                    myobj.mysociete = mydbinit.mysociete;
                    myprofitreports.Add(myobj);
                    
                    // The list is registered under the name MasterreportDB, which is the name the
                    // loaded layout must use to reach the company data.
                    CurrentReport.RegisterData(myprofitreports, "MasterreportDB");
           
                    // The report layout is taken from the item's texteformat text.
                    CurrentReport.LoadFromString(myCurrentItem.texteformat);
                    
                    // The preview control is the one captured by ViewLoaded and is null if the
                    // view has not loaded yet.
                    CurrentReport.Preview = _myreviewcontrol;
                    Mydescription = myCurrentItem.description;

                    CurrentReport.Show();
                    
                }
            }
        }

       
        
        [Command]
        public void ViewLoaded(object obj)
        {
            try
            {
                // Refresh runs only on loads after the first, so coming back to the view reloads
                // the list.
                if (!_isfirst)
                {
                    this.Refresh();
                }


                if (obj != null)
                {
                    _myreviewcontrol = obj as FastReport.Preview.PreviewControl;
                }
                _isfirst = false;

            }
            catch (Exception ex)
            {
                // If the exception happens before _isfirst is cleared, the next load is still
                // treated as the first.
                MessageBox.Show(ex.Message);
                return;
            }

        }

        [Command()]
        public override void Edit(masterreport projectionEntity)
        {

            if (projectionEntity != null)
            {
                // The key gives the tab its identity; for example, masterreportid 7 yields
                // "MasterReport 7". The visible header uses libelle instead.
                var name = string.Format("MasterReport {0}",projectionEntity.masterreportid);
                var newChildViewMode = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
                {
                    UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Individual,
                    PrimaryKey = projectionEntity.masterreportid,
                    UnitOfWorkFactory = UnitOfWorkFactory,
                    IsSharedTreeRoot = false,
                };
                var ctx = masterreportViewModel.Create(this.UnitOfWorkFactory, newChildViewMode, name);

                ctx.ParentViewModel = this;
                var tabitem = new TabItem(new Galvalia.Views.masterreportView() { DataContext = ctx }, string.Format("MasterReport {0}", projectionEntity.libelle), name);
                DevAVDbViewModel.DefaultMenu.Showdetail(tabitem);

            }
        }

        [Command()]
        public override void New()
        {
            // Every new-report tab gets this same fixed name.
            var name = string.Format("MasterReportNew");
            var newChildViewMode = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
            {
                UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Individual,
                UnitOfWorkFactory = null,
                IsSharedTreeRoot = false,
            };

            var ctx = masterreportViewModel.Create(null, newChildViewMode, name);

            ctx.ParentViewModel = this;
            var tabitem = new TabItem(new Galvalia.Views.masterreportView() { DataContext = ctx }, "Nouveau MasterReport", name);
            DevAVDbViewModel.DefaultMenu.Adddetail(tabitem);

        }
    }

}
