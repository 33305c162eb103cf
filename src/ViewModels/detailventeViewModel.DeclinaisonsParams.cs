/*
 * Builds and totals a colour-by-size quantity grid for a product's variants, and takes the opening
 * parameters that set up this sales-detail screen. Parameters arrive through OnParameterChanged
 * and go to setparams. setparams fills the document fields, picks Classename from the document
 * type, chooses a view from Lookupviews into Myviewid, and works out the price-tier display flags.
 * The variant grid is attached by loadgriddeclinaison, which fills it with remplir_declinaisons.
 * Cell edits are then checked by Validatehtravail, and after each edit the cells are summed into
 * Myqte while ISADD is set. Most methods catch and silently drop exceptions, so a failure partway
 * leaves state as far as it got.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using System.Dynamic;
using Galvalia.Views;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : DevExpress.Mvvm.ViewModelBase
    {
        public void remplir_declinaisons()
        {
            try
            {

          
            // With no product chosen, the current grid rows are kept as they are and nothing is
            // rebuilt.
            if (Myproduitid == 0) return;
                // The collection is replaced rather than cleared. The RaisePropertyChanged call
                // further down is what tells bindings about the new rows, even when the product
                // has no variants and the collection stays empty.
                _Mydata = new System.Collections.ObjectModel.ObservableCollection<object>();

                // Reads the variant rows of the product and collects the distinct size ids and
                // colour ids in ordree order, so first appearance fixes the column and row order.
                // Example: rows (ordree 1: size 1, colour 5), (2: size 2, colour 5), (3: size 1,
                // colour 7) give tailleids [1, 2] and couleurids [5, 7].
                var produits = mycontext.produit2s.Where(x => x.produitid == Myproduitid);
                if (produits != null && produits.Any())
                {
                    List<int> tailleids = new List<int>();
                    List<int> couleurids = new List<int>();
                    foreach (var item in produits.OrderBy(p => p.ordree))
                    {
                        if (!tailleids.Contains(item.tailleid))
                        {
                            tailleids.Add(item.tailleid);
                        }
                        if (!couleurids.Contains(item.couleurid))
                        {
                            couleurids.Add(item.couleurid);
                        }
                    }
                    // ToDictionary throws if a lookup holds the same id twice. The outer catch
                    // then swallows it, the Mydata change is never raised, and the grid keeps its
                    // old binding.
                    var mycouleurs = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    var mytailles = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                    var mycouleurscode = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurcode);
                    foreach (var item in couleurids)
                    {
                        // One row per colour, built as a dynamic record. It has the fixed keys
                        // couleurid, couleur and, when known, couleurcode, plus one key per size
                        // id holding a quantity. Example for colour 5 with sizes [1, 2]:
                        // couleurid=5, couleur=its label, couleurcode=its code, "1"=0, "2"=0.
                        IDictionary<string, object> MynewRecord = new ExpandoObject();
                        MynewRecord["couleurid"] = item;

                        if (mycouleurs.ContainsKey(item))
                        {
                            MynewRecord["couleur"] = mycouleurs[item];
                        }
                        else
                        {
                            // Used when the colour id is absent from LookUpcouleurs, so the row
                            // still shows a label.
                            MynewRecord["couleur"] = "inconnu";
                        }
                        if (mycouleurscode.ContainsKey(item))
                        {
                            MynewRecord["couleurcode"] = mycouleurscode[item];
                        }

                            // Size cells are keyed by the size id as text. The header loop below
                            // and the total in Griddeclinaison_CurrentCellEndEdit both rely on
                            // this naming and on the three fixed key names.
                            foreach (var zitem in tailleids)
                        {
                            MynewRecord[zitem.ToString()] = 0;
                        }
                        _Mydata.Add(MynewRecord as ExpandoObject);
                    }
                }

                RaisePropertyChanged("Mydata");
                int idtaille = 0;

                // Every column other than the three fixed ones counts as a size column. Its
                // MappingName is parsed back to a size id, the column is centred, and its header
                // is replaced by the size label. A null griddeclinaison throws here and is
                // swallowed.
                foreach (var item in griddeclinaison.Columns)
                {
                    if (item.MappingName != "couleurid" & item.MappingName != "couleur" && item.MappingName != "couleurcode")
                    {
                        try
                        {
                            idtaille = System.Convert.ToInt32(item.MappingName);
                            item.TextAlignment = TextAlignment.Center;
                        }
                        catch (Exception)
                        {

                        }
                        // idtaille is not reset between columns, so a column whose name fails to parse
                        // keeps the id from the previous column and gets that size's header.
                        if (idtaille > 0)
                        {
                            // A parsed id with no match in LookUptailles keeps the column's
                            // existing header.
                            taille mytaille = LookUptailles.Where(p => p.tailleid.Equals(idtaille)).FirstOrDefault();
                            if (mytaille != null)
                            {
                                item.HeaderText = mytaille.taillelibelle;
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
        /// Set once by loadgriddeclinaison from the command parameter.
        /// </summary>
        public Syncfusion.UI.Xaml.Grid.SfDataGrid griddeclinaison { get; set; }
        /// <summary>
        /// Accepts only non-negative whole numbers in int range. Examples: "12" gives true; "-3"
        /// parses but n&lt;0 gives false; "abc" leaves n at 0 but isNumeric is false, so false;
        /// null and "" give false.
        /// </summary>
        private bool Validatehtravail(object? text)
        {
            try
            {
                if (text == null) return false;
                int n;
                bool isNumeric = int.TryParse(text.ToString(), out n);
                if (n < 0)
                {
                    return false;
                }
                if (isNumeric)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Finds a product by scanned code and sets ISADD to true in every branch. A code that
        /// parses as a positive long may match either the product id or barcode2. Any other code is
        /// matched against barcode2 only. Example: "00123" parses to 123 and matches produitid 123
        /// or barcode2 "00123". The first match in LookUpproduits order wins, and no match sets
        /// Myproduitid to null.
        /// </summary>
        public void Insertbarcode(string brcode)
        {
            try
            {
                long idprod=0;
                if (long.TryParse(brcode,out idprod) && idprod>0)
                {
                    var produits = LookUpproduits.Where(x => x.produitid == idprod || x.barcode2==brcode).FirstOrDefault();
                    if (produits != null)
                    {

                        ISADD = true;
                        RaisePropertyChanged("ISADD");
                        Myproduitid = produits.produitid;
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
                else
                {
                    var produits = LookUpproduits.Where(x => x.barcode2 == brcode).FirstOrDefault();
                    if (produits != null)
                    {
                        ISADD = true;
                        RaisePropertyChanged("ISADD");
                        Myproduitid = produits.produitid;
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
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Bound to the grid's load with the grid itself as parameter. The event handlers are
        /// attached only while griddeclinaison is still null, so repeated loads do not subscribe
        /// twice. The rows are rebuilt on every call.
        /// </summary>
        [Command]
        public void loadgriddeclinaison(object obj)
        {
            try
            {
                if (obj != null && griddeclinaison == null)
                {
                    griddeclinaison = (Syncfusion.UI.Xaml.Grid.SfDataGrid)obj;
                    griddeclinaison.CurrentCellEndEdit += Griddeclinaison_CurrentCellEndEdit;
                    griddeclinaison.CurrentCellValidating += Griddeclinaison_CurrentCellValidating;
                }
                remplir_declinaisons();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Marks the edit invalid when the new value is not a non-negative integer. Only such
        /// values reach the total computed on end edit.
        /// </summary>
        private void Griddeclinaison_CurrentCellValidating(object? sender, Syncfusion.UI.Xaml.Grid.CurrentCellValidatingEventArgs e)
        {
            try
            {
                if(!Validatehtravail(e.NewValue))
                {
                    e.IsValid = false;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Recomputes Myqte as the sum of every size cell in every colour row, and only while ISADD
        /// is set. Null and empty cells are skipped. Example: one row with "1"=2 and "2"=3, another
        /// with "1"=1, gives Myqte 6. A cell that cannot convert throws and is swallowed, and Myqte
        /// keeps its previous value.
        /// </summary>
        private void Griddeclinaison_CurrentCellEndEdit(object? sender, Syncfusion.UI.Xaml.Grid.CurrentCellEndEditEventArgs e)
        {
            try
            {
                if (ISADD)
                {
                    int qtetotale = 0;
                    foreach (dynamic item in Mydata)
                    {
                        var newdata = ((IDictionary<string, object>)item).Where(x => x.Key != "couleurid" & x.Key != "couleur" && x.Key != "couleurcode").ToList();
                        foreach (var yitem in newdata)
                        {
                            if (yitem.Value != null && yitem.Value.ToString() != "")
                            {
                                qtetotale += System.Convert.ToInt32(yitem.Value);
                            }
                        }
                    }
                    Myqte = qtetotale;
                    RaisePropertyChanged("Myqte");
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Set once by loadgrid from the command parameter.
        /// </summary>
        public GridControl griddet { get; set; }
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                // Only the first non-null call does any work. It applies the column layout for the
                // Myviewid and Classename current at that moment, then fills the detail rows.
                // Later calls do nothing, so the layout is not reapplied here.
                if (obj != null && griddet == null)
                {
                    griddet = (GridControl)obj;
                    Affectcolumns(griddet, Myviewid, Classename);
                    remplir_griddet();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                // The refresh message goes out only once _is_first is cleared and refrechcolumns
                // is set, so the assignments made during setup do not broadcast it.
                if (!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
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
        public List<masterview> Lookupviews
        {
            // Each read queries the view list again through mydbinit.GetListMasterview. The _view
            // field holds only the latest result, and setparams may read this twice.
            get
            {
                try
                {
                    // Without a class name there is no list of views. Callers read the result
                    // through ?., so a null list leaves Myviewid unchanged.
                    if (string.IsNullOrEmpty(Classename))
                    {
                        _view = null;
                    }
                    else
                    {
                        _view = mydbinit.GetListMasterview(Classename, mycontext);
                    }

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
                RaisePropertyChanged("Lookupviews");
            }
        }
        public string Classename { get; set; }
        public modepiece Mymode { get; set; }
        /// <summary>
        /// Display flags, recomputed by OnParameterChanged and setparams.
        /// </summary>
        public bool Showprixvente { get; set; }
        public bool Showprixachat { get; set; }
        public bool Showstock { get; set; }
        public bool Showlastprod { get; set; }
        public bool Showfrs { get; set; }
        public bool Showref { get; set; }
        public bool Showtarif2 { get; set; }
        public bool Showtarif1 { get; set; }
        public client SelectedClient { get; set; }

        /// <summary>
        /// Applies the opening parameters. Each known key is unboxed to an exact type: typeid,
        /// siteid and site2id as int; documentid, clientid, cblid and produitid as long; date as
        /// DateTime; istransfere and nochange as bool. A value boxed as another type throws, and
        /// the inner catch then skips the remaining keys and every step after the loop. Unknown
        /// keys are ignored.
        /// </summary>
        public void setparams(Dictionary<string, object> dc)
        {
            try
            {
                Showprixvente = true;
                RaisePropertyChanged("Showprixvente");
                // Stock is shown only when the global setting allows it and the current user's
                // rights do not hide it.
                Showstock = mydbinit.showstock && !mydbinit.CurrentUserdroit.notshowstock;
                RaisePropertyChanged("Showstock");
                Showlastprod = mydbinit.Showlastprod;
                RaisePropertyChanged("Showlastprod");
                Showfrs = mydbinit.showfrs;
                RaisePropertyChanged("Showfrs");
                Showref = mydbinit.showref;
                RaisePropertyChanged("Showref");
                try
                {
                    foreach (var item in dc)
                    {
                        if (item.Key == "typeid")
                        {
                            Mytypeid = (int)item.Value;
                        }
                        if (item.Key == "documentid")
                        {
                            Mydocumentid = (long)item.Value;
                        }
                        if (item.Key == "siteid")
                        {
                            Mysiteid = (int)item.Value;
                        }
                        if (item.Key == "site2id")
                        {
                            Mysite2id = (int)item.Value;
                        }
                        if (item.Key == "clientid")
                        {
                            Myclientid = (long)item.Value;
                        }
                        if (item.Key == "date")
                        {
                            Mydate = (DateTime)item.Value;
                        }
                        if (item.Key == "cblid")
                        {
                            cblid = (long)item.Value;
                        }
                        if (item.Key == "istransfere")
                        {
                            istransfere = (bool)item.Value;
                        }
                        if (item.Key == "nochange")
                        {
                            Nochange = (bool)item.Value;
                        }
                        if (item.Key == "Mymode" && item.Value != null)
                        {
                            Mymode = item.Value as modepiece;
                        }
                        if (item.Key == "produitid")
                        {
                            produitid = (long)item.Value;
                        }
                    }
                    // The document type picks Classename, which Lookupviews uses to find views,
                    // and some extra display flags. Types 0, 1, 2, 3, 4, 5, 6 and 20 are handled.
                    // Any other value leaves Classename unchanged, which is null if it was never
                    // set, so no view is chosen. Type 5 loads its record by Mydocumentid, which
                    // the loop above has already set.
                    switch (Mytypeid)
                    {
                        case 0:
                            Showdesctechnique = true;
                            RaisePropertyChanged("Showdesctechnique");
                            Classename = "detailcdevisView";
                            Showcomposition = mydbinit.modecomposition > 0 ? true : false;
                            RaisePropertyChanged("Showcomposition");
                            break;
                        case 1:
                            Showdesctechnique = true;
                            RaisePropertyChanged("Showdesctechnique");
                            ShowDossier = true;
                            RaisePropertyChanged("ShowDossier");
                            Classename = "detailccommandeView";
                            break;
                        case 2:
                            Classename = "detailcblView";
                            break;
                        case 20:
                            Classename = "detailcbltView";
                            break;
                        case 3:
                            Classename = "detailcfactureView";
                            Showsuspension = mydbinit.Showsuspension;
                            RaisePropertyChanged("Showsuspension");
                            break;
                        case 5:
                            Classename = "detailcbrView";
                            Mycbr = mycontext.cbrs.Where(x=>x.cbrid==Mydocumentid).FirstOrDefault();
                            break;
                        case 6:
                            Classename = "detailcavoirView";
                            break;
                        case 4:
                            Classename = "detailcticketView";
                            break;
                    }
                    // Without a mode, the tax-exemption and weight flags keep their previous
                    // values.
                    if (Mymode != null)
                    {
                        isexoneretva = Mymode.istva;
                        Isexoneretaxe = Mymode.istaxe;
                        ShowPoid = Mymode.ispoid;
                    }
                    RaisePropertyChanged("Classename");
                    // The view flagged as default wins. Otherwise the first standard view is used.
                    // Otherwise Myviewid is left as it was.
                    var defaultview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
                    if (defaultview != null)
                    {
                        Myviewid = defaultview.masterviewid;

                    }
                    else
                    {
                        var standardview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                        if (standardview != null)
                        {
                            Myviewid = standardview.masterviewid;

                            RaisePropertyChanged("Myviewid");
                        }
                    }
                    // A product id passed in preselects that product.
                    if (produitid > 0)
                    {
                        Myproduitid = produitid;
                        RaisePropertyChanged("Myproduitid");
                    }


                    //affechage du prix suivant le tarif 
                    mytarif=mycontext.tarifclientdets.AsNoTracking().Where(x=>x.clientid==Myclientid).ToList();
                    // A client id with no matching client leaves SelectedClient null, and the tier
                    // is then taken as 0.
                    SelectedClient = mycontext.clients.Where(x => x.clientid == Myclientid).FirstOrDefault();
                    // Tier 0 stands for no tariff on the client.
                    Mytarifid = SelectedClient?.tarifid!=null ? SelectedClient.tarifid.Value : 0;
                    // Tiers 0 and 1 show the first price column. A higher tier shows the second
                    // column, but only when modemultitarif is 0. Example: tier 3 with
                    // modemultitarif 0 gives Showtarif1 false and Showtarif2 true. Tier 1 gives
                    // Showtarif1 true and Showtarif2 false.
                    Showtarif1 = Showprixvente & Mytarifid<=1;
                    RaisePropertyChanged("Showtarif1");
                    Showtarif2 = mydbinit.modemultitarif == 0 && Showprixvente & !Showtarif1;
                    RaisePropertyChanged("Showtarif2");
                    // Units of sale are shown only for type 1, whose class name is
                    // detailccommandeView, and only when the setting is on.
                    Showunitevente = Mytypeid==1 && mydbinit.useunitevente;
                    RaisePropertyChanged("Showunitevente");
                }
                catch (Exception)
                {

                }

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Sets the display flags before parsing, so they hold even when the parameter is not a
        /// dictionary. Here Showstock ignores the user right, and setparams then recomputes it with
        /// that right when a dictionary arrives.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);

            Showprixvente = true;
            RaisePropertyChanged("Showprixvente");
            Showstock = mydbinit.showstock ;
            RaisePropertyChanged("Showstock");
            Showlastprod = mydbinit.Showlastprod;
            RaisePropertyChanged("Showlastprod");
            Showfrs = mydbinit.showfrs;
            RaisePropertyChanged("Showfrs");
            Showref = mydbinit.showref;
            RaisePropertyChanged("Showref");
            try
            {
                if (parameter != null && parameter is Dictionary<string, object>)
                {
                    Dictionary<string, object> dc = parameter as Dictionary<string, object>;
                    setparams(dc);
                }

            }
            catch (Exception)
            {

            }


        }
        public System.Collections.ObjectModel.ObservableCollection<object> Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception)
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
        public int Mytypeid { get; set; }
        public int Mysiteid { get; set; }
        public int Mysite2id { get; set; }
        public long Myclientid { get; set; }
        public long cblid { get; set; }
        public long Mydocumentid { get; set; }
        public string Mylibelle { get; set; }
        public cbr Mycbr { get; set; }
        public DateTime Mydate { get; set; }
        [Command]
        public void AddProduit(object obj)
        {
            try
            {


                // No primary key is set, so the product screen opens for a new product.
                // ParentViewModel links it back to this screen.
                DevExpress.Mvvm.ViewModel.ViewModelInitInfo info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo();
                info.UnitOfWorkFactory = null;
                info.IsSharedTreeRoot = false;
                string mynamecaption = "produitViewNew" + DateTime.Now.ToLongDateString();
                var model = ProduitViewModel.Create(null, info, mynamecaption);
                model.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.produitView() { DataContext = model }, "Nouveau Produit", mynamecaption));
                return;
            }
            catch (Exception)
            {

            }
        }
        [Command]
        public void EditProduit(object obj)
        {
            try
            {
                // Editing needs a selected product and Showinfoachat. Either missing makes the
                // command do nothing.
                if (SelectedProduct == null) return;
                if (!Showinfoachat) return;
                DevExpress.Mvvm.ViewModel.ViewModelInitInfo info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo();
                info.PrimaryKey = SelectedProduct.produitid;
                info.UnitOfWorkFactory = null;
                info.IsSharedTreeRoot = false;
                string mynamecaption = string.Format("Produit {0}", SelectedProduct.produitid);
                var model = ProduitViewModel.Create(null, info, mynamecaption);
                model.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.produitView() { DataContext = model }, string.Format("Produit {0}", SelectedProduct.produitlibelle), mynamecaption));
                return;
            }
            catch (Exception)
            {

            }
        }
        [Command]
        public void Showallstock(object obj)
        {
            try
            {
                if (!Showstock)
                {
                    return;
                }
                if (selectedProduct == null) { return; }
                var mydetail = new mastershowstock();
                var mydetailviewmodel = new mastershowstockViewModel(mydetail);
                Dictionary<string, object> mydcs = new Dictionary<string, object>();
                mydcs.Add("documentid", SelectedProduct.produitid);
                // In size/colour mode, and when not adding, the selected detail line's variant id
                // is also passed, so the stock view can narrow to that variant.
                if (mydbinit.Istaillecouleur && !ISADD)
                {
                    mydcs.Add("produit2id", Selecteddet.produit2id);
                }
                mydcs.Add("Mylibelle", string.Format("Stock {0}", SelectedProduct.produitlibelle));
                mydetailviewmodel.getparams(mydcs);
                mydetail.DataContext = mydetailviewmodel;
                mydetail.ShowDialog();
                return;
            }
            catch (Exception)
            {

            }
        }
        [Command]
        public void Showpopup(object obj)
        {
            try
            {
                // ShowDialog blocks until the window closes. The detail grid is then reloaded by
                // remplir_griddet, after the dialog has had this screen's Listedets.
                var mydetail = new mastershowbl();
                var mydetailviewmodel = new mastershowblViewModel(mydetail);
                Dictionary<string, object> mydcs = new Dictionary<string, object>();
                mydcs.Add("documentid", Mydocumentid);
                mydcs.Add("typeid", Mytypeid);
                mydcs.Add("Mytitle", "Liste Des BL Factués");
                mydcs.Add("Listedets", this.Listedets);
                mydetailviewmodel.getparams(mydcs);
                mydetail.DataContext = mydetailviewmodel;
                mydetail.ShowDialog();
                remplir_griddet();
                return;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Recomputes prices through Mycalcul_prix, passing mm through unchanged. Nothing is
        /// recomputed while IsLockedPrix is set.
        /// </summary>
        private void MychangePrix(string? mm)
        {
            try
            {

                if (IsLockedPrix) { return; }
                Mycalcul_prix(mm);

            }
            catch (Exception)
            {

            }
        }
    }
}
