/*
 * Drives a WPF list screen of fichesuiveuseversion records on the DevExpress MVVM
 * CollectionViewModel: it picks a saved grid layout, builds a date filter expression, and opens or
 * deletes records in detail tabs. The constructor chooses the starting layout id and an optional
 * start date. OnLoaded then sets _isloaded and calls Valider, which gates all filtering, so
 * changing IsClient, Selectedclient or the dates before load has no effect. Valider runs
 * filterfichesuiveuseversion to assign FilterExpression and MycurrentFilterDate, then rebuilds the
 * Tilefiltre caption. loadgrid takes the grid control, applies the columns for Myviewid and clears
 * _is_first, after which each Myviewid change sends a refresh message.
 */
using System;
using System.Windows.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.departmentContextDataModel;
using DevExpress.Mvvm.DataModel;
using Galvalia.Model;
using Galvalia.Common;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using DevExpress.Xpf.Core.Native;
using Galvalia.ViewModels;
using Galvalia.Views;
using System.Net.NetworkInformation;
using System.Collections.ObjectModel;
using FastReport;
using FastReport.Utils;
using FastReport.Export.Pdf;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using IOPath = System.IO.Path;
using DevExpress.Mvvm.UI;
using Galvalia.Localization;
using ViewModelInitInfo = DevExpress.Mvvm.ViewModel.ViewModelInitInfo;
using UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy;

namespace Galvalia.ViewModels
{
     public class fichesuiveuseversionCollectionViewModel:CollectionViewModel<fichesuiveuseversion, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Goes through ViewModelSource.Create so the POCO proxy is built. A null factory falls
        /// through to the constructor, which then uses UnitOfWorkSource's default factory.
        /// </summary>
        public static fichesuiveuseversionCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork > unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new fichesuiveuseversionCollectionViewModel(unitOfWorkFactory));
        }

         public string TileClient { get; set; }

         public ICommand FilterCommand { get; set; } = null;


          /// <summary>
          /// Stays false until the first OnLoaded. Valider returns at once while it is false.
          /// </summary>
          private bool _isloaded = false;
          private ObservableCollection<client> _Listeclients = new ObservableCollection<client>() ;

          /// <summary>
          /// True until loadgrid runs. While true, setting Myviewid only raises PropertyChanged and
          /// sends no "Myviewrefrech" message, so the constructor's choice of layout broadcasts
          /// nothing.
          /// </summary>
          private bool _is_first = true;
          /// <summary>
          /// Starts true and is never reassigned in this class. It gates both the layout reload in
          /// Refresh and the message in the Myviewid setter.
          /// </summary>
          bool refrechcolumns = true;
          protected fichesuiveuseversionCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fichesuiveuseversions, query => fichesuiveuseversion.GetfichesuiveuseversionInfo(query)) {
			 Classename = "fichesuiveuseversionCollectionView";

                // A view marked isdefault wins. Only when none exists is the first standard view
                // used. If neither exists, Myviewid keeps its default of 0.
                masterview defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
                if(defaultview!=null)
                {
                    Myviewid = defaultview.masterviewid;
                }
                else { 
                    masterview standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                    if (standardview != null)
                    {
                        Myviewid = standardview.masterviewid;
                        this.RaisePropertyChanged(x => x.Myviewid);
                    }
                }

                // A positive reculfichesuiveuse opens the screen with only recent records. For
                // example, 30 sets datedebut to 30 days before now, so the first Valider filters
                // from that day onward with no end date.
                if (mydbinit.reculfichesuiveuse > 0)
                {
                    datedebut = DateTime.Now.AddDays(-mydbinit.reculfichesuiveuse);
                    this.RaisePropertyChanged(x => x.datedebut);
                }



        }
        
         /// <summary>
         /// _isloaded makes Valider run only on the first load, even if the view raises Loaded
         /// again.
         /// </summary>
         public override void OnLoaded()
         {
             try
             {
                 base.OnLoaded();
                 if (!_isloaded)
                 {
                     _isloaded = true;
                     Valider();
                 }
             }
             catch (Exception ex)
             {
             }
         }



        public bool IsAll { get; set; } = false;


        private bool _isClient { get; set; } = false;
        /// <summary>
        /// Setting the flag always sets IsAll to its opposite and re-runs Valider. When IsClient is
        /// true and no client is selected, filterfichesuiveuseversion returns early and keeps the
        /// previous FilterExpression.
        /// </summary>
        public bool IsClient
        {
            get { return _isClient; }
            set
            {
                _isClient = value;
                if (_isClient == true)
                {
                    IsAll = false;
                }
                else
                {
                    IsAll = true;
                }
                Valider();
                this.RaisePropertyChanged(x => x.IsClient);
                this.RaisePropertyChanged(x => x.IsAll);
            }
        }






         public ObservableCollection<client> Listeclients
         {
             get
             {
                 try
                 {
                     return _Listeclients;
                 }
                 catch (Exception ex)
                 {
                 }
                 return null;

             }
             set
             {
                 _Listeclients = value;
                 this.RaisePropertyChanged(x => x.Listeclients);
             }
         }

         client mySelectedclient = null;
         public client Selectedclient
         {
             get { return mySelectedclient; }
             set
             {
                 // Assigning the same client again returns early without re-filtering. Clearing to
                 // null stores it but does not call Valider.
                 if (mySelectedclient == value) return;
                 mySelectedclient = value;
                 if (mySelectedclient != null)
                 {
                     Valider();
                 }
                 this.RaisePropertyChanged(x => x.Selectedclient);
             }
         }


        private ObservableCollection<etatfichesuiveuse> _etats = null;

        public ObservableCollection<etatfichesuiveuse> etats
        {
            get
            {
                try
                {
                    // The states are read from mycontext on the first get only. Later gets return
                    // the same collection until the setter replaces it.
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<etatfichesuiveuse>(mycontext.etatfichesuiveuses);
                    }

                    return _etats;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);

            }
        }
         protected override void OnInitializeInRuntime()
         {
             base.OnInitializeInRuntime();
         }


         public override void New()
         {
             try
             {
                 ViewModelInitInfo initInfo = new ViewModelInitInfo
                 {
                     UnitOfWorkPolicy = default(UnitOfWorkPolicy),
                     UnitOfWorkFactory = null,
                     IsSharedTreeRoot = false
                 };


                 // The key is the fixed prefix plus today's long date string. The detail view
                 // model gets init info with no PrimaryKey and a back reference to this list.
                 var key = "fichesuiveuseversionViewNew" + DateTime.Now.ToLongDateString();

              
                 var newDetailViewModel = fichesuiveuseversionViewModel.Create(null, initInfo, key, 0);
                 newDetailViewModel.ParentViewModel = this;
           
              

                 DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fichesuiveuseversionView { DataContext = newDetailViewModel }, "Nouveau FicheSuiveuseEssai", key, null));
             }
             catch (Exception ex)
             {
                 DXMessageBox.Show(ex.Message);
             }
         }

         public override void Edit(fichesuiveuseversion projectionEntity)
         {
             try
             {
                 if (projectionEntity != null)
                 {

                     ViewModelInitInfo initInfo = new ViewModelInitInfo
                     {
                         UnitOfWorkPolicy = default(UnitOfWorkPolicy),
                         PrimaryKey = projectionEntity.fichesuiveuseversionid,
                         UnitOfWorkFactory = null,
                         IsSharedTreeRoot = false
                     };

                   
                     // The key and tab title come from the record. For example, id 42 with numero
                     // 7 gives key "fichesuiveuseversion 42" and title "FicheSuiveuseEssai N° 7".
                     var key = string.Format("fichesuiveuseversion {0}", projectionEntity.fichesuiveuseversionid);

                 
                     var newDetailViewModel = fichesuiveuseversionViewModel.Create(null, initInfo, key, 0);
                     newDetailViewModel.ParentViewModel = this;



                     DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fichesuiveuseversionView { DataContext = newDetailViewModel }, string.Format("FicheSuiveuseEssai N° {0}", projectionEntity.numero), key, null));
                 }
             }

             catch (Exception ex)
             {
             }
         }

         public override void Delete(fichesuiveuseversion projectionEntity)
         {
             try
             {

                 if (projectionEntity == null) return;

                 // Answering No leaves the data untouched. Any other result goes on to the delete.
                 if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                 {
                     return;
                 }

                 // A new departmentContext is opened just for this delete and disposed afterward.
                 // Any error from Remove or SaveChanges is shown in a message box rather than
                 // thrown.
                 using (departmentContext db = new departmentContext())
                 {
                     try
                     {
                   
                         db.fichesuiveuseversions.Remove(projectionEntity);
                         db.SaveChanges();
                     }
                     catch (Exception ex)
                     {
                         DXMessageBox.Show(ex.Message);
                     }
                 }

             	 // After the delete attempt, the base class is told the key was deleted and the
             	 // list is reloaded with LoadEntities(true).
             	 OnEntityDeleted(projectionEntity.fichesuiveuseversionid, projectionEntity);
				 LoadEntities(true);

             }
             catch (Exception ex)
             {
                 DXMessageBox.Show(ex.Message);
             }

         }


         public override void Refresh()
         {
             base.Refresh();
             if (refrechcolumns)
             {
                 // The current layout id is saved before the view list is re-read and then written
                 // back, so the same layout stays selected. Once _is_first is false, writing it
                 // back also sends "Myviewrefrech".
                 int idx = Myviewid;
                 _view = mydbinit.GetListMasterview("fichesuiveuseversionCollectionView", mycontext);
                 this.RaisePropertyChanged(x => x.Lookupviews);
                 Myviewid = idx;
                 this.RaisePropertyChanged(x => x.Myviewid);

             }
            
         }


          public  DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }



         private int _Myviewid;
         public int Myviewid
         {
             get { return _Myviewid; }
             set
             {
                 _Myviewid = value;
                 this.RaisePropertyChanged(x => x.Myviewid);
                 // The non-short-circuit & evaluates both flags. The message goes out only after
                 // loadgrid has run and while refrechcolumns is true.
                 if (_is_first == false & refrechcolumns)
                 {
                    Messenger.Default.Send("Myviewrefrech");
                 }
             }
         }

         private masterview _Selectedview;
         public masterview Selectedview
         {
             get { return _Selectedview; }
             set
             {
                 _Selectedview = value;
                 this.RaisePropertyChanged(x => x.Selectedview);
             }
         }

         private List<masterview> _view;
         public List<masterview> Lookupviews
         {
             get
             {
                 try
                 {
                     // Every get re-reads the layout list for this screen from mydbinit, so the
                     // stored _view is overwritten on each access.
                     _view = mydbinit.GetListMasterview("fichesuiveuseversionCollectionView",mycontext);
                     return _view;
                 }
                 catch (Exception ex)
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

        [Command]
        public void MyReset() {
            try
            {
                // Clearing datedebut drops the constructor's look-back start date too, so after a
                // reset the dates put no limit on the list.
                datedebut = null;
                datefin = null;
				Tilestatus = "";
				// Selectedetats may be null, hence the null-conditional Clear. indexstatus goes
				// back to the first entry.
				Selectedetats?.Clear();
				Tileetat="";
				indexstatus = 0;


				Valider();

            }catch(Exception ex) { }
        }

       
        [Command]
        public void Valider()
        {
            try {
                if (_isloaded == false) return;

                 // ISOPEN is set to false before filtering and PropertyChanged is raised for it.
                 ISOPEN = false;
                 this.RaisePropertyChanged(x => x.ISOPEN);

                filterfichesuiveuseversion();
                

                // The caption joins the date label from filterfichesuiveuseversion with Tileetat.
                // With no dates it is just "Filtre" followed by spaces and the state text.
                Tilefiltre = "Filtre         " + MycurrentFilterDate+"   "+Tileetat;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        void filterfichesuiveuseversion()
        {
            try {

                // With client mode on and no client chosen, nothing is rebuilt, and
                // MycurrentFilterDate keeps its old text.
                if(IsClient==true && Selectedclient == null) { return; }

                Expression<Func<fichesuiveuseversion, bool>> FilterDate = null;
                Expression<Func<fichesuiveuseversion, bool>> Filtermulti = null;

                MycurrentFilterDate = "";


                // The ids of the selected states are gathered from Selectedetats. A null
                // Selectedetats leaves the list empty.
                List<int> idsetats = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatfichesuiveuse etat in Selectedetats)
                    {
                        idsetats.Add(etat.etatfichesuiveuseid);
                    }

                }


                // Both bounds are inclusive and compare only the Date part. For example, datedebut
                // on the 1st and datefin on the 3rd at 09:00 keep records dated any time from the
                // 1st through the 3rd.
                if (datedebut != null && datefin != null)
				{

					FilterDate = m => m.date.Date >= Convert.ToDateTime(datedebut).Date && m.date.Date <= Convert.ToDateTime(datefin).Date;
					MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
				}
				else
				{
					if (datedebut != null)
					{
						FilterDate = m => m.date.Date >= Convert.ToDateTime(datedebut).Date;
						MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
					}
					else if (datefin != null)
					{
						FilterDate = m => m.date.Date <= Convert.ToDateTime(datefin).Date;
						MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
					}
				}





				// And(...) is used only when both parts are set. Otherwise the one non-null part
				// is used alone, and null clears the filter.
				if (FilterDate != null && Filtermulti != null)
                {
                    FilterExpression = And(FilterDate, Filtermulti);
                }
                else if (Filtermulti != null)
                {
                    FilterExpression = Filtermulti;
                }
                else if (FilterDate != null)
                {
                    FilterExpression = FilterDate;
                }
                else
                {
                    FilterExpression = null;
                }


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                // Only the first non-null object is cast to GridControl and given columns. Later
                // calls keep the existing grid_detail, but each call still sets MyfirstSorting and
                // clears _is_first.
                MyfirstSorting = true;
                if (obj != null & grid_detail == null)
                {
                    grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
           
                   
                       Affectcolumns(grid_detail, Myviewid, Classename);
                   
                    
                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Print(string obj)
        {
        }
    }
}
