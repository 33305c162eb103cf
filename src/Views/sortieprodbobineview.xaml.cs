/*
 * Hosts a WPF screen for recording stock outputs of coils scanned by an 18-digit barcode, and
 * lists existing outputs for a date range in a grid. A scanned barcode is parsed into type,
 * grammage, width, weight and length fields; the add button checks these against available stock
 * and inserts a sortieprod row. It then reloads the grid through remplir_det, which also resets
 * the entry row. Reads for lookups and the grid go through one lazily created shared context.
 * Insert, edit and delete each open their own short-lived context. Grid columns are laid out from
 * a saved master-view configuration when the control loads and after the column chooser closes.
 */
using DevExpress.Xpf.Editors;
using global::Galvalia.Localization;
using global::Galvalia.Model;
using global::Galvalia.ViewModels;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for sortieprodbobineview.xaml
    /// </summary>
    public partial class sortieprodbobineView : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; null until the first read creates a context.
        /// </summary>
        Galvalia.Model.departmentContext? _context;
        /// <summary>
        /// Shared context for lookups and grid reads, created on first access and then reused for
        /// the control's lifetime, so every cached lookup list comes from this same instance.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            get { return this._context ?? (this._context = new Galvalia.Model.departmentContext()); }
            set { this._context = value; this.RaisePropertyChanged("mycontext"); }
        }

        /// <summary>
        /// Raised for every bound property below so the XAML bindings against DataContext = this
        /// pick up changes.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Passed unchanged to the edit window opened from a grid double-click; nothing in this
        /// file reads it otherwise.
        /// </summary>
        public Galvalia.Model.sortieprod Entity { get; set; }
        public bool Isadd { get; set; }
        /// <summary>
        /// Refreshed when the screen is cancelled, but only when it has been set.
        /// </summary>
        Galvalia.ViewModels.fblbobineCollectionViewModel? Parentcollection { get; set; }
        /// <summary>
        /// InitializeComponent must run before initdata and remplir_det, because remplir_det ends
        /// in focusnewrow, which writes to the entry controls. Any exception during setup is
        /// swallowed, so the control can open with empty lookups.
        /// </summary>
        public sortieprodbobineView()
        {
            try
            {


                InitializeComponent();
                DataContext = this;
                // Picks the first product whose typeproduitid is 77; a null result later blocks
                // adding and opening the edit window.
                Myproduit = mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 77).FirstOrDefault();
                // Loaded once here and used by remplirallitem to map the barcode's two-digit
                // prefix to a material type.
                Listetypes = mycontext.typematieres.ToList();
                initdata();
                

                remplir_det();

                // Runs after initdata, whose setters for Mysiteid, Mydate and Mydescription each
                // set IsEntitychanged to true, so this line overwrites those flags with the
                // current IsNew value.
                IsEntitychanged = IsNew;
            }
            catch (Exception exp)
            {


            }
        }
        /// <summary>
        /// Sets the defaults used by new outputs: the site from the global initialisation object,
        /// the current time and an empty description.
        /// </summary>
        void initdata()
        {
            try
            {

                Mysiteid = mydbinit.mysite.siteid;
                Mydate = DateTime.Now;
                Mydescription = "";


            }
            catch (Exception exp)
            {

            }
        }
        /// <summary>
        /// Always raises a change notification for Isedit, even when the value is unchanged.
        /// </summary>
        bool _Isedit;
        public bool Isedit
        {
            get { return _Isedit; }
            set
            {
                if (_Isedit != value)
                {
                    _Isedit = value;
                }
                this.RaisePropertyChanged("Isedit");
            }
        }
        bool _IsEntitychanged;
        public bool IsEntitychanged
        {
            get { return _IsEntitychanged; }
            set
            {
                if (_IsEntitychanged != value)
                {
                    _IsEntitychanged = value;
                    this.RaisePropertyChanged("IsEntitychanged");
                }

            }
        }
        /// <summary>
        /// IsNew and Isedit are kept opposite: every assignment to IsNew also writes Isedit,
        /// whether or not IsNew changed.
        /// </summary>
        bool _IsNew;
        public bool IsNew
        {
            get
            {
                return _IsNew;

            }
            set
            {
                if (_IsNew != value)
                {
                    _IsNew = value;
                    this.RaisePropertyChanged("IsNew");
                }
                Isedit = !value;
            }
        }
        int? _Myemplacementid;
        /// <summary>
        /// Filled from the matched stock row in btadd_Click, or from the location chooser when its
        /// dialog returns true.
        /// </summary>
        public int? Myemplacementid
        {
            get { return _Myemplacementid; }
            set
            {
                if (_Myemplacementid != value)
                {
                    _Myemplacementid = value;
                }
                RaisePropertyChanged("Myemplacementid");
            }
        }
        List<Galvalia.Model.emplacement> _LookUpemplacements;
        /// <summary>
        /// Locations are loaded lazily through emplacement.Getinfo on first read. If loading fails
        /// the getter returns null and the field stays null, so the next read tries again.
        /// </summary>
        public List<Galvalia.Model.emplacement> LookUpemplacements
        {
            get
            {
                try
                {

                    if (_LookUpemplacements == null)
                    {

                        _LookUpemplacements = Galvalia.Model.emplacement.Getinfo(mycontext.emplacements.AsNoTracking()).ToList();


                    }
                    return _LookUpemplacements;
                }
                catch (Exception exp)
                {
                    return null;

                }
            }
            set
            {
                _LookUpemplacements = value;
                this.RaisePropertyChanged("LookUpemplacements");
            }
        }
        int Mytypeid { get; set; }
        /// <summary>
        /// Reloads the grid from the vsortieprods view, filtered by the optional date range and
        /// sorted newest first, then resets the entry row.
        /// </summary>
        void remplir_det()
        {
            try
            {
                // Assigned before the query so that, if the query throws, Listedets is an empty
                // list rather than null and the lazy getter does not retry on every read.
                Listedets = new List<Detailvente>();

                var vdatedeb = datedebut != null ? datedebut : null;
                // The end date is pushed to midnight of the following day and compared with a
                // strict less-than, so every document on the chosen end day is included, whatever
                // time of day datefin holds.
                var vdatefin = datefin != null ? datefin.Value.Date.AddDays(1) : (DateTime?)null;
                // Each null bound turns its condition into true, so with no dates set every row is
                // returned.
                Listedets = Galvalia.ViewModels.Detailvente
                .GetInfosortieprod(mycontext.vsortieprods.AsNoTracking().Where(x => true
                && (datedebut.HasValue ? x.datedocument >= vdatedeb : true)
                && (datefin.HasValue ? x.datedocument < vdatefin : true)).OrderByDescending(x => x.datedocument)).ToList();
                // Clears the entry fields and puts focus back on the barcode box after every
                // reload, except when IsNew is true.
                focusnewrow();
            }
            catch (Exception exp)
            {

            }
        }
        /// <summary>
        /// Makes Enter move focus to the next focusable element, as Tab does, and marks the key
        /// handled so the focused control does not also act on it; Escape resets the entry row.
        /// </summary>
        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
            
           if (e.Key == Key.Enter)
           {

                  
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;

                
            }
           else if (e.Key == Key.Escape)
           {
           
                    focusnewrow();
                            
           }

            }
            catch (Exception exp)
            {
            }
        }
        /// <summary>
        /// Deletes the grid's current row after a Yes/No confirmation, matching the database row by
        /// sortieprodid, then reloads the grid.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                Detailvente MyCurrentItem = griddet.CurrentItem as Galvalia.ViewModels.Detailvente;

                if (MyCurrentItem == null)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }
                // Uses a separate context so the deletion does not touch entities tracked by the
                // shared read context.
                using (Galvalia.Model.departmentContext dbcontext = new Galvalia.Model.departmentContext())
                {

                    try
                    {
                        dbcontext.Database.BeginTransaction();
                        var myentity = dbcontext.sortieprods.Where(x => x.sortieprodid == MyCurrentItem.id).FirstOrDefault();
                        if (myentity != null)
                        {

                            dbcontext.sortieprods.Remove(myentity);
                            dbcontext.SaveChanges();
                        }
                        // Commits even when no row matched the id, which leaves the database
                        // unchanged.
                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception exp)
                    {
                        // Errors inside the transaction are rolled back and not shown; the grid is
                        // still reloaded afterwards.
                        dbcontext.Database.RollbackTransaction();
                    }
                }
                remplir_det();
            }
            catch (Exception exp)
            {
                // Shows errors raised outside the inner transaction block, such as from the
                // confirmation dialog or the reload.
                System.Windows.MessageBox.Show(exp.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        Model.produit? Myproduit { get; set; }
        /// <summary>
        /// Writes only the description from the given item back to the matching sortieprod row.
        /// Attach followed by setting the state to Modified marks every property as modified, so
        /// the update sends all columns, not just description. Failures are swallowed and the
        /// caller is not told.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {

                using (Galvalia.Model.departmentContext dbcontext = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        var entity = dbcontext.sortieprods.Where(x => x.sortieprodid == rr.id).FirstOrDefault();
                        if (entity != null)
                        {
                            entity.description = rr.description;

                            dbcontext.sortieprods.Attach(entity);
                            dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            dbcontext.SaveChanges();

                        }
                    }
                    catch (Exception exp)
                    {

                    }

                }
            }
            catch (Exception exp)
            {
            }
        }
        /// <summary>
        /// Checks the entered coil in order: product present, lot not empty, weight above zero,
        /// stock row found, barcode format. It stops at the first failure with a message, then
        /// inserts one sortieprod and reloads the grid.
        /// </summary>
        private void btadd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {

                if (Myproduit == null)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Erreur,Produit Bobine non existant");
                    return;
                }
                if (string.IsNullOrEmpty(txtlot.Text))
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Erreur,Lot non valide");
                    return;
                }
                if (txtpoids.Value <= 0)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Erreur,Poids non valide");
                    return;
                }


                int modereceptionid = 0;
                long arrivageid = 0;
                if (Mytypematiereid == null)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Type matière non valide");
                }
                // Cleared before the stock lookup so a manufacturer from a previous scan cannot be
                // carried into this row.
                Myfabriquantid = null;
                // The coil must exist in stock at this site for this product and lot with at least
                // one unit left. The first match supplies the arrival id, manufacturer, reception
                // mode and location copied into the new row.
                var rstockbybobine = mycontext.stockbybobines.AsNoTracking()
                  .Where(x => x.siteid == Mysiteid && x.produitid == Myproduit.produitid
                  && x.lot == txtlot.Text && x.qtestock >= 1)
                  .FirstOrDefault();
                if (rstockbybobine != null)
                {
                    arrivageid = rstockbybobine.arrivageid;
                    Myfabriquantid = rstockbybobine.fabriquantid;
                    modereceptionid = rstockbybobine.modereceptionid;
                    Myemplacementid = rstockbybobine.emplacementid;
                }
                else
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Erreur,Stock non disponible");

                    return;
                }
                // The format check repeats the rule used on scanning: exactly 18 characters, all
                // digits. A lot typed or edited by hand is rejected here even if a stock row
                // matched it.
                if (string.IsNullOrEmpty(txtlot.Text) ||
                    !System.Text.RegularExpressions.Regex.IsMatch(txtlot.Text, @"^\d+$") ||
                    txtlot.Text.Length != 18)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Erreur,Format barcode non valide");
                    return;
                }
                // The intermediate Detailvente gathers the values from the form before they are
                // copied into the entity; quantity is always 1 per coil.
                var myitem = new Detailvente();
                myitem.produitid = Myproduit.produitid;
                myitem.qte = 1;
                myitem.fabriquantid = Myfabriquantid;
                myitem.emplacementid = Myemplacementid;
                myitem.typematiereid = Mytypematiereid;
                myitem.grammagegr = txtgrammage.Value;
                myitem.largeurmm = txtlargeur.Value;
                myitem.longueurm = txtlongueur.Value;
                myitem.lot = txtlot.Text;
                myitem.poids = txtpoids.Value;
                using (Model.departmentContext dbcontext = new Model.departmentContext())
                {


                    try
                    {
                        // The matched stock row's arrivageid is stored as stockorigineid, and date
                        // takes Mydate, while datecreation records the actual insert time.
                        var newitem = new Model.sortieprod()
                        {
                          produitid=myitem.produitid.Value,
                          qte=myitem.qte,
                          siteid=Mysiteid,
                          date=Mydate,
                          datecreation=DateTime.Now,
                         description=myitem.description,
                         poids=myitem.poids,
                         lot=myitem.lot,
                         grammagegr=myitem.grammagegr,
                         largeurmm=myitem.largeurmm,
                         longueurm=myitem.longueurm,
                         typematiereid=myitem.typematiereid,
                         emplacementid=myitem.emplacementid,
                         fabriquantid=myitem.fabriquantid,
                         modereceptionid=modereceptionid,
                         stockorigineid=arrivageid
                          
                        };
                        
                        dbcontext.sortieprods.Add(newitem);
                        dbcontext.SaveChanges();
                        

                    }
                    catch (Exception exp)
                    {
                        // Rethrown to the outer catch, which shows the message; remplir_det is
                        // then skipped, so the grid is not reloaded after a failed insert.
                        throw;
                    }


                }


                remplir_det();

                return;
            }
            catch (Exception exp)
            {
                DXMessageBox.Show(exp.Message, "Error");
               
            }
            finally
            {
                    // Runs on success, validation exit and error alike, so the next scan can start
                    // at once.
                    txtbarcode.Focus();

            }
        }
        public string? Mydocid { get; set; }

        /// <summary>
        /// Closes the hosting window when the control sits directly in one. Otherwise it removes
        /// its own entry from the default menu by Mydocid, then refreshes the parent collection if
        /// one was set.
        /// </summary>
        private void btn_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.Parent is Window)
                {
                    var window = this.Parent as Window;
                    window?.Close();
                }
                else
                {
                    Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid(Mydocid);
                }
                if (Parentcollection != null)
                {
                    Parentcollection.Refresh();
                }

            }
            catch (Exception exp)
            {

            }
        }

        int _Mysiteid;
        /// <summary>
        /// Site, date, description and manufacturer setters return early on an equal value and
        /// otherwise set IsEntitychanged to true as well as notifying.
        /// </summary>
        public int Mysiteid
        {
            get { return this._Mysiteid; }
            set
            {
                if (this._Mysiteid == value)
                {
                    return;
                }
                this._Mysiteid = value;
                this.RaisePropertyChanged("Mysiteid");
                this.IsEntitychanged = true;
            }
        }
        DateTime? _datedebut;
        /// <summary>
        /// Optional lower bound of the grid filter, compared inclusively against datedocument in
        /// remplir_det.
        /// </summary>
        public DateTime? datedebut
        {
            get { return this._datedebut; }
            set
            {
                if (this._datedebut == value)
                {
                    return;
                }
                this._datedebut = value;
                this.RaisePropertyChanged("datedebut");
            }
        }
        DateTime? _datefin;
        /// <summary>
        /// Optional upper bound of the grid filter; remplir_det treats it as covering the whole of
        /// that day.
        /// </summary>
        public DateTime? datefin
        {
            get { return this._datefin; }
            set
            {
                if (this._datefin == value)
                {
                    return;
                }
                this._datefin = value;
                this.RaisePropertyChanged("datefin");
            }
        }
        DateTime _Mydate;
        public DateTime Mydate
        {
            get { return this._Mydate; }
            set
            {
                if (this._Mydate == value)
                {
                    return;
                }
                this._Mydate = value;
                this.RaisePropertyChanged("Mydate");
                this.IsEntitychanged = true;
            }
        }
        string _Mydescription;
        public string Mydescription
        {
            get { return this._Mydescription; }
            set
            {
                if (this._Mydescription == value)
                {
                    return;
                }
                this._Mydescription = value;
                this.RaisePropertyChanged("Mydescription");
                this.IsEntitychanged = true;
            }
        }
        int? _Myfabriquantid;
        public int? Myfabriquantid
        {
            get { return this._Myfabriquantid; }
            set
            {
                if (this._Myfabriquantid == value)
                {
                    return;
                }
                this._Myfabriquantid = value;
                this.RaisePropertyChanged("Myfabriquantid");
                this.IsEntitychanged = true;
            }
        }
        List<Galvalia.Model.site>? _Lookupsite;
        /// <summary>
        /// Sites and manufacturers are read once from the shared context on first access and
        /// cached. Assigning a list replaces the cache.
        /// </summary>
        public List<Galvalia.Model.site>? Lookupsite
        {
            get
            {
                if (_Lookupsite == null)
                {
                    _Lookupsite = mycontext.sites.ToList();
                }
                return _Lookupsite;
            }
            set
            {
                if (this._Lookupsite == value)
                {
                    return;
                }
                this._Lookupsite = value;
                this.RaisePropertyChanged("Lookupsite");
            }
        }
        List<Galvalia.Model.fabriquant>? _Lookupfabriquants;
        public List<Galvalia.Model.fabriquant>? Lookupfabriquants
        {
            get
            {
                if (_Lookupfabriquants == null)
                {
                    _Lookupfabriquants = mycontext.fabriquants.ToList();
                }
                return _Lookupfabriquants;
            }
            set
            {
                if (this._Lookupfabriquants == value)
                {
                    return;
                }
                this._Lookupfabriquants = value;
                this.RaisePropertyChanged("Lookupfabriquants");
            }
        }

        List<Galvalia.ViewModels.Detailvente> _Listedets;
        /// <summary>
        /// Reading this property while the field is null triggers remplir_det, which fills it; the
        /// setter notifies only when a different list instance is assigned.
        /// </summary>
        public List<Galvalia.ViewModels.Detailvente> Listedets
        {
            get
            {
                try
                {
                    if (_Listedets == null)
                    {
                        this.remplir_det();
                    }
                }
                catch (Exception exp)
                {

                }
                return _Listedets;

            }
            set
            {
                if (this._Listedets != value)
                {
                    this._Listedets = value;
                    this.RaisePropertyChanged("Listedets");
                }
            }
        }

        /// <summary>
        /// Set only from a successful barcode prefix match in remplirallitem and reset to null at
        /// the start of each parse.
        /// </summary>
        int? Mytypematiereid { get; set; }
        List<Galvalia.Model.typematiere> Listetypes { get; set; }
        /// <summary>
        /// Clears every entry field first, so a rejected or empty barcode never leaves values from
        /// the previous coil. It then parses a valid 18-digit code into the fields.
        /// </summary>
        void remplirallitem(string? lott)
        {
            try
            {
                txtpoids.EditValue = 0;
                txtgrammage.EditValue = 0;
                txtlargeur.EditValue = 0;
                txtlongueur.EditValue = 0;
                txttype.Text = "";
                Mytypematiereid = null;
                txtlot.Text = "";
                txtqte.Value = 1;
                // An empty or null argument only clears the fields and returns focus to the
                // barcode box; focusnewrow relies on this to reset the row.
                if (!string.IsNullOrEmpty(lott))
                {
                    txtlot.Text = lott;
                    if (System.Text.RegularExpressions.Regex.IsMatch(lott, @"^\d+$") &&
                    lott.Length == 18)
                    {
                        // Fixed positions: 0-1 type code, 2-4 grammage, 5-8 width, 9-12 weight,
                        // 13-17 length. For example "120801250034500150" gives type "12", grammage
                        // 80, width 1250, weight 345 and length 150, since leading zeros disappear
                        // in the decimal conversion.
                        decimal mypoids = !string.IsNullOrEmpty(lott) && System.Text.RegularExpressions.Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(9, 4)) : 0;
                        decimal mylargeur = !string.IsNullOrEmpty(lott) && System.Text.RegularExpressions.Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(5, 4)) : 0;
                        decimal mylongueur = !string.IsNullOrEmpty(lott) && System.Text.RegularExpressions.Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(13, 5)) : 0;
                        decimal grammage = !string.IsNullOrEmpty(lott) && System.Text.RegularExpressions.Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(2, 3)) : 0;
                        txtpoids.EditValue = mypoids;
                        txtgrammage.EditValue = grammage;
                        txtlargeur.EditValue = mylargeur;
                        txtlongueur.EditValue = mylongueur;
                        // The two-digit prefix is looked up by code in Listetypes. When nothing
                        // matches, the type text stays empty, Mytypematiereid stays null and a
                        // message is shown, but the other parsed values remain in the fields.
                        var codetype = !string.IsNullOrEmpty(lott) && System.Text.RegularExpressions.Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? lott.Substring(0, 2) : "";
                        if (!string.IsNullOrEmpty(codetype))
                        {
                            var rtype = Listetypes.Where(x => x.code == codetype).FirstOrDefault();
                            if (rtype != null)
                            {
                                txttype.Text = rtype.libelle;
                                Mytypematiereid = rtype.typematiereid;
                            }
                        }
                        if (Mytypematiereid == null)
                        {
                            DevExpress.Xpf.Core.DXMessageBox.Show("Type matière non valide");
                        }

                    }
                    else
                    {
                        // A non-empty value that is not 18 digits fills txtlot with the raw text,
                        // keeps the other fields at zero and selects the barcode text so the next
                        // scan replaces it.
                        DevExpress.Xpf.Core.DXMessageBox.Show("Barcode non valide");
                        txtbarcode.Focus();
                        txtbarcode.SelectAll();
                    }
                }
                else
                {
                    txtbarcode.Focus();
                }
            }
            catch (Exception exp)
            {

            }
        }
        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {

            }
            catch (Exception exp)
            {

            }
        }
        /// <summary>
        /// Resets the entry row: clears all parsed fields through remplirallitem with an empty lot,
        /// sets quantity to 1 and focuses an empty barcode box. It does nothing while IsNew is
        /// true.
        /// </summary>
        void focusnewrow()
        {
            try
            {
                if (IsNew)
                {
                    return;
                }
                remplirallitem("");
                txtqte.Value = 1;
                txtbarcode.Text = "";
                txtbarcode.Focus();
            }
            catch (Exception exp)
            {

            }
        }

        private void txtqte_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception exp)
            {

            }
        }
        private void txtpuht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        private void griddet_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Opens the coil edit window for the current grid row and reloads the grid when that
        /// window closes.
        /// </summary>
        private void griddet_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var ro = griddet.CurrentItem;
                if (ro != null)
                {
                    var rr = (Detailvente)ro;
                    // Requires the product loaded in the constructor, which was selected by
                    // typeproduitid 77, so this check passes whenever that product was found.
                    if (Myproduit != null && Myproduit.typeproduitid == 77)
                    {
                        addeditbobineView editbobine = new addeditbobineView(Entity, rr, this, 33);
                        editbobine.Closed += Editbobine_Closed;

                        mydbinit.Showwindow(editbobine);

                    }

                }
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Reloads after the edit window closes, whatever it saved, so the grid shows the stored
        /// values.
        /// </summary>
        private void Editbobine_Closed(object sender, EventArgs e)
        {
            try
            {
                remplir_det();
            }
            catch (Exception exp)
            {

            }
        }
        /// <summary>
        /// Applies the saved column layout for this view to griddet. The first master view returned
        /// for this control's name supplies the entries, ordered by ordree.
        /// </summary>
        void loadcolumns()
        {
            try
            {

                // Without any saved configuration the grid keeps its XAML layout.
                var myview = mydbinit.GetListMasterview(nameof(sortieprodbobineView), mycontext);
                if (myview == null || !myview.Any())
                {
                    return;
                }
                var MyViewid = myview.FirstOrDefault().masterviewid;


                var detailitems = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);

                // Visible positions for configured columns start right after the left-fixed
                // columns.
                var maxfixedcolumns = mycalcul.Count(griddet.Columns.Where(x => x.Fixed == DevExpress.Xpf.Grid.FixedStyle.Left));

                // First pass: every non-fixed column with a matching configuration entry takes its
                // visibility, caption and minimum width. Left- and right-fixed columns are never
                // changed.
                foreach (var col in griddet.Columns)
                {
                    if (col.Fixed != DevExpress.Xpf.Grid.FixedStyle.Left && col.Fixed != DevExpress.Xpf.Grid.FixedStyle.Right)
                    {

                        var configcolonne = detailitems.Where(x => x.libelle == col.FieldName).FirstOrDefault();
                        if (configcolonne != null)
                        {

                            col.Visible = configcolonne.visible;
                            col.Header = configcolonne.caption;
                            col.MinWidth = configcolonne.minlargeur;
                        }



                    }
                }
               
                // Second pass: visible configured columns are numbered in ordree order from the
                // first free position. For example, with 2 left-fixed columns and visible entries
                // A then B, A gets index 2 and B gets index 3. It also sets tab stop and read-only
                // from the configuration.
                foreach (var cc in detailitems.Where(x => x.visible).OrderBy(x => x.ordree).ToList())
                {

                    var mycol = griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == DevExpress.Xpf.Grid.FixedStyle.None).FirstOrDefault();
                    if (mycol != null)
                    {
                        mycol.Header = cc.caption;
                        mycol.VisibleIndex = maxfixedcolumns;
                        mycol.ActualVisibleIndex = maxfixedcolumns;
                        mycol.MinWidth = cc.minlargeur;

                        mycol.TabStop = cc.isfocusable;
                        mycol.ReadOnly = cc.isreadonly;
                        
                        maxfixedcolumns++;

                    }


                }
                


                // Refreshes the grid so the new layout and settings take effect at once.
                griddet.RefreshData();





            }
            catch (Exception exp)
            {

            }

        }
        private void Choixcolonne_Closed(object sender, EventArgs e)
        {
            try
            {
                loadcolumns();
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// The layout is applied on Loaded rather than in the constructor, once griddet's columns
        /// exist in the loaded control.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadcolumns();
            }
            catch (Exception exp)
            {

            }
        }

        private void btconfig_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Closing the column chooser reloads the layout through Choixcolonne_Closed so changes show
                // at once.
                ChoixColonneWindow cc = new ChoixColonneWindow(nameof(sortieprodbobineView), nameof(Detailvente), griddet);
                cc.Closed += Choixcolonne_Closed;
                try
                {
                    // Owns the chooser by the first open MetroWindow when there is one; a failure
                    // here is ignored and the dialog still opens.
                    var win=Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (win != null) cc.Owner = win;
                }
                catch (Exception)
                {

                }
                cc.ShowDialog();



            }
            catch (Exception exp)
            {

            }
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {

            try
            {

            }
            catch (Exception exp)
            {

            }

        }

        private void griddet_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Escape in the grid resets the entry row and returns focus to the barcode box.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {

                    focusnewrow();
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// On Enter, a non-empty barcode must be exactly 18 digits before it is parsed; an invalid
        /// one is selected for rescanning. An empty box falls through to remplirallitem, which just
        /// clears the fields.
        /// </summary>
        private void txtbarcode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if(e.Key == Key.Enter)
                {
                    var barcode=txtbarcode.Text;
                    if (!string.IsNullOrEmpty(barcode) )
                    {
                        if (!System.Text.RegularExpressions.Regex.IsMatch(barcode, @"^\d+$") ||
                    barcode.Length != 18)
                        {
                            DevExpress.Xpf.Core.DXMessageBox.Show("Barcode non valide");
                            txtbarcode.Focus();
                            txtbarcode.SelectAll();
                            return;
                        }
                    }
                    remplirallitem(barcode);


                }
            }
            catch (Exception exp)
            {
                
            }
        }

        /// <summary>
        /// Opens the location chooser; its choice is applied in Choixemplacement_Closed.
        /// </summary>
        private void btsearchemp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ss=new choixemplacementView();
                ss.Closed += Choixemplacement_Closed;
                mydbinit.Showwindow(ss);
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Copies the chosen location only when the chooser closed with DialogResult true, so
        /// cancelling keeps the current value.
        /// </summary>
        private void Choixemplacement_Closed(object? sender, EventArgs e)
        {
            try
            {
                var ss=sender as choixemplacementView;
                if (ss.DialogResult == true)
                {
                    Myemplacementid=ss.Myemplacementid;
                }
            }
            catch (Exception exp)
            {

            }
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Reloads the grid using the current datedebut and datefin filter values.
        /// </summary>
        private void btafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                remplir_det();
            }
            catch (Exception exp)
            {

            }

        }
    }
}
