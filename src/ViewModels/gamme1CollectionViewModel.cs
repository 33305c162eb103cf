/*
 * Lists gamme1 records and opens each creation or edit in its own tab, holding a gamme1View backed
 * by a separate gamme1ViewModel. Both paths build a ViewModelInitInfo with an isolated unit of
 * work and give the child a reference back to this list through ParentViewModel. They then pass
 * the tab to the application's default menu under a string key. Deletion bypasses the unit of
 * work, running a raw SQL delete in a transaction on a fresh departmentContext, and then reloads
 * the list.
 */
using System;

using System.Windows;
using DevExpress.Mvvm.POCO;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using Galvalia.Common;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Galvalia.Views;
using LorraFen.Views;
using ViewModelInitInfo = DevExpress.Mvvm.ViewModel.ViewModelInitInfo;
using UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy;
using Galvalia.Localization;


namespace Galvalia.ViewModels {
public class gamme1CollectionViewModel : CollectionViewModel<gamme1, int, IdepartmentContextUnitOfWork> {
		public static gamme1CollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
			return ViewModelSource.Create(() => new gamme1CollectionViewModel(unitOfWorkFactory));
		}
        /// <summary>
        /// Null is passed as the query projection, so unlike couleur no ordering is applied to
        /// gamme1s.
        /// </summary>
        protected gamme1CollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.gamme1s, null) {}

		public override void New(){
			try {
		   // Every new-record tab uses this one fixed key, unlike the per-id key built in Edit.
		   string viewKey = "gamme1ViewNew";
		   ViewModelInitInfo ViewModelOptions = new ViewModelInitInfo {
					  UnitOfWorkPolicy  = UnitOfWorkPolicy.Isolated,
        UnitOfWorkFactory = null,
        IsSharedTreeRoot  = false
   };
			  // No factory and no PrimaryKey are passed here; supplying the key is what
			  // distinguishes the edit path below.
			  var vm = gamme1ViewModel.Create(null,ViewModelOptions,viewKey);
			  var myParamViewModel = this;
			  
			  vm.ParentViewModel=myParamViewModel;
			  // New hands its tab to Adddetail, while Edit uses Showdetail.
			  DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new gamme1View()
			  				{
						  		  DataContext=vm, 
							  }, "Nouveau GammeTaille", viewKey));
		  
			} catch (Exception err) {
				DXMessageBox.Show(err.Message);
				
			}
		}
			public override void Delete(gamme1 projectionEntity) {
				try {
					if (projectionEntity==null) {
						return;
				}
				if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo ) == MessageBoxResult.No) {
					return;
				}
				using (var c=new departmentContext()) {
				
					try {
						c.Database.BeginTransaction();
						// The delete is rolled back with a message if it fails, and Refresh
						// below runs in either case.
						c.Database.ExecuteSqlRaw("delete from gamme1s  where gamme1id={0}", projectionEntity.gamme1id);
						c.Database.CommitTransaction();

					} catch (Exception ex) {
						c.Database.RollbackTransaction();
						MessageBox.Show(ex.Message);
					}
				
				}
						Refresh();
				} catch (Exception err) {
					MessageBox.Show(err.Message);
				}
			}
		public override void Edit(gamme1 projectionEntity) {
			try {
						if (projectionEntity != null) {
								var myobjEdit = projectionEntity;
								
								// For example, gamme1id 12 gives the key "gamme1View 12", so each
								// record gets its own key, while the tab title shows gamme1libelle
								// instead.
								string objKey= String.Format("gamme1View {0}",  myobjEdit.gamme1id); 								
								
								// These are the same options as in New, plus PrimaryKey set to the
								// record's gamme1id.
								ViewModelInitInfo ViewModelOptions = new ViewModelInitInfo {
								  UnitOfWorkPolicy  = UnitOfWorkPolicy.Isolated,
								  PrimaryKey=myobjEdit.gamme1id,
								  UnitOfWorkFactory = null,
								  IsSharedTreeRoot  = false
								};
               					
								var vm = gamme1ViewModel.Create(null,ViewModelOptions,objKey);
			

								var myParamViewModel = this;
			  
								vm.ParentViewModel=myParamViewModel;
								DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new gamme1View()
			  						{
			  						    DataContext=vm, 
							  		},String.Format("GammeTaille {0}",projectionEntity.gamme1libelle), objKey));
						}
				
				
            } catch (Exception) {
			}
		}


}
}
