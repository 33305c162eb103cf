/*
 * Builds the production journal screen: it reads fichesuiveuse records from a departmentContext,
 * filtered by product, client and date range, and exposes them as journalproduit rows for two
 * grids and a chart. Afficher does the work and has two modes chosen by isdetail. In detail mode
 * the filtered rows are shown as they are. In summary mode the rows are regrouped per product and
 * per docid, and totals are recomputed from delivery-note lines and from invoice lines that are
 * not linked to a delivery note. loadgrid and loadgrid2 capture the grids that MyPrint later
 * reads, and EditOrder and AfficherDetailProduit switch the mode before calling Afficher.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Galvalia.Model;
using System.Data;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.Views;
using static System.Net.Mime.MediaTypeNames;
using System.Net.Mail;
using Colors = System.Windows.Media.Colors;
using MimeKit;
using System.Management;
using System.Windows.Media;

namespace Galvalia.ViewModels;

public class journalproductionViewModel : DevExpress.Mvvm.ViewModelBase
{
    bool _isfirst = true;
    protected IDocumentManagerService DocumentManagerService => this.GetService<IDocumentManagerService>();
    private departmentContext _context;
    /// <summary>
    /// Creates the context lazily on first read. Afficher and every lookup getter query through it,
    /// so the new context that Refresch assigns makes later reads hit the database again.
    /// </summary>
    protected departmentContext mycontext
    {
        get => _context ?? (_context = new departmentContext());
        set
        {
            _context = value;
            RaisePropertyChanged(nameof(mycontext));
        }
    }
    /// <summary>
    /// Cleared by loadgrid and loadgrid2. While it is still true, Myviewid changes send no refresh
    /// message, so the default view picked in the constructor does not broadcast one.
    /// </summary>
    bool _is_first = true;
    bool refrechcolumns = true;
    bool _isopen;
    public bool ISOPEN
    {
        get => _isopen;
        set
        {
            _isopen = value;
            RaisePropertyChanged(() => ISOPEN);

        }
    }
    public virtual bool ISVENTE { get; set; }
    public virtual bool ISACHAT { get; set; }


    public virtual bool ISSTOCK { get; set; }
    ObservableCollection<object> selectedventes;
    /// <summary>
    /// The setter keeps the new collection only when mycalcul.Count returns a nonzero count for it.
    /// Any other value leaves the previous selection in place and raises no notification.
    /// Selectedachats, Selectedstocks and Selectedsites follow the same rule.
    /// </summary>
    public ObservableCollection<object> Selectedventes
    {
        get => selectedventes;
        set
        {
            if (mycalcul.Count(value) != 0)
            {
                selectedventes = value;
                RaisePropertyChanged(() => Selectedventes);
            }

        }
    }
    ObservableCollection<object> selectedachats;
    public ObservableCollection<object> Selectedachats
    {
        get => selectedachats;
        set
        {
            if (mycalcul.Count(value) != 0)
            {
                selectedachats = value;
                RaisePropertyChanged(() => Selectedachats);
            }

        }
    }
    ObservableCollection<object> selectedstocks;
    public ObservableCollection<object> Selectedstocks
    {
        get => selectedstocks;
        set
        {
            if (mycalcul.Count(value) != 0)
            {
                selectedstocks = value;
                RaisePropertyChanged(() => Selectedstocks);
            }

        }
    }




    ObservableCollection<object> selectedsites;
    /// <summary>
    /// Afficher reads this selection and casts each entry to site to collect siteid values, so an
    /// entry of another type makes Afficher throw and show its message.
    /// </summary>
    public ObservableCollection<object> Selectedsites
    {
        get => selectedsites;
        set
        {
            if (mycalcul.Count(value) != 0)
            {
                selectedsites = value;
                RaisePropertyChanged(() => Selectedsites);


            }

        }
    }

    ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();
    ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();
    produit _SelectedProduct;
    client _SelectedClient;
    fournisseur _SelectedFournisseur;
    /// <summary>
    /// Starts with both dates set to today at midnight, so the first Afficher covers a single day.
    /// Any exception here, including a failing view lookup, is swallowed and the view model still
    /// gets built.
    /// </summary>
    public journalproductionViewModel()
    {
        try
        {
            
            datedebut = DateTime.Now.Date;
            datefin = DateTime.Now.Date;
            ISVENTE = true;
            ISACHAT = true;
            ISSTOCK = true;
            remplir_griddet();

            // Each read of Lookupviews queries the database again. The first view flagged
            // isdefault wins; only when there is none does the first view flagged standard apply,
            // and if neither exists Myviewid stays 0.
            masterview defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null)
            {
                Myviewid = defaultview.masterviewid;
            }
            else
            {
                masterview standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standardview != null)
                {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

        }
        catch (Exception)
        {


        }
    }
    [CommandAttribute]
    public void ConfigMasterView(string classename)
    {
        try
        {

            string viewname = "EditMasterjournalproductionView";
            // This local variable holds the editor's view model and shadows the data context
            // property inside this method. The editor receives this instance as its parent and
            // opens in a new menu tab.
            detailMasterViewModel mycontext = detailMasterViewModel.Create(null, classename, viewname);
            mycontext.ParentViewModel = this;
            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new EditMasterView() { DataContext = mycontext }, "MasterViewjournalproduction", viewname));
        }
        catch (Exception ex)
        {
            DXMessageBox.Show("Ereur", ex.Message);
        }
    }
    [CommandAttribute]
    public void ViewLoaded(object obj)
    {
        try
        {

            if (_isfirst)
            {



            }
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    protected override void OnParameterChanged(object parameter)
    {
        base.OnParameterChanged(parameter);

        try
        {
            if (parameter != null)
            {


            }
        }
        catch (Exception)
        {

            // Rethrows the exception unchanged after the base class has handled the parameter.
            throw;
        }
    }
    public produit SelectedProduct
    {
        get { return _SelectedProduct; }

        set
        {
            if (_SelectedProduct == value)
            {
                return;
            }
            _SelectedProduct = value;
            RaisePropertyChanged("SelectedProduct");
        }
    }

    public client SelectedClient
    {
        get { return _SelectedClient; }

        set
        {
            if (_SelectedClient == value)
            {
                return;
            }
            _SelectedClient = value;
            RaisePropertyChanged("SelectedClient");
        }
    }

    public fournisseur SelectedFournisseur
    {
        get { return _SelectedFournisseur; }

        set
        {
            if (_SelectedFournisseur == value)
            {
                return;
            }
            _SelectedFournisseur = value;
            this.RaisePropertyChanged(x => x.SelectedFournisseur);
        }
    }




    public virtual long Myproduitid { get; set; }
    public virtual long Myclientid { get; set; }
    public virtual long Myfournisseurid { get; set; }




    Syncfusion.Windows.Tools.Controls.TaskBar mytask;
    Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid;
    Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid2;
    /// <summary>
    /// Keeps only the first TaskBar it receives. Later calls with another object leave the stored
    /// one as it is.
    /// </summary>
    [CommandAttribute]
    public void loadtask(object obj)
    {
        try
        {
            if (obj != null)
            {
                if (mytask == null)
                {
                    mytask = (TaskBar)obj;

                }
            }


        }

        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Stores the first grid passed in, which MyPrint uses for summary mode. It clears _is_first
    /// even when obj is null, and from then on Myviewid changes broadcast the refresh message.
    /// </summary>
    [CommandAttribute]
    public void loadgrid(object obj)
    {
        try
        {
            if (obj != null)
            {
                if (mygrid == null)
                {
                    mygrid = (SfDataGrid)obj;

                }
            }
            _is_first = false;
        }

        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Same as loadgrid but for the detail grid, which MyPrint reads when isdetail is true.
    /// </summary>
    [CommandAttribute]
    public void loadgrid2(object obj)
    {
        try
        {

            if (obj != null)
            {
                if (mygrid2 == null)
                {
                    mygrid2 = (SfDataGrid)obj;

                }
            }
            _is_first = false;
        }

        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    [CommandAttribute]
    public void MyPrint(object obj)
    {
        try
        {
          string paramstring = "";            
                MyMasterObjectSource mysource = new MyMasterObjectSource();
                IEnumerable<object> rr;
                // Reads the records of the grid's view rather than the bound collection. If the
                // grid for the current mode was never captured, this dereference throws, the empty
                // catch swallows it, and nothing is printed.
                if (isdetail)
                    rr = mygrid2.View.Records.Select(recordentry => recordentry.Data);
                else
                    rr = mygrid.View.Records.Select(recordentry => recordentry.Data);


                // The as cast turns any record that is not a journalproduit into a null entry
                // instead of throwing.
                mysource.journalproduits = new ObservableCollection<journalproduit>(rr.Select(x => x as journalproduit).ToList());
                // Builds the period caption from whichever dates are set. With both dates set, the
                // text reads "Periode DU : start AU : end" in short date format.
                if (datedebut != null)
                    paramstring += "Periode DU : " + datedebut.Value.ToShortDateString();
                if (datefin != null)
                    paramstring += " AU : " + datefin.Value.ToShortDateString();
                mysource.paramstring = paramstring;
                // The report name follows the same isdetail flag that chose the grid, so the
                // detail report always gets the detail grid's rows.
                if (isdetail)
                    mycalcul.ShowReport(mysource, "detailjournalproduction");
                else
                    mycalcul.ShowReport(mysource, "journalproduction");


            


        }
        catch (Exception ex)
        {


        }
    }


    private void remplir_griddet()
    {




    }
    journalproduit mycurrentjournal;
    public journalproduit Mycurrentjournal
    {
        get => mycurrentjournal;
        set
        {
            if (mycurrentjournal == value)
            {
                return;
            }
            mycurrentjournal = value;
            RaisePropertyChanged("Mycurrentjournal");
        }
    }

    // Journal masters
    ObservableCollection<journalproduit> _detjournalproduits;
    public ObservableCollection<journalproduit> detjournalproduits
    {
        get
        {
            try
            {
                return _detjournalproduits;
            }
            catch (Exception)
            {


            }
            return null;
        }

        set
        {
            _detjournalproduits = value;
            RaisePropertyChanged("detjournalproduits");
        }
    }
    ObservableCollection<journalproduit> _detjournalproduitschart;
    /// <summary>
    /// Filled only in summary mode, with one row per (doctype, docid) group that carries just
    /// doctype and totalttc.
    /// </summary>
    public ObservableCollection<journalproduit> detjournalproduitsChart
    {
        get
        {
            try
            {
                return _detjournalproduitschart;
            }
            catch (Exception)
            {


            }
            return null;
        }

        set
        {
            _detjournalproduitschart = value;
            RaisePropertyChanged("detjournalproduitsChart");
        }
    }

    public SfDataGrid grid_detail2 { get; set; }

    int _Myviewid;
    public int Myviewid
    {
        get { return _Myviewid; }

        set
        {
            _Myviewid = value;
            RaisePropertyChanged("Myviewid");
            // The non-short-circuit & evaluates both flags, and the result is the same as with &&.
            if (_is_first == false & refrechcolumns == true)
            {
                Messenger.Default.Send<string>("Myviewrefrech");
            }
        }
    }

    masterview _Selectedview;
    public masterview Selectedview
    {
        get { return _Selectedview; }

        set
        {
            _Selectedview = value;
            RaisePropertyChanged("Selectedview");
        }
    }



    List<masterview> _view;
    /// <summary>
    /// The getter queries the master views stored under "journalproductionView" on every read and
    /// ignores the value kept by the setter.
    /// </summary>
    public List<masterview> Lookupviews
    {
        get
        {
            try
            {
                _view = mydbinit.GetListMasterview("journalproductionView", mycontext);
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

    bool isdetail = false;
    /// <summary>
    /// An argument whose text is "0" selects summary mode, and any other non-null value selects
    /// detail mode. Clearing SelectedProduct first drops the product filter before Afficher
    /// reloads.
    /// </summary>
    [CommandAttribute]
    public void EditOrder(object obj)
    {
        try
        {
            if (obj != null)
            {
                if (obj.ToString() == "0")
                {
                    isdetail = false;

                }
                else
                {
                    isdetail = true;

                }
                SelectedProduct = null;
                Afficher();
            }
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    public int MyselectedIndex { get; set; }
    /// <summary>
    /// The argument must be a boxed long product id, or the cast throws. It also throws when the id
    /// is missing from LookUpproduits, because SelectedProduct is then null. In both cases the
    /// catch resets SelectedProduct and shows the message.
    /// </summary>
    [CommandAttribute]
    public void AfficherDetailProduit(object obj)
    {
        try
        {
            if (obj != null)
            {
                long myitem = (long)obj;
                isdetail = true;
                if (SelectedProduct == null)
                    SelectedProduct = new produit();

                SelectedProduct = LookUpproduits.Where(x => x.produitid == myitem).FirstOrDefault();
                // Myproduitid is the value the fichesuiveuse query compares against, so this line
                // is what narrows the detail view to the chosen product.
                Myproduitid = SelectedProduct.produitid;
                RaisePropertyChanged("SelectedProduct");
                Afficher();
            }
        }
        catch (Exception ex)
        {
            SelectedProduct = null;
            DXMessageBox.Show(ex.Message);
        }
    }

    public string Titel2 { get; set; }

    /// <summary>
    /// Reloads both the grid rows and, in summary mode, the chart and its Titel2 caption from the
    /// current filters.
    /// </summary>
    [CommandAttribute]
    public void Afficher()
    {
        try
        {
            List<int> Selectlist_Sites = new List<int>();
            if (Selectedsites != null)
            {
                foreach (site mysite in Selectedsites)
                {
                    Selectlist_Sites.Add(mysite.siteid);
                }
            }
            if (_detjournalproduits != null)
            {
                // Empties the existing collection in place first, so a bound grid is already blank
                // if a later step throws and only the error message is shown.
                _detjournalproduits.Clear();
            }

            // Both bounds are truncated to midnight and compared against fichesuiveusedate.Date,
            // which makes the range inclusive on both ends.
            DateTime? datedepart = datedebut;
            if (datedebut != null)
            {
                datedepart = datedebut.Value.Date;
            }
            DateTime? mydatefin = datefin;
            if (datefin != null)
            {
                mydatefin = datefin.Value.Date;
            }




            bool isproduit = false;
            if (SelectedProduct != null)
            {
                isproduit = true;
            }

            var source = new List<journalproduit>();

            var final = new List<journalproduit>();
            bool isclient = false;
            if (SelectedClient != null)
            {
                isclient = true;
            }



            // Each filter has the form condition ? test : true, so a filter with no selection
            // passes every record. The product and client tests compare against Myproduitid and
            // Myclientid, not the selected objects. The query runs against the database and is
            // then materialized through the two conversion helpers.
            var dataFiltred = journalproduit.GetProduitfichesuiveuse(fichesuiveuse.GetfichesuiveuseInfo(mycontext.fichesuiveuses.Where(
                                                   x => true 
                                                   && (isproduit ? x.produitid == Myproduitid : true)
                                                   && (isclient ? x.clientid == Myclientid : true)
                                                   && (datedepart != null ? x.fichesuiveusedate.Date >= datedepart : true)
                                                   && (mydatefin != null ? x.fichesuiveusedate.Date <= mydatefin : true)                                               
                                                   )).ToList()).ToList();



            // Detail mode skips this block and shows the converted fiche rows unchanged.
            if (isdetail == false)
            {

                // Groups by doctype and docid. Only those keys are used later; the loop below
                // treats docid as a month number.
                var groupedSalesByMonth1 = dataFiltred
                                  .GroupBy(v => new { doctype = v.doctype, docid = v.docid })
                                  .Select(x => new { doctype = x.Key.doctype, docid = x.Key.docid, totalvente = x.Sum(j => j.totalttc) });

                // Fiche quantities and totals are summed per product, while ttc, remise and
                // produit are taken from the first row of each group.
                var groupedSalesByProduct1 = dataFiltred
                                     .GroupBy(x => x.produitid)
                                     .Select(x => new
                                     {
                                         produitid = x.Key,
                                         qte = x.Sum(j => j.qte),
                                         ttc = x.FirstOrDefault().ttc,
                                         remise = x.FirstOrDefault().remise,
                                         totalttc = x.Sum(j => j.totalttc),
                                         totalht = x.Sum(j => j.totalht),
                                         produit = x.FirstOrDefault().produit

                                     }
                                     ).ToList();


                List<journalproduit> mylist = new List<journalproduit>();
                List<journalproduit> finallist = new List<journalproduit>();


                var gudids = groupedSalesByProduct1.Select(x => x.produitid).Distinct();
                // Delivery-note lines for the grouped products are loaded and then kept only when
                // their delivery-note date falls inside the range. With a null bound the lifted
                // comparison is false, so no line is kept.
                var bls = detcbl.GetProduitInfo(mycontext.detcbls.Where(c => gudids.Contains(c.produitid))).ToList().Where(x => x.cbl.cbldate >= datedepart && x.cbl.cbldate <= mydatefin);

                // Only invoice lines with no detcblid are taken, which keeps them apart from the
                // delivery-note lines counted above. The same date-range rule and null-bound
                // behavior apply to the invoice date.
                var factures = detcfacture.GetProduitInfo(mycontext.detcfactures.Where(c => gudids.Contains(c.produitid) && c.detcblid == null)).ToList().Where(x => x.detcblid == null && x.cfacture.cfacturedate >= datedepart && x.cfacture.cfacturedate <= mydatefin);

                decimal totsale = 0;
                foreach (var item in groupedSalesByMonth1)
                {
                  
                    // Sums the net HT totals of lines whose document month equals docid, ignoring
                    // the year. For example, a docid of 3 collects every line in the range dated
                    // in March. A month with no lines contributes 0.
                    decimal ttcbl = bls != null && bls.Where(x => x.cbl.cbldate.Month == item.docid).FirstOrDefault() != null ? bls.Where(x => x.cbl.cbldate.Month == item.docid).Sum(x => x.totalhtnet) : 0;
                    decimal ttcfacture = factures != null && factures.Where(x => x.cfacture.cfacturedate.Month == item.docid).FirstOrDefault() != null ? factures.Where(x => x.cfacture.cfacturedate.Month == item.docid).Sum(x => x.totalhtnet) : 0;
                    decimal tot = ttcbl + ttcfacture;
                    totsale = totsale + tot;

                    mylist.Add(new journalproduit() { doctype = item.doctype, totalttc = tot });

                }

                // The grand total is formatted with three decimals, so 1234.5 appears as
                // "1234.500".
                Titel2 = "Vente Production Par Mois Total Vente : " + ((totsale).ToString("0.000"));

                this.RaisePropertyChanged("Titel2");
                var sff = mylist.AsQueryable();
                if (sff != null)
                {

                    final.AddRange(sff.AsEnumerable());
                }



                _detjournalproduitschart = new ObservableCollection<journalproduit>(final);
                this.RaisePropertyChanged("detjournalproduitsChart");

                // For each product, tot is the summed net HT of its delivery-note and invoice
                // lines, and qte is the summed quantity of those same lines.
                foreach (var item in groupedSalesByProduct1)
                {
                    decimal ttcbl = bls != null && bls.Where(x => x.produitid == item.produitid).FirstOrDefault() != null ? bls.Where(x => x.produitid == item.produitid).Sum(x => x.totalhtnet) : 0;
                    decimal ttcfacture = factures != null && factures.Where(x => x.produitid == item.produitid).FirstOrDefault() != null ? factures.Where(x => x.produitid == item.produitid).Sum(x => x.totalhtnet) : 0;
                    decimal tot = ttcbl + ttcfacture;

                    decimal ttbl = bls != null && bls.Where(x => x.produitid == item.produitid).FirstOrDefault() != null ? bls.Where(x => x.produitid == item.produitid).Sum(x => x.qte) : 0;
                    decimal ttfact = factures != null && factures.Where(x => x.produitid == item.produitid).FirstOrDefault() != null ? factures.Where(x => x.produitid == item.produitid).Sum(x => x.qte) : 0;
                    decimal qte = ttbl + ttfact;

                    decimal remise = item.remise;
                    // With a positive remise, ht is remise times qte; for example, 2 × 10 = 20.
                    // Otherwise it is the first fiche's ttc divided by the fiche quantity, times
                    // qte. With ttc 150, a fiche quantity of 5 and qte 10, that gives 30 × 10 =
                    // 300.
                    var ht = remise > 0 ? remise * qte : item.ttc / item.qte*qte;

                    // qte keeps the fiche quantity while qtetrans holds the delivery-note plus
                    // invoice quantity. totalht is tot minus the ht term, or 0 when tot is not
                    // positive. tva holds the product's ht_vente when it is positive, or else
                    // tot/qte; for example, tot 1000 over qte 10 gives 100.
                    finallist.Add(new journalproduit()
                    {
                        produitid = item.produitid,
                        produit = item.produit,
                        qte = item.qte,
                        ttc = item.ttc,
                        totalttc = tot,
                        qtetrans = qte,
                        ht = ht,
                        totalht = tot > 0 ? (remise > 0 ? tot - remise * qte : tot - (item.ttc / item.qte) * qte) : 0,
                        remise = item.remise,
                        tva = qte != 0 ? (item.produit.ht_vente > 0 ? item.produit.ht_vente : tot / qte) : 0

                    });



                }
                // From here on, summary mode shows the recomputed per-product rows instead of the
                // raw fiche rows.
                dataFiltred = finallist;



                decimal totalsalee = dataFiltred.Sum(x => x.totalttc);



            }
            if (dataFiltred != null)
            {
                source.AddRange(dataFiltred.AsEnumerable());
            }




            // A new collection replaces the one cleared earlier, and the property notification
            // rebinds the grid to it.
            _detjournalproduits = new ObservableCollection<journalproduit>(source);

            RaisePropertyChanged("detjournalproduits");
        }

        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    [CommandAttribute]
    public void Refresch()
    {
        try
        {

            // A fresh context discards any entities loaded earlier, so the next Afficher or lookup
            // read fetches current data.
            mycontext = new departmentContext();
            remplir_griddet();

        }
        catch (Exception)
        {


        }
    }

    [CommandAttribute]
    public void MyClose(object obj)
    {
        try
        {
            // Closes the menu tab registered under this view's identifier. Any failure is
            // swallowed.
            DevAVDbViewModel.DefaultMenu.RemoveByid("journalproductionView");


        }
        catch (Exception ex)
        {


        }
    }

    /// <summary>
    /// A null date drops that bound from the fiche query. In summary mode, though, it also stops
    /// every delivery-note and invoice line from matching, so the recomputed totals become 0.
    /// </summary>
    public virtual DateTime? datedebut { get; set; }
    public virtual DateTime? datefin { get; set; }



    ObservableCollection<site> _sites;
    public ObservableCollection<site> sites
    {

        get
        {
            try
            {
                // Builds a new collection of all sites on every read, without filtering.
                _sites = new ObservableCollection<site>(mycontext.sites);
                return _sites;
            }
            catch (Exception)
            {


            }
            return null;
        }
        set
        {
            _sites = value;
            RaisePropertyChanged("sites");
        }
    }
    ObservableCollection<sousfamille> _sousfamilles;


    public ObservableCollection<client> LookUpclients
    {
        get
        {
            try
            {

                // Each read builds a new list through client.GetclientInfo, and any failure
                // returns null.
                return new ObservableCollection<client>(client.GetclientInfo(mycontext.clients , false));
            }
            catch (Exception ex)
            {


            }
            return null;
        }

        set
        {
            _LookUpclients = value;
            RaisePropertyChanged("LookUpclients");
        }
    }
    public ObservableCollection<produit> LookUpproduits
    {
        get
        {
            try
            {

                // Each read returns only products whose typeproduitid is 3 or 5.
                // AfficherDetailProduit searches this list, so an id outside those types is not
                // found.
                return new ObservableCollection<produit>(produit.GetProduitInfo4(mycontext.produits.Where(x => x.typeproduitid==3 || x.typeproduitid == 5), 3));
            }
            catch (Exception ex)
            {


            }
            return null;
        }

        set
        {
            _LookUpproduits = value;
            RaisePropertyChanged("LookUpproduits");
        }
    }
}
