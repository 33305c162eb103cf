/*
 * Holds the state and queries behind the product search dialog. The filter method turns four
 * filter strings into one Entity Framework predicate over mycontext.produits. The rows pass
 * through Model.produit helpers, which add the current site's stock when AfficherStockProduit is
 * set, and are then sorted by name and published as Listeproduits. The grid arrives later through
 * GetgridprintCommand; from then on each new non-empty result gets its first row selected, and
 * Enter or F5 in the grid calls Myvalide. Myvalide passes SelectedProduit to
 * caisseViewModel.DefaultCaisse and closes the window given to the constructor. The database
 * context is created on first use and reused by every later query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Grid;
using System.Windows.Input;
using System.Windows;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public class SearshProduitViewModel : DevExpress.Mvvm.ViewModelBase
    {
        private Model.departmentContext _context;
        /// <summary>
        /// This is the dialog window passed in by the view; Myvalide closes it after handing over
        /// the selection.
        /// </summary>
        Window Mywindow;
        /// <summary>
        /// Set only by Getgridprint. filter focuses it after a search that returns rows.
        /// </summary>
        GridControl mygrid;
        protected Model.departmentContext mycontext
        {
            get
            {
                // Creates the context on first read and keeps it, so every search of this dialog
                // runs through the same instance.
                return _context ?? (_context = new Model.departmentContext());
            }

            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// The free-text name filter starts empty rather than null, so the Split in filter never
        /// sees null through this field.
        /// </summary>
        string _myfilter = "";
        ObservableCollection<Model.produit> _Myprodselects = new ObservableCollection<Model.produit>();
        ObservableCollection<Model.produit> _Listeproduits = new ObservableCollection<Model.produit>();
       
        /// <summary>
        /// Starts with an empty product list, so the grid shows nothing until the first search. It
        /// copies the shared focus index into Selectedindexsearch and raises the notification by
        /// hand, because that property's setter does not raise one.
        /// </summary>
        public SearshProduitViewModel(Window _window)
        {
            try
            {
                Mywindow = _window;
                remplir_griddet();
                Selectedindexsearch =mydbinit.searchprodindex ;
                RaisePropertyChanged("Selectedindexsearch");
            }
            catch (Exception)
            {
                
            }
        }
        public int Selectedindexsearch { get; set; } 
        public ICommand GetgridprintCommand
        {
            get { return new Command(new Action<object>(Getgridprint), true); }
        }

        /// <summary>
        /// Receives the grid as the command parameter and attaches its handlers. A null parameter
        /// does nothing, and a parameter that is not a GridControl ends in the empty catch.
        /// </summary>
        public void Getgridprint(object obj)
        {
            try
            {
               
                if (obj != null)
                {
                    mygrid = obj as DevExpress.Xpf.Grid.GridControl;
                    mygrid.ItemsSourceChanged += Mygrid_ItemsSourceChanged;
                    mygrid.KeyDown += Mygrid_KeyDown;
                    mygrid.PreviewKeyDown += Mygrid_PreviewKeyDown;
                  
                }
            }
            catch (Exception)
            {
               
            }
        }

        private void Mygrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
               
                // PreviewKeyDown tunnels down before KeyDown bubbles up, so Enter or F5 anywhere
                // in the grid confirms SelectedProduit before any other key handler sees it.
                if (e.Key == Key.Enter || e.Key == Key.F5)
                {
                    Myvalide(Mywindow);
                    
                }
            }
            catch (Exception)
            {
               
            }
        }

        private void Mygrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void Mygrid_ItemsSourceChanged(object sender, DevExpress.Xpf.Grid.ItemsSourceChangedEventArgs e)
        {
            try
            {
               
                // Selects the first row of every non-empty new result so that Enter can confirm
                // straight away. A null or empty source leaves the selection alone. The source is
                // read as an IList, which the ObservableCollection assigned by filter satisfies.
                if (e.NewItemsSource == null || ((System.Collections.IList)e.NewItemsSource).Count == 0)
                    return;

                (sender as GridControl).SelectedItem = ((System.Collections.IList)e.NewItemsSource)[0];
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// These are the barcode, code and reference filters. filter treats null and empty alike
        /// and matches each one only against its own column, upper-cased.
        /// </summary>
        public string Myfilterbarcode { get; set; }
        public string Myfiltercode { get; set; }
        public string Myfilterreference { get; set; }

        public string Myfilter
        {
            get
            {
                return _myfilter;
            }
            set
            {
                _myfilter = value;
                RaisePropertyChanged("Myfilter");
            }
        }

        //Filter
        public ICommand filterCommand
        {
            get { return new Command(new Action<object>(filter), true); }
        }
        System.Linq.Expressions.Expression<Func<T, bool>> Or<T>(System.Linq.Expressions.Expression<Func<T, bool>> expressionOne, System.Linq.Expressions.Expression<Func<T, bool>> expressionTwo)
        {
            var invoke = System.Linq.Expressions.Expression.Invoke(expressionTwo, expressionOne.Parameters.Cast<System.Linq.Expressions.Expression>());
            return System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(System.Linq.Expressions.Expression.Or(expressionOne.Body, invoke), expressionOne.Parameters);
        }
        System.Linq.Expressions.Expression<Func<T, bool>> And<T>(System.Linq.Expressions.Expression<Func<T, bool>> expressionOne, System.Linq.Expressions.Expression<Func<T, bool>> expressionTwo)
        {
            var invoke = System.Linq.Expressions.Expression.Invoke(expressionTwo, expressionOne.Parameters.Cast<System.Linq.Expressions.Expression>());
            return System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(System.Linq.Expressions.Expression.And(expressionOne.Body, invoke), expressionOne.Parameters);
        }
        /// <summary>
        /// Builds one predicate from the four filters and reloads Listeproduits. Hidden products,
        /// where ismasque is true, are excluded in every branch. When all four filters are empty
        /// the query is Where(x =&gt; false), so the list is emptied rather than filled with the
        /// whole catalogue. A modefiltreprod of 1 matches prefixes; any other value matches
        /// substrings.
        /// </summary>
        public void filter(object obj)
        {
            try
            {
            
                System.Linq.Expressions.Expression<Func<Model.produit, bool>> expression;

                expression = x => x.ismasque == false && (true);
                long codbarre = 0;
                if (!string.IsNullOrEmpty(Myfiltercode)
                    || !string.IsNullOrEmpty(Myfilterbarcode)
                    || !string.IsNullOrEmpty(Myfilterreference)
                    || !string.IsNullOrEmpty(Myfilter))
                {
                    long.TryParse(Myfilterbarcode, out codbarre);
                    // Splitting on single spaces keeps empty entries: "vis  acier" gives ["vis",
                    // "", "acier"], so cond2 is empty and cond3 is ACIER. An empty Myfilter splits
                    // into one empty string, which leaves cond1 empty.
                    string[] tablefilter = !string.IsNullOrEmpty(Myfilter) ? Myfilter.Split(' ') : "".Split(' ');
                    int i = 0;

                    var cond1 = "";
                    var cond2 = "";
                    var cond3 = "";


                    // Only the first three words are kept, upper-cased, and any further words are
                    // ignored. For example, "vis acier 6 mm" gives cond1 VIS, cond2 ACIER and
                    // cond3 6, and mm is dropped.
                    foreach (var item in tablefilter)
                    {
                        i = i + 1;
                        var myfilt = item.ToUpper();
                        switch (i)
                        {
                            case 1:
                                cond1 = myfilt;

                                break;

                            case 2:

                                cond2 = myfilt;
                                break;

                            case 3:
                                cond3 = myfilt;
                                break;

                            default:
                                break;
                        }
                    }
                    // The produitid condition is added only when the first name word is numeric,
                    // and it is matched against that word.
                    bool canConvertlong = long.TryParse(cond1, out codbarre);
                    // In prefix mode, with the example above, the name must start with VIS and
                    // contain " ACIER" and " 6", so each later word has to begin a word of the
                    // name. The barcode, code and reference filters use StartsWith, and each one
                    // left empty contributes true.
                    if (mydbinit.modefiltreprod == 1)
                    {
                        // With no name word, cond1 is empty, so TryParse fails and the produitid
                        // clause reduces to true. Only the barcode, code and reference filters
                        // then apply.
                        if (string.IsNullOrEmpty(cond1))
                        {
                            expression = x => x.ismasque == false && (!string.IsNullOrEmpty(Myfilterbarcode) ? !string.IsNullOrEmpty(Myfilterbarcode) && x.barcode2.ToUpper().StartsWith(Myfilterbarcode.ToUpper()) : true)
                                && (canConvertlong == true ? x.produitid.ToString().StartsWith(cond1) : true)
                                && (!string.IsNullOrEmpty(Myfiltercode) ? !string.IsNullOrEmpty(Myfiltercode) && x.produitcode.ToUpper().StartsWith(Myfiltercode.ToUpper()) : true)
                                && (!string.IsNullOrEmpty(Myfilterreference) ? !string.IsNullOrEmpty(Myfilterreference) && x.reference.ToUpper().StartsWith(Myfilterreference.ToUpper()) : true);

                        }
                        else

                            expression = x => x.ismasque == false && (!string.IsNullOrEmpty(Myfilterbarcode) ? !string.IsNullOrEmpty(Myfilterbarcode) && x.barcode2.ToUpper().StartsWith(Myfilterbarcode.ToUpper()) : true)
                           && (canConvertlong == true ? x.produitid.ToString().StartsWith(cond1) : true)
                               && (!string.IsNullOrEmpty(Myfiltercode) ? !string.IsNullOrEmpty(Myfiltercode) && x.produitcode.ToUpper().StartsWith(Myfiltercode.ToUpper()) : true)
                               && (
                                           x.produitlibelle.ToUpper().StartsWith(cond1) &&
                                           (!string.IsNullOrEmpty(cond2) ? x.produitlibelle.ToUpper().Contains(" " + cond2) : true) &&
                                           (!string.IsNullOrEmpty(cond3) ? x.produitlibelle.ToUpper().Contains(" " + cond3) : true)
                                 ) &&
                               (!string.IsNullOrEmpty(Myfilterreference) ? !string.IsNullOrEmpty(Myfilterreference) && x.reference.ToUpper().StartsWith(Myfilterreference.ToUpper()) : true)
                               ;
                    }



                    else
                    {
                        // In substring mode every term uses Contains, so cond2 and cond3 may
                        // appear anywhere in the name, even inside another word, and a numeric
                        // first word matches produitid anywhere in its digits.
                        if (string.IsNullOrEmpty(cond1))
                        {

                            expression = x => x.ismasque == false && (!string.IsNullOrEmpty(Myfilterbarcode) ? !string.IsNullOrEmpty(Myfilterbarcode) && x.barcode2.ToUpper().Contains(Myfilterbarcode.ToUpper()) : true)
                                && (canConvertlong == true ? x.produitid.ToString().Contains(cond1) : true)
                                && (!string.IsNullOrEmpty(Myfiltercode) ? !string.IsNullOrEmpty(Myfiltercode) && x.produitcode.ToUpper().Contains(Myfiltercode.ToUpper()) : true)
                                && (!string.IsNullOrEmpty(Myfilterreference) ? !string.IsNullOrEmpty(Myfilterreference) && x.reference.ToUpper().Contains(Myfilterreference.ToUpper()) : true);

                        }
                        else

                            expression = x => x.ismasque == false && (!string.IsNullOrEmpty(Myfilterbarcode) ? !string.IsNullOrEmpty(Myfilterbarcode) && x.barcode2.ToUpper().Contains(Myfilterbarcode.ToUpper()) : true)
                               && (canConvertlong == true ? x.produitid.ToString().Contains(cond1) : true)
                               && (!string.IsNullOrEmpty(Myfiltercode) ? !string.IsNullOrEmpty(Myfiltercode) && x.produitcode.ToUpper().Contains(Myfiltercode.ToUpper()) : true)
                               && (
                                           x.produitlibelle.ToUpper().Contains(cond1) &&
                                           (!string.IsNullOrEmpty(cond2) ? x.produitlibelle.ToUpper().Contains(cond2) : true) &&
                                           (!string.IsNullOrEmpty(cond3) ? x.produitlibelle.ToUpper().Contains(cond3) : true)
                                 ) &&
                               (!string.IsNullOrEmpty(Myfilterreference) ? !string.IsNullOrEmpty(Myfilterreference) && x.reference.ToUpper().Contains(Myfilterreference.ToUpper()) : true)
                               ;
                    }

                    // With AfficherStockProduit set, products go to GetProduitstkInfo together
                    // with the untracked stock rows of site mydbinit.mysite.siteid; otherwise they
                    // go to GetProduitInfo. Either way the result is ordered by produitlibelle.
                    if (mydbinit.AfficherStockProduit)
                        _Listeproduits = new ObservableCollection<Model.produit>(Model.produit.GetProduitstkInfo(mycontext.produits.Where(expression), mycontext.stocks.AsNoTracking().Where(x => x.siteid == mydbinit.mysite.siteid)).OrderBy(x => x.produitlibelle));
                    else
                        _Listeproduits = new ObservableCollection<Model.produit>(Model.produit.GetProduitInfo(mycontext.produits.Where(expression)).OrderBy(x => x.produitlibelle));
                }
                else
                {

                    _Listeproduits = new ObservableCollection<Model.produit>(Model.produit.GetProduitInfo(mycontext.produits.Where(x => false)));


                }


                // The backing field was replaced directly, so the grid learns of the new list only
                // through this notification.
                RaisePropertyChanged("Listeproduits");

                // Moves keyboard focus to the first grid row so that arrows and Enter act on the
                // results. mygrid must have come through GetgridprintCommand first; otherwise this
                // throws, and the catch below shows the message.
                if (Listeproduits != null && Listeproduits.Count > 0)
                {
                    mygrid.Focus();
                    mygrid.View.FocusedRowHandle = 0;

                }
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }

        }
        void remplir_griddet()
        {
            try
            {
                // Builds the initial empty list through GetProduitbarcode from a query that
                // returns no rows.
                _Listeproduits = new ObservableCollection<Model.produit>(Model.produit.GetProduitbarcode(mycontext.produits.Where(x => false), null));
                RaisePropertyChanged("Listeproduits");
            }
            catch (Exception)
            {


            }
        }
        public virtual object SelectedProduit { get; set; }
        public ICommand MyvalideCommand
        {
            get { return new Command(new Action<object>(Myvalide), true); }
        }
        /// <summary>
        /// Hands SelectedProduit to caisseViewModel.DefaultCaisse.myrefreshArticle as is, even when
        /// it is null or not a produit, then closes the dialog window if one was given.
        /// </summary>
        public void Myvalide(object obj)
        {
            try
            {
               
                // Products whose typeproduitid is 11 go to the two-argument overload together with
                // the dialog window; everything else uses the one-argument call.
                if (SelectedProduit is Model.produit && (SelectedProduit as Model.produit).typeproduitid == 11)
                {
                    ViewModels.caisseViewModel.DefaultCaisse.myrefreshArticle(SelectedProduit, Mywindow);

                }
                else
                {
                    ViewModels.caisseViewModel.DefaultCaisse.myrefreshArticle(SelectedProduit);
                }
                
                if(Mywindow!=null)
                Mywindow.Close();
            }
            catch (Exception)
            {

            }
        }
        public ICommand CloseCommand
        {
            get { return new Command(new Action<object>(Close), true); }
        }
        /// <summary>
        /// Closes the window that the command passes as its parameter; a null parameter does
        /// nothing.
        /// </summary>
        public void Close(object obj)
        {
            try
            {
               
                if (obj != null)
                    (obj as Window).Close();
            }
            catch (Exception)
            {
            }

        }
        public ObservableCollection<Model.produit> Myprodselects
        {
            get
            {
                try
                {
                    return this._Myprodselects;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                this._Myprodselects = value;
                RaisePropertyChanged("Myprodselects");
            }
        }
        /// <summary>
        /// This is the result list the grid shows. filter and remplir_griddet assign the backing
        /// field themselves and raise the Listeproduits notification by hand.
        /// </summary>
        public ObservableCollection<Model.produit> Listeproduits
        {
            get
            {
                try
                {

                    return this._Listeproduits;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                this._Listeproduits = value;
                RaisePropertyChanged("Listeprintproduits");
            }
        }
        Model.produit myCurrentItem;
        public Model.produit MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // The reference comparison skips the notification when the same product is set
                // again.
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }
        void CustomMethod(string Data)
        {

            try
            {

                if (Data == null)
                    return;
                switch (Data)
                {
                    case "MyTitle":

                        break;

                }
            }
            catch (Exception)
            {
            }


        }
    }
}
