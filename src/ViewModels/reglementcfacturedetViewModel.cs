/*
 * Manages the payments recorded against one cfacture: creglement rows whose typeid is 0 and whose
 * documentid is the invoice id. Getgridreglementdet loads the list and puts the form into add
 * mode. Setting MyCurrentItem switches the form between a blank new payment (null) and an existing
 * one, copying amounts, exchange rate and lookup ids into view-model properties. The Montantrs,
 * Montantnet and Mycours setters keep Montantglobal and Montantdevise in step.
 * ExecuteSavereglementdet checks totals, may require a scanned withholding document, and writes
 * the payment with its cretenue and detcretenue rows in one transaction. It then reloads the list,
 * the parent cfactureViewModel and the invoice.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using System.Net.Mail;
using Galvalia.Model;
using System.Windows;
using System.Data;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Input;
using System.IO;
using System.Windows.Forms;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using Galvalia.Views;
using FastReport;

using System.ComponentModel;
using System.Data.Common;

namespace Galvalia.ViewModels {
	/// <summary>
	/// Represents the ViewModel for the payments of a cfacture entity.
	/// </summary>
	
	public class reglementcfacturedetViewModel:SingleObjectViewModel<Galvalia.Model.cfacture,long,Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> {
		/// <summary>
		/// Created on first read and kept for the life of the view model. List queries and receipt
		/// loading go through it, while saves and deletes each open their own departmentContext.
		/// </summary>
		private Galvalia.Model.departmentContext _context;
		protected Galvalia.Model.departmentContext mycontext {
			get {
				if(_context == null)
					_context = new Galvalia.Model.departmentContext();
				return _context;
			}
			set {
				_context = value;
			}
		}
		/// <summary>
		/// Creates an instance of reglementcfacturedetViewModel.
		/// </summary>
		/// <param name="unitOfWorkFactory">A factory of the <see cref="IdepartmentContextUnitOfWork"/> instances used as an underlying data model.</param>
		/// <returns>An instance of reglementcfacturedetViewModel type.</returns>
		public static reglementcfacturedetViewModel Create(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
			// ViewModelSource.Create builds the DevExpress POCO proxy, which turns the [Command]
			// methods into commands and makes the virtual properties raise change notifications.
			return ViewModelSource.Create(() => new reglementcfacturedetViewModel(unitOfWorkFactory));
		}
		/// <summary>
		/// Initializes a new instance of the reglementcfacturedetViewModel class.
		/// This constructor is declared protected to avoid undesired instantiation of the reglementcfacturedetViewModel type without the POCO proxy factory.
		/// </summary>
		protected reglementcfacturedetViewModel(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
			: base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cfactures, x => x.cfacturenumero) {
			// This command is built by hand rather than generated, so its enabled state comes from
			// SavereglementdetCanExecute.
			this.SavereglementdetCommand = new RelayCommand(ExecuteSavereglementdet,SavereglementdetCanExecute);
			this.ShowProductsPanel=false;
			 this.Detenabled=true;
			this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
			this.RaisePropertyChanged(vm => vm.Detenabled);
			// Users whose rights carry notupdatereglement get IUpdateDate false.
			IUpdateDate=!mydbinit.CurrentUserdroit.notupdatereglement;
			this.RaisePropertyChanged(vm => vm.IUpdateDate);
		}
		
		public bool IUpdateDate {get; set;}
		[Command]
	  	public void OpenSearchPanel() {
			ShowProductsPanel=true;
			this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
		}
	
		[Command]
	  	public void CloseSearchPanel() {
			ShowProductsPanel=false;
			this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
		}
		private bool _showProductsPanel=true;
		private bool _showinfocheque=true;
		
		private bool _detenabled=true;
		/// <summary>
		/// True means idle. ExecuteSavereglementdet sets it false for the length of a save, and
		/// SavereglementdetCanExecute refuses to run while it is false.
		/// </summary>
		private bool Busy=true;
		public bool ShowProductsPanel { get {return _showProductsPanel;} set {_showProductsPanel=value;}}
		public bool Showinfocheque { get {return _showinfocheque;} set {_showinfocheque=value;}}
		int _TabIndex=0;
		public int TabIndex { get {return _TabIndex;} set {_TabIndex=value;}}
		public bool Detenabled { get {return _detenabled;} set {_detenabled=value;}}
	private SfDataGrid gridreglementdet;

	private decimal _Mycours=1;

	private	void Inpc_PropertyChanged(object sender,
							  System.ComponentModel.PropertyChangedEventArgs e) {
		}
	[Command]
		public void Getgridreglementdet(object obj) {
			try {
				if(obj!=null) {
					gridreglementdet=obj as SfDataGrid;
					remplir_gridreglementdet();
					Selectedreglementdet=new creglement {};
					ISADD=true;
					this.RaisePropertyChanged(vm => vm.ISADD);	
					if(Entity!=null) {
						// Currency fields are shown only when the invoice's deviseid is above 1.
						// For example, deviseid 2 shows them, while null or 1 hides them.
						Showdevise=Entity.deviseid!=null && Entity.deviseid>1;
						this.RaisePropertyChanged(vm => vm.Showdevise);	
					}
					// Going through the setter with null resets the form for a new payment: a
					// blank creglement, a reloaded invoice and amounts taken from netapayer.
					MyCurrentItem=null;
				}
			}
			catch(Exception) { }

		}
		private bool _Showdevise=false;
		public bool Showdevise {
			get {
				return _Showdevise;
			}
			set {
				if(_Showdevise != value) {
					_Showdevise=value;
					this.RaisePropertyChanged(vm => vm.Showdevise);
					
				}
			}
		}
		/// <summary>
		/// Mode ids above 1 show the cheque detail fields and id 1 hides them. A null selection
		/// leaves Showinfocheque as it was.
		/// </summary>
		public Galvalia.Model.modereglement Selectedmode {
			get {
				return this.selectedmode;
			}
			set {
				if(this.selectedmode == value)
					return;
				this.selectedmode=value;
				this.RaisePropertyChanged(x => x.Selectedmode);
				if(value != null) {
					_showinfocheque=value.modereglementid>1;
					this.RaisePropertyChanged(x => x.Showinfocheque);

				}
			}
		}
		public Galvalia.Model.statusreglement Selectedstatus {
			get {
				return this.selectedstatus;
			}
			set {
				if(this.selectedstatus == value)
					return;
				this.selectedstatus=value;
				this.RaisePropertyChanged(x => x.Selectedstatus);
			}
		}
		/// <summary>
		/// Raises a notification even when the value is unchanged. The agencebid of this selection
		/// is written into every cretenue row created on save.
		/// </summary>
		public Galvalia.Model.agenceb Selectedagence {
			get {
				return this.selectedagence;
			}
			set {
				if(this.selectedagence != value) {
					this.selectedagence=value;
				}
				this.RaisePropertyChanged(x => x.Selectedagence);
			}
		}
		/// <summary>
		/// While this flag is true, the Montantrs and Montantnet setters do not recompute
		/// Montantdevise. The Mycours setter holds it only inside itself, and MyCurrentItem holds
		/// it around the add-mode reset.
		/// </summary>
		bool ischangecours=false;
		/// <summary>
		/// A rate of zero is stored as 1, so the later divisions by Mycours cannot divide by zero;
		/// negative values are kept as given. Changing the rate does not recompute Montantdevise by
		/// itself.
		/// </summary>
		public decimal Mycours {
			get {
				return _Mycours;
			}
			set {
				try {
					if(_Mycours != value) {
					ischangecours=true;
					if(value==0)
					_Mycours=1;
					else
					_Mycours=value;
					
					this.RaisePropertyChanged(x => x.Mycours);
					}
				}
				finally {
					ischangecours=false;

				}
			}
		}
	decimal montantdevise;
		public decimal Montantdevise {
			get {
				return montantdevise;
			}
			set {
				if(montantdevise != value) {
					montantdevise=value;
					this.RaisePropertyChanged(x => x.Montantdevise);
				}
			}
		}
		/// <summary>
		/// The lookup list of currencies, which DevExpress builds from the unit of work's devises
		/// collection.
		/// </summary>
		public IEntitiesViewModel<devise> Lookupdevises {
			get { return this.GetLookUpEntitiesViewModel(x=>x.Lookupdevises,x=>x.devises,null); }
		}
	private Galvalia.Model.devise selecteddevise;
		public Galvalia.Model.devise Selecteddevise {
			get {
				return this.selecteddevise;
			}
			set {
				if(this.selecteddevise == value)
					return;
				this.selecteddevise=value;
				this.RaisePropertyChanged(x => x.Selecteddevise);
			}
		}
	private Galvalia.Model.creglement myCurrentItem;

	decimal montantglobal;
		public decimal Montantglobal {
			get {
				return montantglobal;
			}
			set {
				if(montantglobal != value) {
					montantglobal=value;
					this.RaisePropertyChanged(x => x.Montantglobal);
				}
			}
		}
		bool _ISRS=true;
		/// <summary>
		/// Switches withholding on or off and resets Montantrs to match. Off gives 0. On in add
		/// mode gives the invoice's totalrs, or 0 if rspaye is nonzero. On while editing gives the
		/// stored montantrs of the selected payment. Exceptions, for example from a null Entity,
		/// are swallowed.
		/// </summary>
		public bool ISRS {
			 get {return _ISRS;}
			 set {_ISRS=value;
			 this.RaisePropertyChanged(vm => vm.ISRS);
			 try {
				if(!ISRS)
					Montantrs=0;
				else if(this.ISADD) {
					if(Entity.rspaye==0)
						Montantrs=Entity.totalrs;
					else
						Montantrs=0;
				}
				else Montantrs=Selectedreglementdet.montantrs;
				}
				catch(Exception) {
				}
			 }
		}
	decimal montantrs;

		/// <summary>
		/// In add mode the net amount is derived from the invoice. For example, netapayer 1000 and
		/// Montantrs 15 give Montantnet 985, Montantglobal 1000 and Montantdevise 985/Mycours. A
		/// negative net is clamped to 0. While editing, only Montantglobal is recomputed.
		/// </summary>
		public decimal Montantrs {
			get {
				return montantrs;
			}
			set {
				if(montantrs != value) {
					montantrs=value;
					this.RaisePropertyChanged(x => x.Montantrs);
					if(ISADD) {
						Montantnet=Entity.netapayer-Montantrs;
						if(Montantnet<0) Montantnet=0;
						this.RaisePropertyChanged(x => x.Montantnet);
						Montantglobal=Montantnet+Montantrs;
						this.RaisePropertyChanged(x => x.Montantglobal);
						if(!ischangecours) {
							Montantdevise=Montantnet/Mycours;
							this.RaisePropertyChanged(x => x.Montantdevise);

						}
					}
					Montantglobal=Montantnet+Montantrs;
					this.RaisePropertyChanged(x => x.Montantglobal);
				}
			}
		}
	decimal montantnet;
		/// <summary>
		/// Keeps Montantglobal equal to net plus withholding. Unless ischangecours is set, it
		/// converts the net into the payment currency; for example, net 300 at rate 3 gives
		/// Montantdevise 100.
		/// </summary>
		public decimal Montantnet {
			get {
				return montantnet;
			}
			set {
				if(montantnet != value) {
					montantnet=value;
					this.RaisePropertyChanged(x => x.Montantnet);
					Montantglobal=Montantnet+Montantrs;
					this.RaisePropertyChanged(x => x.Montantglobal);
					if(!ischangecours) {
						Montantdevise=Montantnet/Mycours;
						this.RaisePropertyChanged(x => x.Montantdevise);
					}
				}
			}
		}
	[Command]
	public void Printretenue(object obj) {
		try {
			if(ISADD) return;
			if(Selectedreglementdet==null) return;
			if(Selectedmode==null) return;
			var mode=Selectedmode.modereglementid;
			switch(obj.ToString()) {
			case "fretenue": {
					mycalcul.PrintMyCretenue(Selectedreglementdet);
					break;
				}
			case "TraiteCheque":
				break;
			}
		}
		catch(Exception ex) {
			System.Windows.MessageBox.Show(ex.Message);
		}
	}
	[Command]
		public void Printrecu(object obj) {
			try {
				if(ISADD) return;
				if(Selectedreglementdet==null) return;
			var x=Galvalia.Model.creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x=>x.creglementid==Selectedreglementdet.creglementid));
			string montant=ConvertisseurNombreEnLettre.NumberConverted(Math.Round(x.FirstOrDefault().montantnet,3));
			FastReport.Report myreport = new FastReport.Report();
				
			var o=new MyMasterObjectSource();
			o.creglements=new System.Collections.ObjectModel.ObservableCollection<creglement>() {
					x.FirstOrDefault()
				};
				o.paramstring=montant;
				mycalcul.ShowReport(o, "recucreglement");
			
			}
			catch(Exception ex) {
				System.Windows.MessageBox.Show(ex.Message);
			}
		}
	private Galvalia.Model.modereglement selectedmode;
	private Galvalia.Model.statusreglement selectedstatus;
	private Galvalia.Model.agenceb selectedagence;
	/// <summary>
	/// Setting null always runs the add-mode reset, even when the current item is already null. A
	/// non-null value loads that payment for editing, but only if it differs from the current one.
	/// </summary>
	public Galvalia.Model.creglement MyCurrentItem {
			get {
				return this.myCurrentItem;
			}
			set {
				if(value == null) {
					Selectedreglementdet=new creglement {};
					ISADD=true;
					this.RaisePropertyChanged(x => x.ISADD);

					TileEdit="Saisie Reglement:Nouveau";
					// Reloads the invoice so netapayer reflects the payments saved since it was
					// last read.
					LoadEntityByKey(Entity.cfactureid);
					// ISRS false sets Montantrs to 0 through the ISRS setter, so the new payment
					// starts at the full amount still due.
					ISRS=false;
					this.RaisePropertyChanged(x => x.ISRS);
					Mycours=1;
					// Stops Montantnet from computing Montantdevise itself. Montantdevise is set
					// straight to the net below, which matches because the rate was just reset to
					// 1.
					ischangecours=true;
					Montantnet=Entity.netapayer-Montantrs;
					if(Montantnet<0) Montantnet=0;
					Montantdevise=Montantnet;
					this.RaisePropertyChanged(x => x.Montantdevise);
					Mystatusid=Selectedreglementdet.statusreglementid;
					this.RaisePropertyChanged(x => x.Mystatusid);
					Mymodeid=Selectedreglementdet.modereglementid;
					Myagencebid=Selectedreglementdet.agencebid;
					this.RaisePropertyChanged(x => x.Mymodeid);
					this.RaisePropertyChanged(x => x.Myagencebid);
					ischangecours=false;
					Mydeviseid=null;
					this.RaisePropertyChanged(x => x.Mydeviseid);
				}
				// After a null reset the method stops here if the field is already null; otherwise
				// null is stored and notified.
				if(this.myCurrentItem == value)
					return;
				this.myCurrentItem=value;
				this.RaisePropertyChanged(x => x.MyCurrentItem);
				if(MyCurrentItem!=null) {
					// ISADD must be false before Montantrs is assigned, or the Montantrs setter
					// would recompute the net from the invoice's netapayer instead of using the
					// stored montantnet.
					ISADD=false;
					Selectedreglementdet=myCurrentItem;
					Montantrs=Selectedreglementdet.montantrs;
					ISRS=Montantrs>0;
					// Stored rates of zero or below are shown as 1, which keeps the Montantdevise
					// division valid.
					Mycours=Selectedreglementdet.cours;
					if(Mycours<=0) Mycours=1;
					this.RaisePropertyChanged(x => x.Mycours);
					Montantnet=Selectedreglementdet.montantnet;
					Montantdevise=Montantnet/Mycours;
					this.RaisePropertyChanged(x => x.Montantdevise);
					ISADD=false;
					this.RaisePropertyChanged(x => x.ISADD);
					
					Mymodeid=Selectedreglementdet.modereglementid;
					Mystatusid=Selectedreglementdet.statusreglementid;
					Myagencebid=Selectedreglementdet.agencebid;
					Mydeviseid=Selectedreglementdet.deviseid;
					this.RaisePropertyChanged(x => x.Mymodeid);
					this.RaisePropertyChanged(x => x.Mystatusid);
					this.RaisePropertyChanged(x => x.Myagencebid);
					this.RaisePropertyChanged(x => x.Mydeviseid);
					TileEdit="Détails reglement:"+Selectedreglementdet.creglementid.ToString();
				}
			}
		}
		/// <summary>
		/// Raises this class's own PropertyChanged event with the given arguments when it has
		/// subscribers.
		/// </summary>
		protected void OnPropertyChanged(PropertyChangedEventArgs e) {
			PropertyChangedEventHandler ea=PropertyChanged;
			if(ea != null) {
				ea(this,e);
			}
		}
		protected void OnPropertyChanged(string propertyName) {
			this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Reloads the invoice's payments (typeid 0), notifies the grid and resets the form to add
		/// mode. Failures are swallowed and leave the previous list.
		/// </summary>
		private void remplir_gridreglementdet() {
			try {
			_LookUpreglementdets=Galvalia.Model.creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x=>x.typeid==0 && x.documentid==Entity.cfactureid)).ToList();
				this.RaisePropertyChanged(x=>x.LookUpreglementdets);
			MyCurrentItem=null;
			}
			catch(Exception) { }
		}
		[Command]	
		public void Editreglementdet() {
			try {
				ShowProductsPanel=true;
				this.RaisePropertyChanged(vm => vm.ShowProductsPanel);	
			}
				catch(System.Exception ex) {
				this.MessageBoxService.ShowMessage(ex.Message,"",MessageButton.OK,MessageIcon.Error);
			}
		}
		[Command]	
		public void Addreglementdet(object arr) {
			try {
				MyCurrentItem=null;

			ShowProductsPanel=true;
				this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
			}
			catch(System.Exception ex) {
				this.MessageBoxService.ShowMessage(ex.Message,"",MessageButton.OK,MessageIcon.Error);
			}
		}
	private List<creglement> _LookUpreglementdets;

		/// <summary>
		/// Every read queries the database again, so the total check in ExecuteSavereglementdet
		/// sees the payments as currently stored. If the query throws, the previously loaded list
		/// is returned.
		/// </summary>
		public List<creglement> LookUpreglementdets {
			get {
				try {
					_LookUpreglementdets=Galvalia.Model.creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x=>x.typeid==0 && x.documentid==Entity.cfactureid)).ToList();

				}
				catch(Exception) {
					
				}
				return _LookUpreglementdets;
			}
			set {
				_LookUpreglementdets=value;
				this.RaisePropertyChanged(x => x.LookUpreglementdets);
			}
		}
		public bool ShowDetails {get;set;}
		private ObservableCollection<MyReglementInfo> _LookUpsubreglementdets;
		/// <summary>
		/// Builds display rows from the invoice's creglementdet lines. Mode, status and agency
		/// labels are looked up with one query each per line. Net is montant minus montantrs; for
		/// example, 500 - 7.5 gives 492.5. ShowDetails tells whether any row exists. If a lookup
		/// throws, the rows built so far are returned.
		/// </summary>
		public ObservableCollection<MyReglementInfo> LookUpSubreglementdets {
			get {
				try {
					var x=Galvalia.Model.creglementdet.GetcreglementdetInfo(mycontext.creglementdets.Where(x=>x.documentid==Entity.cfactureid && x.typeid==0));
				_LookUpsubreglementdets=new ObservableCollection<MyReglementInfo>();
				if(x.Any()) {
					var myclients=mycontext.agencebs;
					var mymodes=mycontext.modereglements;
					var mystatus=mycontext.statusreglements;
					foreach(var item in x) {
						var _mode=mymodes.Where(x=>x.modereglementid==item.creglement.modereglementid).FirstOrDefault().libelle;
						var _status=mystatus.Where(x=>x.statusreglementid==item.creglement.statusreglementid).FirstOrDefault().libelle;
						var _agence=myclients.Where(x=>x.agencebid==item.creglement.agencebid).FirstOrDefault().libelle;
						_LookUpsubreglementdets.Add(new MyReglementInfo {
							MyDocumentReglementInfoid=Entity.cfactureid,
								id=item.creglementdetid,
								numero=Entity.cfacturenumero,
								date=item.creglement.date,
								montant=item.montant,
								montantrs=item.montantrs,
								montantnet=item.montant-item.montantrs,
								mode=_mode,
								status=_status,
								agence=_agence,
								echeance=item.creglement.echeance

						});
					}
				}
				ShowDetails=mycalcul.Count(_LookUpsubreglementdets)>0;
				this.RaisePropertyChanged(vm => vm.ShowDetails);
				}
				catch(Exception) {
					
				}
				return _LookUpsubreglementdets;
			}
			
		}
	private creglement selectedreglementdet;

		/// <summary>
		/// Either the payment being edited or the blank creglement for a new one. Save reads date,
		/// echeance, numero and the other text fields from it.
		/// </summary>
		public creglement Selectedreglementdet {
			get {
				return this.selectedreglementdet;
			}
			set {
				if(this.selectedreglementdet == value)
					return;
				this.selectedreglementdet=value;
				this.RaisePropertyChanged(x => x.Selectedreglementdet);
				
			}
		}

	public virtual string TileEdit {get;set;}
	public virtual string Tilereglementdet {get;set;}
	/// <summary>
	/// True while a new payment is being entered. This property does not notify by itself, so
	/// callers raise the change.
	/// </summary>
	public bool ISADD {get; set;}
	public virtual bool ISADD2 {get; set;}
	public ICommand SavereglementdetCommand {get;set;}

	[Command]
		public void Afficherreglementdet(object obj) {
			try {
				
				RefreshLookUpCollections(true);
				
			}
			catch(Exception) {
				
			}
		}
		int mymodeid;
		/// <summary>
		/// In add mode, choosing mode 1 sets status 2 and any other mode sets status 1. While
		/// editing, the status is left as it is. Because the setter ignores unchanged values, the
		/// default applies only when the mode actually changes.
		/// </summary>
		public int Mymodeid {
			get {
				return mymodeid;
			}
			set {
				if(mymodeid == value)
					return;
				mymodeid=value;
				this.RaisePropertyChanged(x => x.Mymodeid);
			if(ISADD) {
				if(Mymodeid==1) {
					Mystatusid=2;
					this.RaisePropertyChanged(x => x.Mystatusid);

				}
				else {
					Mystatusid=1;
					this.RaisePropertyChanged(x => x.Mystatusid);

				}
			}
			}
		}
	/// <summary>
	/// Currency of the payment; the add-mode reset sets it to null.
	/// </summary>
	int? _Mydeviseid;

		public int? Mydeviseid {
			get {
				return _Mydeviseid;
			}
			set {
				if(_Mydeviseid == value)
					return;
				_Mydeviseid=value;
				this.RaisePropertyChanged(x => x.Mydeviseid);

			}
		}

	int myagencebid;
		public int Myagencebid {
			get {
				return myagencebid;
			}
			set {
				if(myagencebid == value)
					return;
				myagencebid=value;
				this.RaisePropertyChanged(x => x.Myagencebid);
			}
		}
	int mystatusid;
		public int Mystatusid {
			get {
				return mystatusid;
			}
			set {
				if(mystatusid == value)
					return;
				mystatusid=value;
				this.RaisePropertyChanged(x => x.Mystatusid);
			}
		}
		public virtual byte[ ] Myimage {get; set;}
		cfactureViewModel ParentViewModel;		
		/// <summary>
		/// Saves the form in one of three ways: a new payment with withholding control, a new
		/// payment without it, or an edit of an existing payment. Each way runs in its own
		/// transaction on a new departmentContext. The list and invoice are refreshed only when no
		/// exception escapes and no check returned early.
		/// </summary>
		private void ExecuteSavereglementdet(object o) {
			bool r=false;
			Busy=false;
			try {
				// Edits are blocked for users with notupdatereglement, but new payments are still
				// allowed.
				if(!ISADD && mydbinit.CurrentUserdroit.notupdatereglement) {
					DXMessageBox.Show("Modification non autorisé");
					return;
				}
				Myimage=null;
				Montantglobal=Montantnet+Montantrs;
				this.RaisePropertyChanged(x => x.Montantglobal);
			if(ISADD) {
				// Existing payments and the new one are converted by dividing by their rates, and
				// may exceed totalttc by at most 0.009. For example, with totalttc 1000 and 600
				// already paid at rate 1, a new 400.005 passes but 401 is refused.
				if((LookUpreglementdets!=null) &&
					((LookUpreglementdets.Sum(x=>x.montant/x.cours)+Montantglobal/Mycours-Entity.totalttc)>new decimal(0.009))) {
					DXMessageBox.Show("Montant non valide");
					return;
				}
				// With control enabled and withholding on, a payment not marked retenuevalide asks
				// for confirmation. Yes sets x false, which saves without a scan through the
				// branch below; otherwise a scan is required.
				if(mydbinit.IScontrolretenue && ISRS) {
					var mes="Retenue non validé  Voulez vous continuer ? ";
					var x=true;
					if(!Selectedreglementdet.retenuevalide) {
						if(DXMessageBox.Show("Attention",mes,System.Windows.MessageBoxButton.YesNo,System.Windows.MessageBoxImage.Hand)!=System.Windows.MessageBoxResult.Yes)
							return;
						else 
							x=false;
					}
					if(x) {
						// The scan window is modal, and its image is captured when it closes.
						// Without an image the save stops before anything is written.
						var myscanretenueview=new scanretenueView();
						myscanretenueview.WindowState=System.Windows.WindowState.Maximized;
						myscanretenueview.Closed+=(sender,e) => {
							Myimage=myscanretenueview.Myimage;

						};
						myscanretenueview.ShowDialog();
						if(Myimage==null) {
							DXMessageBox.Show("Scan Retenue non valide");
							return;
						}
						
						// The payment is saved first so its generated creglementid can be used by
						// the withholding rows.
						using(var context=new departmentContext()) {
							try {
								context.Database.BeginTransaction();
								var mycreglement=context.creglements.Add(new creglement {
									clientid=Entity.clientid,
									siteid=mydbinit.mysite.siteid,
									date=Selectedreglementdet.date,
									echeance=Selectedreglementdet.echeance,
									montant=Montantglobal,
									modereglementid=Mymodeid,
									statusreglementid=Mystatusid,
									numero=Selectedreglementdet.numero,
									raisonreglement=Selectedreglementdet.raisonreglement,
									agencereglement=Selectedreglementdet.agencereglement,
									telreglement=Selectedreglementdet.telreglement,
									observation=Selectedreglementdet.observation,
									description=Selectedreglementdet.description,
									documentid=Entity.cfactureid,
									typeid=0,
									montantrs=Montantrs,
									montantnet=Montantnet,
									agencebid=Myagencebid,
									retenuevalide=Myimage!=null,
									cours=Mycours,
									deviseid=Mydeviseid
								});
								context.SaveChanges();
								// The gross base is withholding divided by the rate in percent.
								// For example, 15 at tauxrs 1.5 gives 1000; a rate of 0 gives 0.
								if(Montantrs>0) {
									var taux=Entity.tauxrs;
									var montantbrut=(taux>0) ? (Montantrs/(taux/100)) : 0;
									var mycretenue=context.cretenues.Add(new cretenue {
										clientid=Entity.clientid,
										agencebid=Selectedagence.agencebid,
										date=Selectedreglementdet.date,
										montantbrut=montantbrut,
										tauxrs=taux,
										montant=Montantrs,
										creglementid=mycreglement.Entity.creglementid,
										multipleid=mycreglement.Entity.creglementid,
										statusreglementid=mycreglement.Entity.statusreglementid
									});
									context.SaveChanges();
									var myretenue=mycretenue.Entity;
									decimal _montantrs=Montantrs;
									decimal _montant=0;
									if(_montantrs>0.01m) {
										// Spreads the withholding over the client's open invoices
										// that have unpaid withholding, oldest date then lowest
										// number first. Each invoice gets the smaller of its
										// totalrs and what remains, and the loop stops once
										// nothing remains. For example, 25 over invoices with
										// totalrs 10 and 20 gives 10 and 15.
										var listcfacture=context.cfactures.Where(x => x.clientid == Entity.clientid && x.totalrs>0 && x.netapayer>0.01m && x.rspaye==0).OrderBy(x => x.cfacturedate).ThenBy(x=>x.cfacturenumero);
										foreach(var item in listcfacture) {
											if(item.totalrs<=_montantrs)  _montant=item.totalrs;
											else _montant=_montantrs;
											context.detcretenues.Add(new detcretenue {
												cretenueid=myretenue.cretenueid,
												clientid=Entity.clientid,
												montantbrut=item.totalttc,
												tauxrs=taux,
												montant=_montant,
												cfactureid=item.cfactureid,
												statusreglementid=myretenue.statusreglementid,
												creglementid=myretenue.creglementid
											});
											_montantrs=_montantrs-_montant;
											if(_montantrs<=0) break;
										}
										context.SaveChanges();
								}
							}
							// Marks the invoice as having a validated withholding. This raw SQL
							// runs inside the same transaction as the inserts.
							context.Database.ExecuteSqlRaw("update cfactures set retenuevalide=true where cfactureid={0}",Entity.cfactureid);
							context.SaveChanges();
							// The attachment is linked to the client's payment with the highest
							// creglementid.
							var mycreglementid=context.creglements.Where(x => x.clientid == Entity.clientid).OrderByDescending(x=>x.creglementid).FirstOrDefault().creglementid;
							context.piecejointes.Add(new piecejointe {
								clientid=Entity.clientid,
								typeid=500,
								libelle="Retenue",
								image=Myimage,
								documentid=Entity.cfactureid,
								reglementid=mycreglementid
							});
							context.SaveChanges();

							context.Database.CommitTransaction();
							}
							catch(Exception ex) {
								// The error is shown but not rethrown, so the method still goes on
								// to reload the list and the parent.
								context.Database.RollbackTransaction();
								DXMessageBox.Show(ex.Message);
							}
						}
					}
					else {
						// The confirmed-without-scan path makes the same inserts and allocation,
						// but neither updates the invoice flag nor stores an attachment.
						using(var context=new departmentContext()) {
							try {
								context.Database.BeginTransaction();
								var mycreglement=context.creglements.Add(new creglement {
									clientid=Entity.clientid,
									siteid=mydbinit.mysite.siteid,
									date=Selectedreglementdet.date,
									echeance=Selectedreglementdet.echeance,
									montant=Montantglobal,
									modereglementid=Mymodeid,
									statusreglementid=Mystatusid,
									numero=Selectedreglementdet.numero,
									raisonreglement=Selectedreglementdet.raisonreglement,
									agencereglement=Selectedreglementdet.agencereglement,
									telreglement=Selectedreglementdet.telreglement,
									observation=Selectedreglementdet.observation,
									description=Selectedreglementdet.description,
									documentid=Entity.cfactureid,
									typeid=0,
									montantrs=Montantrs,
									montantnet=Montantnet,
									agencebid=Myagencebid,
									retenuevalide=Myimage!=null,
									cours=Mycours,
									deviseid=Mydeviseid
								});
								context.SaveChanges();
								if(Montantrs>0) {
									var taux=Entity.tauxrs;
									var montantbrut=(taux>0) ? (Montantrs/(taux/100)) : 0;
									var mycretenue=context.cretenues.Add(new cretenue {
										clientid=Entity.clientid,
										agencebid=Selectedagence.agencebid,
										date=Selectedreglementdet.date,
										montantbrut=montantbrut,
										tauxrs=taux,
										montant=Montantrs,
										creglementid=mycreglement.Entity.creglementid,
										multipleid=mycreglement.Entity.creglementid,
										statusreglementid=mycreglement.Entity.statusreglementid
									});
									context.SaveChanges();
									var myretenue=mycretenue.Entity;
									decimal _montantrs=Montantrs;
									decimal _montant=0;
									if(_montantrs>0.01m) {
										var listcfacture=context.cfactures.Where(x => x.clientid == Entity.clientid && x.totalrs>0 && x.netapayer>0.01m && x.rspaye==0).OrderBy(x => x.cfacturedate).ThenBy(x=>x.cfacturenumero);
										foreach(var item in listcfacture) {
											if(item.totalrs<=_montantrs)  _montant=item.totalrs;
											else _montant=_montantrs;
											context.detcretenues.Add(new detcretenue {
												cretenueid=myretenue.cretenueid,
												clientid=Entity.clientid,
												montantbrut=item.totalttc,
												tauxrs=taux,
												montant=_montant,
												cfactureid=item.cfactureid,
												statusreglementid=myretenue.statusreglementid,
												creglementid=myretenue.creglementid
											});
											_montantrs=_montantrs-_montant;
											if(_montantrs<=0) break;
										}
										context.SaveChanges();
								}
							}
							context.Database.CommitTransaction();
							}
							catch(Exception ex) {
								context.Database.RollbackTransaction();
								DXMessageBox.Show(ex.Message);
							}

						}
					}

				}
				else {
					// Without withholding control, the ids come from Selectedmode, Selectedstatus
					// and Selectedagence rather than from the Mymodeid, Mystatusid and Myagencebid
					// fields. The whole withholding is booked on this invoice in one detcretenue.
					using(var context=new departmentContext()) {
						try {
							context.Database.BeginTransaction();
							var mycreglement=context.creglements.Add(new creglement {
									clientid=Entity.clientid,
									siteid=mydbinit.mysite.siteid,
									date=Selectedreglementdet.date,
									echeance=Selectedreglementdet.echeance,
									montant=Montantglobal,
									modereglementid=Selectedmode.modereglementid,
									statusreglementid=Selectedstatus.statusreglementid,
									numero=Selectedreglementdet.numero,
									raisonreglement=Selectedreglementdet.raisonreglement,
									agencereglement=Selectedreglementdet.agencereglement,
									telreglement=Selectedreglementdet.telreglement,
									observation=Selectedreglementdet.observation,
									description=Selectedreglementdet.description,
									documentid=Entity.cfactureid,
									typeid=0,
									montantrs=Montantrs,
									montantnet=Montantnet,
									agencebid=Selectedagence.agencebid,
									retenuevalide=Selectedreglementdet.retenuevalide,
									cours=Mycours,
									deviseid=Mydeviseid
								});
							context.SaveChanges();
							context.SaveChanges();
							if(Montantrs>0) {
								var taux=Entity.tauxrs;
								var montantbrut=(taux>0) ? (Montantrs/(taux/100)) : 0;
								var mycretenue=context.cretenues.Add(new cretenue {
									clientid=Entity.clientid,
									agencebid=Selectedagence.agencebid,
									date=Selectedreglementdet.date,
									montantbrut=montantbrut,
									tauxrs=taux,
									montant=Montantrs,
									creglementid=mycreglement.Entity.creglementid,
									multipleid=mycreglement.Entity.creglementid,
									statusreglementid=mycreglement.Entity.statusreglementid
								});
								context.SaveChanges();
								var mydetcretenue=context.detcretenues.Add(new detcretenue {
									cretenueid=mycretenue.Entity.cretenueid,
									clientid=Entity.clientid,
									montantbrut=montantbrut,
									tauxrs=taux,
									montant=Montantrs,
									cfactureid=Entity.cfactureid,
									statusreglementid=mycretenue.Entity.statusreglementid,
									creglementid=mycretenue.Entity.creglementid
								});
								context.SaveChanges();
							}
							context.Database.CommitTransaction();
						}
						catch(Exception) {
							// Rethrowing sends the error to the outer catch, which shows it and
							// skips the reload.
							context.Database.RollbackTransaction();
							throw;
						}
					}
				}
			}
			else {
				// The previous amount of this payment is swapped for the new one, both divided by
				// their rates, and the result must stay within totalttc. For example, acompte 800,
				// old 300 at rate 1 and new 450 give 950, which passes against 1000.
				if((Entity.acompte+Montantglobal/Mycours-Selectedreglementdet.montant/Selectedreglementdet.cours)>Entity.totalttc) {
					System.Windows.MessageBox.Show("Montant non valide");
					return;
				}
				bool x=true;
				// A scan is asked for only when the stored row is not yet retenuevalide. If the
				// database copy is already validated, the user just confirms.
				if(mydbinit.IScontrolretenue && ISRS && Selectedreglementdet.retenuevalide) {
					var m=mycontext.creglements.Where(x=>x.creglementid==Selectedreglementdet.creglementid).FirstOrDefault();
					if(m!=null && m.retenuevalide)
						x=false;
					if(x) {
						var myscanretenueview=new scanretenueView();
						myscanretenueview.WindowState=System.Windows.WindowState.Maximized;
						myscanretenueview.Closed+=(sender,e) => {
							Myimage=myscanretenueview.Myimage;
						};
						myscanretenueview.ShowDialog();
						if(Myimage==null) {
							DXMessageBox.Show("Scan Retenue non valide");
							return;
						}
					}
					else {
						var mes="Retenue non validé  Voulez vous continuer ? ";
						if(DXMessageBox.Show("Attention",mes,System.Windows.MessageBoxButton.YesNo,System.Windows.MessageBoxImage.Hand)!=System.Windows.MessageBoxResult.Yes)
							return;
					}
				}
				using(var context=new departmentContext()) {
					try {
						context.Database.BeginTransaction();
						// An attachment is stored only when a new scan was taken in this save.
						if(x && Myimage!=null) {
							context.piecejointes.Add(new piecejointe {
								clientid=Entity.clientid,
								typeid=500,
								libelle="Retenue",
								image=Myimage,
								documentid=Entity.cfactureid,
								reglementid=Selectedreglementdet.creglementid
							});
						}
						// Keeps the old withholding so the rows below are rebuilt only when the
						// amount changed.
						var _montantrssave=Selectedreglementdet.montantrs;
						Selectedreglementdet.modereglementid=Mymodeid;
						Selectedreglementdet.statusreglementid=Mystatusid;
						Selectedreglementdet.agencebid=Myagencebid;
						Selectedreglementdet.montant=Montantglobal;
						Selectedreglementdet.montantrs=Montantrs;
						Selectedreglementdet.montantnet=Montantnet;
						Selectedreglementdet.deviseid=Mydeviseid;
						Selectedreglementdet.cours=Mycours;
						// The detached payment is attached as Modified, so all of its columns are
						// written from the form values.
						context.creglements.Attach(Selectedreglementdet);
						context.Entry(Selectedreglementdet).State=Microsoft.EntityFrameworkCore.EntityState.Modified;
						context.SaveChanges();
						var myreglement=context.creglements.FirstOrDefault(x=>x.creglementid==Selectedreglementdet.creglementid);
						// A changed withholding deletes the existing cretenue. If the new amount
						// is positive, a fresh cretenue is created with one detcretenue on this
						// invoice.
						if(Montantrs!=_montantrssave) {
							var mycretenue=context.cretenues.FirstOrDefault(x=>x.creglementid==Selectedreglementdet.creglementid);
							if(mycretenue!=null) {
								context.cretenues.Remove(mycretenue);
								context.SaveChanges();
							}
						}
						if(Montantrs>0 && Montantrs!=_montantrssave) {
							var taux=Entity.tauxrs;
							var montantbrut=(taux>0) ? (Montantrs/(taux/100)) : 0;
							var mycretenue=context.cretenues.Add(new cretenue {
								clientid=Entity.clientid,
								agencebid=Selectedagence.agencebid,
								date=Selectedreglementdet.date,
								montantbrut=montantbrut,
								tauxrs=taux,
								montant=Montantrs,
								creglementid=Selectedreglementdet.creglementid,
								multipleid=Selectedreglementdet.creglementid,
								statusreglementid=Selectedreglementdet.statusreglementid
							});
							context.SaveChanges();
							var myretenue=mycretenue.Entity;
							var mydetcretenue=context.detcretenues.Add(new detcretenue {
								cretenueid=myretenue.cretenueid,
								clientid=Entity.clientid,
								montantbrut=montantbrut,
								tauxrs=taux,
								montant=Montantrs,
								cfactureid=Entity.cfactureid,
								statusreglementid=myretenue.statusreglementid,
								creglementid=myretenue.creglementid
							});
							context.SaveChanges();
						}
					context.Database.CommitTransaction();
					}
					catch(Exception) {
						context.Database.RollbackTransaction();
						throw;
					}
				}
			}
			// Reached only when no check returned early and no exception escaped.
			r=true;
		}
		catch(Exception ex) {
			System.Windows.MessageBox.Show(ex.Message);
		}
		finally {
			Busy=true;
		}
		Busy=true;
		// Reloading the list also resets the form to a new payment. The parent invoice view and
		// this invoice are refreshed so the totals include the saved payment.
		if(r) {
			remplir_gridreglementdet();
			(((ISupportParentViewModel)this).ParentViewModel as cfactureViewModel).myrefresh();
			LoadEntityByKey(Entity.cfactureid);
		}
	}
	/// <summary>
	/// The save command needs a payment in the form, a positive total and no save already running.
	/// </summary>
	private bool SavereglementdetCanExecute(object o) {
		if(Selectedreglementdet==null || Montantglobal<=0 || !Busy) return false;
		return true;
	}
	[Command]	
	public void Refreshreglementdet(object arr) {
		try {
			remplir_gridreglementdet();
			MyCurrentItem=null;
		}
		catch(Exception ex) {
			System.Windows.MessageBox.Show(ex.Message,"",MessageBoxButton.OK,MessageBoxImage.Error);
		}
	}
	[Command]	
	public void Deletereglementdet(object arr) {
		try {
			if(myCurrentItem==null) return;
			if(!mydbinit.verifdroitbyname("deletereglementvente")) {
					DXMessageBox.Show("Suppression non autorisé");
					return;
			}
			if(DXMessageBox.Show("Confirmation",Localization.ViewResources.Confirmation_Delete_row,System.Windows.MessageBoxButton.YesNo)==System.Windows.MessageBoxResult.No) return;
			using(var context=new Model.departmentContext()) {
				var myitem=context.creglements.Where(x=>x.creglementid==myCurrentItem.creglementid).FirstOrDefault();
				if(myitem!=null) {
					context.creglements.Remove(myitem);
					context.SaveChanges();
				}
			}
			remplir_gridreglementdet();
			MyCurrentItem=null;
			(((ISupportParentViewModel)this).ParentViewModel as cfactureViewModel).myrefresh();
			LoadEntityByKey(Entity.cfactureid);
			MyCurrentItem=null;
		}
		catch(Exception ex) {
			System.Windows.MessageBox.Show(ex.Message,"",MessageBoxButton.OK,MessageBoxImage.Error);
		}
	}
		/// <summary>
		/// Lookup lists for agencies, payment modes and statuses, built by DevExpress from the unit
		/// of work.
		/// </summary>
		public IEntitiesViewModel<agenceb> Lookupagences {
			get { return this.GetLookUpEntitiesViewModel(x=>x.Lookupagences,x=>x.agencebs,null); }
		}
		public IEntitiesViewModel<modereglement> Lookupmode {
			get { return this.GetLookUpEntitiesViewModel(x=>x.Lookupmode,x=>x.modereglements,null); }
		}
		public IEntitiesViewModel<statusreglement> Lookupstatus {
			get { return this.GetLookUpEntitiesViewModel(x=>x.Lookupstatus,x=>x.statusreglements,null); }
		}
	}
}
