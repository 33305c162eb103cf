/*
 * Drives the edit screen of one purchase receipt (an fbl record and its detfbl lines) on top of a
 * DevExpress single-object view model. The header is bound through My* properties that write
 * straight into Entity. The lines are edited either in a grid held in Listedets or in a navigated
 * detail frame, chosen by mydbinit.saisiegridrow. Line changes go through addrowdet, editrowdet,
 * deleterowdet and the two importers, which work in their own departmentContext and then reload
 * the view through remplirgriddet and myrefresh; added and edited lines can also push new prices
 * into the product through updateprixprod. OnEntityChanged compares the mode and site with the
 * values kept from the previous load and rewrites the lines through recalculdet or recalculsite
 * when they differ, and Transfert turns the receipt into a purchase invoice in one transaction.
 */
using DevExpress.Data.Async.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dapper;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Galvalia.Views.Stock;
using Syncfusion.XlsIO;
using System.Windows.Documents;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Windows.Threading;

namespace Galvalia.ViewModels {
    public class fblViewModel : SingleObjectViewModel<fbl, long, IdepartmentContextUnitOfWork>
    {
		public System.Windows.WindowState WindowState { get; set; }

        private bool _isloaded = false;
        /// <summary>
        /// Mode id recorded at the end of the last OnEntityChanged, or by myrefresh just before a
        /// reload. The value 0 means no earlier mode is known, so the first load of a receipt never
        /// triggers recalculdet.
        /// </summary>
        private int ancienmodeid = 0;
        /// <summary>
        /// Site id kept the same way as ancienmodeid. OnEntityChanged compares it with Mysiteid to
        /// decide on recalculsite, and SaveCore compares it to refuse a site change on a
        /// transferred receipt.
        /// </summary>
        private int anciensiteid;
		/// <summary>
		/// Extensions accepted by the spreadsheet branch of the importers; the importers add the
		/// three entries before the file dialog opens and test the chosen file's extension against
		/// the list.
		/// </summary>
		private List<String> exeltype = new List<string>();
        private String lot = "";
        /// <summary>
        /// Read once per instance from the mydefaultconfigs entry named modeupdateproduit, and 0
        /// when that entry is missing. With 0, updateprixprod leaves the product untouched; the
        /// values 1, 2, 3, 4 and 33 select its update branches.
        /// </summary>
        private int modeupdateproduit = mydbinit.mydefaultconfigs.Where(x=>x.paramintname== "modeupdateproduit").FirstOrDefault() != null ? Convert.ToInt32(mydbinit.mydefaultconfigs.Where(x => x.paramintname == "modeupdateproduit").FirstOrDefault().paramintvalue) : 0;
        /// <summary>
        /// Progress window used by the importers. It is static, so it is shared by all instances;
        /// an import creates a new one before opening the file dialog and closes it in its finally
        /// block.
        /// </summary>
        static ProgressDialog pb;

		[DevExpress.Mvvm.DataAnnotations.Command]
		public void Print()
		{
		}
		/// <summary>
		/// Creates the view model through ViewModelSource so that the DevExpress POCO proxy is
		/// built, which turns the [Command] methods into commands and makes the virtual properties
		/// such as TileEdit raise change notification.
		/// </summary>
		public static fblViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null,ViewModelInitInfo parametre =null,string docid = null)
        {
            return ViewModelSource.Create(() => new fblViewModel(unitOfWorkFactory,parametre,docid));
        }
        /// <summary>
        /// A null factory falls back to the default of UnitOfWorkSource. The base gets the fbls
        /// repository and uses fblnumero as the entity's display value.
        /// </summary>
        protected fblViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null,ViewModelInitInfo parametre =null,string docid=null) : 
            base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fbls, x => x.fblnumero)
        {
			// The view opens on the first tab. parametre carries the primary key of an existing
			// receipt, or none for a new one, and reaches the base through OnParameterChanged; the
			// docid passed in is stored as the document id.
			SelectedIndex = 0;
			OnParameterChanged(parametre);
			Docid = docid;
            // True when the configured heightrow2 is positive, false for zero or below.
            Mywidhrow2 = mydbinit.heightrow2 > 0 ? true : false;
        }


		[DevExpress.Mvvm.DataAnnotations.Command]
		public void ShowMyJournal(long? prid = null)
		{
			try
			{
				// A null id or an id absent from LookUpproduits, which holds purchasable products
				// only, leaves without opening anything.
				if (prid == null)
				{ return; }
				global::Galvalia.Model.produitsview myProd = LookUpproduits.Where(x => x.produitid == prid).FirstOrDefault();
                if (myProd == null)
                {
                    return;
                }
				// The history window receives this receipt's id, type id 15, a title with the
				// product label, the product id and the current supplier. ShowDialog blocks until
				// the window closes, and any error here is swallowed.
				historiqueproduitView win = new historiqueproduitView(null);
				Dictionary<string, object> myparams = new Dictionary<string, object>();
				myparams.Add("documentid", Entity.fblid);
				myparams.Add("typeid", 15);
				myparams.Add("Mytitle", "Historique Achat : "+ myProd.produitlibelle);
				myparams.Add("prodid", prid);
				myparams.Add("fournisseurid", Myfournisseurid);
				win.getparams(myparams);
				win.ShowDialog();
			}
			catch (Exception)
			{

			}
		}

        public Boolean Nochangemodestock { get; set; }
        public Boolean Mywidhrow2 { get; set; }

		[DevExpress.Mvvm.DataAnnotations.Command]
		public void ShowMasterremise()
        {


            // Gathers the receipt totals for the global discount dialog. mytimbre is never
            // assigned after its declaration here, so it stays 0 in every formula below.
            try
            {
                Int64 mynumero = 0;
                decimal mytrainet = 0, mytht = 0, myremise = 0, myvremise = 0, mytimbre = 0, mytrainetttc = 0, myht = 0, myvremisettc = 0;
                string mytitle = null;

                global::Galvalia.Model.fbl Initiale = Entity;
                mynumero = Initiale.fblnumero;
                mytrainetttc = Initiale.totalttc;
                mytht = Initiale.totalnetht;
                myremise = Initiale.remise;
                myvremise = Initiale.vremise;
                myht = Initiale.totalbrutht;
                IQueryable<detfbl> mydets = from x in mycontext.detfbls.AsNoTracking()
                                            where x.fblid == Entity.fblid
                                            select x;
                // With a discount rate set, the gross TTC is rebuilt from the lines' totalttc sum;
                // without one, the gross is taken to equal the net TTC, which makes the discount
                // amount 0.
                if (myremise > 0)
                {
                    mytrainet = mydets.Sum(x => x.totalttc) + mytimbre;
                }
                else
                {
                    mytrainet = mytrainetttc;
                }
                // Example: lines summing to 120 TTC and a stored totalttc of 108 give myvremisettc
                // = 120 - 108 - 0 = 12.
                myvremisettc = mytrainet - mytrainetttc - mytimbre;
                mytitle = "BL";

                // A receipt still numbered 0 opens no dialog.
                if (mynumero != 0)
                {
                    masterremise win = new masterremise();
                    masterremiseViewModel myvm = new masterremiseViewModel(win);
                    Dictionary<string, object> myparams = new Dictionary<string, object>();
                    myparams.Add("documentid",Entity.fblid);
                    myparams.Add("Mytitle", mytitle + " Achat N° : " + mynumero.ToString());
                    myparams.Add("Myinitnet",mytrainetttc);
                    myparams.Add("Myinitbrutnet", mytrainet);
                    myparams.Add("Myinithtnet", mytht);
                    myparams.Add("Myinitpremise", myremise);
                    myparams.Add("Myinitvremise", myvremise);
                    myparams.Add("Myvremisettc", myvremisettc);
                    myparams.Add("typeid", 15);
                    myparams.Add("Myinittimbre", mytimbre);
                    myparams.Add("Myinitht", myht);
                    myparams.Add("Mycorrection", Entity.correction);

                    myvm.getparams(myparams);
                    win.DataContext = myvm;
                    // The dialog can change the receipt's totals, so on close Rr_Closed reloads
                    // the entity and forces the detail view to rebuild.
                    win.Closed += Rr_Closed;
                    win.ShowDialog();
                }
            }
            catch (Exception)
            {
            }


        }

      /// <summary>
      /// Close handler shared by the discount and email dialogs. It reloads the receipt, then
      /// clears Loadeddetail so that EditOrder(0) rebuilds the grid or the detail frame instead of
      /// skipping it as already loaded.
      /// </summary>
      private void Rr_Closed(object sender, EventArgs e)
		{
			try
            {
                myrefresh();
                Loadeddetail = false;
                EditOrder(0);


            }
            catch (Exception)
            {
            }
           
            
		}
		[DevExpress.Mvvm.DataAnnotations.Command]
		public void MyPrint(object obj)
        {
            try
            {

				// Only the exact parameter etat_blsansprix sends true as the second argument of
				// PrintMyfbl; null or any other value sends false. A print error is shown in a
				// message box.
				if (obj != null && obj.ToString() == "etat_blsansprix")
				{
					mycalcul.PrintMyfbl(Entity, true, false);
				}
				else
				{
					mycalcul.PrintMyfbl(Entity, false, false);
				}

			}
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
		[DevExpress.Mvvm.DataAnnotations.Command]
		public void SendEmail()
        {
            try
            {
				// The email window is prefilled with the receipt id, type id 15, a title and
				// subject built from the receipt number, and the supplier id. Closing it runs
				// Rr_Closed, which reloads the receipt and the detail view.
				masteremail win = new masteremail();
                masteremailViewModel myvm = new masteremailViewModel(win);
                Dictionary<string, object> myparams = new Dictionary<string, object>();
                myparams.Add("documentid", Entity.fblid);
                myparams.Add("Mytitle", "Envoi Email BL Achat N° : " + Entity.fblnumero.ToString());
                myparams.Add("typeid", 15);
                myparams.Add("Myobjet", "BL N° : " + Entity.fblnumero.ToString());
                myparams.Add("fournisseurid", Entity.fournisseurid);
                myvm.getparams(myparams);
                win.DataContext = myvm;
                win.Closed += Rr_Closed;
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
		[DevExpress.Mvvm.DataAnnotations.Command]
		public void Cloner(object obj)
        {
            try
            {
				// The clone window receives the receipt id under the key fbl together with the
				// site, and opens maximized. When it closes, myrefreshTab reloads the header and
				// the lines so the view shows what is stored afterwards.
				clonageView win = new clonageView(new Dictionary<string, object> { { "fbl", Entity.fblid }, { "siteid",Entity.siteid } });
				win.WindowState = WindowState.Maximized;
				win.Closed += (object sender, EventArgs e) => 
				{
					myrefreshTab();
				};
				win.ShowDialog();
            }
			catch (Exception ex) { DXMessageBox.Show("Erreur", ex.Message); }
        }

		protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
		/// <summary>
		/// Supplier balance and due value, filled from the fournisseurs table by myrefresh and by
		/// the Myfournisseurid setter. These are plain properties, so each writer raises the change
		/// itself.
		/// </summary>
		public decimal MySolde
		{
			get;
			set;
		}
		public decimal MyEcheance
		{
			get;
			set;
		}
		/// <summary>
		/// Header title. It is virtual so that the POCO proxy can notify, and OnEntityChanged sets
		/// it to a new-receipt title or to one carrying the receipt number.
		/// </summary>
		public virtual string TileEdit
		{
			get;
			set;
		}
		/// <summary>
		/// Reloads the receipt from the store. OnEntitySaved reports the entity as saved, then
		/// LoadEntityByKey reads it again, which picks up what the line methods wrote through their
		/// own contexts.
		/// </summary>
		public void myrefresh()
		{
			try
			{
                // The current site and mode are stored first. The comparison OnEntityChanged makes
                // after the reload then finds a change only when the stored values differ from the
                // ones shown before.
                anciensiteid = Mysiteid;
                ancienmodeid = Mymodeid;
                base.OnEntitySaved(Entity.fblid, Entity, false);
                base.LoadEntityByKey(Entity.fblid);
				fournisseur myfournisseur = mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
				if (myfournisseur != null)
				{
					this.MySolde = myfournisseur.solde;
					this.RaisePropertyChanged(x => x.MySolde);
					this.MyEcheance = myfournisseur.echeance;
					this.RaisePropertyChanged(x => x.MyEcheance);
				}
			}
			catch (Exception)
			{

			}
		}
		/// <summary>
		/// Selected tab index. The property does not notify, so myrefreshTab raises the change
		/// itself after setting it to 0.
		/// </summary>
		public int SelectedIndex { get; set; }
		/// <summary>
		/// Returns to the first tab, reloads the header, then rebuilds the lines. In grid mode it
		/// requeries Listedets; otherwise it navigates the detail frame again with type id 15 and
		/// the receipt's id, supplier, date and site.
		/// </summary>
		public void myrefreshTab()
		{
			try
			{
				SelectedIndex = 0;
				this.RaisePropertyChanged(x => x.SelectedIndex);
				myrefresh();

				if (mydbinit.saisiegridrow)
				{
					this.remplirgriddet();
				}
				else
				{


					INavigationService NavigationService1 = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
					Dictionary<string, object> myparams = new Dictionary<string, object>();
					myparams.Add("typeid", 15);
					myparams.Add("documentid", Entity.fblid);
					myparams.Add("fournisseurid", Entity.fournisseurid);
					myparams.Add("date", Entity.fbldate);
					myparams.Add("siteid", Entity.siteid);
					NavigationService1.Navigate("detailffactureView", myparams, this);
				}
			}
			catch (Exception)
			{

			}
		}
		/// <summary>
		/// The first call only sets _isloaded and returns. Later calls, made when the view is
		/// loaded again, navigate the detail frame with the same parameters myrefreshTab uses, so
		/// the frame shows the current lines.
		/// </summary>
		public override void OnLoaded()
		{
			base.OnLoaded();
			try
			{
				if (!_isloaded)
				{
					_isloaded = true;
					return;
				}


				INavigationService NavigationService1 = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
				Dictionary<string, object> myparams = new Dictionary<string, object>();
				myparams.Add("typeid", 15);
				myparams.Add("documentid", Entity.fblid);
				myparams.Add("fournisseurid", Entity.fournisseurid);
				myparams.Add("date", Entity.fbldate);
				myparams.Add("siteid", Entity.siteid);
				NavigationService1.Navigate("detailffactureView", myparams, this);
			}
			catch (Exception)
			{

			}
		}

        /// <summary>
        /// Runs only after the document's tax mode (modepiece) has changed from a known earlier
        /// value. It rewrites every line's tax rates and amounts in one transaction per branch from
        /// the product's purchase rates. Any failure rolls that branch back; the tax-only branch
        /// also shows the error.
        /// </summary>
        public void recalculdet()
        {
            try
            {
                // OnEntityChanged makes the same test before calling here. A receipt loaded for
                // the first time has ancienmodeid 0 and skips the rewrite.
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {

                    // The mode row is read for the entity's modepieceid. With no matching row
                    // nothing is rewritten, but myrefresh still runs at the end.
                    modepiece mymode = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                    if (mymode != null)
                    {
                        // With both istaxe and istva set on the mode, all tax rates and amounts
                        // are cleared, and each TTC column is set equal to its HT counterpart in
                        // one statement over the whole receipt.
                        if (mymode.istaxe && mymode.istva)
                        {
                            using (departmentContext rr = new departmentContext())
                            {
                                try
                                {
                                    rr.Database.BeginTransaction();
                                    rr.Database.ExecuteSqlRaw("update detfbls set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where fblid={0}", Entity.fblid);
                                    rr.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    rr.Database.RollbackTransaction();
                                }
                            }
                        }
                        else if (mymode.istva)
                        {
                            // With only istva set, tva is cleared and taxe1 and taxe2 take the
                            // product's dcachat and fodecachat. Example: totalhtnet 100, dcachat 1
                            // and fodecachat 1 give vtaxe1 1, vtaxe2 1 and totalttcnet 102;
                            // totalttc is totalht plus both amounts.
                            decimal mydc = 0, mydcvalue = 0, mytotalnet = 0, mytaxevalue = 0, mytaxe = 0, mytot = 0, myttc = 0;
                            using (departmentContext rr = new departmentContext())
                            {
                                try
                                {

                                    // The lines are read before the transaction begins. The
                                    // product is read per line in the same context, and a line
                                    // whose product is missing throws on the null, which rolls the
                                    // whole branch back.
                                    List<detfbl> mydets = rr.detfbls.Where(x => x.fblid == Entity.fblid).ToList();
                                    rr.Database.BeginTransaction();
                                    foreach (detfbl item in mydets)
                                    {
                                        produit myprod = rr.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();

                                        mydc = myprod.dcachat;
                                        mytaxe = myprod.fodecachat;
                                        mydcvalue = item.totalhtnet * mydc / 100;
                                        mytotalnet = item.totalhtnet;
                                        mytaxevalue = mytotalnet * mytaxe / 100;
                                        mytotalnet = mytotalnet * (1 + mytaxe / 100 + mydc / 100);
                                        mytot = item.totalht + mydcvalue + mytaxevalue;
                                        myttc = item.ht * (1 + mydc / 100 + mytaxe / 100);

                                        rr.Database.ExecuteSqlRaw("update detfbls set taxe1={0},taxe2={1},tva=0,vtaxe1={2},vtaxe2={3},vtva=0,ttc={4},totalttc={5},totalttcnet={6} where detfblid={7}",
                                            mydc, mytaxe, mydcvalue, mytaxevalue, myttc, mytot, mytotalnet, item.detfblid);
                                    }
                                    rr.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    rr.Database.RollbackTransaction();
                                }
                            }
                        }
                        else if (mymode.istaxe)
                        {
                            // With only istaxe set, taxe1 and taxe2 and their amounts are cleared,
                            // and tva takes the product's tvaachat. Example: totalhtnet 100 and
                            // tvaachat 19 give vtva 19 and totalttcnet 119, while ttc becomes ht ×
                            // 1.19.
                            decimal mytotalnet = 0, mydc = 0, mydcvalue = 0, mytva = 0, mytvavalue = 0, myttc = 0, mytaxevalue = 0, mytaxe = 0;
                            using (departmentContext rr = new departmentContext())
                            {
                                try
                                {

                                    List<detfbl> mydets = rr.detfbls.Where(x => x.fblid == Entity.fblid).ToList();
                                    rr.Database.BeginTransaction();
                                    foreach (detfbl item in mydets)
                                    {
                                        produit myprod = rr.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        mydc = 0;
                                        mytaxe = 0;
                                        mydcvalue = 0;
                                        mytotalnet = item.totalhtnet;
                                        mytaxevalue = 0;
                                        mytva = myprod.tvaachat;
                                        mytvavalue = mytotalnet * mytva / 100;
                                        mytotalnet = mytotalnet * (1 + mytva / 100);
                                        decimal mytot = item.totalht + mytvavalue;
                                        myttc = item.ht * (1 + mytva / 100);
                                        rr.Database.ExecuteSqlRaw("update detfbls set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detfblid={9}",
                                            mydc, mytaxe, mytva, mydcvalue, mytaxevalue, mytvavalue, myttc, mytot, mytotalnet, item.detfblid);
                                    }
                                    rr.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    rr.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else
                        {
                            // With neither flag set, all three rates come from the product, and
                            // tva applies to the amount already raised by dc and the second tax.
                            // Example: totalhtnet 100, dc 1, second tax 1, tva 19: the first step
                            // gives 102, then vtva 19.38 and totalttcnet 121.38.
                            decimal mytotalnet = 0, mydc = 0, mydcvalue = 0, mytva = 0, mytvavalue = 0, myttc = 0, mytextealeg = 0, mytextealegvalue = 0;
                            using (departmentContext rr = new departmentContext())
                            {
                                try
                                {

                                    List<detfbl> mydets = rr.detfbls.Where(x => x.fblid == Entity.fblid).ToList();
                                    rr.Database.BeginTransaction();
                                    foreach (detfbl item in mydets)
                                    {
                                        produit myprod = rr.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        mydc = myprod.dcachat;
                                        mytextealeg = myprod.fodecachat;
                                        mydcvalue = item.totalhtnet * mydc / 100;
                                        mytotalnet = item.totalhtnet;
                                        mytextealegvalue = mytotalnet * mytextealeg / 100;
                                        mytotalnet = mytotalnet * (1 + mytextealeg / 100 + mydc / 100);

                                        mytva = myprod.tvaachat;
                                        mytvavalue = mytotalnet * mytva / 100;
                                        mytotalnet = mytotalnet * (1 + mytva / 100);
                                        decimal mytot = item.totalht + mydcvalue + mytextealegvalue + mytvavalue;
                                        myttc = item.ht * (1 + mydc / 100 + mytextealeg / 100) * (1 + mytva / 100);
                                        rr.Database.ExecuteSqlRaw("update detfbls set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detfblid={9}",
                                            mydc, mytextealeg, mytva, mydcvalue, mytextealegvalue, mytvavalue, myttc, mytot, mytotalnet, item.detfblid);
                                    }
                                    rr.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    rr.Database.RollbackTransaction();
                                }
                            }
                        }
                    }
                }
                // Reloads the receipt so that totals depending on the rewritten lines are shown.
                // This also runs when no rewrite was needed.
                myrefresh();
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }

        
        /// <summary>
        /// Variant import: reads the first worksheet of a spreadsheet or csv and adds one line per
        /// row whose variant (produit2) is found, storing the variant id and a running product
        /// counter in prodid. A receipt that is not yet saved is refused, because the new lines
        /// need its fblid.
        /// </summary>
        private void importtaillecouleur()
        {
            try
            {
                if (IsNew()) { return; }


                pb = new ProgressDialog();

                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() == true)
                {
                    string path = openFileDialog.FileName;
                    string extension = Path.GetExtension(path);

                    string myfilename = Path.GetFileName(path);
                    // The extension is tested in upper and lower case against the list, so .XLSX
                    // and .xlsx are both accepted; a .txt file goes to the separate branch further
                    // down.
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;
                            // Only the first worksheet is read. With ColumnNames, ExportDataTable
                            // takes the first used row as headers, so data starts on the sheet's
                            // second row.
                            IWorkbook workbook = application.Workbooks.Open(path, ExcelOpenType.Automatic);
                            IWorksheet sheet = workbook.Worksheets[0];
                            DataTable dataTable = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            // The progress range runs from 1 to the number of data rows, and the
                            // counter below starts at 1.
                            pb.SetProgressProprity(1, dataTable.Rows.Count, false);
                            pb.Show();

                            int rr = 1;
                            IQueryable<global::Galvalia.Model.produit> mycontextproduits = mycontext.produits.AsNoTracking();
                            IQueryable<global::Galvalia.Model.produit2> mycontextproduitss = mycontext.produit2s.AsNoTracking();
                            int myordre = 0;
                            int mycourant = 0;
                            long currproduitid = 0;
							// Every line is added to one separate context inside one transaction
							// and saved once at the end, so an exception on any row discards all
							// rows of the file.
							using (departmentContext mycontext2 = new departmentContext())
							{
                                try
                                {
									mycontext2.Database.BeginTransaction();
									foreach (DataRow item in dataTable.Rows)
									{
										string myproduitcode = null;
										decimal qte = 0;
										// A csv arrives as a single column, so the first cell is
										// split on ';' into code and quantity; a spreadsheet gives
										// the code in column 0 and the quantity in column 1. A
										// quantity that Convert.ToDecimal rejects throws and
										// aborts the whole import.
										if (extension.ToLower().ToString() == ".csv")
										{
											string[] mylign = item[0].ToString().Split(';');
											myproduitcode = mylign[0];
											qte = Convert.ToDecimal(mylign[1].ToString());
										}
										else
										{
											myproduitcode = item[0].ToString();
											qte = Convert.ToDecimal(item[1].ToString());
										}
										produit myprod = null;
										produit2 myprod2 = null;
										// The file name prefix chooses the lookup key: barcode
										// matches barcode2, code matches produit2code and id
										// matches produit2id. StartsWith is case-sensitive, and a
										// name with none of these prefixes finds no variant, so
										// each of its rows reports a missing article.
										if (myfilename.StartsWith("barcode"))
										{ myprod2 = mycontextproduitss.Where(x => x.barcode2 == myproduitcode).FirstOrDefault(); }
										else if (myfilename.StartsWith("code"))
										{ myprod2 = mycontextproduitss.Where(x => x.produit2code == myproduitcode).FirstOrDefault(); }
										else if (myfilename.StartsWith("id"))
										{ myprod2 = mycontextproduitss.Where(x => x.produit2id == Int64.Parse(myproduitcode)).FirstOrDefault(); }
                                        if (myprod2 != null)
                                            myprod = mycontextproduits.Where(x => x.produitid == myprod2.produitid).FirstOrDefault();

                                        // An unknown code shows a message for that row and the
                                        // loop goes on with the next row.
                                        if (myprod == null)
                                        {
                                            DXMessageBox.Show("Information", "Article " + myproduitcode + " Inexistant", MessageBoxButton.OK);
                                        }
                                        else
                                        {
                                            myordre++;
                                            // currproduitid still holds the product of the previous
                                            // added line, so mycourant steps by one when the product changes.
                                            if (myprod2.produitid != currproduitid)
                                            {
                                                mycourant++;
                                            }
                                            currproduitid = myprod.produitid;
                                            decimal myhttot = 0;
                                            decimal myttc = 0;
                                            // Line values come from the product's purchase data,
                                            // with no discount. Example: qte 3, ht_achat 10,
                                            // dcachat 1, fodecachat 1, tvaachat 19 give totalht
                                            // 30, vtaxe1 0.3, vtaxe2 0.3, vtva 30 × 1.02 × 0.19 =
                                            // 5.814 and totalttc 36.414.
                                            myhttot = qte * myprod.ht_achat;
                                            myttc = myhttot * (1 + (myprod.dcachat + myprod.fodecachat) / 100) * (1 + myprod.tvaachat / 100);
                                            mycontext2.detfbls.Add(new detfbl
                                            {
                                                fblid = Entity.fblid,
                                                produitid = myprod.produitid,
                                                taxefamilleid = myprod.taxefamilleid,
                                                qte = qte,
                                                ht = myprod.ht_achat,
                                                ttc = myprod.ttc_achat,
                                                remise = 0,
                                                taxe1 = myprod.dcachat,
                                                vtaxe1 = myhttot * myprod.dcachat / 100,
                                                taxe2 = myprod.fodecachat,
                                                vtaxe2 = myhttot * myprod.fodecachat / 100,
                                                tva = myprod.tvaachat,
                                                vtva = myhttot * (1 + (myprod.dcachat + myprod.fodecachat) / 100) * (myprod.tvaachat / 100),
                                                totalht = myhttot,
                                                totalhtnet = myhttot,
                                                totalttc = myttc,
                                                totalttcnet = myttc,
                                                siteid = Mysiteid,
                                                date = Entity.fbldate,
                                                ordre = myordre,
                                                produit2id = myprod2.produit2id,
                                                prodid = mycourant

                                            });

                                            // The counter and the progress bar advance only for
                                            // rows that added a line.
                                            rr = rr + 1;
                                            pb.UpdateProgress(rr);

                                        }
									}
									// The single SaveChanges writes every added line; the commit
									// that follows makes them visible to the reload.
									mycontext2.SaveChanges();
									mycontext2.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    mycontext2.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
						}
					}
					else if (extension.ToLower().ToString().EndsWith("txt"))
					{
						using (StreamReader mystreamreader = new StreamReader(path))
						{
							while (mystreamreader.Peek() >= 0)
							{
								string[] mylign = mystreamreader.ReadLine().Split(';');
								string myproduitcode = mylign[0];
								decimal mtharticle = Convert.ToDecimal(mylign[1]);
							}
						}

                    }
                    // Runs once a file was chosen, whatever the outcome of the import, so the
                    // header and the lines show what is stored.
                    myrefreshTab();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                // pb is static and replaced at each import, so closing it here closes the window
                // this call opened.
                if (pb != null)
                {
                    pb.Close();
                }
            }
        }
        /// <summary>
        /// Adds purchase lines to the saved receipt from a spreadsheet or csv of code and quantity
        /// rows. When mydbinit.Istaillecouleur is set, the variant importer runs instead and this
        /// method returns.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Import()
        {
            try
            {

                // A receipt that is not yet saved has no fblid to attach lines to, so nothing is
                // imported.
                if (IsNew()) { return; }
                if (mydbinit.Istaillecouleur)
                {
                    importtaillecouleur();
                    return;
                }

                pb = new ProgressDialog();

                exeltype.Add(".xls");
                exeltype.Add(".xlsx");
                exeltype.Add(".csv");
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() == true)
                {
                    string path = openFileDialog.FileName;
                    string extension = Path.GetExtension(path);
                    string myfilename = Path.GetFileName(path);
                    if (exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString()))
                    {
                        using (ExcelEngine excelEngine = new ExcelEngine())
                        {
                            IApplication application = excelEngine.Excel;
                            application.DefaultVersion = ExcelVersion.Excel2016;

                            IWorkbook workbook = application.Workbooks.Open(path, ExcelOpenType.Automatic);
                            IWorksheet sheet = workbook.Worksheets[0];
                            DataTable dataTable = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                            pb.SetProgressProprity(1, dataTable.Rows.Count, false);
                            pb.Show();

                            int rr = 1;
                            IQueryable<global::Galvalia.Model.produit> mycontextproduits = mycontext.produits.AsNoTracking();
                            int myordre = 0;
                            int mycourant = 0;
                            long currproduitid = 0;
					using (departmentContext mycontext2 = new departmentContext())
					{
    				try
    				{
						mycontext2.Database.BeginTransaction();
						foreach (DataRow item in dataTable.Rows)
						{
							string myproduitcode = null;
							decimal qte = 0;
							if (extension.ToLower().ToString() == ".csv")
							{
								string[] mylign = item[0].ToString().Split(';');
								myproduitcode = mylign[0];
								qte = Convert.ToDecimal(mylign[1].ToString());
							}
							else
							{
								myproduitcode = item[0].ToString();
								qte = Convert.ToDecimal(item[1].ToString());
							}
							produit myprod = null;
							// The file name prefix chooses the product key: barcode, reference,
							// code or id, tested in that order with a case-sensitive StartsWith.
							// Rows whose product is not found are skipped without a message,
							// unlike the variant importer.
							if (myfilename.StartsWith("barcode"))
							{ myprod = mycontextproduits.Where(x => x.barcode2 == myproduitcode).FirstOrDefault(); }
							else if (myfilename.StartsWith("reference"))
							{ myprod = mycontextproduits.Where(x => x.reference == myproduitcode).FirstOrDefault(); }
							else if (myfilename.StartsWith("code"))
							{ myprod = mycontextproduits.Where(x => x.produitcode == myproduitcode).FirstOrDefault(); }
							else if (myfilename.StartsWith("id"))
							{ myprod = mycontextproduits.Where(x => x.produitid == Int64.Parse(myproduitcode)).FirstOrDefault(); }

							if (myprod != null)
							{
								currproduitid = myprod.produitid;
								// myordre counts the lines added by this import, starting at 1,
								// whatever order values the receipt's existing lines have.
								myordre++;
								{
									if(myprod.produitid != currproduitid)
									{
										mycourant++;
									}
									decimal myhttot = 0;
									decimal myttc = 0;
									myhttot = qte * myprod.ht_achat;
									myttc = myhttot * (1 + (myprod.dcachat + myprod.fodecachat) / 100) * (1 + myprod.tvaachat / 100);
									mycontext2.detfbls.Add(new detfbl
									{
                                    fblid = Entity.fblid,
                                    produitid = myprod.produitid,
                                    taxefamilleid = myprod.taxefamilleid,
                                    qte = qte,
                                    ht = myprod.ht_achat,
                                    ttc = myprod.ttc_achat,
                                    remise = 0,
                                    taxe1 = myprod.dcachat,
                                    vtaxe1 = myhttot * myprod.dcachat / 100,
                                    taxe2 = myprod.fodecachat,
                                    vtaxe2 = myhttot * myprod.fodecachat / 100,
                                    tva = myprod.tvaachat,
                                    vtva = myhttot * (1 + (myprod.dcachat + myprod.fodecachat) / 100) * (myprod.tvaachat / 100),
                                    totalht = myhttot,
                                    totalhtnet = myhttot,
                                    totalttc = myttc,
                                    totalttcnet = myttc,
                                    siteid = Mysiteid,
                                    date = Entity.fbldate,
                                    ordre = myordre

									});
									
									rr = rr + 1;
									pb.UpdateProgress(rr);
								}
								
							}
						}
						mycontext2.SaveChanges();
						mycontext2.Database.CommitTransaction();
						}
						catch (Exception ex)
						{
								mycontext2.Database.RollbackTransaction();
								DXMessageBox.Show(ex.Message);
						}
                		}
						}
					}
					else if (extension.ToLower().ToString().EndsWith("txt"))
					{
						using (StreamReader mystreamreader = new StreamReader(path))
						{
							while (mystreamreader.Peek() >= 0)
							{
								string[] mylign = mystreamreader.ReadLine().Split(';');
								string myproduitcode = mylign[0];
								decimal mtharticle = Convert.ToDecimal(mylign[1]);
							}
						}

                    }
                    myrefreshTab();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                if (pb != null)
                {
                    pb.Close();
                }
            }
        }
        /// <summary>
        /// Product chosen for the line being entered. setproduitbycode and getproduitbyid set it;
        /// addrowdet clears it in its finally block, and Me_Closed clears it after a dialog.
        /// </summary>
        public long? Myproduitid
        {
            get
            {
                return _Myproduitid;
            }
            set
            {
                if (_Myproduitid == value)
                {
                    return;
                }
                _Myproduitid = value;
                this.RaisePropertyChanged(x => Myproduitid);
            }
        }
        private long? _Myproduitid;
        /// <summary>
        /// The getter recomputes the value from IsNew on every read, so a value given to the setter
        /// only decides whether a change notification is raised.
        /// </summary>
        public bool Isedit
        {
            get
            {
                _Isedit = !IsNew();
                return _Isedit;
            }
            set
            {
                if (_Isedit == value)
                {
                    return;
                }
                _Isedit = value;
                this.RaisePropertyChanged(x => Isedit);
            }
        }
        private bool _Isedit;
        /// <summary>
        /// Close handler of the dialogs opened by getproduitbyid. It clears the chosen product,
        /// then reloads the header and the grid so the view reflects what the dialog stored.
        /// </summary>
        private void Me_Closed(object sender, EventArgs e)
        {
            try
            {
                this.Myproduitid = null;
                myrefresh();
                remplirgriddet();


            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns the stock of a product at the current site, as qtestock plus qtestock2 of the
        /// first matching stock row. A null id2 drops the variant filter; no row or any error gives
        /// 0.
        /// </summary>
        private decimal getstockbyid(long id, long? id2 = null)
        {
            try
            {
                global::Galvalia.Model.stock ss = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && (id2 != null ? x.produit2id == (long)id2 : true)).FirstOrDefault();
                if (ss != null)
                {
                    return ss.qtestock + ss.qtestock2;
                }

            }
            catch (Exception)
            {
            }
            return 0;
        }

        public global::Galvalia.Model.produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Fills the line being entered (vv) from the product with the given id in LookUpproduits.
        /// vv is passed with in, so the reference cannot be replaced, but its properties are set in
        /// place.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente vv)
        {
            try
            {
                // A null line leaves at once and keeps Myproduitid unchanged.
                if (vv == null) { return; };

                global::Galvalia.Model.produitsview myproduit = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
                if (myproduit != null)
                {
                    // In last-price mode the lookup entry's purchase price and discount are
                    // replaced by those of the newest matching purchase line from this supplier
                    // with a discount below 100 and modedocid 6 or 8.
                    if (mydbinit.modedernierprixfrs == 1)
                    {
                        // Filters on the id passed in.
                        vdetventeachat mypv = mycontext.vdetventeachats.Where(x => x.produitid == id && x.fournisseurid == Myfournisseurid && x.remise < 100 && (x.modedocid == 6 || x.modedocid == 8)).OrderByDescending(x => x.datedocument).FirstOrDefault();
                        if(mypv != null)
                        {
                            // Unit price is the line total divided by its quantity, e.g.
                            // totalhtachat 250 over qteachat 20 gives 12.5. A quantity of 0 gives
                            // 0, and a price of 0 keeps the product's own values.
                            decimal oldprix = mypv.qteachat > 0 ? (mypv.totalhtachat / mypv.qteachat) : 0; 
                            decimal oldremise = mypv.remise; 
                            if (oldprix > 0)
                            {
                                myproduit.ht_achat = oldprix;
                                myproduit.remise_achat = oldremise;
                            }
                        }
                    }
					// In size and colour mode the editmultiple window takes over line entry, and
					// the method returns without filling vv.
					if (mydbinit.Istaillecouleur)
					{
						editmultiple winget = new editmultiple(Entity.fbldate, 15, myproduit.produitid, Entity.fblid, true, true, Mysiteid, null, 0, myproduit);
						winget.Closed += Me_Closed;
						winget.ShowDialog();
						return;
					}
                    // Myproduitid is set before vv.produitid so that both hold the same product
                    // id.
                    this.SelectedProduct = myproduit;
                    Myproduitid = myproduit.produitid;
                    vv.produitid = Myproduitid;
                    vv.libelle = myproduit.produitlibelle;
                    vv.code = myproduit.produitcode;
                    vv.reference = myproduit.reference;
                    vv.dc = myproduit.dcachat;
                    vv.fodec = myproduit.fodecachat;
                    vv.tva = myproduit.tvaachat;
                    vv.prixht = myproduit.ht_achat;
                    vv.remise = myproduit.remise_achat;
                    vv.remise2 = 0;
                    vv.remise3 = 0;
                    // Gross TTC applies dc and the second tax together, then tva. Example:
                    // ht_achat 10, dcachat 1, fodecachat 1, tvaachat 19 give prixttc 10 × 1.02 ×
                    // 1.19 = 12.138; with a 5% discount totalhtnet is 9.5 and totalttcnet 11.5311.
                    vv.prixttc = myproduit.ht_achat * (1 + (myproduit.dcachat + myproduit.fodecachat) / 100) * (1 + myproduit.tvaachat / 100);
                    vv.taxefamilleid = myproduit.taxefamilleid;
                    vv.qte = 1;
                    vv.totalht = myproduit.ht_achat;
                    vv.totalhtnet = vv.totalht * (1 - myproduit.remise_achat / 100);
                    vv.totalttc = vv.prixttc;
                    vv.totalttcnet = myproduit.ht_achat * (1 - myproduit.remise_achat / 100) * (1 + (myproduit.dcachat + myproduit.fodecachat) / 100) * (1 + myproduit.tvaachat / 100);
                    // Stock is read for the current site without a variant filter, so the sum of
                    // the first stock row found for the product is shown.
                    vv.qtestock = getstockbyid(myproduit.produitid);
                    vv.prixttcnet = vv.totalttcnet;
                    // A positive packing quantity opens the discount window with that quantity.
                    // Its close handler reloads the view and clears the chosen product.
                    if (myproduit.qtecolisage > 0)
                    {
                        editremiseView winget = new editremiseView(Entity, vv, this,15,true,myproduit.qtecolisage);
                        winget.Closed += Me_Closed;
                        mydbinit.Showwindow(winget);
                    }

                }
                else
                {
                    // An id not found in the lookup clears the chosen product and resets every
                    // shown value of the line to empty or 0.
                    Myproduitid = null;
                    vv.produitid = null;
                    vv.libelle = "";
                    vv.code = "";
                    vv.reference = "";
                    vv.dc = 0;
                    vv.fodec = 0;
                    vv.tva = 0;
                    vv.prixht = 0;
                    vv.remise = 0;
                    vv.remise2 = 0;
                    vv.remise3 = 0;
                    vv.prixttc = 0;
                    vv.taxefamilleid = 0;
                    vv.totalht = 0;
                    vv.totalhtnet = 0;
                    vv.totalttc = 0;
                    vv.totalttcnet = 0;
                    vv.qtestock = 0;
                    vv.prixttcnet = 0;
                } 
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Resolves a typed code into Myproduitid. The lot field is reset on each call, and an
        /// empty code clears the chosen product.
        /// </summary>
        public void setproduitbycode(string code)
        {
            lot = "";
            try
            {
                if (String.IsNullOrEmpty(code))
                {
                    Myproduitid = null;
                }
                else
                {
					// In roll mode, a code of exactly 18 digits is taken as a roll label: the
					// first product with typeproduitid 77 is chosen instead of a product matching
					// the code, and the method returns.
					if (mydbinit.isstockbybobine && Regex.IsMatch(code, @"^\d+$") && code.Length == 18)
					{
						//Bobine
						// The lookup leaves the roll product out in this mode, so it is read from the
						// context and added to the lookup, which the product selection reads.
						global::Galvalia.Model.produitsview prod = mycontext.produitsviews.AsNoTracking().Where(x => x.typeproduitid == 77).FirstOrDefault();
                        if (prod != null)
                        {
						if (!LookUpproduits.Any(x => x.produitid == prod.produitid)) LookUpproduits.Add(prod);
						Myproduitid = prod.produitid;
                        }
						return;
					}
					// A numeric code may also match a product id; conversionResult keeps that test
					// off for codes that do not parse as a long.
					long result;
					bool conversionResult = long.TryParse(code, out result);
					// Code, reference and barcode2 are compared without case, and null references
					// or barcodes are skipped. Lookup order is by product code, so the first match
					// wins, e.g. 123 matches a product coded 123 before one with id 123 if that
					// code sorts first.
					global::Galvalia.Model.produitsview myproduit = LookUpproduits.Where(x => x.produitcode.ToLower() == code.ToLower() || (x.reference != null && x.reference.ToLower() == code.ToLower()) || (x.barcode2 != null && x.barcode2.ToLower() == code.ToLower()) || (conversionResult && x.produitid == result)).FirstOrDefault();
                    if (myproduit != null)
                    {
                        Myproduitid = myproduit.produitid;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
		/// <summary>
		/// Purchasable products used to resolve codes and ids, loaded on the first read and kept
		/// until remplirproduit or the setter replaces them. In roll mode, type 77 products are
		/// left out here and added one by one by setproduitbycode.
		/// </summary>
		public ObservableCollection<global::Galvalia.Model.produitsview> LookUpproduits
        {
            get
            {
                if (_LookUpproduits == null)
                {
					// The query is materialized into the collection, so later changes to the
					// products table show up only after remplirproduit.
					_LookUpproduits = new ObservableCollection<produitsview>(from x in mycontext.produitsviews.AsNoTracking() where x.isachat && (mydbinit.isstockbybobine ? x.typeproduitid != 77 : true) orderby x.produitcode select x);
                    ;
                }
                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits == value)
                {
                    return;
                }
                _LookUpproduits = value;
                this.RaisePropertyChanged(x => LookUpproduits);
            }
        }
        private ObservableCollection<global::Galvalia.Model.produitsview> _LookUpproduits;
        /// <summary>
        /// Rebuilds the product lookup with the same filter and order as the lazy getter, then
        /// raises the change so that bound lists read the new collection.
        /// </summary>
        public void remplirproduit()
        {
            try
            {
				LookUpproduits = new ObservableCollection<produitsview>(from x in mycontext.produitsviews.AsNoTracking() where x.isachat && (mydbinit.isstockbybobine ? x.typeproduitid != 77 : true) orderby x.produitcode select x);
				this.RaisePropertyChanged(x => LookUpproduits);
			}
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Deletes a line of this receipt by its id. When prodidparent is positive, every line of
        /// the receipt whose produitid equals prodidparent is deleted as well, in the same
        /// transaction.
        /// </summary>
        public void deleterowdet(Int64 id, Int64 prodidparent = 0)
        {
            try
            {
                using (departmentContext rr = new departmentContext())
                {
                    try
                    {
                        rr.Database.BeginTransaction();
                        if (prodidparent>0)
                        {
                            // The fblid condition keeps the delete inside this receipt, even for
                            // an id or product that also appears on other receipts.
                            rr.Database.ExecuteSqlRaw("delete from detfbls where fblid={0} and (detfblid={1} or produitid={2})", Entity.fblid, id, prodidparent);
                        }
                        else
                        {
                            rr.Database.ExecuteSqlRaw("delete from detfbls where fblid={0} and detfblid={1}", Entity.fblid, id);
                        }
                        rr.SaveChanges();

                        rr.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        rr.Database.RollbackTransaction();
                    }
                }
                // The grid is rebuilt and the header reloaded whether or not the delete succeeded.
                remplirgriddet();
                myrefresh();
            }

            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Inserer ligne article
        /// </summary>
        public void addrowdet(Detailvente rr)
        {
            try
            {
                // The lookup entry for the line's product is read here for the merge test below.
                global::Galvalia.Model.produitsview SelectedProduct = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
				// When merging is configured and moderegroupeqte is not 1, a saved line (id set)
				// of the same product can absorb the new quantity instead of a second line being
				// added.
				if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 1)
				{
					Detailvente exitart = Listedets.Where(x => x.produitid == SelectedProduct.produitid && x.id != null).FirstOrDefault();
					if (exitart != null)
					{
						if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
						{
							// Merged totals apply the three discounts in a chain. Example: qte 2 +
							// 3 = 5, prixht 10, discount 10%: totalht 50 and totalhtnet 45.
							exitart.qte = exitart.qte + rr.qte;
							exitart.totalht = exitart.qte * exitart.prixht;
							exitart.totalhtnet = exitart.totalht * (1 - exitart.remise / 100) * (1 - exitart.remise2 / 100) * (1 - exitart.remise3 / 100);
							exitart.totalttc = exitart.prixttc * exitart.qte;
							exitart.totalttcnet = exitart.totalttc * (1 - exitart.remise / 100) * (1 - exitart.remise2 / 100) * (1 - exitart.remise3 / 100);
							exitart.prixttcnet = exitart.prixttc * (1 - exitart.remise / 100) * (1 - exitart.remise2 / 100) * (1 - exitart.remise3 / 100);
							editrowdet(exitart);
							remplirgriddet();
						}
						else
						{
							remplirgriddet();
						}

						// Both answers end here, so a confirmed merge updates the existing line
						// through editrowdet and a refusal only reloads the grid; no new line is
						// added.
						return;
					}
				}


				decimal mytva, mydc, mytaxe;
                bool saved = false;
                using (departmentContext wr = new departmentContext())
                {
                    try
                    {
                        // vtva applies tva on the net HT raised by both other taxes. Example:
                        // totalhtnet 50, dc 1, fodec 1, tva 19 give vtaxe1 0.5, vtaxe2 0.5 and
                        // vtva 50 × 1.02 × 0.19 = 9.69.
                        mytva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        mydc = rr.totalhtnet * (rr.dc / 100);
                        mytaxe = rr.totalhtnet * (rr.fodec / 100);
                        // Listedets is sorted by ordre descending, so its first item holds the
                        // highest order. A new line gets that plus one, e.g. 5 gives 6, and an
                        // empty grid gives 1.
                        Detailvente detplus = Listedets.FirstOrDefault();
                        int mymax = 1;
                        if(detplus != null)
                        {
                            mymax = detplus.ordre + 1;
                        }
						// Site, date, manufacturer and stock mode come from the receipt, not from
						// the typed line; the other values are copied from rr as entered.
						wr.detfbls.Add(
                            new detfbl
                            {
                            fblid = Entity.fblid,
                            produitid = rr.produitid.Value,
                            produit2id = rr.produit2id,
                            taxefamilleid = rr.taxefamilleid,
                            qte = rr.qte,
                            ht = rr.prixht,
                            ttc = rr.prixttc,
                            totalht = rr.totalht,
                            totalhtnet = rr.totalhtnet,
                            totalttc = rr.totalttc,
                            totalttcnet = rr.totalttcnet,
                            remise = rr.remise,
                            remise2 = rr.remise2,
                            remise3 = rr.remise3,
                            tva = rr.tva,
                            vtva = mytva,
                            taxe1 = rr.dc,
                            vtaxe1 = mydc,
                            taxe2 = rr.fodec,
                            vtaxe2 = mytaxe,
                            siteid = Mysiteid,
                            date = Entity.fbldate,
                            description = rr.description,
                            ordre = mymax,
                            prodid = rr.prodid,
                            poids = rr.poids,
                            lot = rr.lot,
                            dlc = rr.dlc,
                            grammagegr = rr.grammagegr,
                            largeurmm = rr.largeurmm,
                            longueurm = rr.longueurm,
                            typematiereid = rr.typematiereid,
							emplacementid = rr.emplacementid,
							fabriquantid= Entity.fabriquantid,
							modestock = Entity.modestock
							});
						
                        // saved becomes true only when this SaveChanges succeeds; an error is
                        // shown, and the grid and header are still reloaded.
                        wr.SaveChanges();
                        saved = true;
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                remplirgriddet();
                myrefresh();

                // Runs after the grid reload so the product update does not delay the display; it
                // reads the line values from rr, not from the database, so only a stored line
                // updates the product.
                if (saved)
                {
                    updateprixprod(rr);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // The chosen product is cleared on every exit, including the merge path and
                // errors, so the next entry starts empty.
                Myproduitid = null;
            }

        }
        /// <summary>
        /// Writes the edited values of a grid line back to its stored row, then reloads the header
        /// and lets updateprixprod update the product.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {
                decimal mytva, mydc, mytaxe;
                using (departmentContext wr = new departmentContext())
                {
                    try
                    {
                        // Tax amounts are recomputed from the line's net HT with the same formulas
                        // as addrowdet, so an edited quantity or discount also refreshes vtva,
                        // vtaxe1 and vtaxe2.
                        mytva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        mydc = rr.totalhtnet * (rr.dc / 100);
                        mytaxe = rr.totalhtnet * (rr.fodec / 100);

                        // The row must belong both to the line id and to this receipt; otherwise
                        // nothing is written, but the header reload and the product update still
                        // run.
                        detfbl wp = wr.detfbls.Where(x => x.detfblid == rr.id && x.fblid== Entity.fblid).FirstOrDefault();
                        if (wp != null)
                        {
                            wp.vtva = mytva;
                            wp.vtaxe1 = mydc;
                            wp.vtaxe2 = mytaxe;
                            wp.qte = rr.qte;
                            wp.ht = rr.prixht;
                            wp.ttc = rr.prixttc;
                            wp.totalht = rr.totalht;
                            wp.totalhtnet = rr.totalhtnet;
                            wp.totalttc = rr.totalttc;
                            wp.totalttcnet = rr.totalttcnet;
                            wp.ttcnet = rr.prixttcnet;
                            wp.remise = rr.remise;
                            wp.remise2 = rr.remise2;
                            wp.remise3 = rr.remise3;
                            wp.remiseglobal = rr.remiseg;
							wp.description = rr.description;
							wp.emplacementid=rr.emplacementid;
							wp.fabriquantid = rr.fabriquantid;
							// Marking the entry as Modified makes SaveChanges write all columns of
							// the row, not only those changed by the assignments above.
							wr.detfbls.Attach(wp);
							wr.Entry(wp).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
							wr.SaveChanges();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // updateprixprod runs even when the row was not found, because it reads the values
                // from rr.
                myrefresh();
                updateprixprod(rr);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Stores the grid's current order: lines get ordre values from the line count down to 1,
        /// so the top row holds the highest value and keeps its place after remplirgriddet sorts
        /// descending.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
                if (!Listedets.Any()) { return; }
                if (Listedets != null)
                {
                    using (departmentContext rr = new departmentContext())
                    {
                        try
                        {
                            // Example: three lines shown top to bottom receive 3, 2 and 1. All
                            // updates share one transaction and are rolled back together on an
                            // error.
                            int mymaxordre = Listedets.Count();
                            rr.Database.BeginTransaction();
                            foreach (Detailvente art in Listedets)
                            {
                                rr.Database.ExecuteSqlRaw("update detfbls set ordre={0} where detfblid={1} ", mymaxordre, art.id);
                                mymaxordre -= 1;
                            }
                            rr.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            rr.Database.RollbackTransaction();
                        }
                    }
                }
                remplirgriddet();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Grid lines of the receipt, replaced as a whole by remplirgriddet; the setter raises the
        /// change only for a different collection.
        /// </summary>
        public ObservableCollection<Detailvente> Listedets
        {
            get
            {
                return _Listedets;
            }
            set
            {
                if (_Listedets == value)
                {
                    return;
                }
                _Listedets = value;
                this.RaisePropertyChanged(x => Listedets);
            }
        }
        private ObservableCollection<Detailvente> _Listedets;
        /// <summary>
        /// Requeries the receipt's lines from detfblviews into Listedets, sorted by ordre
        /// descending; addrowdet relies on that order for its next order value.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                // An empty collection is set first, so a new receipt or a failing query leaves an
                // empty grid and not the lines of a previous load.
                Listedets = new ObservableCollection<Detailvente>();
                if (IsNew()) { return; }
                // The display mode from mydbinit is passed to Detailvente.GetInfofbl along with
                // the query.
                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfofbl((from x in mycontext.detfblviews.AsNoTracking() where x.documentid == Entity.fblid orderby x.ordre descending select x), mydbinit.modeaffichedetdocument));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// After a line is added or edited, updates the product's purchase price and margins, and
        /// in some modes its sale prices, from that line. The branch is chosen by
        /// modeupdateproduit; 0 or an unknown value changes nothing.
        /// </summary>
        private void updateprixprod(Detailvente rr)
        {
            try
            {

                if (rr == null)
                    return;
                // A line discounted by 100% or more carries no usable price and leaves the product
                // unchanged.
                if (rr.remise >= 100)
                    return;
                global::Galvalia.Model.produit myprod = mycontext.produits.AsNoTracking().Where(x => x.produitid == rr.produitid).FirstOrDefault();
                // myprod2 refers to the same loaded product as myprod; the branches below read
                // through either name.
                global::Galvalia.Model.produit myprod2 = myprod;
                if (myprod == null)
                { return; }
                decimal prixnet = 0;
                decimal pmarge = 0;
                // Example: prixht 10, discounts 10, 0 and 0, dc 1, fodec 1: priht = 9 and prixnet
                // = 9 × 1.02 = 9.18.
                prixnet = rr.prixht * (1 - (rr.remise / 100)) * (1 - (rr.remise2 / 100)) * (1 - (rr.remise3 / 100)) * (1 + (rr.dc + rr.fodec) / 100);
                var priht = rr.prixht * (1 - (rr.remise / 100)) * (1 - (rr.remise2 / 100)) * (1 - (rr.remise3 / 100));
                var myht = rr.prixht;
                var myttc = rr.prixttc;
				// Overall discount as a percentage of the gross price; for prixht 10 and priht 9
				// it is (1 - 0.9) × 100 = 10. A price of 0 gives 0.
				decimal mybrutperc = myht > 0 ? ((1 - (priht / myht)) * 100) : 0;
                // With modemarge 2, margins are measured on the gross purchase price; otherwise on
                // the net cost prixnet.
                if(mydbinit.modemarge == 2)
                {
                    pmarge = rr.prixht;
                }
                else
                {
                    pmarge = prixnet;
                }
               
                if (modeupdateproduit>0)
                {
                    // Mode 1 updates the product without asking. It keeps the stored sale prices
                    // and recomputes both margin rates from the new cost.
                    if(modeupdateproduit == 1)
                    {
                        using (departmentContext context = new departmentContext())
                        {
                            try
                            {
                                // Purchase TTC is the discounted price times the product's taxes,
                                // e.g. 10 × 0.9 × 1.02 × 1.19 = 10.9242. With prixrevientttc set,
                                // both cost and margin base become this TTC value.
                                decimal myttct1 = myht * (1 - mybrutperc / 100) * (1 + (myprod.dcachat + myprod.fodecachat) / 100) * (1 + myprod.tvaachat / 100);
                                if (mydbinit.prixrevientttc)
                                {
                                    prixnet = myttct1;
                                    pmarge = myttct1;
                                }

                                // Example: ht_vente 12 with no sale discount and a margin base of
                                // 9.18 give a profit of 2.82 and pmarge 2.82 / 9.18 × 100 ≈ 30.72.
                                // A zero base gives 0.
                                decimal mypprofit = myprod.ht_vente * (1 - (myprod.remise_vente / 100)) - pmarge;
                                decimal mycpmarge = 0;
                                if (pmarge != 0)
                                {
                                    mycpmarge = (mypprofit / pmarge) * 100;
                                }
                                else
                                {
                                    mycpmarge = 0;
                                }
                                decimal mypprofit2 = myprod.ht_vente2 * (1 - (myprod.remise_vente2 / 100)) - pmarge;
                                decimal mycpmarge2 = 0;
                                if (prixnet != 0)
                                {
                                    mycpmarge2 = (mypprofit2 / pmarge) * 100;
                                }
                                else
                                {
                                    mycpmarge2 = 0;
                                }
                                context.Database.BeginTransaction();
                                // When modeupdatefrsproduit is positive, the product's supplier is
                                // also set to this receipt's supplier; the other columns are the
                                // same in both statements.
                                if (mydbinit.modeupdatefrsproduit > 0)
                                {
                                    context.Database.ExecuteSqlRaw("update produits set fournisseurid={0},cout_revient={1},prix_revient={2},ht_achat={3},pmarge2={4},pmarge={5},remise_achat={6},ttc_achat={7} where produitid={8}",
                                        Myfournisseurid, prixnet, prixnet, myht, mycpmarge2, mycpmarge, mybrutperc, myttct1, myprod.produitid);
                                }
                                else
                                {
                                    context.Database.ExecuteSqlRaw("update produits set cout_revient={0},prix_revient={1},ht_achat={2},pmarge2={3},pmarge={4},remise_achat={5},ttc_achat={6} where produitid={7}",
                                        prixnet, prixnet, myht, mycpmarge2, mycpmarge, mybrutperc, myttct1, myprod.produitid);
                                }

                                context.Database.CommitTransaction();
                            }
                            catch (Exception)
                            {
                                context.Database.RollbackTransaction();
                            }
                        }
                    }


					else if (modeupdateproduit == 3)
					{
						// Mode 3 updates the product without asking. It keeps the stored margin
						// rates and recomputes both sale prices, HT and TTC, from the new cost.
						using (departmentContext context = new departmentContext())
						{
							try
							{
								decimal myttct2 = myht * (1 - mybrutperc / 100) * (1 + (myprod2.dcachat + myprod2.fodecachat) / 100) * (1 + myprod2.tvaachat / 100);
								if (mydbinit.prixrevientttc)
								{
									prixnet = myttct2;
								}
								var mypco1 = myprod2.pmarge;
								// A zero or negative stored margin rate is taken as 0, so the sale
								// price then equals the cost.
								if (mypco1 <= 0)
								{ mypco1 = 0; }

								var mypco2 = myprod2.pmarge2;
								if (mypco2 <= 0)
								{ mypco2 = 0; }

								// Example: prixnet 9.18 and pmarge 30 give a margin of 2.754 and
								// pv1ht 11.934; with no sale discount or sale taxes other than
								// tvavente 19, pvttcp1 is about 14.2015.
								var mymarge1 = prixnet * mypco1 / 100;
								var mymarge2 = prixnet * mypco2 / 100;

								var pv1ht = prixnet + mymarge1;
								var pvttcp1 = pv1ht * (1 - (myprod2.remise_vente / 100)) * (1 + (myprod2.dcvente + myprod2.fodecvente) / 100) * (1 + myprod2.tvavente / 100);

								var pv2ht = prixnet + mymarge2;
								var pvttcp2 = pv2ht * (1 - (myprod2.remise_vente2 / 100)) * (1 + (myprod2.dcvente + myprod2.fodecvente) / 100) * (1 + myprod2.tvavente / 100);

								context.Database.BeginTransaction();
								context.Database.ExecuteSqlRaw("update produits set fournisseurid={0},cout_revient={1},prix_revient={2},ht_achat={3},pmarge={4},pmarge2={5},remise_achat={6},ttc_achat={7},ht_vente={8},ttc_vente={9},ht_vente2={10},ttc_vente2={11} where produitid={12}",
									Myfournisseurid, prixnet, prixnet, myht, mypco1, mypco2, mybrutperc, myttct2, pv1ht, pvttcp1, pv2ht, pvttcp2, myprod2.produitid);
								context.Database.CommitTransaction();
							}
							catch (Exception)
							{
								context.Database.RollbackTransaction();
							}
						}
					}
					else if (modeupdateproduit == 33)
					{
						// Mode 33 works like mode 3 but on the margin base pmarge, stores the
						// purchase discount as 0, can round sale prices, and applies dcvente and
						// fodecvente as two separate factors.
						using (departmentContext context = new departmentContext())
						{
							try
							{
								// This purchase TTC leaves out the line's discount, matching the
								// remise_achat of 0 written below.
								decimal myttct3 = myht * (1 + (myprod2.dcachat + myprod2.fodecachat) / 100) * (1 + myprod2.tvaachat / 100);
								var mypco11 = myprod2.pmarge;
								if (mypco11 <= 0)
								{ mypco11 = 0; }

								var mypco22 = myprod2.pmarge2;
								if (mypco22 <= 0)
								{ mypco22 = 0; }

								var mymarge1 = pmarge * mypco11 / 100;
								var mymarge2 = pmarge * mypco22 / 100;

								var pv1ht = pmarge + mymarge1;
								// Example: margin base 10, pmarge 20 and tvavente 19 only give
								// pv1ht 12 and pvttcp1 14.28.
								var pvttcp1 = pv1ht * (1 - (myprod2.remise_vente / 100)) * (1 + (myprod2.dcvente) / 100) * (1 + (myprod2.fodecvente) / 100) * (1 + myprod2.tvavente / 100);
                                if (myprod2.prixarrondi)
                                {
                                    // Rounding to 0.05: the count of whole steps is taken, and
                                    // the remainder then decides whether to add one more step.
                                    decimal arrond = mycalcul.arrondi005(pvttcp1);
                                    if (arrond != pvttcp1)
                                    {
                                        // When rounding changes the TTC price, the HT price is
                                        // worked back by dividing by the same factors, and the
                                        // margin rate is recomputed from it. If 14.28 became
                                        // 14.30, pv1ht would be 14.30 / 1.19 ≈ 12.0168 and the
                                        // rate about 20.17.
                                        pvttcp1 = Math.Round(arrond, 3);
                                        pv1ht = pvttcp1 / ((1 - (myprod2.remise_vente / 100)) * (1 + (myprod2.dcvente) / 100) * (1 + (myprod2.fodecvente) / 100) * (1 + myprod2.tvavente / 100));
                                        var mytot = pv1ht * (1 - myprod.remise_vente / 100) - pmarge;
                                        mypco11 = (pmarge > 0) ? (mytot / pmarge) * 100 : 0;
                                    }
                                }

                                var pv2ht = pmarge + mymarge2;
								var pvttcp2 = pv2ht * (1 - (myprod2.remise_vente2 / 100)) * (1 + (myprod2.dcvente) / 100) * (1 + (myprod2.fodecvente) / 100) * (1 + myprod2.tvavente / 100);
                                if (myprod2.prixarrondi)
                                {
                                    decimal arrond = mycalcul.arrondi005(pvttcp2);
                                    if (arrond != pvttcp2)
                                    {
                                        pvttcp2 = Math.Round(arrond, 3);
                                        pv2ht = pvttcp2 / ((1 - (myprod2.remise_vente2 / 100)) * (1 + (myprod2.dcvente) / 100) * (1 + (myprod2.fodecvente) / 100) * (1 + myprod2.tvavente / 100));
                                        var mytot = pv2ht * (1 - myprod.remise_vente2 / 100) - pmarge;
                                        mypco22 = (pmarge > 0) ? (mytot / pmarge) * 100 : 0;
                                    }
                                }
                                context.Database.BeginTransaction();
								// Both sale levels and their margin rates are written together
								// with the supplier and the purchase prices in one transaction;
								// any failure rolls it back.
								context.Database.ExecuteSqlRaw("update produits set fournisseurid={0},cout_revient={1},prix_revient={2},ht_achat={3},pmarge={4},pmarge2={5},remise_achat=0,ttc_achat={6},ht_vente={7},ttc_vente={8},ht_vente2={9},ttc_vente2={10} where produitid={11}",
									Myfournisseurid, prixnet, prixnet, myht, mypco11, mypco22, myttct3, pv1ht, pvttcp1, pv2ht, pvttcp2, myprod2.produitid);
								context.Database.CommitTransaction();
							}
							catch (Exception)
							{
								context.Database.RollbackTransaction();
							}
						}
					}
					else if (modeupdateproduit == 4)
                    {
                        if (DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour les Prix dans Fiche article ?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            using (departmentContext context = new departmentContext())
                            {
                                try
                                {
                                    decimal myttct4 = myht * (1 - mybrutperc / 100) * (1 + (myprod2.dcachat + myprod2.fodecachat) / 100) * (1 + myprod2.tvaachat / 100);
                                    var mypco11 = myprod2.pmarge;
                                    if (mypco11 <= 0)
                                    { mypco11 = 0; }

                                    var mypco22 = myprod2.pmarge2;
                                    if (mypco22 <= 0)
                                    { mypco22 = 0; }

                                    var mymarge1 = prixnet * mypco11 / 100;
                                    var mymarge2 = prixnet * mypco22 / 100;

                                    var pv1ht = prixnet + mymarge1;
                                    var pvttcp1 = pv1ht * (1 - (myprod2.remise_vente / 100)) * (1 + (myprod2.dcvente + myprod2.fodecvente) / 100) * (1 + myprod2.tvavente / 100);

                                    var pv2ht = prixnet + mymarge2;
                                    var pvttcp2 = pv2ht * (1 - (myprod2.remise_vente2 / 100)) * (1 + (myprod2.dcvente + myprod2.fodecvente) / 100) * (1 + myprod2.tvavente / 100);

                                    context.Database.BeginTransaction();
                                    context.Database.ExecuteSqlRaw("update produits set fournisseurid={0},cout_revient={1},prix_revient={2},ht_achat={3},pmarge={4},pmarge2={5},remise_achat={6},ttc_achat={7},ht_vente={8},ttc_vente={9},ht_vente2={10},ttc_vente2={11} where produitid={12}",
                                        Myfournisseurid, prixnet, prixnet, myht, mypco11, mypco22, mybrutperc, myttct4, pv1ht, pvttcp1, pv2ht, pvttcp2, myprod2.produitid);
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                    }

                    else if (modeupdateproduit == 2)
                    {
                        // Mode 2 asks for confirmation and then recomputes both margin rates from
                        // the stored sale prices, always against prixnet, whatever modemarge is
                        // set to. A zero cost gives rates of 0.
                        if (DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour les Prix dans Fiche article ?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            using (departmentContext context = new departmentContext())
                            {
                                try
                                {
                                    decimal myttct = myht * (1 - mybrutperc / 100) * (1 + (myprod.dcachat + myprod.fodecachat) / 100) * (1 + myprod.tvaachat / 100);

                                    // Example: ht_vente 12 with no sale discount and prixnet 9.18
                                    // give a profit of 2.82 and a margin of about 30.72%.
                                    decimal mypprofit = myprod.ht_vente * (1 - (myprod.remise_vente / 100)) - prixnet;
                                    decimal mycpmarge;
                                    if (prixnet != 0)
                                    {
                                        mycpmarge = (mypprofit / prixnet) * 100;
                                    }
                                    else
                                    {
                                        mycpmarge = 0;
                                    }
                                    decimal mypprofit2 = myprod.ht_vente2 * (1 - ((myprod.remise_vente2) / 100)) - prixnet;
                                    decimal mycpmarge2;
                                    if (prixnet != 0)
                                    {
                                        mycpmarge2 = (mypprofit2 / prixnet) * 100;
                                    }
                                    else
                                    {
                                        mycpmarge2 = 0;
                                    }


                                    context.Database.BeginTransaction();
                                    context.Database.ExecuteSqlRaw("update produits set fournisseurid={0},cout_revient={1},prix_revient={2},ht_achat={3},pmarge={4},pmarge2={5},remise_achat={6},ttc_achat={7} where produitid={8}",
                                        Myfournisseurid, prixnet, prixnet, myht, mycpmarge, mycpmarge2, mybrutperc, myttct, myprod.produitid);
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                    }
                }
   
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Syncs the header properties from the loaded entity, reruns the line rewrites when mode
        /// or site changed since the last load, then reloads the detail view if it was marked
        /// stale.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                Isedit = !IsNew();
                this.RaisePropertyChanged(vm => vm.Isedit);
                if (this.Entity != null && this.Repository.HasPrimaryKey(this.Entity))
                {
                    Isedit = !IsNew();
                    this.RaisePropertyChanged(vm => vm.Isedit);
					// A saved receipt that already holds quantities gets true here, for the view
					// to lock the stock mode.
					Nochangemodestock = !IsNew() && Entity.totalqte>0 ? true : false;
					this.RaisePropertyChanged(vm => vm.Nochangemodestock);
					Myfournisseurid = Entity.fournisseurid;
                    this.RaisePropertyChanged(vm => vm.Myfournisseurid);
                    if (IsNew())
                    {
                        TileEdit = "Nouveau Bon de reception";
                    }
                    else
                    {
                        TileEdit = "Bon de reception N° " +Entity.fblnumero.ToString();
                    }
                    this.RaisePropertyChanged(vm => vm.TileEdit);
					Showsite = mydbinit.showsite;
					this.RaisePropertyChanged(vm => vm.Showsite);
					Showmodestock = mydbinit.modestock>0;
					this.RaisePropertyChanged(vm => vm.Showmodestock);
					Mymodestock = Entity.modestock;
					this.RaisePropertyChanged(vm => vm.Mymodestock);
					Mysiteid = Entity.siteid;
					this.RaisePropertyChanged(vm => vm.Mysiteid);
					Mymodeid = Entity.modepieceid;
					this.RaisePropertyChanged(vm => vm.Mymodeid);
					Mymodalitereglementid = Entity.modalitereglementid;
					this.RaisePropertyChanged(vm => vm.Mymodalitereglementid);
					Myfabriquantid = Entity.fabriquantid;
					this.RaisePropertyChanged(vm => vm.Myfabriquantid);

                    // sitechanged is taken before recalculdet runs, because recalculdet ends with
                    // myrefresh, which overwrites anciensiteid with the current site.
                    bool sitechanged = anciensiteid > 0 && anciensiteid != Mysiteid;
                    if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                    {
						recalculdet();
						Loadeddetail = false;
					}
					if (sitechanged)
					{
						recalculsite();
						Loadeddetail = false;
					}
					// EditOrder(0) rebuilds the lines only when Loadeddetail is false, which the
					// rewrites above set, so an unchanged receipt keeps its loaded detail view.
					EditOrder(0);

					// The current values become the reference for the next entity change.
					ancienmodeid = Mymodeid;
					Myetatid = Entity.etatblid;
					anciensiteid = Mysiteid;

					this.RaisePropertyChanged(vm => vm.Myetatid);
				}
                else
                {
                    TileEdit = "Nouveau Bon de reception";
                    this.RaisePropertyChanged(vm => vm.TileEdit);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Moves every line of the receipt to the header's site in one statement, rolled back on
        /// failure, then reloads the receipt.
        /// </summary>
        public void recalculsite()
        {
            try
            {

                using (departmentContext rr = new departmentContext())
                {
                    try
                    {
                        rr.Database.BeginTransaction();
                        rr.Database.ExecuteSqlRaw("update detfbls set siteid={0} where fblid={1}", Mysiteid, Entity.fblid);
                        rr.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        rr.Database.RollbackTransaction();
                    }
                }


                myrefresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

		public Boolean Showsite { get; set; }
		public Boolean Showmodestock { get; set; }
		

        /// <summary>
        /// Forces the view to rebind by setting Entity to null and back to the same instance, then
        /// raises change for every property.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            fbl myentity = this.Entity;
            this.Entity = null;
            this.Entity = myentity;
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// Copies the selected supplier, state and mode into the entity, checks numbering and site
        /// rules, then hands over to the base save. Returning false cancels the save.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                // A null selection keeps the entity's current value for that field.
                if (Selectedfournisseur != null)
                {
                    this.Entity.fournisseurid = Selectedfournisseur.fournisseurid;
                }
                if (Selectedetat != null)
                {
                    this.Entity.etatblid = Selectedetat.etatblid;
                }
                if (Selectedmode != null)
                {
                    this.Entity.modepieceid = Selectedmode.modepieceid;
                }
                if (IsNew())
                {

                    // A new receipt may not reuse an internal number already stored for the same
                    // supplier. An empty number skips the check.
                    if (!String.IsNullOrEmpty(Entity.numerointerne))
                    {
                        fbl currentdoc = mycontext.fbls.AsNoTracking().Where(x => x.numerointerne == Entity.numerointerne && x.fournisseurid == Entity.fournisseurid).FirstOrDefault();
                        if (currentdoc != null)
                        {
                            DXMessageBox.Show("Numero BL existe déja");
                            return false;
                        }
                    }
                    // A new receipt without a positive site takes the default site from mydbinit.
                    if (Mysiteid <= 0)
                    {
						Entity.siteid = mydbinit.mysite.siteid;
					}
                    Entity.userid = mydbinit.userid;
                    // The receipt number is computed by fbl.Getnumber from the stored receipts and
                    // the year of fbldate, just before the first save.
                    Entity.fblnumero = fbl.Getnumber(mycontext.fbls.AsNoTracking(), Entity.fbldate.Year);
                }
                else
                {
                    // A transferred receipt cannot move to another site; the receipt is reloaded
                    // so the old site shows again, and the save is refused.
                    if (Entity.transfere && anciensiteid > 0 && anciensiteid != Mysiteid)
                    {
                        DXMessageBox.Show("Modification site Impossible");
                        myrefresh();
                        return false;

                    }

                    // When editing, the receipt itself is excluded from the duplicate search, so
                    // saving it again with its own internal number is allowed.
                    if (!String.IsNullOrEmpty(Entity.numerointerne))
                    {
                        fbl currentdoc = mycontext.fbls.AsNoTracking().Where(x => x.fblid != Entity.fblid && x.numerointerne == Entity.numerointerne && x.fournisseurid == Entity.fournisseurid).FirstOrDefault();
                        if (currentdoc != null)
                        {
                            DXMessageBox.Show("Numero BL existe déja");
                            return false;
                        }
                    }
                }

                return base.SaveCore();
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return false;
            }
        }


		/// <summary>
		/// Marks the view as loaded so that EditOrder can navigate in frame mode, and for a saved
		/// receipt builds the detail view at once.
		/// </summary>
		[DevExpress.Mvvm.DataAnnotations.Command]
		public void ViewLoaded()
        {
            try
            {
				if (!IsNew())
				{
					Loadedcommande = true;
					EditOrder(0);
				}

			}
            catch (Exception)
            {

            }

			// Set again after the try block, so the flag is set even when the navigation above
			// fails.
			Loadedcommande = true;
		}

		/// <summary>
		/// Each Loaded flag stops EditOrder from navigating its tab again once done; Loadeddetail
		/// is cleared after discount dialogs and line rewrites so that the detail rebuilds.
		/// </summary>
		public Boolean Loadedpiece { get; set; }
		public Boolean Loadeddetail { get; set; }
		public Boolean Loadecommandebl { get; set; }
		public Boolean Loadedcommande { get; set; }
		private Boolean Loadedreglement { get; set; }
		private Boolean Loadednote { get; set; }

		/// <summary>
		/// Frame handed in by the view through LoadFram.
		/// </summary>
		private Frame myfram;

		/// <summary>
		/// Stores the Frame passed by the view and builds the detail view; a null argument does
		/// nothing.
		/// </summary>
		[DevExpress.Mvvm.DataAnnotations.Command]
		public void LoadFram(object obj)
		{
            try
            {
				if(obj != null)
				{
					myfram = obj as Frame;
					EditOrder(0);
				}
			}
			catch (Exception ex)
			{

				DXMessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Loads a tab's content once, on demand. The parameter chooses the tab: 0 for the lines, 2
		/// for linked orders, 3 for attachments and 4 for notes; other values do nothing.
		/// </summary>
		[DevExpress.Mvvm.DataAnnotations.Command]
		public virtual void EditOrder(object parameter)
		{
			try
			{
                // Until Loadedcommande is set, only grid mode goes on; in frame mode the method
                // returns without loading anything.
                if (!this.Loadedcommande)
                {
                    if (mydbinit.saisiegridrow)
                    {

                    }
                    else
                    {
                        return;
                    }
				}

				if (parameter != null)
				{
					// The parameter must be a boxed int, as in EditOrder(0); any other type makes
					// the cast throw, and the catch swallows the exception.
					int mymodeparam = (int)parameter;
					if (mymodeparam == 0)
					{
						if (!Loadeddetail)
						{

							if (this == null || Entity == null || IsNew())
							{
								return;
							}


                            // Grid mode requeries Listedets; frame mode navigates the detail frame
                            // with the receipt's data and its mode.
                            if (mydbinit.saisiegridrow)
                            {
								remplirgriddet();
								Loadeddetail = true;
                            }
                            else
                            {
								INavigationService NavigationService3 = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
								Dictionary<string, object> myparams = new Dictionary<string, object>();
								myparams.Add("typeid", 15);
								myparams.Add("documentid", Entity.fblid);
								myparams.Add("fournisseurid", Entity.fournisseurid);
								myparams.Add("date", Entity.fbldate);
								myparams.Add("siteid", Entity.siteid);
								// The selected mode is passed when it matches the entity;
								// otherwise the mode row is read again by the entity's
								// modepieceid.
								modepiece mymoderef = Selectedmode;
								if (mymoderef == null || mymoderef.modepieceid != Entity.modepieceid)
								{
									mymoderef = mydbinit.mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
								}
								myparams.Add("Mymode", mymoderef);
								detailffactureViewModel detdocvm = new detailffactureViewModel();
								NavigationService3.Navigate("detailffactureView", myparams, this);
								Loadeddetail = true;
							}
                        }
					}
					else if (mymodeparam == 2)
					{
						// The linked-order tab receives only the receipt id as its navigation
						// parameter.
						if (!Loadecommandebl)
						{
							if (this == null)
							{
								return;
							}
							if (Entity == null)
							{
								return;
							}
							if (IsNew())
							{
								return;
							}
							INavigationService NavigationService2 = this.GetService<INavigationService>("dxFrameNavigationServicecmd");
							NavigationService2.Navigate("fcommandeblView", Entity.fblid, this);
                            Loadecommandebl = true;
                        }
                    }
                    else if (mymodeparam == 3)
					{
						// Attachments and notes receive type id 15, the receipt id and the
						// supplier, each through its own navigation service.
						if (!Loadedpiece)
						{
							if (this == null)
							{
								return;
							}
							if (Entity == null)
							{
								return;
							}
							if (IsNew())
							{
								return;
							}
							INavigationService NavigationService2 = this.GetService<INavigationService>("dxFrameNavigationpiece");
							Dictionary<string, object> myparams = new Dictionary<string, object>();
							myparams.Add("typeid", 15);
							myparams.Add("documentid", Entity.fblid);
							myparams.Add("fournisseurid", Entity.fournisseurid);
							NavigationService2.Navigate("piecejointeView", myparams, this);
							Loadedpiece = true;
						}
					}
					else if (mymodeparam == 4)
					{
						if (!Loadednote)
						{
							if (this == null)
							{
								return;
							}
							if (Entity == null)
							{
								return;
							}
							if (IsNew())
							{
								return;
							}
							INavigationService NavigationService2 = this.GetService<INavigationService>("dxFrameNavigationnote");
							Dictionary<string, object> myparams = new Dictionary<string, object>();
							myparams.Add("typeid", 15);
							myparams.Add("documentid", Entity.fblid);
							myparams.Add("fournisseurid", Entity.fournisseurid);
							NavigationService2.Navigate("noteView", myparams, this);
							Loadednote = true;
						}
					}
				}

			}
            catch (Exception)
            {

            }
		}


		/// <summary>
		/// Turns a saved receipt into a purchase invoice with copies of its lines, then opens the
		/// invoice in a new tab. Only the parameter facture does anything.
		/// </summary>
		[DevExpress.Mvvm.DataAnnotations.Command]
		public virtual void Transfert(object parameter)
		{
			try
			{
				// A new or already transferred receipt is refused with a message.
				if (IsNew() || Entity.transfere)
				{
					DXMessageBox.Show("Document transferé déja ");
					return;
				}
				// The stored row is read again, so a transfer made elsewhere after this view
				// loaded is refused as well.
				fbl mydoc = mycontext.fbls.AsNoTracking().Where(x => x.fblid == Entity.fblid).FirstOrDefault();
				if(mydoc != null)
                {
					if (mydoc.transfere)
					{
						DXMessageBox.Show("Document transferé déja ");
						return;
					}
					else if(mydbinit.modestock >0 && mydoc.modestock>0)
                    {
						// When a stock mode is configured and the stored receipt has one, the
						// method returns without any message.
						return;
                    }

				}
				else
				{
					return;
				}
				if (parameter != null)
				{
					if (parameter as string == "facture")
					{
						try
						{
							// The invoice number is taken for the current year, not the receipt's
							// year, and the invoice is dated today.
							Int64 mynum = ffacture.Getnumber(mycontext.ffactures.AsNoTracking(), DateTime.Now.Year);
							// Lines are read through mycontext, ordered by ordre, before the
							// separate context opens its transaction.
							var detcmds = detfbl.GetProduitInfo(from x in mycontext.detfbls
										   where x.fblid == Entity.fblid
										   select x).OrderBy(x=>x.ordre).ToList();
							using (departmentContext rr = new departmentContext())
							{
								try
								{
									rr.Database.BeginTransaction();
									// Header totals and the remark are copied from the receipt;
									// netapayer is set to totalttc, and stamp duty and withholding
									// rate come from the company settings.
									ffacture myinv = new ffacture
									{
										ffacturenumero = mynum,
										ffacturedate = DateTime.Now.Date,
										datecreation = DateTime.Now.Date,
										fournisseurid = Entity.fournisseurid,
										etatfactureid = 1,
										modepieceid = Entity.modepieceid,
										fblid = Entity.fblid,
										fcommandeid = Entity.fcommandeid,
										fdevisid = Entity.fdevisid,
										siteid = Entity.siteid,
										totalbrutht = Entity.totalbrutht,
										totalnetht = Entity.totalnetht,
										remise = Entity.remise,
										totalqte = Entity.totalqte,
										vremise = Entity.vremise,
										totalttc = Entity.totalttc,
										totaltva = Entity.totaltva,
										netapayer = Entity.totalttc,
                                        droittimbre = mydbinit.mysociete.droittimbre,
                                        tauxrs = mydbinit.mysociete.tauxrs,
                                        correction = Entity.correction,
                                        description = Entity.description,
									};
									rr.ffactures.Add(myinv);
									// This first save, still inside the transaction, gives myinv
									// its ffactureid, which every copied line needs.
									rr.SaveChanges();
									ffacture myfacture = ffacture.Getfacture(rr.ffactures, mynum);
									Int64 myid = myinv.ffactureid;
									foreach (detfbl detcmd in detcmds)
									{
										rr.detffactures.Add(new detffacture()
										{
											ffactureid = myinv.ffactureid,
											produitid = detcmd.produitid,
											produit2id = detcmd.produit2id,
											taxefamilleid = detcmd.taxefamilleid,
											qte = detcmd.qte,
											ht = detcmd.ht,
											ttc = detcmd.ttc,
											totalht = detcmd.totalht,
											totalhtnet = detcmd.totalhtnet,
											totalttc = detcmd.totalttc,
											totalttcnet = detcmd.totalttcnet,
											remise = detcmd.remise,
											remise2 = detcmd.remise2,
											remise3 = detcmd.remise3,
											remiseglobal = detcmd.remiseglobal,
											tva = detcmd.tva,
											vtva = detcmd.vtva,
											taxe1 = detcmd.taxe1,
											vtaxe1 = detcmd.vtaxe1,
											taxe2 = detcmd.taxe2,
											vtaxe2 = detcmd.vtaxe2,
											taxe3 = detcmd.taxe3,
											vtaxe3 = detcmd.vtaxe3,
											taxe4 = detcmd.taxe4,
											vtaxe4 = detcmd.vtaxe4,
											detfblid = detcmd.detfblid,
                                            siteid = Entity.siteid,
                                            date = myfacture.ffacturedate,
                                            ordre = detcmd.ordre,
                                            description = detcmd.description
									    });

									}
									// The receipt is flagged as transferred in the same
									// transaction as the invoice and its lines, so they are
									// committed or rolled back together.
									fbl mysource = rr.fbls.Where(x => x.fblid == Entity.fblid).FirstOrDefault();
									if (mysource != null)
									{
										mysource.transfere = true;
									}
									rr.SaveChanges();
									rr.Database.CommitTransaction();
									// After the commit the invoice opens in a new tab, as a window
									// view in grid mode or as a frame view otherwise.
									if (myinv.ffactureid >0)
									{
										Int64 idteltel = myinv.ffactureid;
										string documentName = string.Format("Facture Achat{0}", idteltel);
										ViewModelInitInfo parametre = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
										{
											UnitOfWorkPolicy = UnitOfWorkPolicy.Default,
											PrimaryKey = idteltel,
											UnitOfWorkFactory = null,
											IsSharedTreeRoot = false
										};
										ffactureViewModel viewmodel = ffactureViewModel.Create(null, parametre, documentName);
										viewmodel.ParentViewModel = this;
										if (mydbinit.saisiegridrow)
                                        {
											DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new ffacturewindowView(viewmodel) { DataContext =viewmodel }, $"Facture Achat N° {myinv.ffacturenumero}", documentName));
                                        }
                                        else
                                        {
											DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new ffactureView() { DataContext = viewmodel }, $"Facture Achat N° {myinv.ffacturenumero}", documentName));
										}
									}
									// The stored receipt is flagged in the transaction above; the
									// loaded entity is flagged here to match.
									Entity.transfere = true;
								}


								catch (Exception ex)
								{
									rr.Database.RollbackTransaction();
									MessageBox.Show(ex.Message);
								}
							}

						}

						catch (DbException ex)
						{
							MessageBox.Show(ex.Message, "Erreur: " + ex.HResult, MessageBoxButton.OK, MessageBoxImage.Error);
						}
						catch (Exception ex)
						{
							MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
						}
					}
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		/// <summary>
		/// Supplier of the receipt. Setting a different positive id also loads that supplier's
		/// balance and due value; 0 leaves them as they were.
		/// </summary>
		public Int64 Myfournisseurid
		{
			get
			{
				return myfournisseurid;
			}
			set
			{
				if (myfournisseurid == value)
				{
					return;
				}
				myfournisseurid = value;
				this.RaisePropertyChanged(x => Myfournisseurid);
				if (Myfournisseurid > 0)
				{
					fournisseur myfournisseur = mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
					if (myfournisseur != null)
					{
						this.MySolde = myfournisseur.solde;
						this.RaisePropertyChanged(x => x.MySolde);
						this.MyEcheance = myfournisseur.echeance;
						this.RaisePropertyChanged(x => x.MyEcheance);
					}
				}
			}
		}
		private long myfournisseurid;
		/// <summary>
		/// Receives the row picked in a lookup fed by a DevExpress thread-safe source, which wraps
		/// rows in ReadonlyThreadSafeProxyForObjectFromAnotherThread; the supplier inside
		/// OriginalRow becomes Selectedfournisseur, which SaveCore copies into the entity.
		/// </summary>
		public object Selectedfournisseur2
		{
			get { return selectedfournisseur2; }
			set
			{
				if (selectedfournisseur2 != value)
				{
					selectedfournisseur2 = value;
				}
				this.RaisePropertyChanged(x => Selectedfournisseur2);
				if (value != null)
				{
					// Any non-null value of another type makes this cast throw.
					var rr = (ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
					if (rr.OriginalRow != null)
					{
						Selectedfournisseur = (fournisseur)rr.OriginalRow;
					}
					else
					{
						Selectedfournisseur = null;
					}
				}
				else
				{
					if (Selectedfournisseur != value)
					{
						Selectedfournisseur = null;
					}
				}
			}
		}
		private object selectedfournisseur2;
		public global::Galvalia.Model.fournisseur Selectedfournisseur
		{
			get { return selectedfournisseur; }
			set
			{
				if (selectedfournisseur == value)
				{
					return;
				}
				selectedfournisseur = value;
				this.RaisePropertyChanged(x => Selectedfournisseur);
			}
		}
		private global::Galvalia.Model.fournisseur selectedfournisseur;
		/// <summary>
		/// Header properties such as this one write through to the entity whenever they change, so
		/// Entity must already be loaded; OnEntityChanged sets them only after checking that it is.
		/// </summary>
		public int? Myfabriquantid
		{
			get
			{

				return _Myfabriquantid;
			}
			set
			{
				if (_Myfabriquantid == value)
				{
					return;
				}
				_Myfabriquantid = value;
				this.RaisePropertyChanged(x => Myfabriquantid);
				Entity.fabriquantid = Myfabriquantid;
			}
		}
		private int? _Myfabriquantid;
		public Int32 Mymodeid
		{
			get
			{
				return mymodeid;
			}
			set
			{
				if (mymodeid == value)
				{
					return;
				}
				mymodeid = value;
				this.RaisePropertyChanged(x => Mymodeid);
				Entity.modepieceid = Mymodeid;
			}
		}
		private int mymodeid;
		public Int32 Myetatid
		{
			get
			{
				return myetatid;
			}
			set
			{
				if (myetatid == value)
				{
					return;
				}
				myetatid = value;
				this.RaisePropertyChanged(x => Myetatid);
				Entity.etatblid = Myetatid;
			}
		}
		private int myetatid;
		public global::Galvalia.Model.modepiece Selectedmode
		{
			get { return selectedmode; }
			set
			{
				if (selectedmode == value)
				{
					return;
				}
				selectedmode = value;
				this.RaisePropertyChanged(x => Selectedmode);
			}
		}
		private global::Galvalia.Model.modepiece selectedmode;
		public global::Galvalia.Model.etatbl Selectedetat
		{
			get { return selectedetat; }
			set
			{
				if (selectedetat == value)
				{
					return;
				}
				selectedetat = value;
				this.RaisePropertyChanged(x => Selectedetat);
			}
		}
		private global::Galvalia.Model.etatbl selectedetat;
		public int Mymodestock
		{
			get
			{
				return _Mymodestock;
			}
			set
			{
				if (_Mymodestock == value)
				{
					return;
				}
				_Mymodestock = value;
				this.RaisePropertyChanged(x => Mymodestock);
				Entity.modestock = Mymodestock;
			}
		}
		private int _Mymodestock;
		/// <summary>
		/// Only a positive site is written into the entity; 0 or below changes the property alone.
		/// </summary>
		public int Mysiteid
		{
			get
			{
				return _Mysiteid;
			}
			set
			{
				if (_Mysiteid == value)
				{
					return;
				}

				_Mysiteid = value;

				this.RaisePropertyChanged(x => Mysiteid);
				if (_Mysiteid > 0)
				{
					Entity.siteid = Mysiteid;
				}
			}
		}
		/// <summary>
		/// A fresh instance starts on the default site from mydbinit.
		/// </summary>
		private int _Mysiteid = mydbinit.mysite.siteid;
		public global::Galvalia.Model.site Selectedsite
		{
			get { return selectedsite; }
			set
			{
				if (selectedsite == value)
				{
					return;
				}
				selectedsite = value;
				this.RaisePropertyChanged(x => Selectedsite);
			}
		}
		private global::Galvalia.Model.site selectedsite;
		public int? Mymodalitereglementid
		{
			get
			{
				return mymodalitereglementid;
			}
			set
			{
				if (mymodalitereglementid == value)
				{
					return;
				}
				mymodalitereglementid = value;
				this.RaisePropertyChanged(x => Mymodalitereglementid);
				Entity.modalitereglementid = Mymodalitereglementid;
			}
		}
		private int? mymodalitereglementid;
		/// <summary>
		/// Payment terms, loaded on the first read and kept for the life of the view model.
		/// </summary>
		public List<modalitereglement> Lookupmodalitereglements
		{
			get
			{
				if (_Lookupmodalitereglements == null)
				{
					_Lookupmodalitereglements = (from x in mycontext.modalitereglements.AsNoTracking() select x).ToList();
					;
				}
				return _Lookupmodalitereglements;
			}
			set
			{
				if (_Lookupmodalitereglements == value)
				{
					return;
				}
				_Lookupmodalitereglements = value;
				this.RaisePropertyChanged(x => Lookupmodalitereglements);
			}
		}
		private List<modalitereglement> _Lookupmodalitereglements;
		/// <summary>
		/// Sites are loaded once Entity is set; before that the getter returns null.
		/// Lookupfabriquants follows the same rule.
		/// </summary>
		public List<site> Lookupsite
		{
			get
			{
				if (Entity != null)
				{
					if (_Lookupsite == null)
					{
						_Lookupsite = (from x in mycontext.sites select x).ToList();
						;
					}
				}
				return _Lookupsite;
			}
			set
			{
				if (_Lookupsite == value)
				{
					return;
				}
				_Lookupsite = value;
				this.RaisePropertyChanged(x => Lookupsite);
			}
		}
		private List<site> _Lookupsite;
		/// <summary>
		/// Modes, states and suppliers come from DevExpress lookup view models built by
		/// GetLookUpEntitiesViewModel.
		/// </summary>
		public IEntitiesViewModel<modepiece> Lookupmode
		{
			get
			{
				return this.GetLookUpEntitiesViewModel(x => x.Lookupmode, m => m.modepieces, null);
			}
		}
		public IEntitiesViewModel<etatbl> Lookupetat
		{
			get
			{
				return this.GetLookUpEntitiesViewModel(x => x.Lookupetat, m => m.etatbls, null);
			}
		}
		public List<fabriquant> Lookupfabriquants
		{
			get
			{
				if (Entity != null)
				{
					if (_Lookupfabriquants == null)
					{
						_Lookupfabriquants = (from x in mycontext.fabriquants select x).ToList();
						;
					}
				}
				return _Lookupfabriquants;
			}
			set
			{
				if (_Lookupfabriquants == value)
				{
					return;
				}
				_Lookupfabriquants = value;
				this.RaisePropertyChanged(x => Lookupfabriquants);
			}
		}
		private List<fabriquant> _Lookupfabriquants;
		public IEntitiesViewModel<fournisseur> LookUpfournisseurs
		{
			get
			{
				return this.GetLookUpEntitiesViewModel(x => x.LookUpfournisseurs, m => m.fournisseurs, null);
			}
		}
		/// <summary>
		/// Opens the product or supplier that a lookup points at, through the document manager; a
		/// null argument, an id of 0 or another model name does nothing.
		/// </summary>
		public void EditDocument(object arg)
		{
			try
			{

				if (arg == null)
				{
					return;
				}
				// A non-null argument of another type leaves mdata null, and reading Myid then
				// throws into the swallowing catch.
				FindCommandParametersConverter.FindCommandParameters mdata = arg as FindCommandParametersConverter.FindCommandParameters;
				if (mdata.Myid == 0)
				{
					return;
				}
				switch (mdata.Mymodel)
				{

					case "produit":
						DocumentManagerService.ShowExistingEntityDocument<global::Galvalia.Model.produit, long>(this, mdata.Myid, null);
						break;
					case "fournisseur":
						DocumentManagerService.ShowExistingEntityDocument<global::Galvalia.Model.fournisseur, long>(this, mdata.Myid, null);
						break;
				}






			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Opens a related document chosen by the string argument: transfer dialog, new product,
		/// new supplier, new receipt, or the next or previous receipt.
		/// </summary>
		public void CreateDocument(object arg)
		{
			try
			{
				string documentName = "produitViewNew";
				DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
				{
					UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Default,
					UnitOfWorkFactory = null,
					IsSharedTreeRoot = false
				};
				// The transfer dialog needs a saved receipt and receives type id 15 and its id.
				if (arg as string == "bontransfert")
                {
					if (IsNew())
					{
						return;
					}
					Galvalia.Views.Stock.fbltransfert win = new Galvalia.Views.Stock.fbltransfert(15, this.Entity.fblid);
					win.ShowDialog();
				}
				else if (arg as string == "produit")
				{
					parametre = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
					{
						UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Default,
                        UnitOfWorkFactory = null,
						IsSharedTreeRoot = false
					};
					// The document name gets the long date appended, so names made on the same day
					// are the same.
					documentName = "produitViewNew" + DateTime.Now.ToLongDateString();
					ProduitViewModel viewmodel = ProduitViewModel.Create(null, parametre, documentName,null,1);
					viewmodel.ParentViewModel = this;
					DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = viewmodel}, "Nouveau Produit", documentName));
				}
				else if (arg as string == "fournisseur")
				{
					parametre = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
					{
						UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Default,
                        UnitOfWorkFactory = null,
						IsSharedTreeRoot = false
					};
					documentName = "fournisseurViewNew" + DateTime.Now.ToLongDateString();
					fournisseurViewModel viewmodel = fournisseurViewModel.Create(null, parametre, documentName);
					viewmodel.ParentViewModel = this;
					DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fournisseurView(0) { DataContext = viewmodel }, "Nouveau Fournisseur", documentName));
				}
				else if (arg as string == "fbl")
				{
					// The current receipt is closed before the new one opens.
					MyClose();
					parametre = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
					{
						UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Default,
                        UnitOfWorkFactory = null,
						IsSharedTreeRoot = false
					};
					documentName = "fblViewNew" + DateTime.Now.ToLongDateString();
					fblViewModel viewmodel = fblViewModel.Create(null, parametre, documentName);
					viewmodel.ParentViewModel = this;
                    if (mydbinit.saisiegridrow)
                    {
						DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fblwindowView(viewmodel) { DataContext = viewmodel }, "Nouveau Bon Reception", documentName));
					}
                    else
                    {
						DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fblView() { DataContext = viewmodel }, "Nouveau Bon Reception", documentName));
					}
				}
				else if (arg as string == "next")
				{
					if (IsNew())
					{
						return;
					}
					// Next means the same year, the same site and the number plus one, e.g.
					// receipt 41 leads to 42; when none exists nothing happens and the current
					// receipt stays open.
					fbl nextobj = mycontext.fbls.AsNoTracking().Where(x => x.fbldate.Date.Year == Entity.fbldate.Date.Year & x.siteid == Entity.siteid & x.fblnumero == Entity.fblnumero + 1).FirstOrDefault();
					if (nextobj == null)
					{ return; }
					documentName = string.Format("fbl {0}", nextobj.fblid);
					MyClose();
					parametre = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
					{
						UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Default,
						PrimaryKey = nextobj.fblid,
						UnitOfWorkFactory = null,
						IsSharedTreeRoot = false
					};
					fblViewModel viewmodel = fblViewModel.Create(null, parametre, documentName);
					viewmodel.ParentViewModel = this.ParentViewModel;
					if (mydbinit.saisiegridrow)
					{
						DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fblwindowView(viewmodel) { DataContext = viewmodel },$"Bon de Reception {nextobj.fblnumero}", documentName));
					}
					else
                    {
						DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fblView() { DataContext = viewmodel }, $"Bon de Reception {nextobj.fblnumero}", documentName));
					}
				}
				else if (arg as string == "previous")
				{
					if (IsNew())
					{
						return;
					}

					// Previous searches the same year and site for the number minus one, with the
					// same rules as next; the new view keeps this view's parent.
					fbl previousobj = mycontext.fbls.AsNoTracking().Where(x => x.fbldate.Year == Entity.fbldate.Year & x.siteid == Entity.siteid & x.fblnumero == Entity.fblnumero - 1).FirstOrDefault();
					if (previousobj == null)
					{ return; }
					documentName = string.Format("fbl {0}", previousobj.fblid);
					MyClose();
					parametre = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
					{
						UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Default,
						PrimaryKey = previousobj.fblid,
						UnitOfWorkFactory = null,
						IsSharedTreeRoot = false
					};
					fblViewModel viewmodel = fblViewModel.Create(null, parametre, documentName);
					viewmodel.ParentViewModel = this.ParentViewModel;
					if (mydbinit.saisiegridrow)
                    {
						DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fblwindowView(viewmodel) { DataContext = viewmodel }, $"Bon de Reception {previousobj.fblnumero}", documentName));
					}
                    else
                    {
						DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fblView() { DataContext = viewmodel }, $"Bon de Reception {previousobj.fblnumero}", documentName));
					}
				}
			}
			catch (Exception ex)
			{

				MessageBox.Show(ex.Message);
			}
		}
	}
}
