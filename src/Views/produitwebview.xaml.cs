/*
 * Provides a WPF view that is its own binding source. It lazily reads lookup lists (familles,
 * sousfamilles, saisons, rayons, sites, fournisseurs, couleurs, categoriewebs) from one shared
 * departmentContext and keeps the user's filter choices in Selected* properties and
 * Myfournisseurid. Afficher turns those choices into a query over produitsviews and fills
 * Listedets while a progress dialog is shown. Selecting a grid row sets Entity, and affichedetails
 * loads that row's colour variants into Listedetcouleurs. buttonsave_Click writes Entity's web
 * category and label, plus the chosen web colours of its produit2 rows, in a separate context
 * within one transaction.
 */
namespace Galvalia.Views {
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.Settings;
    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Grid.LookUp;
    using Galvalia.Model;
    using Galvalia.ViewModels;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class produitwebView : UserControl, INotifyPropertyChanged {
        /// <summary>
        /// Backing field for mycontext; the lookups, the search and Afficher all read through this
        /// one instance once it exists.
        /// </summary>
        departmentContext _context;




        /// <summary>
        /// Creates the context on first read; assigning a new one replaces it for later reads
        /// without disposing the previous instance.
        /// </summary>
        public departmentContext mycontext
        {
            get => this._context ?? (this._context = new departmentContext()); set { _context = value; RaisePropertyChanged("mycontext"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers pass the property name as a literal string, so renaming a property means
        /// updating its string too.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        /// <summary>
        /// Progress dialog of the latest Afficher run, kept in a field so the close after the
        /// try/catch can reach it on both success and failure.
        /// </summary>
        private ProgressDialog pb;

        public produitwebView() {

            try {
                InitializeComponent();
                // Binding the control to itself lets the XAML bindings resolve against the
                // properties declared below.
                DataContext = this;
                datedebut = DateTime.Now.Date;
                // datedebut is today at 00:00; datefin starts at today 00:00 and gains 23 hours
                // and 59 minutes, giving today 23:59.
                datefin = DateTime.Now.Date;
                datefin = datefin.Value.AddHours(23);
                datefin = datefin.Value.AddMinutes(59);
            } catch (Exception ex) {
            }

        }

        private void MyPrint(object obj) {
         
        }
        private void Rr_Closed(object sender, EventArgs e) {

        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e) {
            
        }
       
        /// <summary>
        /// Takes the value computed by the grid's conditional formatting as the cell's final
        /// appearance and marks the event handled so no default appearance overrides it.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e) {
            try {
                e.Result = e.ConditionalValue;
                e.Handled = true;
            } catch (Exception ex) {

                throw;
            }



        }

    

        /// <summary>
        /// Detaches the grid from its collection when it leaves the visual tree; errors, including
        /// a sender that is not a GridControl, are ignored.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e) {
            try {
                ((GridControl)sender).ItemsSource = null;
            } catch (Exception ex) {
            }

        }



        private void btclose_Click(object sender, RoutedEventArgs e) {
            try {
                // Removes this view's entry, keyed by the literal id, from the shared default menu
                // before the shared context is disposed.
                DevAVDbViewModel.DefaultMenu.RemoveByid("produitwebView");
                this.mycontext.Dispose();
               
            } catch (Exception ex) {
            }
        }
        /// <summary>
        /// Fournisseur filter for Afficher: any value restricts rows to that fournisseurid, and
        /// null applies no fournisseur restriction.
        /// </summary>
        public virtual Nullable<Int64> Myfournisseurid { get; set; } = null;

      
        public fournisseur SelectedFournisseur
        {
            get { return _SelectedFournisseur; }
            // Notifies only when a different value is assigned; assigning the current one is a
            // no-op.
            set { if (_SelectedFournisseur == value) return; _SelectedFournisseur = value; RaisePropertyChanged("SelectedFournisseur"); }
        }
        fournisseur _SelectedFournisseur;

        List<object> selectedsaisons;
        /// <summary>
        /// Holds the items picked in the saison lookup; Afficher casts each one to category4, so an
        /// element of another type makes the load fail. The setter compares list references, so
        /// changing the contents of the same list raises no notification.
        /// </summary>
        public List<object> Selectedsaisons
        {
            get => selectedsaisons; set { if (selectedsaisons != value) { selectedsaisons = value; RaisePropertyChanged("Selectedsaisons"); } }
        }
        List<object> selectedrayon;
        /// <summary>
        /// Items are cast to category by Afficher; same reference-comparison rule as
        /// Selectedsaisons.
        /// </summary>
        public List<object> Selectedrayons
        {
            get => selectedrayon; set { if (selectedrayon != value) { selectedrayon = value; RaisePropertyChanged("Selectedrayons"); } }
        }

        List<object> selectedfamilles;
        /// <summary>
        /// Items are cast to famille by Afficher; same reference-comparison rule as
        /// Selectedsaisons.
        /// </summary>
        public List<object> Selectedfamilles
        {
            get => selectedfamilles; set { if (selectedfamilles != value) { selectedfamilles = value; RaisePropertyChanged("Selectedfamilles"); } }
        }


        List<object> selectedsousfamilles;
        /// <summary>
        /// Items are cast to sousfamille by Afficher; same reference-comparison rule as
        /// Selectedsaisons.
        /// </summary>
        public List<object> Selectedsousfamilles
        {
            get => selectedsousfamilles; set { if (selectedsousfamilles != value) { selectedsousfamilles = value; RaisePropertyChanged("Selectedsousfamilles"); } }
        }

        public virtual Nullable<DateTime> datedebut { get; set; }
        public virtual Nullable<DateTime> datefin { get; set; }
        /// <summary>
        /// Rebuilds Listedets from produitsviews using the current selections. A long argument
        /// selects one product by id; any other argument makes it resolve the search box text to a
        /// product id. Each filter applies only when its flag stays true, and the result replaces
        /// the whole collection in one assignment.
        /// </summary>
        void Afficher(object obj) {
            try {


                // Empties the grid first, so after a failure it shows nothing rather than the
                // previous result.
                Listedets = new ObservableCollection<produitsview>();
                pb = new ProgressDialog();
                pb.SetProgressProprity(0x1, 0x64, false);

                pb.Show();
                pb.UpdateProgress(0xa);


                // One id list per filter. They are captured by the EF query below, where Contains
                // on a local list becomes an IN test in SQL.
                List<int> distfamilleid = new List<int>();
                List<int> distsousfamilleid = new List<int>();
                List<int> distsaisons = new List<int>();
                List<int> distrayons = new List<int>();
                List<int> distsites = new List<int>();
                // Stays 0 when no single product is chosen; the query restricts by id only when
                // this is above 0.
                long myproduitid = 0;



                // Each is* flag starts true and is cleared below when the selection would keep
                // every row anyway.
                bool isfamille = true;
                if (Selectedfamilles != null) {
                    foreach (famille itemfamille in Selectedfamilles) {
                        distfamilleid.Add(itemfamille.familleid);

                    }

                }


                if (Selectedsites != null) {
                    distsites = new List<int>();
                    foreach (site itemfamille in Selectedsites) {
                        distsites.Add(itemfamille.siteid);

                    }

                }




                bool issousfamille = true;
                if (Selectedsousfamilles != null) {
                    foreach (sousfamille itemsousfamille in Selectedsousfamilles) {
                        distsousfamilleid.Add(itemsousfamille.sousfamilleid);

                    }

                }




                bool issaison = true;
                if (Selectedsaisons != null) {
                    foreach (var itemsaison in Selectedsaisons) {
                        // The direct cast throws for any item that is not a category4; the catch
                        // below then shows the message.
                        distsaisons.Add(((category4)itemsaison).category4id);

                    }

                }


                bool israyon = true;
                if (Selectedrayons != null) {
                    foreach (var itemrayon in Selectedrayons) {
                        distrayons.Add(((category)itemrayon).categoryid);

                    }

                }


                bool isfournisseur = false;
                // Any fournisseur id, including 0, turns the fournisseur clause on.
                if (Myfournisseurid.HasValue) {
                    isfournisseur = true;
                }




                // A filter is dropped when nothing is picked or when every item is picked, since
                // both keep all rows. For example, 3 of 12 familles picked leaves isfamille true,
                // while 0 or 12 picked sets it false. Only counts are compared, and familles is
                // the list loaded at its first read.
                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count) {
                    isfamille = false;
                }





                // Same rule against the full sousfamilles list.
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count) {
                    issousfamille = false;
                }


                // Same rule against the full saisons list.
                if (distsaisons.Count == 0 || distsaisons.Count == saisons.Count) {
                    issaison = false;
                }


                // Same rule against the full rayons list.
                if (distrayons.Count == 0 || distrayons.Count == rayons.Count) {
                    israyon = false;
                }

                if (distsites.Count != 0 && distsites.Count != sites.Count) {
                }
                // A long argument, as passed by txtsearch_EditValueChanged, takes precedence over
                // the search box; null, as passed by the buttons, falls back to the text.
                if (obj is long produitid)
                {
                    myproduitid = produitid;
                }
                else
                {
                    var rftxt = txtsearch.Text.ToLower();
                    if((!string.IsNullOrEmpty(rftxt)))
                    {
                        // Matches the lower-cased text exactly against reference, barcode2 or
                        // produitcode and takes the first hit. With no match, myproduitid stays 0,
                        // so the search text then does not narrow the list at all.
                        var myproduit = mycontext.produits.AsNoTracking().Where(x=> x.reference.ToLower()==rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                        if(myproduit is not null)
                        {
                            myproduitid = myproduit.produitid;
                        }
                    }
                }

                pb.UpdateProgress(20);
              
                // Each clause has the form flag ? test : true, so a cleared flag reduces it to
                // true. For example, with only Myfournisseurid 7 set, just rows with fournisseurid
                // 7 remain. While the saison or rayon filter is active, rows with a null
                // category4id or categoryid are excluded. The first ToList runs the query in the
                // database; OrderBy on produitcode then sorts the rows in memory.
                var liste = mycontext.produitsviews.AsNoTracking().Where(x => true && (myproduitid >0?x.produitid==myproduitid:true)&&
                  (isfournisseur ? x.fournisseurid == Myfournisseurid : true) &&
                 (issaison ? (x.category4id != null && distsaisons.Contains((int)x.category4id)) : true) &&
                 (israyon ? (x.categoryid != null && distrayons.Contains((int)x.categoryid)) : true) &&
                 (isfamille ? distfamilleid.Contains(x.familleid) : true) &&
                 (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true)).ToList().
                        OrderBy(x => x.produitcode).
                                      ToList();

                pb.UpdateProgress(30);



                pb.UpdateProgress(40);
                // Assigning through the property raises the change notification for Listedets once
                // the rows are ready.
                Listedets = new ObservableCollection<produitsview>(liste);
                if (pb is not null)
                    this.pb.UpdateProgress(50);
                pb.UpdateProgress(60);
                pb.UpdateProgress(70);
                pb.UpdateProgress(80);
                pb.UpdateProgress(100);






            } catch (Exception ex) {

                    // Any failure, such as a bad cast of a selection item or a database error, is
                    // shown as a message; the grid keeps the empty list set at the start.
                    DXMessageBox.Show(ex.Message);
            }
            // Runs outside the try, so the dialog closes on both success and error.
            if (pb is not null)
                pb.Close();



        }


       
       

        

    


        private void Chartrayon1_CustomDrawSeriesPoint(object sender, DevExpress.Xpf.Charts.CustomDrawSeriesPointEventArgs e) {
            try {
                // Every series point is painted in one fixed colour, whatever its value.
                e.DrawOptions.Color = System.Windows.Media.Color.FromRgb(255, 69, 0);
            } catch (Exception ex) {
            }



        }

        private void Chartrayon1_CustomDrawCrosshair(object sender, DevExpress.Xpf.Charts.CustomDrawCrosshairEventArgs e) {

        }

        /// <summary>
        /// Week number in the current culture's calendar, with weeks starting on Monday and week 1
        /// being the first week that has at least four days in the new year; returns 0 if the
        /// calendar throws.
        /// </summary>
        private int GetWeekNumber(DateTime mydate) {
            try {
                var calendar = System.Globalization.CultureInfo.CurrentCulture.Calendar;
                return calendar.GetWeekOfYear(mydate, System.Globalization.CalendarWeekRule.FirstFourDayWeek,
                 DayOfWeek.Monday);
            } catch (Exception ex) {

            }
            return 0;

        }




        /// <summary>
        /// Grid row currently selected; buttonsave_Click reads its produitid, categoriewebid and
        /// produitlibelle.
        /// </summary>
        public produitsview Entity { get; set; }


        ObservableCollection<couleur> _Listecouleurs;
        /// <summary>
        /// Loaded once and cached; buttonsave_Click maps each chosen web colour id to a couleur
        /// here. If loading fails the getter returns null, and because the field stays null it
        /// tries again on the next read.
        /// </summary>
        public ObservableCollection<couleur> Listecouleurs
        {
            get
            {

                try
                {
                    if (_Listecouleurs == null)
                    {

                        _Listecouleurs = new ObservableCollection<couleur>(mycontext.couleurs.AsNoTracking());
                    }
                    return _Listecouleurs;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _Listecouleurs = value;
                RaisePropertyChanged("Listecouleurs");
            }
        }




        ObservableCollection<produitctview> _Listedetcouleurs;
        /// <summary>
        /// Colour variants of Entity, created empty on first read and replaced as a whole by
        /// affichedetails and buttonsave_Click.
        /// </summary>
        public ObservableCollection<produitctview> Listedetcouleurs
        {
            get
            {

                try
                {
                    if (_Listedetcouleurs == null)
                    {

                        _Listedetcouleurs = new ObservableCollection<produitctview>();
                    }
                    return _Listedetcouleurs;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _Listedetcouleurs = value;
                RaisePropertyChanged("Listedetcouleurs");
            }
        }


        #region 


        ObservableCollection<categorieweb> _LookUpcategoriewebs;
        /// <summary>
        /// Offers only web categories whose parentid is above 0, passed through
        /// categorieweb.GetInfo, and caches them after the first successful read.
        /// </summary>
        public ObservableCollection<categorieweb> LookUpcategoriewebs
        {
            get
            {

                try
                {
                    if (_LookUpcategoriewebs == null)
                    {
                      

                        _LookUpcategoriewebs = new ObservableCollection<categorieweb>(categorieweb.GetInfo(mycontext.categoriewebs.AsNoTracking().Where(x => x.parentid > 0)).ToList());
                    }
                    return _LookUpcategoriewebs;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _LookUpcategoriewebs = value;
                RaisePropertyChanged("LookUpcategoriewebs");
            }
        }
        #endregion
        #region 


        ObservableCollection<produitsview> _Listedets;
        /// <summary>
        /// Rows bound to the grid, created empty on first read and replaced by each Afficher run.
        /// </summary>
        public ObservableCollection<produitsview> Listedets
        {
            get
            {

                try
                {
                    if (_Listedets == null)
                    {

                        _Listedets = new ObservableCollection<produitsview>();
                    }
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
        #endregion




        #region 

        ObservableCollection<sousfamille> _sousfamilles;
        /// <summary>
        /// Full list, loaded once; Afficher compares its Count with the number of picked
        /// sousfamilles, so it reflects the table as it was at first read.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {

                try
                {
                    if (_sousfamilles == null)
                    {

                        _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles.AsNoTracking());
                    }
                    return _sousfamilles;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _sousfamilles = value;
                RaisePropertyChanged("sousfamilles");
            }
        }
        #endregion

        #region 

        ObservableCollection<famille> _familles;
        /// <summary>
        /// Full list, loaded once; its Count decides whether Afficher treats the famille selection
        /// as all items.
        /// </summary>
        public ObservableCollection<famille> familles
        {
            get
            {

                try
                {
                    if (_familles == null)
                    {

                        _familles = new ObservableCollection<famille>(mycontext.familles.AsNoTracking());
                    }
                    return _familles;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _familles = value;
                RaisePropertyChanged("familles");
            }
        }
        #endregion

        #region 

        ObservableCollection<category4> _saisons;
        /// <summary>
        /// Full category4 list, loaded once; its Count decides whether Afficher treats the saison
        /// selection as all items.
        /// </summary>
        public ObservableCollection<category4> saisons
        {
            get
            {

                try
                {
                    if (_saisons == null)
                    {

                        _saisons = new ObservableCollection<category4>(mycontext.categories4.AsNoTracking());
                    }
                    return _saisons;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _saisons = value;
                RaisePropertyChanged("saisons");
            }
        }
        #endregion



        #region 

        ObservableCollection<category> _rayons;
        /// <summary>
        /// Full category list, loaded once; its Count decides whether Afficher treats the rayon
        /// selection as all items.
        /// </summary>
        public ObservableCollection<category> rayons
        {
            get
            {

                try
                {
                    if (_rayons == null)
                    {

                        _rayons = new ObservableCollection<category>(mycontext.categories.AsNoTracking());
                    }
                    return _rayons;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _rayons = value;
                RaisePropertyChanged("rayons");
            }
        }
        #endregion
        #region 

        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {

                try {
                    // Unlike the other lookups, this re-queries on every read and returns a new
                    // collection each time, passing every fournisseur through
                    // fournisseur.GetfournisseurInfo.
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception ex) {
                }
                return null;
            }

            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }
        #endregion







        List<object> selectedsites;
        /// <summary>
        /// Unlike the other selection setters, this one raises a change even when the same list is
        /// assigned again.
        /// </summary>
        public List<object> Selectedsites
        {
            get => selectedsites; set { selectedsites = value; RaisePropertyChanged("Selectedsites"); }
        }
        #region 

        ObservableCollection<site> _sites;
        /// <summary>
        /// Full site list, loaded once and cached, with the same null-and-retry behaviour as the
        /// other lookups.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {

                try
                {
                    if (_sites == null)
                    {

                        _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking());
                    }
                    return _sites;
                }
                catch (Exception ex)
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
        #endregion
        /// <summary>
        /// Opens the filter dialog bound to this view, fills its lookups with the cached lists and
        /// presets them with the current selections. Afficher reads only this view's properties, so
        /// only values that reach them affect the reload, which runs only when the dialog returns
        /// true.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e) {
            try {

                var ss = new synthesefilter() { DataContext = this };
                ss.lookfournisseur.ItemsSource = this.LookUpfournisseurs;
                ss.Lookfamille.ItemsSource = this.familles;
                ss.Looksousfamille.ItemsSource = this.sousfamilles;
                ss.Lookrayon.ItemsSource = this.rayons;
                ss.Looksaison.ItemsSource = this.saisons;
                ss.lookfournisseur.EditValue = this.Myfournisseurid;
                ss.Lookfamille.EditValue = this.Selectedfamilles;
                ss.Looksousfamille.EditValue = this.Selectedsousfamilles;
                ss.Lookrayon.EditValue = this.Selectedrayons;
                ss.Looksaison.EditValue = this.Selectedsaisons;

                var dd = ss.ShowDialog();
                if (dd == true) {
                    Afficher(null);
                }

            } catch (Exception ex) {
            }

        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e) {


        }

        private void SimpleButton_Click_1(object sender, RoutedEventArgs e) {

        }

        private void btremplir_Click(object sender, RoutedEventArgs e) {
         

        }

        /// <summary>
        /// Reloads with no argument, so the search box text decides whether a single product is
        /// shown.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e) {
            try {
                Afficher(null);
            } catch (Exception ex) {

            }

        }

        private void SplitButton_Click(object sender, RoutedEventArgs e) {
        }

        

        private void bprint_Click(object sender, RoutedEventArgs e) {
          
        }
        string indicateurlib { get; set; }
        private void btprint2_Click(object sender, RoutedEventArgs e) {
           
        }

        private void btconfig_Click(object sender, RoutedEventArgs e) {
        }

        private void btprint3_Click(object sender, RoutedEventArgs e) {
          
        }



        /// <summary>
        /// Makes Enter move focus to the next control, as Tab does, and marks the key handled so no
        /// other handler acts on it.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest iNextControl = new
                    TraversalRequest(FocusNavigationDirection.Next);
                    UIElement elementWithFocus = Keyboard.FocusedElement as
                    UIElement;
                    if (elementWithFocus != null) elementWithFocus.MoveFocus(iNextControl);
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
        private void mygrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the list whenever the window it is attached to closes.
        /// </summary>
        private void Afficher_Closed(object sender, EventArgs e) {
            try {
                Afficher(null);
            } catch (Exception ex) {
              
            }
        }

      

        /// <summary>
        /// Resolves the typed text the same way Afficher does, and reloads only when a product
        /// matches. It passes that product's id so Afficher skips its own lookup; text that matches
        /// nothing leaves the grid as it was.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e) {
            try {
                var rftxt = txtsearch.Text.ToLower();
                if ((!string.IsNullOrEmpty(rftxt))) {
                    var myproduit = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                    if (myproduit is not null) {
                      Afficher(myproduit.produitid);
                    }
                }
            } catch (Exception) {


            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {

        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            
        }

        /// <summary>
        /// Builds one entry per couleurid from Entity's produitctviews rows, taking couleurlibelle
        /// and couleurwebid from the first row of each colour and turning a null couleurwebid into
        /// 0. For example, rows with couleurid 5, 5 and 7 give two entries, 5 and 7. The grouped
        /// query runs in the database, and its results are copied into new produitctview objects
        /// that are not attached to any context.
        /// </summary>
        void affichedetails() {
            try {

                var declinaisons = mycontext.produitctviews.Where(x => x.produitid == Entity.produitid);

                var liste = declinaisons.GroupBy(x => new { x.couleurid }).Select(x => new { x.Key.couleurid, couleurlibelle = declinaisons.Where(y => y.couleurid == x.Key.couleurid).FirstOrDefault().couleurlibelle, couleurwebid = declinaisons.Where(y => y.couleurid == x.Key.couleurid).FirstOrDefault().couleurwebid == null ? 0 : declinaisons.Where(y => y.couleurid == x.Key.couleurid).FirstOrDefault().couleurwebid }).ToList().
                    Select(x => new produitctview() { couleurid = x.couleurid, couleurlibelle = x.couleurlibelle, couleurwebid = x.couleurwebid }).ToList();
                Listedetcouleurs = new ObservableCollection<produitctview>(liste);
                RaisePropertyChanged("Listedetcouleurs");
            } catch (Exception ex) {

                
            }
        }

        /// <summary>
        /// A current item that is not a produitsview clears Entity but leaves the previous colour
        /// list in place.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                var m = gridControl.CurrentItem as produitsview;
                if (m != null)
                {
                    this.Entity = m;
                    affichedetails();
                }
                else
                {
                    Entity = null;

                }
                RaisePropertyChanged("Entity");
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Uses its own context, so the transaction does not involve the shared mycontext; nothing
        /// is written when Entity has no categoriewebid.
        /// </summary>
        private void buttonsave_Click(object sender, RoutedEventArgs e) {
            try {
                using (var cc = new departmentContext()) {
                    try {
                        if (!Entity.categoriewebid.HasValue)
                            return;
                        cc.Database.BeginTransaction();



                        // produit2 rows of the product; each one takes its web colour from the
                        // Listedetcouleurs entry with the same couleurid.
                        var listedit = cc.produit2s.Where(x=>x.produitid == Entity.produitid).Distinct().ToList();

                        // Loaded with tracking from cc; setting its state to Modified makes
                        // SaveChanges write every column of the row, not just the two copied ones.
                        // A missing row throws here and leads to the rollback.
                        var produitenbase = cc.produits.Where(x => x.produitid == Entity.produitid).FirstOrDefault();
                        produitenbase.categoriewebid = Entity.categoriewebid;
                        produitenbase.produitlibelle = Entity.produitlibelle;
                        
                        cc.produits.Attach(produitenbase);
                        cc.Entry(produitenbase).State = EntityState.Modified;
                        // This save runs inside the open transaction, so a later failure still
                        // undoes it.
                        cc.SaveChanges();


                        foreach (var det in listedit)
                        {
                            var mydets = Listedetcouleurs.Where(x=>x.couleurid==det.couleurid).ToList();
                            foreach (var item in mydets)
                            {
                                // The entry's couleurwebid is looked up as a couleurid in
                                // Listecouleurs. If nothing matches, couleu is null, the next line
                                // throws, and the rollback undoes the produit update as well.
                                var couleu = Listecouleurs.Where(x => x.couleurid == item.couleurwebid).FirstOrDefault();
                                det.couleurlibelleweb = couleu.couleurlibelle;
                                det.couleurwebid=couleu.couleurid;
                                cc.produit2s.AttachRange(det);
                                cc.Entry(det).State = EntityState.Modified;

                            }
                            
                            

                        }
                        // Writes all the modified produit2 rows together, still within the
                        // transaction.
                        cc.SaveChanges();

                        // The selection and colour list are cleared only after both saves succeed;
                        // if a save throws, they stay as they were and the save can be tried
                        // again.
                        Entity = null;
                        RaisePropertyChanged("Entity");

                        Listedetcouleurs = new ObservableCollection<produitctview>();
                        RaisePropertyChanged("Listedetcouleurs");

                        // Commit comes last, so both writes become visible together.
                        cc.Database.CommitTransaction();
                    } catch (Exception ex) {
                        // Undoes both saves, then shows the error to the user.
                        cc.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);

                    }
                }
            } catch (Exception ex) {


            }
        }
    }
}
