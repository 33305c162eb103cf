/*
 * Sets up a document-line editor from a parameter dictionary and handles barcode lookup, size and
 * colour quantity entry, and several modal dialogs. OnParameterChanged resets the display flags
 * and passes the dictionary to setparams. setparams stores the ids, picks Classename and the
 * column flags from Mytypeid, chooses a view id from the stored master views, and then fills the
 * detail grid. The size grid is attached once by loadgriddeclinaison; its end-edit handler totals
 * every size cell into Myqte, and Affectdeclinaison overwrites all size cells with one quantity.
 * The popup commands build string-keyed dictionaries for each dialog's getparams, show the dialog
 * modally and then refresh what it may have changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Model;
using Galvalia.Views;
using DevExpress.Xpf.Grid;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Data;
using System.Collections;
using System.Dynamic;
using Syncfusion.Windows.Shared;

namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel : ViewModelBase
    {
     /// <summary>
     /// Resolves a scanned code to Myproduitid and always switches to add mode. A code that parses
     /// as a positive Int64 matches either produitid or barcode2; any other code matches barcode2
     /// only. For example "00123" matches product id 123 or barcode2 "00123", while "ABC" or "-5"
     /// is compared only against barcode2. Exceptions are swallowed, so a failed lookup leaves the
     /// previous values in place.
     /// </summary>
     public  void Insertbarcode(string brcode)
        {
            try
            {
                Int64 idprod = 0;

                // TryParse fails on non-digits and on values outside the Int64 range; zero and
                // negative numbers also fall through to the barcode2-only branch.
                if ((Int64.TryParse(brcode, out idprod)) && (idprod > 0))
                {

                    // FirstOrDefault keeps the first match in LookUpproduits order, so if one
                    // product has id 123 and another has barcode2 "123", the one listed earlier
                    // wins.
                    produit produittrouve = LookUpproduits.Where(x => x.produitid == idprod || x.barcode2==brcode).FirstOrDefault();
                    if (produittrouve != null)
                    {
                        ISADD = true;
                        RaisePropertyChanged("ISADD");
                        Myproduitid = produittrouve.produitid;
                        RaisePropertyChanged("Myproduitid");

                    }
                    else
                    {
                        // An unmatched code still sets add mode but clears Myproduitid, so the
                        // product from an earlier scan does not stay selected.
                        ISADD = true;
                        RaisePropertyChanged("ISADD");
                        Myproduitid = null;
                        RaisePropertyChanged("Myproduitid");
                    }
                }
                else
                {
                 

                    // barcode2 is compared with ordinal string equality, so case and leading zeros
                    // must match exactly.
                    produit produittrouve = LookUpproduits.Where(x => x.barcode2 == brcode).FirstOrDefault();
                    if (produittrouve != null)
                    {
                        ISADD = true;
                        RaisePropertyChanged("ISADD");
                        Myproduitid = produittrouve.produitid;
                        RaisePropertyChanged("Myproduitid");

                    }
                    else
                    {
                        ISADD = true;
                        RaisePropertyChanged("ISADD");
                        Myproduitid = null;
                        RaisePropertyChanged("Myproduitid");
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }
        #region commands
        /// <summary>
        /// Receives the size grid from the view. The grid is stored and its handlers are attached
        /// only on the first call; remplir_declinaisons runs on every call, even when obj is null.
        /// Errors are shown in a message box.
        /// </summary>
        [Command]    
        public void loadgriddeclinaison(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // Without this guard a second load would subscribe the handlers again, and
                    // each edit would be validated and totalled twice.
                    if (griddeclinaison == null)
                    {
                        griddeclinaison = (SfDataGrid)obj;
                        griddeclinaison.CurrentCellEndEdit += Griddeclinaison_CurrentCellEndEdit;
                        griddeclinaison.CurrentCellValidating += Griddeclinaison_CurrentCellValidating;

                    }
                }


                remplir_declinaisons();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Sets every size cell of every row to Myqtedeclinaison, keeps the three colour keys, and
        /// then retitles the numeric size columns with their size labels. For example, with
        /// quantity 6 the row {couleurid:3, "4":0, "5":2} becomes {couleurid:3, "4":6, "5":6}.
        /// </summary>
        [Command]
        public void Affectdeclinaison()
        {
            try
            {
                // A negative quantity exits before anything changes, but the finally block still
                // resets Myqtedeclinaison to zero.
                if (Myqtedeclinaison<0)
                {
                    return;
                }
                // With no rows nothing is rebuilt or relabelled; the quantity is still reset in
                // finally.
                if (_Mydata.Count >=1)
                {
                    
                    // New ExpandoObject rows are built rather than edited in place, and the
                    // collection is then swapped whole, so the grid receives one change
                    // notification for the new data.
                    ObservableCollection<object> ss = new ObservableCollection<object>();
                    foreach (dynamic item in _Mydata)
                    {
                        ExpandoObject itemAsDynamic = (ExpandoObject)item;
                        IDictionary<string, object> newItem = new ExpandoObject();

                        IDictionary<string, object> existingProperties = itemAsDynamic;
                        // Every key other than the three colour keys is treated as a size column;
                        // the filter is lazy and reads the old row's keys when the inner loop
                        // runs.
                        var allprop = existingProperties.Keys.Where(x => (!x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")));

                        // Each row must carry all three colour keys; a missing key throws
                        // KeyNotFoundException, which the outer catch reports in a message box
                        // after the rows already built are dropped.
                        newItem["couleurid"] = existingProperties["couleurid"];
                        newItem["couleur"] = existingProperties["couleur"];
                        newItem["couleurcode"] = existingProperties["couleurcode"];

                        foreach (string key in allprop)
                        {

                            newItem[key] = Convert.ToInt32(Myqtedeclinaison);
                        }
                        ss.Add(newItem as ExpandoObject);

                    }
                    // Assigns the backing field directly and raises the Mydata notification by
                    // hand so bindings reread the new rows.
                    _Mydata = ss;
                    RaisePropertyChanged("Mydata");
                    // idtaille is not reset inside the loop. When a column name fails to parse, it
                    // keeps the size id from the previous column. That id is still checked with
                    // idtaille > 0 below.
                    int idtaille = 0;
                    // When the grid has not been loaded yet, the rows are updated but no headers
                    // are changed.
                    if (griddeclinaison == null){ return; }
                    foreach (var item in griddeclinaison.Columns)
                    {
                        // Columns other than the colour columns are taken as size columns whose
                        // MappingName holds a size id.
                        if ((item as Syncfusion.UI.Xaml.Grid.GridColumn).MappingName != "couleurid" && (item as Syncfusion.UI.Xaml.Grid.GridColumn).MappingName != "couleur" && (item as Syncfusion.UI.Xaml.Grid.GridColumn).MappingName != "couleurcode")
                        {
                            try
                            {
                                // A non-numeric MappingName throws FormatException, which is
                                // ignored; the centre alignment is applied only when the name
                                // parses.
                                idtaille = Convert.ToInt32(item.MappingName);
                                (item as Syncfusion.UI.Xaml.Grid.GridColumn).TextAlignment = System.Windows.TextAlignment.Center;
                            }
                            catch (Exception e)
                            {

                            }
                            if (idtaille > 0)
                            {
                                // A column mapped to "4" gets the taillelibelle of size 4 as its
                                // header; an id with no matching size keeps its current header.
                                taille tailletrouvee = LookUptailles.Where(p => p.tailleid.Equals(idtaille)).FirstOrDefault();

                                if (tailletrouvee != null)
                                {
                                    item.HeaderText = tailletrouvee.taillelibelle;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }finally
            {
                // Runs after every path, including the early return and exceptions, so each call
                // starts from a quantity of zero.
                Myqtedeclinaison = 0; 
            }
        }
        #endregion
        #region methods
        /// <summary>
        /// Marks the edited size cell invalid when Validatehtravail rejects the new value, which
        /// keeps the edit from being committed. An exception inside the check leaves the cell
        /// valid.
        /// </summary>
        private void Griddeclinaison_CurrentCellValidating(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellValidatingEventArgs e)
        {
            try
            {
                if (!Validatehtravail(e.NewValue))
                {
                    e.IsValid = false;
                }
            }
            catch (Exception d)
            {

            }
        }
        /// <summary>
        /// In add mode, recomputes Myqte as the sum of all size cells across all rows after each
        /// committed edit. For example, rows with sizes 2 and 3 and a row with size 1 give Myqte =
        /// 6. Null and empty cells are skipped.
        /// </summary>
        private void Griddeclinaison_CurrentCellEndEdit(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellEndEditEventArgs e)
        {
            try
            {
                if (ISADD)
                {
                    Int32 qtetotale = 0;
                    // Reads through the Mydata property and not the backing field; a non-numeric
                    // cell makes Convert.ToInt32 throw, and the silent catch then leaves Myqte at
                    // its previous value.
                    foreach (dynamic item in Mydata)
                    {
                        IDictionary<string, object> f1 = (ExpandoObject)item;
                        var cellulestailles = f1.Where(x => (!x.Key.Equals("couleurid") && !x.Key.Equals("couleur") && !x.Key.Equals("couleurcode")));
                        foreach (var ei in cellulestailles)
                        {
                            if ((ei.Value != null) && (ei.Value.ToString() != ""))
                            {
                                qtetotale += Convert.ToInt32(ei.Value);
                            }

                        }
                    }
                    Myqte = Convert.ToDecimal(qtetotale);
                    RaisePropertyChanged("Myqte");
                }
            }
            catch (Exception ex)
            {

            }
        }
        #region griddet
        /// <summary>
        /// Holds the detail grid after the first loadgrid call and is later passed to
        /// Affectcolumns.
        /// </summary>
        public GridControl griddet { get; set; }
        /// <summary>
        /// Attaches the detail grid and applies the columns of the current view once, then resets
        /// the editor to add mode with a new empty detffacture and no current item.
        /// </summary>
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (griddet == null)
                    {
                        griddet = (GridControl)obj;
                        Affectcolumns(griddet, Myviewid, Classename);
                    }
                }
                Selecteddet = new detffacture();
                ISADD = true;
                MyCurrentItem = null;
                // Clearing _is_first means later changes to Myviewid send the column refresh
                // message (when refrechcolumns is also true).
                _is_first = false;
                MyfirstSorting = true;
                RaisePropertyChanged("MyfirstSorting");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }
        #endregion
        #region view
        /// <summary>
        /// Besides notifying bindings, the setter sends the "Myviewrefrech" message only when
        /// _is_first is false and refrechcolumns is true.
        /// </summary>
        public Int32 Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                if ((_is_first == false) && (refrechcolumns == true))
                {
                    Messenger.Default.Send<string>("Myviewrefrech");

                }
            }
        }

        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged("Selectedview");
            }
        }
        /// <summary>
        /// The getter queries mydbinit.GetListMasterview for Classename on every read, so setparams
        /// can trigger the query twice when there is no default view. Any exception makes it return
        /// null.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    // Without a Classename there is no list of views to load, and the property
                    // returns null. Callers read the result through ?., so Myviewid stays unchanged.
                    if ((String.IsNullOrEmpty(Classename)))
                    {
                        _view = null;
                    }
                    else
                    {
                        _view = mydbinit.GetListMasterview(Classename, mycontext);

                    }

                    return _view;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            // The assigned list is kept only until the next read, because the getter overwrites
            // _view each time.
            set
            {
                _view = value;
                RaisePropertyChanged("Lookupviews");
            }
        }
        #endregion
        /// <summary>
        /// Set by setparams from Mytypeid and used as the key for loading the stored master views
        /// and columns.
        /// </summary>
        public string Classename { get; set; }
        public modepiece Mymode { get; set; }
        /// <summary>
        /// Applies, in order: the stock flag, the dictionary values, the per-type Classename and
        /// flags, the tax flags from Mymode, the choice of view, and finally the grid fill. Unknown
        /// keys are ignored. Values are unboxed with exact casts, so passing an Int32 boxed value
        /// for documentid throws InvalidCastException; the catch then skips everything after that
        /// point, including remplir_griddet.
        /// </summary>
        public void setparams(Dictionary<string, object> dc)
        {
            try
            {
                Showstock = mydbinit.showstock && !mydbinit.CurrentUserdroit.notshowstock;
                RaisePropertyChanged("Showstock");
                foreach (var item in dc)
                {
                    if (item.Key == "typeid")
                    {
                        // Unboxing needs the exact boxed type: typeid and the site ids must be
                        // int, documentid, fournisseurid and fblid must be Int64, and coefglobal
                        // must be decimal.
                        Mytypeid = (int)item.Value;
                    }
                    if (item.Key == "documentid")
                    {
                        Mydocumentid = (Int64)item.Value;
                    }
                    if (item.Key == "siteid")
                    {
                        Mysiteid = (int)item.Value;
                    }
                    if (item.Key == "site2id")
                    {
                        Mysite2id = (int)item.Value;
                    }
                    if (item.Key == "fournisseurid")
                    {
                        Myfournisseurid = (Int64)item.Value;
                    }

                    if (item.Key == "date")
                    {
                        Mydate = (DateTime)item.Value;
                    }
                    if (item.Key == "fblid")
                    {
                        fblid = (Int64)item.Value;
                    }
                    
                    // A null Mymode value is ignored, so an earlier Mymode is kept.
                    if ((item.Key == "Mymode")&&(item.Value!=null))
                    {
                        Mymode = item.Value as modepiece;
                    }
                    if (item.Key == "coefglobal")
                    {
                        Mycoef = (decimal)item.Value;
                    }
                }
                // A Mytypeid that is not listed leaves Classename unchanged, so the view lookup
                // and the column layout use whatever was set before.
                switch (Mytypeid)
                {
                    case 12:
                        Classename = "detailfdevisView";
                        break;
                    case 13:
                        Classename = "detailfcommandeView";
                        break;
                    case 15:
                        Classename = "detailfblView";
                        ShowLot = mydbinit.lotachatobligatoire;
                        RaisePropertyChanged("ShowLot");
                        ShowEtiquette =  true;
                        RaisePropertyChanged("ShowEtiquette");
                        break;
                    case 16:
                        Classename = "detailffactureView";
                        ShowEtiquette =  true;
                        ShowLot = mydbinit.lotachatobligatoire;
                        RaisePropertyChanged("ShowLot");
                        RaisePropertyChanged("ShowEtiquette");
                        break;
                    case 17:
                        Classename = "detailfbrView";
                        // Only type 17 loads the fbr header for Mydocumentid; Myfbr is null when
                        // no row matches.
                        Myfbr = mycontext.fbrs.Where(x => x.fbrid == Mydocumentid).FirstOrDefault();
                        ShowLot = mydbinit.lotachatobligatoire;
                        RaisePropertyChanged("ShowLot");
                        break;
                    case 18:
                        Classename = "detailfavoirView";
                        ShowLot = mydbinit.lotachatobligatoire;
                        RaisePropertyChanged("ShowLot");
                        break;
                    case 7:
                        Classename = "detailbonsortieView";
                        ShowLot = mydbinit.lotachatobligatoire;
                        RaisePropertyChanged("ShowLot");
                        break;
                    case 8:
                        Classename = "detailbonentreeView";
                        ShowEtiquette = true;
                        RaisePropertyChanged("ShowEtiquette");
                        ShowLot = mydbinit.lotachatobligatoire;
                        RaisePropertyChanged("ShowLot");
                        break;
                    case 9:
                        ShowLot = mydbinit.lotachatobligatoire;
                        RaisePropertyChanged("ShowLot");
                        Classename = "detailbontransfertView";
                        ShowEtiquette = true;
                        RaisePropertyChanged("ShowEtiquette");
                        // For type 9, setting transfertprixvente shows tarif1 and hides the
                        // purchase price; otherwise the purchase price is shown and tarif1 is
                        // hidden.
                        Showtarif1 = mydbinit.transfertprixvente;
                        Showprixachat = !mydbinit.transfertprixvente;
                        RaisePropertyChanged("Showtarif1");
                        RaisePropertyChanged("Showprixachat");
                        break;
                }
                if (Mymode != null)
                {
                   
                    // The exemption flags come from the payment or document mode, and isimport is
                    // assigned only for type 16.
                    isexoneretva = Mymode.istva;
                    Isexoneretaxe = Mymode.istaxe;
                    if (Mytypeid==16)
                    {
                        isimport = Mymode.isimport;
                    }
                    
                }
                // Raised after the switch so bindings read the final Classename before the view
                // list is queried.
                RaisePropertyChanged("Classename");

                // A view flagged isdefault takes priority; the standard view is used only when no
                // default exists.
                masterview defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();

                if (isimport)
                {
                    // When importing, price updates and the product-sheet update option are both
                    // enabled only if modeupdateimport is positive.
                    ISupdateprix= (mydbinit.modeupdateimport >0) ;
                    Showupdateficheproduit = (mydbinit.modeupdateimport> 0);

                }
                // The Myviewid setter raises its own notification and may send the refresh
                // message; the standard-view branch raises it a second time.
                if (defaultview != null) { Myviewid = defaultview.masterviewid; }
                else
                {
                    masterview standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                    if (standardview != null)
                    {
                        Myviewid = standardview.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }
                // Filled last so the grid loads with the chosen type, ids and view already set.
                remplir_griddet();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Resets the display flags from the mydbinit settings on each navigation, then calls
        /// setparams when the parameter is a string-keyed dictionary. Showprixachat starts as true
        /// and can then be turned off by type 9.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {

            base.OnParameterChanged(parameter);
            try
            {
                Showprixachat = true;

                Showstock = mydbinit.showstock && !mydbinit.CurrentUserdroit.notshowstock;
                RaisePropertyChanged("Showstock");
                Showfrs = mydbinit.showfrs;
                RaisePropertyChanged("Showfrs");
                Showref = mydbinit.showref;
                RaisePropertyChanged("Showref");
                RaisePropertyChanged("Showprixachat");

                // Any other parameter type leaves only the display flags set, and the grid is not
                // filled.
                if (parameter != null && parameter is Dictionary<string, object>)
                {

                    Dictionary<string, object> parameters = parameter as Dictionary<string, object>;

                    setparams(parameters);


                }

            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Holds the document's detail rows as plain objects; ShowMasterremise casts them to the
        /// line type that matches Mytypeid.
        /// </summary>
        public ObservableCollection<object> Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }
        public Int32 Mysite2id { get; set; }
        public Int64 fblid { get; set; }
        public fbr Myfbr { get; set; }
        public Int64 Mydocumentid { get; set; }
        public string Mylibelle { get; set; }
        public DateTime Mydate { get; set; }
        public Boolean Showinfoachat {  get; set; }
        /// <summary>
        /// Opens the product editor in a new tab for the selected product, only when a product is
        /// selected and Showinfoachat is set. The product id is the primary key, and this view
        /// model becomes the editor's parent.
        /// </summary>
        [Command]
        public void EditProduit(object obj)
        {
            try
            {
                if (SelectedProduct ==null)
                {
                    return;
                }
                if (!Showinfoachat)
                {
                    return;
                }
               

                ViewModelInitInfo info = new ViewModelInitInfo();
                


                info.PrimaryKey = SelectedProduct.produitid;
                info.UnitOfWorkFactory = null;
                info.IsSharedTreeRoot = false;

                var title = string.Format("Produit {0}", SelectedProduct.produitid);
                ProduitViewModel detailViewModel = ProduitViewModel.Create(null, info, title,null,typeproduitid:1);
                detailViewModel.ParentViewModel = this;

                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new produitView(0) { DataContext = detailViewModel }, string.Format("Produit {0}", SelectedProduct.produitlibelle), title));
                

            }
            catch (Exception ex)
            {

            }
        }

        #endregion

        #region methodes
        /// <summary>
        /// Shows a modal list dialog with the document id, type and current detail rows. ShowDialog
        /// blocks until it closes, after which the detail grid is reloaded to reflect any changes
        /// made in the dialog.
        /// </summary>
        [Command]
        public void Showpopup(object obj)
        {
            try
            {

                mastershowbl showref = new mastershowbl();

                mastershowblViewModel detailsref = new mastershowblViewModel(showref);

                Dictionary<string, Object> dictionary = new Dictionary<string, object>();

                dictionary.Add("documentid", Mydocumentid);

                 
                dictionary.Add("typeid", Mytypeid);
                dictionary.Add("Mytitle", "Liste Des BL Factués");
                    dictionary.Add("Listedets", Listedets);

                detailsref.getparams(dictionary);

                showref.DataContext = detailsref;

                showref.ShowDialog();
                remplir_griddet();


            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Shows the stock dialog for the selected product when stock display is allowed. With
        /// sizes and colours enabled and an existing line being edited (not add mode), the line's
        /// produit2id is also passed.
        /// </summary>
        [Command]
        public void Showallstock(object obj)
        {
            try
            {


                if (!Showstock)
                {
                    return;
                }
                if (selectedProduct ==null)
                {
                    return;
                }



                mastershowstock showref = new mastershowstock();

                mastershowstockViewModel detailsref = new mastershowstockViewModel(showref);

                Dictionary<String, Object> dictionary = new Dictionary<String, object>();

                dictionary.Add("documentid", SelectedProduct.produitid);
                // In add mode there is no saved Selecteddet variant, so only the product id is
                // passed.
                if (mydbinit.Istaillecouleur &&!ISADD)
                {
                    dictionary.Add("produit2id", Selecteddet.produit2id);
                }
               


                dictionary.Add("Mylibelle", "Stock " + SelectedProduct.produitlibelle);
                detailsref.getparams(dictionary);

                
                showref.DataContext = detailsref;
  

                showref.ShowDialog();

            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Loads the document header for types 12, 13, 15 or 16 without tracking, computes the
        /// discount figures, and opens the discount dialog. Closing that dialog calls Refreshparent
        /// through Rr_Closed. Any other type leaves numerodocument at zero and returns without
        /// showing anything.
        /// </summary>
        [Command]
        public void ShowMasterremise()
        {
            try
            {
                Int64 numerodocument = 0;
                decimal totalttcdoc = 0;
                decimal totalnethtdoc = 0;
                decimal ddroittimbre = 0;
                decimal remisepourcent = 0;
                decimal remisevaleur = 0;
                decimal rettcvaleur = 0;
                decimal remisettc = 0;
                decimal totalbruthtdoc = 0;
                string libelledocument = null;
                switch (Mytypeid)
                {
                    case 12:
                        fdevis devisachat = mycontext.fdeviss
                               .AsNoTracking().Where(x => x.fdevisid == Mydocumentid).FirstOrDefault();
                        numerodocument = devisachat.fdevisnumero;
                        totalttcdoc = devisachat.totalttc;
                        ddroittimbre = devisachat.droittimbre;
                        totalnethtdoc = devisachat.totalnetht;
                        remisepourcent = devisachat.remise;
                        remisevaleur = devisachat.vremise;

                        totalbruthtdoc = devisachat.totalbrutht;
                        // With a percentage discount, the pre-discount TTC is rebuilt from the
                        // line totals plus the stamp duty; otherwise the header TTC is used as it
                        // is.
                        if (remisepourcent > 0)
                        {
                            rettcvaleur = Listedets.Select(s => s as detfdevis).ToList().Sum(x => x.totalttc) + ddroittimbre;
                        }
                        else
                        {
                            rettcvaleur = totalttcdoc;
                        }
                        libelledocument = "Devis";
                        break;
                    case 13:
                        fcommande commandeachat = mycontext.fcommandes
                               .AsNoTracking().Where(x => x.fcommandeid == Mydocumentid).FirstOrDefault();
                        numerodocument = commandeachat.fcommandenumero;
                        totalttcdoc = commandeachat.totalttc;
                        totalnethtdoc = commandeachat.totalnetht;
                        remisepourcent = commandeachat.remise;
                        remisevaleur = commandeachat.vremise;

                        totalbruthtdoc = commandeachat.totalbrutht;
                        libelledocument = "Commande";
                        if (remisepourcent > 0)
                        {
                            // Type 13 reads no stamp duty and never sets remisettc, so both are
                            // sent as zero.
                            rettcvaleur = Listedets.Select(s => s as detfc).ToList().Sum(x => x.totalttc);
                        }
                        else
                        {
                            rettcvaleur = totalttcdoc;
                        }
                        
                        break;
                    case 15:
                        fbl blachat = mycontext.fbls
                              .AsNoTracking().Where(x => x.fblid == Mydocumentid).FirstOrDefault();
                        numerodocument = blachat.fblnumero;
                        totalttcdoc = blachat.totalttc;
                        totalnethtdoc = blachat.totalnetht;
                        remisepourcent = blachat.remise;
                        remisevaleur = blachat.vremise;

                        totalbruthtdoc = blachat.totalbrutht;
                        if (remisepourcent > 0)
                        {
                            rettcvaleur = Listedets.Select(s => s as detfbl).ToList().Sum(x => x.totalttc);
                        }
                        else
                        {
                            rettcvaleur = totalttcdoc;
                        }
                        // For type 15, ddroittimbre stays zero. Lines totalling 150 against a
                        // header TTC of 140 give remisettc = 150 - 140 - 0 = 10.
                        remisettc = rettcvaleur - totalttcdoc - ddroittimbre;
                        libelledocument = "Bon de Livraison";
                        break;
                    case 16:
                        ffacture factureachat = mycontext.ffactures
                               .AsNoTracking().Where(x => x.ffactureid == Mydocumentid).FirstOrDefault();
                        numerodocument = factureachat.ffacturenumero;
                        totalttcdoc = factureachat.totalttc;
                        totalnethtdoc = factureachat.totalnetht;
                        ddroittimbre = factureachat.droittimbre;
                        remisepourcent = factureachat.remise;
                        remisevaleur = factureachat.vremise;

                        totalbruthtdoc = factureachat.totalbrutht;
                        if (remisepourcent > 0)
                        {
                            rettcvaleur = Listedets.Select(s => s as detffacture).ToList().Sum(x => x.totalttc) + ddroittimbre;
                        }
                        else
                        {
                            rettcvaleur = totalttcdoc;
                        }
                        remisettc = rettcvaleur - totalttcdoc - ddroittimbre;
                        libelledocument = "Facture";
                        break;
                }
                // Also exits when the header's number is zero, so no dialog opens.
                if (numerodocument == 0)
                {
                    return;
                }


                masterremise showref = new masterremise();

                masterremiseViewModel detailsref = new masterremiseViewModel(showref);


                // These keys are read by masterremiseViewModel.getparams; the Myinit values seed
                // the dialog with the current header totals.
                Dictionary<string, Object> dictionary = new Dictionary<string, object>();
                
                dictionary.Add("documentid", Mydocumentid);
                dictionary.Add("Mytitle", libelledocument + " Achat N° : " + numerodocument.ToString());
                dictionary.Add("Myinitnet", totalttcdoc);
                dictionary.Add("Myinitbrutnet", rettcvaleur);
                dictionary.Add("Myinithtnet", totalnethtdoc);
                dictionary.Add("Myinitpremise", remisepourcent);
                dictionary.Add("Myinitvremise", remisevaleur);
                dictionary.Add("Myvremisettc", remisettc);
                dictionary.Add("typeid", Mytypeid);
                dictionary.Add("Myinittimbre", ddroittimbre);
                dictionary.Add("Myinitht", totalbruthtdoc);
                detailsref.getparams(dictionary);


                showref.DataContext = detailsref;
                // Subscribed before ShowDialog so the parent refresh runs once the modal dialog
                // closes.
                showref.Closed += Rr_Closed;

                showref.ShowDialog();

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Refreshes the parent after the discount dialog closes; any error is swallowed so closing
        /// never fails.
        /// </summary>
        private void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                Refreshparent();

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Recalculates prices for the given trigger name unless prices are locked, in which case
        /// the call does nothing.
        /// </summary>
        private void MychangePrix(string mm)
        {
            try
            {
                if (IsLockedPrix) { return; }
                Mycalcul_prix(mm);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
    }
}
