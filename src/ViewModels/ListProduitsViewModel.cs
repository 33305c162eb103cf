/*
 * Backs a product-picking screen with two parts: a product list filtered by search text,
 * favourites and an optional family or sub-family group, and a paged grid of the variants of a
 * selected product that can be narrowed by colour and size. LookupProduits builds a LINQ
 * expression from Myfilter, IsFavori, IsSearchPanel and the group fields, and runs it against the
 * lazily created database context on every read, so commands refresh the list only by raising its
 * change notification. Setting SelectedEntity resets the variant state. For a product with
 * variants it then loads them, derives the colour and size choices and starts paging at page one.
 * The colour and size commands and their resets share MySelectedCouleurid and MySelectedTailleid,
 * re-query the variants and re-page them through the static Paging object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
namespace Galvalia.ViewModels
{
    public partial class ListProduitsViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Created on first use by mycontext and kept for the life of this view model, so every
        /// query here goes through the same context instance.
        /// </summary>
        private Galvalia.Model.departmentContext _context;
        protected Galvalia.Model.departmentContext mycontext
        {
            get
            {
                if (_context == null) { _context = new Galvalia.Model.departmentContext(); }
                return _context;
            }
        }
        /// <summary>
        /// Fixed by the constructor; the product list only keeps products whose favori flag equals
        /// this value.
        /// </summary>
        private bool IsFavori { get; set; }
        /// <summary>
        /// When true, the product list is empty until search text is entered.
        /// </summary>
        private bool IsSearchPanel;
         /// <summary>
         /// Sizes used by at least one variant of the selected product; only the SelectedEntity
         /// setter fills it.
         /// </summary>
         public ObservableCollection<taille> LookupTaille
        {
            get
            {
                try
                {
                    return _Listetaille;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listetaille = value;
                RaisePropertyChanged("LookupTaille");
            }
        }
        /// <summary>
        /// Read from the shared mydbinit setting on each access, so variant queries follow the
        /// current setting rather than a value captured at construction.
        /// </summary>
        public bool IsStock
        {
            get
            {
                return mydbinit.AfficherStockProduit;
            }
        }
        /// <summary>
        /// Distinct colour objects of the variants loaded by the SelectedEntity setter.
        /// </summary>
        public ObservableCollection<couleur> LookupCouleur
        {
            get
            {
                try
                {
                    return _Listecouleur;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listecouleur = value;
                RaisePropertyChanged("LookupCouleur");
            }
        }
        /// <summary>
        /// Variants of the selected product after the current colour and size narrowing; PagedTable
        /// slices this set into LookupPageProduits. It is null while the selected product has no
        /// variants.
        /// </summary>
        public ObservableCollection<produit2> LookupProduit2s
        {
            get
            {
                try
                {
                    return _Listeproduit2s;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listeproduit2s = value;
                RaisePropertyChanged("LookupProduit2s");
            }
        }
        private ObservableCollection<taille> _Listetaille = new ObservableCollection<taille>();
        private ObservableCollection<couleur> _Listecouleur = new ObservableCollection<couleur>();
         private ObservableCollection<produit2> _Listeproduit2s = new ObservableCollection<produit2>();
        /// <summary>
        /// Both flags are fixed for the instance: favori=true lists only favourite products, and
        /// issearchpanel=true hides every product until Myfilter has text.
        /// </summary>
        public ListProduitsViewModel(bool favori = false, bool issearchpanel = false)
        {
            try
            {
                IsFavori = favori; IsSearchPanel = issearchpanel;
            }
            catch (Exception e) { DevExpress.Xpf.Core.DXMessageBox.Show(e.Message); }
        }
        private string _myfilter = "";
        /// <summary>
        /// The setter only notifies Myfilter itself; the product list is re-queried when filter
        /// raises LookupProduits.
        /// </summary>
        public string Myfilter
        {
            get
            {
                return _myfilter; }
            set { _myfilter = value;
                RaisePropertyChanged("Myfilter");
            
            }
        }
        /// <summary>
        /// Static, so every instance shares it. SetPaging resets its position whenever a new
        /// variant set is loaded, and Next and Previous move on from that position.
        /// </summary>
        private static Paging PagedTable = new Paging();
         /// <summary>
         /// Nothing is cached: each read builds a new expression, runs a new query and returns a
         /// fresh collection.
         /// </summary>
         public ObservableCollection<produit> LookupProduits
        {
            get
            {
                {
                    // Default rule: products that are not hidden, are for sale, and whose favori
                    // flag equals IsFavori.
                    Expression<Func<produit, bool>> shortCriteria = (m => (m.ismasque == false) && (m.isvente) && m.favori == IsFavori);
                    if (IsSearchPanel)
                    {
                        // A predicate that is always false yields no rows unless search text
                        // replaces it below.
                        shortCriteria = m => false;
                    }
                    Expression<Func<produit, bool>> groupCriteria = null;
                    if (!string.IsNullOrEmpty(Myfilter))
                    {
                        // canConvert is true only when the whole text parses as a long. For "123",
                        // id 41235 and any price whose text contains "123" can match; for "AB12",
                        // both numeric tests stay false.
                        long intStr; bool canConvert = long.TryParse(Myfilter, out intStr);
                        decimal price;
                        decimal.TryParse(Myfilter,out price);
                        // The text rule replaces the default rule instead of adding to it, so
                        // ismasque and isvente are not tested while text is present. A product
                        // matches on barcode, id, code, label, reference or price, with the text
                        // tried in upper and lower case, and favori must still equal IsFavori.
                        shortCriteria = m => (m.barcode2.ToUpper().Contains(Myfilter.ToUpper()) || ((canConvert ? m.produitid.ToString().Contains(Myfilter) : false) || m.produitcode.Contains(Myfilter.ToLower())
                        || m.produitcode.Contains(Myfilter.ToUpper()) || m.produitcode.Contains(Myfilter.ToLower()) || m.produitlibelle.Contains(Myfilter.ToUpper())
                        || m.produitlibelle.Contains(Myfilter.ToLower()) || m.reference.ToUpper().Contains(Myfilter.ToUpper())
                        || m.reference.ToUpper().Contains(Myfilter.ToLower()) || (canConvert ? m.ttc_vente.ToString().Contains(Myfilter) : false)))
                        && m.favori == IsFavori;
                    }
                    // A group restriction applies only when a group is selected and the type is
                    // not "Tous". Any type other than the two cases leaves groupCriteria null.
                    if (SelectedGroupe != null)
                    {
                        if (TypeGroupe != "Tous")
                        {
                            switch (TypeGroupe)
                            {
                                case "Famille":
                                    // With IsFavori, only favourites pass. Without it, this part
                                    // ignores favori, but the short rule still requires favori ==
                                    // IsFavori, so the combined rule keeps only non-favourites.
                                    groupCriteria = (m => m.isvente == true && m.familleid == SelectedGroupe.id && (IsFavori ? m.favori : true));
                                    break;
                                case "Sous Famille":
                                    groupCriteria = (m => m.isvente == true && m.sousfamilleid == SelectedGroupe.id && (IsFavori ? m.favori : true));
                                    break;
                            }
                        }
                    }
                    // shortCriteria is never null here, so the result is either both rules joined
                    // by And or shortCriteria alone.
                    var globalCriteria = shortCriteria;
                    if ((groupCriteria != null) && (shortCriteria != null))
                    {
                        globalCriteria = And(shortCriteria, groupCriteria);
                    }
                    else if (groupCriteria != null)
                    {
                        globalCriteria = groupCriteria;
                    }
                    else if (shortCriteria != null)
                    {
                        globalCriteria = shortCriteria;
                    }
                    if (mydbinit.AfficherStockProduit)
                    {
                        // Passes the filtered products and the stock rows of the current site to
                        // GetProduitstkInfo. AsNoTracking keeps repeated reads from adding tracked
                        // entities to the long-lived context.
                        return new ObservableCollection<produit>(produit.GetProduitstkInfo(mycontext.produits.AsNoTracking().Where(globalCriteria), mycontext.stocks.AsNoTracking().Where(x => x.siteid == mydbinit.mysite.siteid)));
                    }
                    else
                    {
                        return new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(globalCriteria),false, 0));
                    }
                }
            }
        }

        private ICommand _nextPageCommand;
        private ICommand _previousPageCommand;
        /// <summary>
        /// Each read creates a new Command bound to NextPage that can always execute.
        /// </summary>
        public ICommand NextPageCommand
        {
          get { return new Command(NextPage, true); }
        }
        /// <summary>
        /// Moves forward only while CurrentPage &lt; TotalPage. If Next returns an empty slice, the
        /// shown page is kept but CurrentPage still increases. Exceptions are ignored without any
        /// message.
        /// </summary>
        private void NextPage(object obj)
        {
            try{                        
                 if (CurrentPage < TotalPage)
                {
                    var myelement=   PagedTable.Next(LookupProduit2s, mydbinit.PageSizecard);
                    if (myelement.Count>0) {  LookupPageProduits = myelement; }
                    RaisePropertyChanged("LookupPageProduits");
                    CurrentPage = CurrentPage + 1;
                    RaisePropertyChanged("CurrentPage");
                }
            
            }
            catch (Exception) { }
        
        }
        public ICommand PreviousPageCommand
        {
            // Each read creates a new Command bound to PreviousPage.
            get { return new Command(PreviousPage, true);  }
        }

        /// <summary>
        /// Mirror of NextPage: stops at page 1 and keeps the shown page when Previous returns an
        /// empty slice.
        /// </summary>
        public void PreviousPage(object myobj)
        {
            try
            {
                if (CurrentPage > 1)
                {
                   var myelement= PagedTable.Previous(LookupProduit2s, mydbinit.PageSizecard);
                    if (myelement.Count > 0) { LookupPageProduits = myelement; }
                    RaisePropertyChanged("LookupPageProduits");
                    CurrentPage = CurrentPage - 1;
                    RaisePropertyChanged("CurrentPage");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The page of variants currently shown, taken from LookupProduit2s by PagedTable.
        /// </summary>
        private ObservableCollection<produit2> _lookupPageProduits;
        public ObservableCollection<produit2> LookupPageProduits
        {
            get
            {
                    return _lookupPageProduits;
            }
            // Assigning the same instance raises nothing, which is why the paging methods also
            // raise LookupPageProduits explicitly.
            set
            {
                if (_lookupPageProduits == value) return;
                _lookupPageProduits = value;
                RaisePropertyChanged("LookupPageProduits");
            }
        }
        /// <summary>
        /// Invokes expressionTwo with expressionOne's parameter objects so that both bodies share
        /// one lambda parameter, giving m =&gt; body1 &amp; Invoke(body2, m). Expression.And on two
        /// bool operands is a logical AND that evaluates both sides.
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(Expression<Func<T, bool>> expressionOne, Expression<Func<T, bool>> expressionTwo)
        {
            var invokedExpression = Expression.Invoke(expressionTwo, expressionOne.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>(Expression.And(expressionOne.Body, invokedExpression), expressionOne.Parameters);
        }
 
        private void remplir_grid()
        {
            try
            {
                Expression<Func<produit, bool>> shortCriteria = m => m.isvente == true;
                Expression<Func<produit, bool>> groupCriteria = m => m.isvente == true;
                if (SelectedGroupe != null)
                {
                    if (TypeGroupe != "Tous")
                    {
                        switch (TypeGroupe)
                        {
                            case "Famille":
                                groupCriteria = (m => m.isvente == true && (m.familleid == SelectedGroupe.id));
                                break;
                            case "Sous Famille":
                                groupCriteria = (m => m.isvente == true && (m.sousfamilleid == SelectedGroupe.id));
                                break;
                        }
                    }
                }
                RaisePropertyChanged("Listeproduits");
            }
            catch (Exception er)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(er.Message);
            }
        }

        public ICommand CancelCommand
        {
            // Each read creates a new Command bound to Cancel.
            get { return new Command(Cancel, true); }
        }
        /// <summary>
        /// Calls App.ClearMemoire and then shows the default caisse again; any exception is
        /// ignored.
        /// </summary>
        public void Cancel(object obj)
        { 
            try
            {
                App.ClearMemoire();
                caisseViewModel.DefaultCaisse.ShowCaisse();
            }
            catch (Exception) { }
        }
       private ObservableCollection<taille> _LookUptailles;
         /// <summary>
         /// Loaded from the database once, ordered by ordre, and reused afterwards. It is the
         /// master list that the SelectedEntity setter filters into LookupTaille.
         /// </summary>
         public ObservableCollection<taille> LookUptailles
        {
            get
            {
                try
                {
                    if (_LookUptailles != null) return _LookUptailles;
                        _LookUptailles = new ObservableCollection<taille>(mycontext.tailles.OrderBy(x=>x.ordre).ToList());
                    return _LookUptailles;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _LookUptailles = value;
                RaisePropertyChanged("LookUptailles");
            }
        }
        /// <summary>
        /// CurrentPage starts at 1 and TotalPage is derived from the variant count. Neither
        /// auto-property raises a notification, so each writer raises it explicitly.
        /// </summary>
        public int CurrentPage { get; set; }
        public int TotalPage { get; set; }
        /// <summary>
        /// True only while the selected product has variants.
        /// </summary>
        public bool Isdeclinaison { get; set; }
        private produit myCurrentItem;
        /// <summary>
        /// The variant chosen in the grid; cleared on every product change and set by
        /// SelectedProduit2.
        /// </summary>
        public produit2 CurrenttcItem { get; set; }
        public string TitleProduit { get; set; }
        /// <summary>
        /// Assigning the same product does nothing. Otherwise all variant state and both colour and
        /// size filters are cleared before anything loads, so a product without variants leaves the
        /// variant panel empty.
        /// </summary>
        public produit SelectedEntity
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                LookupProduit2s = null;
                Isdeclinaison = false;
                TitleProduit = null;
                LookupPageProduits = null;
                CurrenttcItem = null;
                MySelectedCouleurid = 0;
                MySelectedTailleid = 0;
                if ((value != null)&&(value.declinaison))
                {
                    TitleProduit = myCurrentItem.produitlibelle;
                    if (IsStock)
                    {
                        // Variants of this product combined with this site's stock rows, ordered
                        // by ordree.
                        LookupProduit2s = new ObservableCollection<produit2>(produit2.GetProduit2stk(mycontext.produit2s.Where(x => x.produitid == myCurrentItem.produitid),
                            mycontext.stocks.AsNoTracking().Where(x => x.siteid == mydbinit.mysite.siteid)).OrderBy(x=>x.ordree).ToList());
                    }
                    else
                    {
                        LookupProduit2s = new ObservableCollection<produit2>(produit2.GetProduit2Info(mycontext.produit2s.Where(x => x.produitid == myCurrentItem.produitid)).OrderBy(x => x.ordree).ToList());
                    }
                    // Distinct works on the couleur objects themselves.
                    LookupCouleur = new ObservableCollection<couleur>(LookupProduit2s.Select(x => x.couleur).Distinct());
                    // A lazy sequence, evaluated again for each Contains check in the next line.
                    IEnumerable<int> distincttailleid = LookupProduit2s.OrderBy(p => p.ordree).Select(p => p.tailleid).Distinct();
                    // Keeps the master sizes used by at least one variant, in the master list's
                    // ordre order.
                    LookupTaille = new ObservableCollection<taille>(LookUptailles.Where(x => distincttailleid.Contains(x.tailleid)).OrderBy(x=>x.ordre).ToList());
                    Isdeclinaison = true;
                    // SetPaging returns the first page and resets the shared PagedTable position.
                    LookupPageProduits = PagedTable.SetPaging(LookupProduit2s, mydbinit.PageSizecard);
                    int ec;
                    // Ceiling division. With a page size of 10: 25 variants give ec=2, and 20≠25,
                    // so 3 pages; 20 give 2; 5 give ec=0 and so 1; 0 give 0 because 0*10==0. A
                    // page size of zero throws DivideByZeroException, and this setter has no
                    // catch.
                    ec = LookupProduit2s.Count / mydbinit.PageSizecard;
                    if (((ec * mydbinit.PageSizecard) == LookupProduit2s.Count))
                    {
                        TotalPage = ec;
                    }
                    else if ((ec == 0) && LookupProduit2s.Count > 0)
                    {
                        TotalPage = 1;
                    }
                    else
                    {
                        TotalPage = ec + 1;
                    }
                    CurrentPage = 1;
                    RaisePropertyChanged("CurrentPage");
                    RaisePropertyChanged("TotalPage");
                }
                // These notifications are raised in both branches, so the view also sees the
                // cleared lists.
                RaisePropertyChanged("LookupPageProduits");
                RaisePropertyChanged("Isdeclinaison");
                RaisePropertyChanged("LookupProduit2s");
                RaisePropertyChanged("LookupCouleur");
                RaisePropertyChanged("LookupTaille");
                RaisePropertyChanged("TitleProduit");

            }
        }

        public ICommand ValiderCommand
        {
            // Each read creates a new Command bound to Valider.
            get { return new Command(Valider, true); }
        }
        /// <summary>
        /// Does nothing without a product. For a product with variants it passes CurrenttcItem,
        /// which stays null until a variant is picked; otherwise it passes the product itself.
        /// </summary>
        public void Valider(object obj)
        {
            try
        {
                if (SelectedEntity == null)
                {
                    return;

                }
                if (SelectedEntity.declinaison)
                {
                    caisseViewModel.DefaultCaisse.myrefreshArticle(CurrenttcItem, null, null);
                }
                else
                {
                    caisseViewModel.DefaultCaisse.myrefreshArticle(SelectedEntity, null,null);
                }
            }
            catch (Exception) { }
        }
        public ICommand SelectedProduit2Command
        {
            // Each read creates a new Command bound to SelectedProduit2.
            get { return new Command(SelectedProduit2, true); }
        }
        /// <summary>
        /// obj must be a boxed long; any other type throws InvalidCastException, which is shown in
        /// a message box. When no variant matches, null is passed to myrefreshArticletc.
        /// </summary>
        public void SelectedProduit2(object obj)
        {
            try
            {
                if (obj != null)
                {
                    CurrenttcItem = LookupProduit2s.Where((produit2 x) => x.produit2id == (long)obj).FirstOrDefault();
                    caisseViewModel.DefaultCaisse.myrefreshArticletc(CurrenttcItem);
                }
            }
            catch (Exception e) { DevExpress.Xpf.Core.DXMessageBox.Show(e.Message); }
        }

        public ICommand SelectedCouleurCommand
        {
            // Each read creates a new Command bound to SelectedCouleur.
            get { return new Command(SelectedCouleur, true); }
        }
        /// <summary>
        /// obj must be a boxed int colour id. It is combined with the stored size id when that is
        /// non-zero, so colour and size narrow together. LookupCouleur and LookupTaille are not
        /// rebuilt, so every choice stays offered. A null SelectedEntity throws inside the try, and
        /// the message is shown.
        /// </summary>
        public void SelectedCouleur(object obj)
        {
            try
            {
                if (obj != null)
                {
                    MySelectedCouleurid = (int)obj;
                    if (IsStock)
                    {
                        LookupProduit2s = new ObservableCollection<produit2>(produit2.GetProduit2stk(mycontext.produit2s.Where(x => x.produitid == SelectedEntity.produitid && x.couleurid == (int)obj && (MySelectedTailleid != 0 ? x.tailleid == MySelectedTailleid : true)),
                            mycontext.stocks.AsNoTracking().Where(x => x.siteid == mydbinit.mysite.siteid)).OrderBy(x => x.ordree).ToList());
                        
                    }
                    else
                    {
                        LookupProduit2s = new ObservableCollection<produit2>(produit2.GetProduit2Info(mycontext.produit2s.Where(x => x.produitid == SelectedEntity.produitid && x.couleurid == (int)obj && (MySelectedTailleid != 0 ? x.tailleid == MySelectedTailleid : true))).OrderBy(x => x.ordree).ToList());
                    }
                    RaisePropertyChanged("LookupProduit2s");
                    // Re-pages from the first page. The page count below follows the same ceiling
                    // rule as the SelectedEntity setter.
                    LookupPageProduits = PagedTable.SetPaging(LookupProduit2s, mydbinit.PageSizecard);
                    RaisePropertyChanged("LookupProduit2s");
                    int ec;
                    ec = LookupProduit2s.Count / mydbinit.PageSizecard;
                    if (((ec * mydbinit.PageSizecard) == LookupProduit2s.Count))
                    {
                        TotalPage = ec;
                    }
                    else if ((ec == 0) && LookupProduit2s.Count > 0)
                    {
                        TotalPage = 1;
                    }
                    else
                    {
                        TotalPage = ec + 1;
                    }
                    CurrentPage = 1;
                    RaisePropertyChanged("CurrentPage");
                    RaisePropertyChanged("TotalPage");
                }
            }
            catch (Exception e) { DevExpress.Xpf.Core.DXMessageBox.Show(e.Message); }
        }
    
         public ICommand SelectedTailleCommand
        {
            // Each read creates a new Command bound to SelectedTaille.
            get { return new Command(SelectedTaille, true); }
        }
         /// <summary>
         /// Zero means no size filter; cleared whenever SelectedEntity changes.
         /// </summary>
         private int MySelectedTailleid;
         /// <summary>
         /// Zero means no colour filter; cleared whenever SelectedEntity changes.
         /// </summary>
         private int MySelectedCouleurid;

         /// <summary>
         /// Mirror of SelectedCouleur for a boxed int size id, keeping the stored colour filter
         /// when it is non-zero.
         /// </summary>
         public void SelectedTaille(object obj)
        {
            try
            {
                if (obj != null)
                {
                    MySelectedTailleid = (int)obj;

                    if (IsStock)
                    { LookupProduit2s = new ObservableCollection<produit2>(produit2.GetProduit2stk(mycontext.produit2s.Where(x => x.produitid == SelectedEntity.produitid && x.tailleid == (int)obj && (MySelectedCouleurid != 0 ? x.couleurid == MySelectedCouleurid : true)),
                        mycontext.stocks.AsNoTracking().Where(x => x.siteid == mydbinit.mysite.siteid)).OrderBy(x => x.ordree).ToList()); }
                    else { LookupProduit2s = new ObservableCollection<produit2>(produit2.GetProduit2Info(mycontext.produit2s.Where(x => x.produitid == SelectedEntity.produitid && x.tailleid == (int)obj && (MySelectedCouleurid != 0 ? x.couleurid == MySelectedCouleurid : true))).OrderBy(x => x.ordree).ToList()); }
                    RaisePropertyChanged("LookupProduit2s");
                    LookupPageProduits = PagedTable.SetPaging(LookupProduit2s, mydbinit.PageSizecard);
                    RaisePropertyChanged("LookupProduit2s");
                    int ec;
                    ec = LookupProduit2s.Count / mydbinit.PageSizecard;
                    if (((ec * mydbinit.PageSizecard) == LookupProduit2s.Count))
                    {
                        TotalPage = ec;
                    }
                    else if ((ec == 0) && LookupProduit2s.Count > 0)
                    {
                        TotalPage = 1;
                    }
                    else
                    {
                        TotalPage = ec + 1;
                    }
                    CurrentPage = 1;
                    RaisePropertyChanged("CurrentPage");
                    RaisePropertyChanged("TotalPage");
                }
            }
            catch (Exception e) { DevExpress.Xpf.Core.DXMessageBox.Show(e.Message); }
        }
         public ICommand ResetFilterCCommand
         {
             // Each read creates a new Command bound to ResetFilterC.
             get { return new Command(ResetFilterC, true); }
         }
         /// <summary>
         /// Clears only the colour filter. The size filter stays applied, and paging restarts at
         /// page 1.
         /// </summary>
         public void ResetFilterC(object obj)
         {
             try
             {
                 MySelectedCouleurid = 0;
                 if (IsStock)
                 { LookupProduit2s = new ObservableCollection<produit2>(produit2.GetProduit2stk(mycontext.produit2s.Where(x => x.produitid == SelectedEntity.produitid && (MySelectedTailleid != 0 ? x.tailleid == MySelectedTailleid : true)), mycontext.stocks.AsNoTracking().Where(x => x.siteid == mydbinit.mysite.siteid)).OrderBy(x => x.ordree).ToList()); }
                 else { LookupProduit2s = new ObservableCollection<produit2>(produit2.GetProduit2Info(mycontext.produit2s.Where(x => x.produitid == SelectedEntity.produitid && (MySelectedTailleid != 0 ? x.tailleid == MySelectedTailleid : true))).OrderBy(x => x.ordree).ToList()); }
                 RaisePropertyChanged("LookupProduit2s");
                 LookupPageProduits = PagedTable.SetPaging(LookupProduit2s, mydbinit.PageSizecard);
                 RaisePropertyChanged("LookupProduit2s");
                 int ec;
                 ec = LookupProduit2s.Count / mydbinit.PageSizecard;
                 if (((ec * mydbinit.PageSizecard) == LookupProduit2s.Count))
                 {
                     TotalPage = ec;
                 }
                 else if ((ec == 0) && LookupProduit2s.Count > 0)
                 {
                     TotalPage = 1;
                 }
                 else
                 {
                     TotalPage = ec + 1;
                 }
                 CurrentPage = 1;
                 RaisePropertyChanged("CurrentPage");
                 RaisePropertyChanged("TotalPage");
             }
             catch (Exception e) { DevExpress.Xpf.Core.DXMessageBox.Show(e.Message); }
         }
         public ICommand ResetFilterTCommand
         {
             // Each read creates a new Command bound to ResetFilterT.
             get { return new Command(ResetFilterT, true); }
         }
         /// <summary>
         /// Clears only the size filter. The colour filter stays applied, and paging restarts at
         /// page 1.
         /// </summary>
         public void ResetFilterT(object obj)
         {
             try
             {
                 MySelectedTailleid=0; 

                 if (IsStock)
                 {
                     LookupProduit2s = new ObservableCollection<produit2>(produit2.GetProduit2stk(mycontext.produit2s.Where(x => x.produitid == SelectedEntity.produitid && (MySelectedCouleurid != 0 ? x.couleurid == MySelectedCouleurid : true)), mycontext.stocks.AsNoTracking().Where(x => x.siteid == mydbinit.mysite.siteid)).OrderBy(x => x.ordree).ToList());
                 }
                 else
                 {
                     LookupProduit2s = new ObservableCollection<produit2>(produit2.GetProduit2Info(mycontext.produit2s.Where(x => x.produitid == SelectedEntity.produitid && (MySelectedCouleurid != 0 ? x.couleurid == MySelectedCouleurid : true))).OrderBy(x => x.ordree).ToList());
                 }
                 RaisePropertyChanged("LookupProduit2s");
                 LookupPageProduits = PagedTable.SetPaging(LookupProduit2s, mydbinit.PageSizecard);
                 RaisePropertyChanged("LookupProduit2s");
                 int ec;
                 ec = LookupProduit2s.Count / mydbinit.PageSizecard;
                 if (((ec * mydbinit.PageSizecard) == LookupProduit2s.Count))
                 {
                     TotalPage = ec;
                 }
                 else if ((ec == 0) && LookupProduit2s.Count > 0)
                 {
                     TotalPage = 1;
                 }
                 else
                 {
                     TotalPage = ec + 1;
                 }
                 CurrentPage = 1;
                 RaisePropertyChanged("CurrentPage");
                 RaisePropertyChanged("TotalPage");
             }
             catch (Exception e) { DevExpress.Xpf.Core.DXMessageBox.Show(e.Message); }
         }
        /// <summary>
        /// Makes LoadedCmb act only on the first ComboBox it receives.
        /// </summary>
        private bool _isloaded = false;

        public ICommand LoadedCmbCommand
        {
            // Each read creates a new Command bound to LoadedCmb.
            get { return new Command(LoadedCmb, true); }
        }

        public bool IsGroup { get; set; }
        /// <summary>
        /// Runs once per instance, for a ComboBox argument only. A null default group is written
        /// back into the shared mydbinit setting as "Famille". Indexes 1 and 2 match the two group
        /// types, and any other value leaves the index unchanged. It then fills the group list
        /// through RemplirGroupe.
        /// </summary>
        public void LoadedCmb(object myobj)
        {
            try
            {
                if (myobj == null) { return; }
                ComboBox myelement = myobj as ComboBox;
                if ((_isloaded == false) && myelement != null)
                {
                    _isloaded = true;
                    if (mydbinit.DefaultGroupProduit == null)
                    {
                        mydbinit.DefaultGroupProduit = "Famille";
                    }
                    switch (mydbinit.DefaultGroupProduit)
                    {
                        case "Famille":
                            myelement.SelectedIndex = 1;
                            break;
                        case "Sous Famille":
                            myelement.SelectedIndex = 2;
                            break;
                        default:
                            break;
                    }
                    IsGroup = true;
                    TypeGroupe = mydbinit.DefaultGroupProduit;
                    RaisePropertyChanged("TypeGroupe");
                    RaisePropertyChanged("IsGroup");
                    RemplirGroupe(mydbinit.DefaultGroupProduit);
                }
            }
            catch (Exception) { }

        }
        /// <summary>
        /// Holds "Tous", "Famille" or "Sous Famille". Any other value yields an empty group list
        /// and no group rule in LookupProduits.
        /// </summary>
        private string TypeGroupe = "Tous";
         public ICommand RemplirGroupeCommand
        {
            // Each read creates a new Command bound to RemplirGroupe.
            get { return new Command(RemplirGroupe, true); }
        }
        public void RemplirGroupe(object obj)
        {
            try
            {
                // "Tous" (or nothing) turns grouping off; "Famille" or "Sous Famille" lists the
                // groups of that kind and selects the first, which refreshes LookupProduits.
                TypeGroupe = obj == null ? "Tous" : obj.ToString();
                if (TypeGroupe == "Tous")
                {
                    IsGroup = false;
                    RaisePropertyChanged("IsGroup");
                    filter(null);
                    return;
                }
                switch (TypeGroupe)
                {
                    case "Famille":
                        ProduitGroupe = new ObservableCollection<mygroupeproduit>(mycontext.familles.Select(x => new mygroupeproduit { id = x.familleid, libelle = x.famillelibelle }).ToList());
                        break;
                    case "Sous Famille":
                        ProduitGroupe = new ObservableCollection<mygroupeproduit>(mycontext.sousfamilles.Select(x => new mygroupeproduit { id = x.sousfamilleid, libelle = x.sousfamillelibelle }).ToList());
                        break;
                    // Any other text gets an empty list while IsGroup still becomes true.
                    // FirstOrDefault then returns null, so no list refresh follows.
                    default:
                        ProduitGroupe = new ObservableCollection<mygroupeproduit>();
                        break;
                }
                IsGroup = true;
                RaisePropertyChanged("IsGroup");
                // A non-null first group makes the SelectedGroupe setter raise LookupProduits.
                // Assigning null clears the selection without refreshing.
                SelectedGroupe = ProduitGroupe.FirstOrDefault();
            }
            catch (Exception e) { DevExpress.Xpf.Core.DXMessageBox.Show(e.Message); }
        }
        private mygroupeproduit mySelectedGroupe;
        /// <summary>
        /// Setting null clears the group without raising LookupProduits, so the previous product
        /// list stays shown until the next refresh.
        /// </summary>
        public mygroupeproduit SelectedGroupe
        {
            get { return mySelectedGroupe; }
            set
            {
                if (mySelectedGroupe == value) return;
                mySelectedGroupe = value;
                if (mySelectedGroupe != null)
                {
                    RaisePropertyChanged("LookupProduits");
                }
                RaisePropertyChanged("SelectedGroupe");
            }
        }
       public  void OnLoad(object obj)
        {
        }
        private ObservableCollection<mygroupeproduit> _produitGroupe = new ObservableCollection<mygroupeproduit>();  
        public ObservableCollection<mygroupeproduit> ProduitGroupe
        {
            get
            {
                try
                {
                    return _produitGroupe;
                }
                catch (Exception) { } return null;

            }
            set
            {
                _produitGroupe = value;
                RaisePropertyChanged("ProduitGroupe");
            }
        }
         public ICommand filterCommand
        {
            // Each read creates a new Command bound to filter.
            get { return new Command(filter, true); }
        }

        /// <summary>
        /// Raising LookupProduits makes the bound view read the getter again, which reruns the
        /// query with the current Myfilter and group.
        /// </summary>
        public void filter(object obj)
        {
            try
            {
                    RaisePropertyChanged("LookupProduits");
            }
            catch (Exception e) { DevExpress.Xpf.Core.DXMessageBox.Show(e.Message); }
        }
    }
}
