/*
 * Lists customer sales invoices in a grid and rebuilds a filter expression from a date range, a
 * payment status, an invoice type and an optional grouping by client, user, salesperson or month.
 * The constructor sets the starting dates and view, and OnLoaded applies the user's default
 * grouping. RemplirGroupe fills the side list of group entries, and choosing an entry calls
 * Valider. Valider hands the filter built by filtercfacture to the base collection, which reloads
 * Entities, and OnEntitiesAssigned pushes them into the captured grid. Delete, Print and the
 * New/Edit tabs act on the grid's selection or the current entity.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Galvalia.Views.Stock;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
	/// <summary>
	/// Collection view model over cfacture entities keyed by Int64; it also owns mycontext and
	/// releases it in Dispose.
	/// </summary>
	public class cfactureCollectionViewModel : CollectionViewModel<Model.cfacture, Int64, IdepartmentContextUnitOfWork>, IDisposable
	{
		/// <summary>
		/// Factory used by the view layer; ViewModelSource.Create builds the POCO proxy that
		/// supplies the [Command] methods and property notifications.
		/// </summary>
		public static cfactureCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
		{
			return ViewModelSource.Create(() => new cfactureCollectionViewModel(unitOfWorkFactory));
		}

		int _Mystatusid;
		/// <summary>
		/// Payment-status filter read by filtercfacture: 0 all, 1 settled, 2 deposits, 3 unsettled,
		/// matching the ids in ListeStatus.
		/// </summary>
		public int Mystatusid
		{
			get { return _Mystatusid; }
			set
			{
				if (_Mystatusid == value) return;
				_Mystatusid = value;
				this.RaisePropertyChanged((vm) => vm.Mystatusid);

			}
		}

		System.Collections.ObjectModel.ObservableCollection<Model.user> _myusers;
		/// <summary>
		/// Set on the first OnLoaded so that the default grouping is applied only once per
		/// instance.
		/// </summary>
		bool _isloaded;
		public ICommand FilterCommand { get; set; }
		protected cfactureCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
			: base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cfactures, query => cfacture.GetfactureInfo(query))
		{
			Classename = "cfactureCollectionView";
			this.RaisePropertyChanged(x => x.Classename);
			// Picks the view layout flagged as default; if none is flagged, it falls back to the
			// standard one, and with neither Myviewid keeps its value.
			var mye = this.Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
			if (mye != null)
			{
				this.Myviewid = mye.masterviewid;
			}
			else
			{
				var mye2 = this.Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
				if (mye2 != null)
				{
					this.Myviewid = mye2.masterviewid;
					this.RaisePropertyChanged(x => x.Myviewid);

				}
			}

			// Both values come from the current user's rights: Myafficheid selects the starting
			// grouping in OnLoaded, and Myreculid is the number of days the start date looks back.
			Myafficheid = mydbinit.CurrentUser.userdroit.modefactureid;
			Myreculid = mydbinit.CurrentUser.userdroit.reculventeid;
			// With Myreculid = 30 the start date is thirty days before now; with 0 or less it is
			// January 1 of the current year. No end date is set here.
			if (Myreculid > 0)
			{
				datedebut = DateTime.Now.AddDays(-Myreculid);
				this.RaisePropertyChanged(x => x.datedebut);
			}
			else
			{
				datedebut = new DateTime(DateTime.Now.Year, 1, 1);
				this.RaisePropertyChanged(x => x.datedebut);
			}
			// The ids, not the display order, are what count: filtercfacture switches on 0, 1, 2
			// and 3, so "Non soldées" (3) is listed before "Acomptes" (2) without changing its
			// meaning.
			ListeStatus = new List<typeprod>() { new typeprod() { typeprodid = 0, libelle = "Tous" }, new typeprod() { typeprodid = 1, libelle = "Soldées" }, new typeprod() { typeprodid = 3, libelle = "Non soldées" }, new typeprod() { typeprodid = 2, libelle = "Acomptes" } };
			// Builds the first filter before the view is loaded; grouping is still off at this
			// point.
			Valider();
		}

		protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<cfacture> entities)
		{
			base.OnEntitiesLoaded(unitOfWork, entities);
		}

		public string TypeGroupe { get; set; }
		public bool IsGroup { get; set; }
		public int TypefilterIndex { get; set; }
		public List<typeprod> ListeStatus { get; set; }
		/// <summary>
		/// Lazily loads all users without change tracking, and the first read caches them. If the
		/// query throws, the getter returns null and tries again on the next read.
		/// </summary>
		public ObservableCollection<user> myusers
		{
			get
			{
				try
				{
					if (_myusers == null)
					{
						_myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
					}
					return _myusers;
				}
				catch (Exception)
				{


				}
				return null;


			}
			set
			{
				_myusers = value;
				this.RaisePropertyChanged(x => x.myusers);
			}
		}

		/// <summary>
		/// Rebuilds the group-entry list for the chosen grouping, using only invoices inside the
		/// current date range, then picks a default entry and re-filters. The argument can be a
		/// combo item or a plain string such as "Client"; "Tous", or null, turns grouping off.
		/// </summary>
		[Command]
		public void RemplirGroupe(object obj)
		{

			try
			{
				if (obj == null)
				{
					TypeGroupe = "Tous";
				}
				else
				{
					TypeGroupe = obj.ToString();

				}

				// A combo item's ToString carries a type prefix that ends in a non-breaking space,
				// so the prefix is stripped to leave just the grouping name.
				TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");

				if (obj == null || obj.ToString().Contains("Tous"))
				{
					IsGroup = false;
					this.RaisePropertyChanged(x => x.IsGroup);
					Valider();
				}
				else
				{

					// The property setter raises a change notification, and each case below then
					// replaces the backing field directly and raises the notification itself once
					// the list is filled.
					Listeclients = new ObservableCollection<Model.mygroupeproduit>();
					switch (obj.ToString().Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", ""))
					{
						case "Client":
							// Distinct client ids for the date range; the clients are then listed
							// with the highest balance (solde) first.
							var distclt = mycontext.cfactures.AsNoTracking().Where(x => ((true) && (datedebut.HasValue ? x.cfacturedate.Date >= this.datedebut : true) && (datefin.HasValue ? x.cfacturedate.Date <= datefin : true))).Select(x => x.clientid).Distinct().ToList();

							if (distclt != null)
							{
								var data2 = mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)).OrderByDescending(x => x.solde);
								_Listeclients = new ObservableCollection<mygroupeproduit>();

								foreach (var item in data2)
								{
									_Listeclients.Add(new mygroupeproduit() { id = item.clientid, libelle = item.nom });
								}

							}
							else
							{
								_Listeclients.Clear();
							}

							this.RaisePropertyChanged(x => x.Listeclients);
							// Assigning a non-null entry runs Valider through the Selectedclient
							// setter, so the list filters before the IsGroup flag below is set.
							Selectedclient = Listeclients.FirstOrDefault();
							break;
						case "Utilisateur":
							var mydata = mycontext.cfactures.AsNoTracking().Where(x => ((x.userid != null) && (datedebut.HasValue ? x.cfacturedate.Date >= this.datedebut : true) && (datefin.HasValue ? x.cfacturedate.Date <= datefin : true))).Select(x=>x.userid).Distinct();
							if (mydata != null)
							{
								// The current user is always included, even with no invoices in
								// the range, so that the default selection just below can find
								// them.
								this._Listeclients = new ObservableCollection<mygroupeproduit>(myusers.Where(x=>x.userid == mydbinit.userid || mydata.Contains(x.userid)).Select(x => new mygroupeproduit() { id = x.userid, libelle = x.login }).OrderBy(x => x.id));
							}
							else
							{
								_Listeclients.Clear();
							}
							this.RaisePropertyChanged(x => x.Listeclients);
							Selectedclient = Listeclients.Where(x => x.id == mydbinit.userid).FirstOrDefault();
							break;
						case "Commercial":
							var mydata2= mycontext.cfactures.AsNoTracking().Where(x => ((x.employeeid != null) && (datedebut.HasValue ? x.cfacturedate.Date >= this.datedebut : true) && (datefin.HasValue ? x.cfacturedate.Date <= datefin : true))).Select(x=>x.employeeid).Distinct().ToList();
							if (mydata2 != null)
							{
								// Salespeople who have invoices in the range, ordered by id. A
								// "Vide" entry with id 0 is appended, and filtercfacture turns id
								// 0 into "no salesperson" (employeeid == null).
								this._Listeclients = new ObservableCollection<mygroupeproduit>(mycontext.employees.Where(x => mydata2.Contains(x.employeeid)).Select(x => new mygroupeproduit() { id = x.employeeid, libelle = x.name }).OrderBy(x => x.id));
							}
							else
							{
								_Listeclients.Clear();
							}
							_Listeclients.Add(new mygroupeproduit() { id = 0, libelle = "Vide" });
							this.RaisePropertyChanged(x => x.Listeclients);
							Selectedclient = Listeclients.FirstOrDefault();
							break;
						case "Mois":

							var gd = mycontext.cfactures.AsNoTracking().Where
(x => ((true) && (datedebut.HasValue ? x.cfacturedate.Date >= this.datedebut : true) && (datefin.HasValue ? x.cfacturedate.Date <= datefin : true)));

							var gdr = gd.GroupBy(x => new { Year = x.cfacturedate.Year, Month = x.cfacturedate.Month });
							// Each month gets a sortable id of year followed by a two-digit month:
							// March 2024 becomes "2024" + "03" = 202403. The label is the month
							// name in the current culture plus the year.
							var finalgd = gdr.Select(x => new { id = Convert.ToInt32(x.Key.Year.ToString() + x.Key.Month.ToString("00")), moisannee = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year }).ToList();

							if (finalgd != null)
							{
								this._Listeclients = new ObservableCollection<mygroupeproduit>(finalgd.Select(x => new mygroupeproduit() { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));
							}
							else
							{
								_Listeclients.Clear();
							}
							this.RaisePropertyChanged(x => x.Listeclients);
							// Selects the current month's entry when invoices exist for it;
							// otherwise the earliest month is chosen.
							var moisencours = Listeclients.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
							if (moisencours != null)
							{
								Selectedclient = moisencours;
							}
							else
							{
								Selectedclient = Listeclients.FirstOrDefault();
							}
							break;
					}
					// Runs for every grouping value other than "Tous", including unknown names
					// that match no case; for those, Listeclients stays as the empty list created
					// above.
					IsGroup = true;
					this.RaisePropertyChanged(x => x.IsGroup);
					Valider();
				}
			}
			catch (Exception ex)
			{

				DXMessageBox.Show(ex.Message);
			}
		}
		ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
		/// <summary>
		/// On the first load it sets the grouping from Myafficheid; on later loads it puts back the
		/// entry that was selected before base.OnLoaded ran.
		/// </summary>
		public override void OnLoaded()
		{
			try
			{
				base.OnLoaded();
				var svgCommand = Selectedclient;
				if (!_isloaded)
				{
					// On the first load there is no earlier selection to put back, so the saved
					// value is dropped and RemplirGroupe's default wins.
					svgCommand = null;
				}
				if (!_isloaded)
				{
					_isloaded = true;
					// Mapping of the user's display mode: 1 no grouping, 0 client, 2 user, 3
					// salesperson, 4 month. Any other value leaves TypeGroupe and IsGroup as they
					// were.
					if (Myafficheid == 1)
					{
						IsGroup = false;
						TypeGroupe = "Tous";

					}
					else if (Myafficheid == 0)
					{
						this.IsGroup = true;
						TypeGroupe = "Client";

					}
					else if (Myafficheid == 2)
					{
						this.IsGroup = true;
						TypeGroupe = "Utilisateur";

					}
					else if (Myafficheid == 3)
					{
						this.IsGroup = true;
						TypeGroupe = "Commercial";
					}
					else if (Myafficheid == 4)
					{
						this.IsGroup = true;
						TypeGroupe = "Mois";
					}
					this.RaisePropertyChanged(x => x.TypeGroupe);
					RemplirGroupe(TypeGroupe);
					Valider();
				}
				if (svgCommand != null)
				{
					this.Selectedclient = svgCommand;
				}
				// Guards against a grouped view with nothing selected, which filtercfacture would
				// turn into an empty list.
				if (IsGroup == true && Selectedclient == null)
				{
					this.Selectedclient = this.Listeclients.FirstOrDefault();
				}
			}
			catch (Exception ex)
			{

			}

		}
		public System.Collections.ObjectModel.ObservableCollection<Model.mygroupeproduit> Listeclients
		{
			get
			{
				try
				{
					return _Listeclients;
				}
				catch (Exception)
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

		mygroupeproduit mySelectedclient;

		/// <summary>
		/// Changing the group entry re-filters at once; setting it to null does not re-filter, so
		/// the previous filter stays in place until Valider runs again.
		/// </summary>
		public mygroupeproduit Selectedclient
		{
			get
			{
				return mySelectedclient;
			}
			set
			{
				if (mySelectedclient == value) return;

				mySelectedclient = value;
				if (mySelectedclient != null)
				{
					Valider();
				}
				this.RaisePropertyChanged(x => x.Selectedclient);

			}
		}
		typefacture _SelectedTypefacture;

		/// <summary>
		/// Same pattern as Selectedclient: only a non-null type re-filters. Type id 0 ("Tous")
		/// filters nothing.
		/// </summary>
		public typefacture SelectedTypefacture
		{
			get
			{
				return _SelectedTypefacture;
			}
			set
			{
				if (_SelectedTypefacture == value) return;

				_SelectedTypefacture = value;
				if (_SelectedTypefacture != null)
				{
					Valider();
				}
				this.RaisePropertyChanged(x => x.SelectedTypefacture);

			}
		}


		private ObservableCollection<typefacture> _ListeTypes;
		/// <summary>
		/// Loads the invoice types once and appends a "Tous" entry with id 0, which filtercfacture
		/// treats as "every type".
		/// </summary>
		public ObservableCollection<typefacture> ListeTypes
		{
			get
			{
				try
				{
					if (_ListeTypes == null)
					{
						_ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
						_ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous", description = "" });

					}

					return _ListeTypes;
				}
				catch (Exception)
				{
				}
				return null;

			}
			set
			{
				_ListeTypes = value;
				this.RaisePropertyChanged(x => x.ListeTypes);
			}

		}


		private ObservableCollection<Model.etatfacture> _etats;
		/// <summary>
		/// Invoice states loaded once from mycontext; returns null if the query throws.
		/// </summary>
		public ObservableCollection<Model.etatfacture> etats
		{
			get
			{
				try
				{
					if (_etats == null)
					{
						_etats = new ObservableCollection<Model.etatfacture>(mycontext.etatfactures);
					}
					return _etats;
				}
				catch (Exception)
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



		public string TileClient { get; set; }


		protected override void OnInitializeInRuntime()
		{
			base.OnInitializeInRuntime();

		}
		/// <summary>
		/// Opens a blank invoice editor in a new tab, except when mydbinit.isdbcompta is set. The
		/// editor gets its own unit of work and a link back to this view model through
		/// ParentViewModel.
		/// </summary>
		public override void New()
		{
			try
			{
				if (mydbinit.isdbcompta) return;
				ViewModelInitInfo info = new ViewModelInitInfo();

				info.UnitOfWorkPolicy = UnitOfWorkPolicy.Individual;
				info.UnitOfWorkFactory = null;
				info.IsSharedTreeRoot = false;

				// The tab name carries the long date string, which keeps it apart from the
				// "cfacture {id}" names used by Edit.
				string tabName = "cfactureViewNew" + DateTime.Now.ToLongDateString();
				var view = cfactureViewModel.Create(null, info, tabName);
				view.ParentViewModel = this;

				// mydbinit.saisiegridrow chooses between the cfacturewindowView editor and the
				// standard cfactureView.
				if (mydbinit.saisiegridrow == true)
				{
					DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cfacturewindowView(view) { DataContext = view }, "Nouveau Facture Vente", tabName, null));
				}
				else
				{
					DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cfactureView() { DataContext = view }, "Nouveau Facture Vente", tabName, null));

				}
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(ex.Message);
			}

		}

		/// <summary>
		/// Opens the selected invoice in its own tab, loaded by primary key in a separate unit of
		/// work; a null entity does nothing.
		/// </summary>
		public override void Edit(cfacture projectionEntity)
		{


			try
			{
				if (projectionEntity != null)
				{
					ViewModelInitInfo info = new ViewModelInitInfo();
					info.UnitOfWorkPolicy = UnitOfWorkPolicy.Individual;
					info.PrimaryKey = projectionEntity.cfactureid;
					info.UnitOfWorkFactory = null;
					info.IsSharedTreeRoot = false;
					string tabName = string.Format("cfacture {0}", projectionEntity.cfactureid);
					var view = cfactureViewModel.Create(null, info, tabName);
					view.ParentViewModel = this;

					if (mydbinit.saisiegridrow == true)
					{
						DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cfacturewindowView(view) { DataContext = view }, string.Format("Facture CLient {0}", projectionEntity.cfacturenumero), tabName, Classename));

					}
					else
					{
						DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cfactureView() { DataContext = view }, string.Format("Facture CLient {0}", projectionEntity.cfacturenumero), tabName, Classename));

					}

				}
			}
			catch(Exception ex )
			{
				DXMessageBox.Show(ex.Message);
			}
		}



		/// <summary>
		/// Gated in this order: not the accounting database, an entity is given, the user holds the
		/// "deletedocvente" right, the user confirms, and no payment is linked. Only then does it
		/// run the database statements and reload the list.
		/// </summary>
		public override void Delete(cfacture projectionEntity)
		{

			try
			{
				if (mydbinit.isdbcompta) return;
				if (projectionEntity == null) return;
				if (mydbinit.verifdroitbyname("deletedocvente") == false)
				{
					DXMessageBox.Show("Suppression non autorisé");
					return;
				}


				if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;

				// A payment is linked when a creglements row (typeid 0) for the same client has
				// documentid set to this invoice, or when any creglementdets row with typeid 0
				// points to it; either one blocks the action.
				var regle = mycontext.creglements.Where(x => x.clientid == projectionEntity.clientid && x.typeid == 0 && x.documentid == projectionEntity.cfactureid).FirstOrDefault();
				if (regle != null)
				{
					DXMessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
					return;
				}
				var regled = mycontext.creglementdets.Where(x => x.typeid == 0 && x.documentid == projectionEntity.cfactureid).FirstOrDefault();
				if (regled != null)
				{
					DXMessageBox.Show("Suppression impossible ,des reglements affectés à cette facture", "Information");
					return;
				}

				// Uses a fresh departmentContext so that the two statements run in one transaction
				// of their own. It removes the invoice's detail lines and clears its links to
				// delivery note, ticket and order; a failure rolls both back without a message.
				using (var db = new departmentContext())
				{
					try
					{
						db.Database.BeginTransaction();

						db.Database.ExecuteSqlRaw("delete from detcfactures where cfactureid={0}", projectionEntity.cfactureid);
						db.Database.ExecuteSqlRaw("update cfactures set cblid=null,cticketid=null,ccommandeid=null where cfactureid={0}", projectionEntity.cfactureid);

						db.Database.CommitTransaction();
					}
					catch (Exception ex)
					{
						db.Database.RollbackTransaction();
					}
				}

				// Raises the saved notification for the entity and reloads all entities so the
				// grid shows the updated rows.
				OnEntitySaved(projectionEntity.cfactureid, projectionEntity);

				LoadEntities(true);
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(ex.Message);
			}

		}
		/// <summary>
		/// After the base refresh, it reloads the saved view layouts and puts the current view id
		/// back. Once the grid has been captured, that assignment sends the "Myviewrefrech" message
		/// again.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();
			if (refrechcolumns)
			{
				var myoldview = Myviewid;
				_view = mydbinit.GetListMasterview("cfactureCollectionView", mycontext);

				this.RaisePropertyChanged(x => x.Lookupviews);
				Myviewid = myoldview;
				this.RaisePropertyChanged(x => x.Myviewid);
			}
		}
		public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }

		/// <summary>
		/// Stays true until loadgrid runs, so view-id changes made in the constructor do not
		/// broadcast a refresh.
		/// </summary>
		bool _is_first = true;
		bool refrechcolumns = true;
		int _Myviewid;
		/// <summary>
		/// Setting a view id after the grid is loaded sends "Myviewrefrech" through the default
		/// Messenger so listeners can re-apply the column layout.
		/// </summary>
		public int Myviewid
		{
			get { return _Myviewid; }
			set
			{
				_Myviewid = value;
				this.RaisePropertyChanged(x => x.Myviewid);
				if (!_is_first && refrechcolumns)
				{

					Messenger.Default.Send("Myviewrefrech");
				}
			}
		}
		masterview _Selectedview;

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
		List<masterview> _view;
		/// <summary>
		/// Each read queries the saved layouts for this view again and overwrites _view, so the
		/// list always reflects the database.
		/// </summary>
		public List<masterview> Lookupviews
		{
			get
			{

				try
				{
					_view = mydbinit.GetListMasterview("cfactureCollectionView", mycontext);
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



		[Command]
		public void MyReset()
		{
			try
			{
				datedebut = null;
				datefin = null;
				Tilestatus = "";
				Selectedetats?.Clear();
				Tileetat = "";
				indexstatus = 0;
				Valider();
			}
			catch (Exception)
			{

			}
		}
		[Command]
		public void ValiderDate()
		{
			try
			{
				RemplirGroupe(TypeGroupe);
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(ex.Message);
			}
		}
		[Command]
		public void Valider()
		{
			try
			{
				ISOPEN = false;
				this.RaisePropertyChanged(x => x.ISOPEN);
				this.filtercfacture();
				if (grid_detail != null)
				{
					if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
					{

						grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = TypeGroupe != "Client";

					}
					if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
					{

						grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
					}
					if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
					{
						grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";

					}

				}

				if (SelectedTypefacture != null)
				{
					Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + TileClient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
				}
				else
				{
					Tilefiltre = "Filtre     " + TileClient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
				}
				this.RaisePropertyChanged(x => x.Tilefiltre);
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(ex.Message);
			}

		}
		[Command]
		public void FilterStatus(object obj)
		{
			try
			{
				if (obj == null) return;
				indexstatus = Convert.ToInt32(obj);
				switch (obj.ToString())
				{
					case "0":
						Tilestatus = "Status : " + "Tous";
						break;
					case "1":
						Tilestatus = "Status : " + "Soldée";

						break;
					case "2":
						Tilestatus = "Status : " + "Acompte";
						break;
					case "3":
						Tilestatus = "Status : " + "Non Soldée";
						break;

				}
				this.RaisePropertyChanged(x => x.Tilestatus);
				Valider();



			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Builds FilterExpression by combining up to four parts with And: payment status, date
		/// range, the selected group entry and the invoice type. Each part is added only when it
		/// applies, and the tile texts are rebuilt along the way.
		/// </summary>
		void filtercfacture()
		{

			try
			{
				// In grouped mode with no entry selected, the list is emptied instead.
				if (IsGroup && Selectedclient == null) { TileClient = ""; this.RaisePropertyChanged(x => x.TileClient); FilterExpression = m => false; return; }
				System.Linq.Expressions.Expression<Func<cfacture, bool>> filterdate = null;
				System.Linq.Expressions.Expression<Func<cfacture, bool>> filterstate = null;

				MycurrentFilterDate = "";


				var listeetat = new List<int>();

				if (Selectedetats != null)
				{
					foreach (etatbl item in Selectedetats)
					{
						listeetat.Add(item.etatblid);

					}
				}

				switch (Mystatusid)
				{
					case 0:
						filterstate = m => true;
						break;
					case 1:
						// Amounts of 0.09 or less count as zero, so an invoice with netapayer 0.05
						// is "settled" and one with 0.10 is "unsettled".
						filterstate = m => m.netapayer <= 0.09m;
						break;
					case 2:
						// A deposit invoice has something paid in advance that differs from the
						// total by more than 0.09: acompte 100 with totalttc 250 matches, but
						// acompte 250 with totalttc 250 does not.
						filterstate = m => m.acompte > 0 && Math.Abs(m.acompte - m.totalttc) > 0.09m;
						break;
					case 3:
						filterstate = m => m.netapayer > 0.09m;
						break;

				}



				if (this.datedebut.HasValue && this.datefin.HasValue)
				{
					// Both bounds compare whole dates, so an invoice at any time on the end date
					// is still included.
					filterdate = m => m.cfacturedate.Date >= Convert.ToDateTime(datedebut).Date && m.cfacturedate.Date <= Convert.ToDateTime(datefin).Date;
					MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();


				}
				else if (this.datedebut.HasValue)
				{
					filterdate = m => m.cfacturedate.Date >= Convert.ToDateTime(datedebut).Date;
					MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();

				}
				else if (this.datefin.HasValue)
				{
					filterdate = m => m.cfacturedate.Date <= Convert.ToDateTime(datefin).Date;
					MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();

				}





				System.Linq.Expressions.Expression<Func<cfacture, bool>> fullFilter = null;

				if (filterstate != null && filterdate != null)
				{
					fullFilter = And(filterdate, filterstate);



				}
				else if (filterstate != null)
				{
					fullFilter = filterstate;
				}
				else if (filterdate != null)
				{
					fullFilter = filterdate;
				}





				System.Linq.Expressions.Expression<Func<cfacture, bool>> filterclient = null;
				TileClient = "";
				if (IsGroup)
				{
					switch (TypeGroupe)
					{
						case "Client":
							TileClient = "Client :" + Selectedclient.libelle;
							// This point is reached only with a non-null Selectedclient, because
							// the early return above handles the null case in grouped mode.
							filterclient = m => m.clientid == Selectedclient.id;
							fullFilter = And(fullFilter, filterclient);
							break;
						case "Utilisateur":
							TileClient = "User :" + Selectedclient.libelle;
							// Id 0 or below selects invoices that have no user.
							filterclient = m => Selectedclient.id > 0 ? m.userid == Selectedclient.id : m.userid == null;
							fullFilter = And(fullFilter, filterclient);
							break;
						case "Commercial":
							TileClient = "Commercial :" + Selectedclient.libelle;
							filterclient = m => Selectedclient.id > 0 ? m.employeeid == Selectedclient.id : m.employeeid == null;
							fullFilter = And(fullFilter, filterclient);
							break;
						case "Mois":
							int annee = 222;
							int mois = 44;
							// Reverses the month id built in RemplirGroupe: 202403 gives year 2024
							// (first four digits) and month 3 (next two).
							var idmois = Selectedclient.id.ToString();
							annee = Convert.ToInt32(idmois.Substring(0, 4));
							mois = Convert.ToInt32(idmois.Substring(4, 2));
							TileClient = "Mois :" + Selectedclient.libelle;
							filterclient = m => m.cfacturedate.Year == annee && m.cfacturedate.Month == mois;
							fullFilter = And(fullFilter, filterclient);
							break;
					}
				}
				System.Linq.Expressions.Expression<Func<cfacture, bool>> filterType = null;
				if (SelectedTypefacture != null)
				{
					// Only a positive type id adds a condition, so the "Tous" entry (id 0) leaves
					// every type in the list.
					if (SelectedTypefacture.typefactureid > 0)
					{
						filterType = m => m.typefactureid == SelectedTypefacture.typefactureid;
						fullFilter = And(fullFilter, filterType);
					}
				}

				this.RaisePropertyChanged(x => x.TileClient);

				// The base class reacts to the new expression by reloading Entities, which then
				// reach the grid through OnEntitiesAssigned.
				this.FilterExpression = fullFilter;
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(ex.Message);
			}
		}
		/// <summary>
		/// Pushes the reloaded entities into the captured grid, because the grid is not bound
		/// through XAML here.
		/// </summary>
		protected override void OnEntitiesAssigned(Func<cfacture> getSelectedEntityCallback)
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
		protected override void OnFilterExpressionChanged()
		{
			base.OnFilterExpressionChanged();
		}
		[Command]
		public virtual void loadgrid(object obj)
		{
			try
			{
				MyfirstSorting = true;
				if (obj != null)
				{
					if (grid_detail == null)
					{
						grid_detail = (GridControl)obj;

						Affectcolumns(grid_detail, Myviewid, Classename);
						if (grid_detail != null)
						{

							if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
							{

								grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = TypeGroupe != "Client";

							}
							if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
							{

								grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
							}
							if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
							{
								grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";

							}

						}
					}
				}

				// From now on, changes to Myviewid broadcast the refresh message.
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
			try
			{

				string periodefilter = "";

				switch (obj)
				{
					case "0":


						if (SelectedEntity != null)
						{
							if (SelectedEntity.cblid != null)
							{
								var cfactur = SelectedEntity;
								// Grouped printing is used only when mydbinit.ISPrintcfactgroupe
								// is set and the invoice comes from a delivery note (or a ticket,
								// in the next branch).
								bool isgroup = (mydbinit.ISPrintcfactgroupe) ? (SelectedEntity.cblid != null) : false;

								mycalcul.PrintMycfacture(cfactur, isgroup,false,false,false);
							}
							else if (SelectedEntity.cticketid != null)
							{
								mycalcul.PrintMycfacture(SelectedEntity, (mydbinit.ISPrintcfactgroupe) && SelectedEntity.cticketid != null,false,false,false);
							}

							else
							{
								mycalcul.PrintMycfacture(SelectedEntity,false,false,false,false);
							}
						}
						break;
					case "1":
						if (datedebut != null)
						{
							periodefilter = periodefilter + "Periode DU : " + datedebut.Value.ToShortDateString();
						}
						if (datefin != null)
						{
							periodefilter = periodefilter + " AU : " + datefin.Value.ToShortDateString();
						}
						if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
						{

							mycalcul.PrintMycfacturemultiple(new ObservableCollection<cfacture>(((grid_detail.SelectedItems as ObservableCollection<object>)).Select(x => x as cfacture).ToList()));
						}
						else
						{
							mycalcul.PrintMycfacturemultiple(new ObservableCollection<cfacture>(((grid_detail.VisibleItems) as ObservableCollection<object>).Select(x => x as cfacture).ToList()));

						}

						break;
					case "2":
						if (datedebut != null)
						{
							periodefilter = periodefilter + "Periode DU : " + datedebut.Value.ToShortDateString();
						}
						if (datefin != null)
						{
							periodefilter = periodefilter + " AU : " + datefin.Value.ToShortDateString();
						}
						if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
						{
							mycalcul.PrintMycfactureliste(new ObservableCollection<cfacture>(((grid_detail.SelectedItems as ObservableCollection<object>)).Select(x => x as cfacture).ToList()), periodefilter);

						}
						else
						{
							mycalcul.PrintMycfactureliste(new ObservableCollection<cfacture>(((grid_detail.VisibleItems) as ObservableCollection<object>).Select(x => x as cfacture).ToList()), periodefilter);

						}

						break;
					case "3":
						if (datedebut != null)
						{
							periodefilter = periodefilter + "Periode DU : " + datedebut.Value.ToShortDateString();
						}
						if (datefin != null)
						{
							periodefilter = periodefilter + " AU : " + datefin.Value.ToShortDateString();
						}

						if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
						{
							mycalcul.PrintMycfactureliste(new ObservableCollection<cfacture>(((grid_detail.SelectedItems as ObservableCollection<object>)).Select(x => x as cfacture).ToList()), periodefilter, true);

						}
						else
						{
							mycalcul.PrintMycfactureliste(new ObservableCollection<cfacture>(((grid_detail.VisibleItems) as ObservableCollection<object>).Select(x => x as cfacture).ToList()), periodefilter, true);

						}

						break;
					case "4":
						cfacturetresorerieView frm = new cfacturetresorerieView();
						try
						{
							// The dialog is owned by the first MetroWindow found, so it stays in
							// front of the application; if none is found or the lookup fails, it
							// opens without an owner.
							MahApps.Metro.Controls.MetroWindow wind = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
							if (wind != null)
							{
								frm.Owner = wind;
							}
						}
						catch (Exception)
						{

						}

						frm.ShowDialog();
						break;

				}
			}
			catch (Exception ex)
			{

				DXMessageBox.Show(ex.Message);
			}
		}

		bool disposedValue;

		/// <summary>
		/// Disposes mycontext once and clears it; later calls do nothing because disposedValue is
		/// already set.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					this.mycontext?.Dispose();
					this.mycontext = null;
				}


				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
