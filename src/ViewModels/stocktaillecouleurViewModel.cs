/*
 * Shows stock per supplier and, for a chosen stock line, a size-by-colour grid of stock
 * quantities. All data is read through one lazily created database context, which Refresch
 * replaces to reload. The constructor picks a saved grid view and fills the supplier list.
 * remplir_griddet fills ListeAllstocks with every stock row of the selected supplier and
 * Listestocks with one entry per product. Selecting a stock then makes remplir_declinaisons build
 * one dynamic row per colour, holding a quantity per size, and add that grid to a StackPanel that
 * the view must first pass in through Getgridclinaisons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Net.Http.Json;
using System.Text.Json;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.Collections.Generic;
using System.Linq;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.Views;
using System.Windows.Forms;
using System.Windows.Documents;
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;
using System.Windows.Media;
using Syncfusion.XlsIO;


namespace Galvalia.ViewModels
{
    public class stocktaillecouleurViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Shared by every query in this class; null until mycontext is first read.
        /// </summary>
        private Model.departmentContext _context = null;
        protected DevExpress.Mvvm.IDocumentManagerService DocumentManagerService { get { return this.GetService<DevExpress.Mvvm.IDocumentManagerService>(); } }

        /// <summary>
        /// Starts true, so anything bound to IsBusy sees the model as busy until something sets it
        /// false.
        /// </summary>
        private bool _isBusy = true;
        private bool _is_first = true;
        /// <summary>
        /// Lazily creates the context on first read. Assigning a new one (as Refresch does) makes
        /// later reads use fresh data rather than entities already tracked by the old context.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new Model.departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }

        }
        /// <summary>
        /// Gates the "Myviewrefrech" message sent from the Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;
        public virtual List<string> Listprint { get; set; }
        private ObservableCollection<fournisseur> _Listefournisseurs = new ObservableCollection<fournisseur>();
        /// <summary>
        /// Holds one entry per product for the selected supplier; remplir_griddet replaces it
        /// rather than filling it in place.
        /// </summary>
        private ObservableCollection<object> _Listestocks = new ObservableCollection<object>();
        /// <summary>
        /// Stays true until Getgridclinaisons receives a non-null panel, so the panel is captured
        /// only once.
        /// </summary>
        bool isfirst = true;
        public stocktaillecouleurViewModel()
        {
            try
            {
              
                // A view flagged isdefault wins; a standard view is used only when there is no
                // default. If Lookupviews fails and returns null, Myviewid keeps 0.
                var currentview = Lookupviews?.Where(x=>x.isdefault == true).FirstOrDefault();
                if (currentview != null)
                    Myviewid = currentview.masterviewid;
                else
                {
                    var standardview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (standardview != null)
                    {
                        Myviewid = standardview.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }
               
                // Supplier ids are gathered from the stock rows so that only suppliers that
                // actually have stock appear in Listefournisseurs.
                var distfrs = Model.stock.GetstockInfofrs(mycontext.stocks).Select(x=>x.fournisseur.fournisseurid).Distinct();
                if (distfrs != null)
                {
                    _Listefournisseurs = new ObservableCollection<fournisseur>(mycontext.fournisseurs.Where(x => distfrs.Contains(x.fournisseurid)));
                }
                else
                {
                    _Listefournisseurs.Clear();
                }
                RaisePropertyChanged("Listefournisseurs");
               
                  // No supplier is selected yet at this point, so this takes the branch that
                  // empties Listestocks and raises its change.
                  remplir_griddet();
            }
            catch (Exception ex)
            {

            }
            // Cleared only after the constructor body, so setting Myviewid during construction
            // does not send the view refresh message.
            _is_first = false;
        }
        private int _Myviewid;

        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }

            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                // _is_first is cleared at the end of the constructor, so while it stays true the view
                // refresh message is not sent.
                if (!_is_first)
                {
                    if (refrechcolumns)
                        Messenger.Default.Send("Myviewrefrech");
                }

            }
        }
        private masterview _Selectedview;
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged("Selectedview");
            }
        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        List<masterview> _view;
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    // Reloads the saved views for this screen each time the property is read; on
                    // failure it returns null, which leaves the constructor's Myviewid at 0.
                    _view = mydbinit.GetListMasterview("stocktaillecouleurView", mycontext);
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

        public int Mytypeid { get; set; }
        public long? Myclientid { get; set; }
        public long? Myfournisseurid { get; set; }
        public long Mydocumentid { get; set; }
        public string Mylibelle { get; set; }
        public string Mydescription { get; set; }

        public DateTime Mydate { get; set; }
        stock _Selectedstock = null;
        public stock Selectedstock
        {
            get
            {
                return _Selectedstock;
            }
            set
            {
                // Reassigning the same stock does nothing, so the size-by-colour grid is not
                // rebuilt needlessly.
                if (_Selectedstock == value)
                    return;
                _Selectedstock = value;
                TileEdit = "";
                if (_Selectedstock != null)
                {
                    TileEdit = "Produit :" + _Selectedstock.produit.produitlibelle;
                    // The grid can only be shown once the view has passed its StackPanel through
                    // Getgridclinaisons; before that only TileEdit changes.
                    if (myStackPanel != null)
                    {
                        // Every stock row of the same product is used, so the grid covers all of
                        // its size/colour variants, not just the selected row.
                        var list_produit2 = ListeAllstocks.Where(x=>x.produitid== Selectedstock.produitid).Select(x=>x.produit2).ToList();
                       
                        if (myStackPanel != null && mytaillecouleurdec != null)
                        {
                            // Removes the grid built for the previous selection before a new one
                            // is added, so the panel holds at most the latest grid.
                            myStackPanel.Children.Remove(mytaillecouleurdec);
                        }
                        // A product whose rows carry no produit2 variant hides the grid instead of
                        // building an empty one.
                        if (list_produit2.FirstOrDefault()!=null)
                        {
                            remplir_declinaisons(list_produit2);
                            Showtaillecouleur = true;
                        }
                        else
                        {
                            Showtaillecouleur = false;
                        }
                        RaisePropertyChanged("Showtaillecouleur");
                    }

                }



                RaisePropertyChanged("Selectedstock");
                RaisePropertyChanged("TileEdit");
                
            }
        }
        public ObservableCollection<object> mydata { get; set; }
        public double gridwidth { get; set; }
        public double panelwidth { get; set; }
        public IQueryable<taille> LookUptailles { get; set; }
        
        public bool Showtaillecouleur { get; set; }
        /// <summary>
        /// Builds one ExpandoObject per distinct colour with keys couleurid, couleur (label or
        /// "inconnu"), couleurcode when known, and one key per size id holding the stock quantity
        /// rounded to whole units. Any exception is swallowed, leaving no new grid in the panel.
        /// </summary>
        public void remplir_declinaisons(List<Model.produit2> list_produit2)
        {
            try
            {
                gridwidth = 10;
              
                mydata = new ObservableCollection<object>();
               
                var lookupcolors = mycontext.couleurs;
                LookUptailles = mycontext.tailles;
                if (list_produit2 != null && list_produit2.Any())
                {

                    // Sizes keep the order of the ordree field and colours the order of
                    // produit2id; Distinct keeps the first occurrence, so this order becomes the
                    // column and row order.
                    var lookupDistinct_taille = list_produit2.OrderBy(p => p.ordree).Select(p => p.tailleid).Distinct();
                    var lookupDistinct_colors = list_produit2.OrderBy(p => p.produit2id).Select(p => p.couleurid).Distinct();
                    // Colours and sizes are loaded into dictionaries so each variant lookup is in
                    // memory. The colour query is read twice, once for labels and once for codes.
                    var colorlist = lookupcolors.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    var taillelist = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                    var colorcodelist = lookupcolors.ToDictionary(s => s.couleurid, s => s.couleurcode);
                    foreach (var uu in lookupDistinct_colors)
                    {
                        IDictionary<string, object> mydynamic = new ExpandoObject();
                        mydynamic["couleurid"] = uu;

                        if (colorlist.ContainsKey(uu)) mydynamic["couleur"] = colorlist[uu]; else mydynamic["couleur"] = @"inconnu";
                        if (colorcodelist.ContainsKey(uu))
                        {
                            mydynamic["couleurcode"] = colorcodelist[uu];
                        }

                        // A size with no variant for this colour gets no key in the row, so that
                        // cell stays empty rather than showing zero.
                        foreach (var tt in lookupDistinct_taille)
                        {

                            var mydeclinaison = list_produit2.Where(p=>p.tailleid==tt && p.couleurid==uu);
                            if ( mydeclinaison.FirstOrDefault()!=null)

                            {
                                 var myproduit2id =  mydeclinaison.FirstOrDefault().produit2id;
                                // Takes the quantity from the first stock row of that variant in
                                // ListeAllstocks, the supplier's stock loaded by remplir_griddet.
                                var colorsupply = ListeAllstocks.Where(x=>x.produit2id == myproduit2id).FirstOrDefault().qtestock;

                                mydynamic[tt.ToString()] = System.Math.Round(colorsupply, 0);
                            }
                            // Grows by 10 per colour and size pair. For example, 2 colours and 3
                            // sizes give 10 + 6 × 10 = 70.
                            gridwidth += 10;

                        }


                        mydata.Add(mydynamic as ExpandoObject);
                    }

                }
                RaisePropertyChanged("gridwidth");
                // With more than one row, the first row whose couleurid entry equals -1 is
                // dropped; a lone row is kept whatever its colour id.
                if (mydata.Count > 1)
                {
                    ExpandoObject myexpando = null;
                    foreach (var ss in mydata)
                    {
                        var testdic = (IDictionary<string, object>)ss;
                        if (testdic.Contains(new KeyValuePair<string, object>("couleurid", -1)))
                        {
                            myexpando = testdic as ExpandoObject;
                            break;
                        }
                    }
                    if (myexpando != null)
                        mydata.Remove(myexpando);
                }
                // Computed from the per-cell width above, so with 2 colours and 3 sizes panelwidth
                // is 70 + 150 = 220. gridwidth is then recomputed from the size count alone.
                panelwidth = gridwidth + 150;
                var mytailles = list_produit2.Select(x=>x.tailleid).Distinct();
              
                // If mycalcul.Count returns 3 for three distinct sizes, the grid is 100 × 3 + 100
                // = 400 wide.
                gridwidth = 100 * (mycalcul.Count(mytailles)) + 100;
                RaisePropertyChanged("gridwidth");
                // The new control binds to this view model, and Selectedstock later uses this
                // field to remove it from the panel.
                mytaillecouleurdec = new tailleCouleurDecliaisonStk(LookUptailles, mydata) { DataContext = this };
                mytaillecouleurdec.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                mytaillecouleurdec.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                if (myStackPanel != null && mytaillecouleurdec != null)
                {

                    myStackPanel.Children.Add(mytaillecouleurdec);
                }


            }
            catch (Exception ex)
            {

            }

        }
        fournisseur mySelectedfournisseur = null;
        public fournisseur Selectedfournisseur
        {
            get
            {
                return mySelectedfournisseur;
            }
            set
            {
                if (mySelectedfournisseur == value)
                    return;
                mySelectedfournisseur = value;
                RaisePropertyChanged("Selectedfournisseur");

            }
        }
        private tailleCouleurDecliaisonStk mytaillecouleurdec = null;
        
        fournisseur myCurrentItem = null;
        public fournisseur MyCurrentItem
        {
            get
            {

                return myCurrentItem;
            }
            // A null value turns the form into a blank new-supplier entry (ISNEW, empty fields,
            // current date) before the equality check. So this reset still runs when the current
            // item is already null, but then returns without raising MyCurrentItem.
            set
            {
                if (value == null)
                {
                    ISNEW = true;
                    
                    Selectedfournisseur = new fournisseur();
          
                    Mylibelle = "";
                    Mydescription = "";
                    Tilefournisseur = "Nouveau fournisseur";
                    Mydate = DateTime.Now;
                    this.RaisePropertyChanged(x => x.Mydate);
                    this.RaisePropertyChanged(x => x.Mylibelle);
                    this.RaisePropertyChanged(x => x.Mydescription);
                }
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                if (myCurrentItem != null)
                {
                    try
                    {
                        // Picking an existing supplier leaves new-entry mode and makes it the
                        // selected supplier.
                        ISNEW = false;
                        Selectedfournisseur = MyCurrentItem;
                       


                    }
                    catch (Exception ex)
                    {

                    }


                }
            }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tilefournisseur { get; set; }

        [Command]
        public void Newfournisseur(object obj)
        {
            try
            {
                // Raising MyCurrentItem again after the setter makes bindings refresh even when
                // the item was already null and the setter returned early.
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception ex)
            {

            }
        }
        public virtual bool ISNEW { get; set; }
        /// <summary>
        /// The grid controls below are captured from the view through the load commands; each
        /// command keeps only non-null arguments.
        /// </summary>
        Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid2 = null;
        Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid = null;
        private StackPanel myStackPanel = null;
        [Command]
        public void loadgrid2(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid2 = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                }
            }
            catch (Exception ex)
            {

            }
        }
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null) 
                {
                    mygrid = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                }
            }
            catch (Exception ex)
            {

            }
        }

        
        [Command]
        public void Getgridclinaisons(object obj)
        {
            // Only the first non-null panel is kept; later calls are ignored.
            if(!isfirst)
                return;
            if(obj != null)
            {
                myStackPanel = obj as StackPanel;
                isfirst= false;
            }                
        }

        Syncfusion.UI.Xaml.Grid.SfDataGrid griddynamique;
        [Command]
        public void loadgridtc(object obj)
        {
            try
            {
                if (obj != null)
                {
                   
                    griddynamique = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                }
            }
            catch (Exception ex)
            {

            }
        }
        [Command]
        public void ConfigMasterView(string classename)
        {
            try
            {

                // The tab id combines a fixed prefix with the class name, so each configured class
                // gets its own editor tab.
                var uniqueContentId = "EditMasterView" + classename;
                var viewModel = detailMasterViewModel.Create(null, classename, uniqueContentId);
                viewModel.ParentViewModel = this;
                var win = new TabItem(new Views.EditMasterView(null) { DataContext = viewModel }, "MasterView" + classename, uniqueContentId, null);
                DevAVDbViewModel.DefaultMenu.Showdetail(win);

            }
            catch (Exception ex)
            {
                // Unlike the other commands, a failure here is shown to the user instead of
                // swallowed.
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
          

        private void remplir_griddet()
        {
            try
            {
              
                // With no selected supplier, the product list is emptied but ListeAllstocks keeps
                // whatever rows it held before.
                if (Selectedfournisseur != null)
                {
                    // ListeAllstocks keeps every stock row of the supplier's products, including
                    // all size/colour variants; Selectedstock and remplir_declinaisons look rows
                    // up in it.
                    ListeAllstocks = new ObservableCollection<stock>(Model.stock.GetstockInfo(mycontext.stocks.Where(x=>x.produit.fournisseurid == Selectedfournisseur.fournisseurid)));
                    // Groups rows by product and wraps the first row of each group, so Listestocks
                    // gets one entry per product rather than one per variant.
                    var diststocks = ListeAllstocks.GroupBy(x => x.produitid).Select(g => new dm<stock>(g.FirstOrDefault()));
                    if(diststocks!=null)
                    {
                        var realdiststock = diststocks.Select(x => x.disttocks).Distinct();
                        _Listestocks = new ObservableCollection<object>(realdiststock);
                    }
               
              
               
                }
                else
                {
                    _Listestocks.Clear();

                }
             



                RaisePropertyChanged("Listestocks");




            }
            catch (Exception ex)
            {

            }
        }
        [Command]
        public void Refresch()
        {
            try
            {
                // A new context discards entities tracked by the old one, so the reload shows
                // current database values.
                mycontext = new Model.departmentContext();
                remplir_griddet();
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Editfrs(object obj)
        {
            try
            {


                // Reloads the product list for whichever supplier is now selected.
                remplir_griddet();

            }
            catch (Exception ex)
            {

            }
        }
        [Command]
        public void Edit(object obj)
        {
           
        }
        [Command]
        public void MyClose(object obj)
        {
            try
            {
               
                // Closes this screen's tab by the same identifier used to look up its saved views.
                DevAVDbViewModel.DefaultMenu.RemoveByid("stocktaillecouleurView");

            }
            catch (Exception ex)
            {

            }
        }





        public ObservableCollection<fournisseur> Listefournisseurs
        {
            get
            {
                try
                {
                    return _Listefournisseurs;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listefournisseurs = value;
                RaisePropertyChanged("Listefournisseurs");
            }
        }
        /// <summary>
        /// Not bound by the view; it is the in-memory source for the per-product list and the
        /// variant grid.
        /// </summary>
        ObservableCollection<stock> ListeAllstocks { get; set; }
        public ObservableCollection<object> Listestocks
        {
            get
            {
                try
                {
                    return _Listestocks;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listestocks = value;
                RaisePropertyChanged("Listestocks");
            }
        }

    }
}
