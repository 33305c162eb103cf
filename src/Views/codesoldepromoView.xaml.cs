/*
 * Edits one promotion record (Entity, a codesoldepromo) and the per-product lines of its detail
 * grid. The control is its own DataContext: properties raise PropertyChanged so XAML bindings
 * refresh, and the date, active and remiseduau setters copy each new value into Entity. On load,
 * an existing record's semicolon-separated site list becomes the selected sites, and remplir_grid2
 * fills the grid. TableView_ValidateCell checks each edited cell, recomputes the linked rate or
 * price on the row, and writes only those columns to detcodesoldepromos with raw SQL. Each write
 * uses its own departmentContext and transaction, and failures are reported on the cell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CodeGeneratorMenu;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for codesoldepromoView.xaml
    /// </summary>
    public partial class codesoldepromoView : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created lazily through mycontext and then reused. The grid writes do not use it; each
        /// one opens its own departmentContext.
        /// </summary>
        private Model.departmentContext _context;
        private Boolean isloaded;

        /// <summary>
        /// The first read creates a departmentContext and caches it in _context, and later reads
        /// return that same instance. Assigning a value replaces it and notifies bindings.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get { return _context ?? (_context = new Galvalia.Model.departmentContext()); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing while no handler is attached, as before any binding subscribes. The name
        /// must match the bound property exactly, e.g. "Selectedsites", or that binding is not
        /// refreshed.
        /// </summary>
        private void RaisePropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public int Mypromoid { get; set; }
        /// <summary>
        /// Receives the constructor's _id argument.
        /// </summary>
        public string classeid { get; set; }

        /// <summary>
        /// Entity is assigned before InitializeComponent, and DataContext after it. lookproduct is
        /// then bound in code to LookUpproduits, showing produitlibelle and holding produitid. Any
        /// exception during construction is swallowed, so the control keeps whatever was set up to
        /// that point.
        /// </summary>
        public codesoldepromoView(codesoldepromo _ctt, Boolean _isnew,string _id)
        {
            try
            {
                Entity = _ctt;
                this.InitializeComponent();


                IsNew = _isnew;
                this.DataContext = this;
                this.classeid = _id;
                this.lookproduct.ItemsSource = this.LookUpproduits;
                this.lookproduct.DisplayMember = "produitlibelle";
                this.lookproduct.ValueMember = "produitid";


            }
            catch (Exception ex)
            {

            }

        }


        public codesoldepromo Entity { get; set; }

        /// <summary>
        /// Only flags the control as loaded; the per-record setup happens in UserControl_Loaded.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
            isloaded = true;

            }
            catch (Exception ex)
            {

            }

        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter behaves like Tab here: focus moves to the next element in tab order, and
                // the key is marked handled so nothing else processes it.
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
            }
            catch (Exception ex)
            {

            }
        }
        #region Fields
        /// <summary>
        /// Holds only the most recent query result; see the sites getter.
        /// </summary>
        private ObservableCollection<Model.site> _sites;
        /// <summary>
        /// Start at false and 0 and change only through their properties.
        /// </summary>
        private Boolean _promoactif = false;
        private Decimal _Myremise = 0;
        private Decimal _Myremiseduau = 0;

        /// <summary>
        /// Dates start as default(DateTime), i.e. DateTime.MinValue, until a setter assigns them.
        /// </summary>
        private DateTime _datedebutprive;
        private DateTime _datedebut;
        private long? _Myproduitid;
        private DateTime _datefin;
        /// <summary>
        /// Selected site ids as boxed Int32 values parsed from Entity.collectsite. The list starts
        /// empty.
        /// </summary>
        List<object> selectedsites = new List<object>();
        private ObservableCollection<vdetcodesoldepromo> _LookUpdetcodesoldepromos = new ObservableCollection<vdetcodesoldepromo>();
        private ObservableCollection<vdetcodesoldepromo> _Myprodselects = new ObservableCollection<vdetcodesoldepromo>();

        #endregion

        #region Properties
        /// <summary>
        /// Each read runs a fresh no-tracking query through mycontext and returns a new collection,
        /// so raising "sites" makes bindings reload the sites from the database. A value assigned
        /// through the setter is replaced on the next read. Any query failure is swallowed, and the
        /// getter then returns null.
        /// </summary>
        public ObservableCollection<Model.site> sites
        {
            get
            {
                try
                {
                    _sites = new ObservableCollection<Model.site>(mycontext.sites.AsNoTracking());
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
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The detail area is enabled only for an existing record. The remaining steps run
                // only when Entity is set and the record is not new.
                this.groupdet.IsEnabled = (!IsNew);
                if ((this == null) || (Entity == null) || IsNew) return;
                String sitelist = Entity.collectsite;
                if (!String.IsNullOrEmpty(sitelist))
                {
                    // Rereads the sites from the database before the selection is published.
                    RaisePropertyChanged("sites");
                    // The text is split on ';' and each part converted to Int32, so "3;7" gives 3
                    // and 7. An empty or non-numeric part, such as one left by a trailing ';',
                    // throws. The catch below then skips the Entity notification and
                    // remplir_grid2.
                    String[] result = sitelist.Split(';');
                    List<object> selectedItems = new List<object>();
                    foreach (String idstr in result)
                        selectedItems.Add(Convert.ToInt32(idstr));
                    // Written to the field directly, bypassing the Selectedsites setter, so the
                    // change is announced by hand on the next line.
                    selectedsites = selectedItems;
                    RaisePropertyChanged("Selectedsites");
                }

                // Bindings to Entity refresh before remplir_grid2 fills the detail grid.
                RaisePropertyChanged("Entity");
                remplir_grid2();
            }
            catch (Exception ex)
        {
          }
      
        }
        #endregion

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {

        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Starts as an empty collection. The setter swaps in a whole new collection and notifies,
        /// so bound controls move to the new instance.
        /// </summary>
        public ObservableCollection<vdetcodesoldepromo> LookUpdetcodesoldepromos
        {
            get
            {
                return this._LookUpdetcodesoldepromos;
            }
            set
            {
                this._LookUpdetcodesoldepromos = value;
                this.RaisePropertyChanged("LookUpdetcodesoldepromos");
            }
        }


       
   private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
        }

        /// <summary>
        /// Runs for each validated grid cell. Only field names starting with remise, prixttc or
        /// ancienprix get past the first check, and the exact name then selects the branch. The
        /// value is parsed as a decimal with the current culture; text that fails to parse counts
        /// as 0, which is a valid rate but an invalid ancienprix. A null value throws at ToString
        /// and ends in the final catch.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {


            if ((!e.Column.FieldName.StartsWith("remise"))
                    && (!e.Column.FieldName.StartsWith("prixttc")) && (!e.Column.FieldName.StartsWith("ancienprix"))) return;
                // A row of any other type fails this cast and is reported by the final catch.
                Model.vdetcodesoldepromo _myentity = (Model.vdetcodesoldepromo)e.Row;
                decimal val = 0;
                decimal.TryParse(e.Value.ToString(), out val);
                if (e.Column.FieldName == "remise")
                {
                    // Rates are accepted from 0 up to but excluding 100, so the factor 1 - val/100
                    // stays above zero.
                    if ((val < 0) || (val >= 100))
                    {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                        e.ErrorContent = "Remise non valide";
                    }
                    else
                    {
                        decimal ancienprix = _myentity.ancienprix;
                        // The new price comes from the row's ancienprix. For example, 120 at a
                        // rate of 25 gives 120 × 0.75 = 90.000, rounded to three decimals and then
                        // passed through ArrondirMillimes with mydbinit.valeurarrondisolde.
                        decimal prix = Math.Round(ancienprix * (1M - val / 100), 3);

                        prix = mydbinit.ArrondirMillimes(prix, mydbinit.valeurarrondisolde);
                        // The row's price and rate are set first, and the SQL below then stores
                        // the same pair.
                        _myentity.prixttc = prix;
                        _myentity.remise = val;
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                // ExecuteSqlRaw turns {0} to {3} into command parameters rather
                                // than splicing the values into the SQL text. Only the line
                                // matching both produitid and the current Entity's
                                // codesoldepromoid is updated. On failure the cell gets the
                                // exception's message and the transaction is rolled back.
                                context.Database.BeginTransaction();
                                context.Database.ExecuteSqlRaw("update detcodesoldepromos set remise={0},prixttc={1} where produitid={2} and codesoldepromoid = {3}", _myentity.remise, _myentity.prixttc, _myentity.produitid, Entity.codesoldepromoid);
                                context.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                marquerinvalide(e, ex.Message);
                                context.Database.RollbackTransaction();
                            }
                        }

                    }
                }
                else if (e.Column.FieldName == "ancienprix")
                {
                    // A base price must be strictly positive, so 0, including text that failed to
                    // parse, is rejected.
                    if ((val <= 0))
                    {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                        e.ErrorContent = "Prix non valide";
                    }
                    else
                    {
                        // A new base price keeps all five rates and recomputes all five prices.
                        // For example, ancienprix 200 with remise 10 and remise2 20 gives prixttc
                        // 180 and prixttc2 160 before ArrondirMillimes.
                        _myentity.ancienprix = val;
                        decimal prix = Math.Round(val * (1M - _myentity.remise / 100), 3);
                        prix = mydbinit.ArrondirMillimes(prix, mydbinit.valeurarrondisolde);
                        _myentity.prixttc = prix;
                        _myentity.prixttc2 = Math.Round(val * (1M - _myentity.remise2 / 100), 3);
                        _myentity.prixttc2 = mydbinit.ArrondirMillimes(_myentity.prixttc2, mydbinit.valeurarrondisolde);
                        _myentity.prixttc3 = Math.Round(val * (1M - _myentity.remise3 / 100), 3);
                        _myentity.prixttc3 = mydbinit.ArrondirMillimes(_myentity.prixttc3, mydbinit.valeurarrondisolde);

                        _myentity.prixttc4 = Math.Round(val * (1M - _myentity.remise4 / 100), 3);
                        _myentity.prixttc4 = mydbinit.ArrondirMillimes(_myentity.prixttc4, mydbinit.valeurarrondisolde);
                        _myentity.prixttc5 = Math.Round(val * (1M - _myentity.remise5 / 100), 3);
                        _myentity.prixttc5 = mydbinit.ArrondirMillimes(_myentity.prixttc5, mydbinit.valeurarrondisolde);
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                // One statement writes the base price, the first rate and all five
                                // prices together for the matching line.
                                context.Database.ExecuteSqlRaw("update detcodesoldepromos set remise={0},ancienprix={1},prixttc2={2},prixttc3={3},prixttc4={4},prixttc5={5},prixttc={6} where produitid={7} and codesoldepromoid = {8}", _myentity.remise, _myentity.ancienprix, _myentity.prixttc2, _myentity.prixttc3, _myentity.prixttc4, _myentity.prixttc5, _myentity.prixttc, _myentity.produitid, Entity.codesoldepromoid);
                                context.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                marquerinvalide(e, ex.Message);
                                context.Database.RollbackTransaction();
                            }
                        }

                    }
                }
                else if (e.Column.FieldName == "remise2")
                {
                    // remise2 to remise5 follow the same rule as remise, each updating only its
                    // own price column, e.g. prixttc2 for remise2.
                    if ((val < 0) || (val >= 100))
                    {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                        e.ErrorContent = "Remise non valide";
                    }
                    else
                    {
                        decimal ancienprix = _myentity.ancienprix;
                        decimal prix = Math.Round(ancienprix * (1M - val / 100), 3);

                        prix = mydbinit.ArrondirMillimes(prix, mydbinit.valeurarrondisolde);
                        _myentity.prixttc2 = prix;
                        _myentity.remise2 = val;
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                context.Database.ExecuteSqlRaw("update detcodesoldepromos set remise2={0},prixttc2={1} where produitid={2} and codesoldepromoid = {3}", _myentity.remise2, _myentity.prixttc2, _myentity.produitid, Entity.codesoldepromoid);
                                context.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                marquerinvalide(e, ex.Message);
                                context.Database.RollbackTransaction();
                            }
                        }
                    }
                }
                else if (e.Column.FieldName == "remise3")
                {
                    // Same steps as the remise2 branch, applied to remise3 and prixttc3.
                    if ((val < 0) || (val >= 100))
                    {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                        e.ErrorContent = "Remise non valide";
                    }
                    else
                    {
                        decimal ancienprix = _myentity.ancienprix;
                        decimal prix = Math.Round(ancienprix * (1M - val / 100), 3);

                        prix = mydbinit.ArrondirMillimes(prix, mydbinit.valeurarrondisolde);
                        _myentity.prixttc3 = prix;
                        _myentity.remise3 = val;
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                context.Database.ExecuteSqlRaw("update detcodesoldepromos set remise3={0},prixttc3={1} where produitid={2} and codesoldepromoid = {3}", _myentity.remise3, _myentity.prixttc3, _myentity.produitid, Entity.codesoldepromoid);
                                context.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                marquerinvalide(e, ex.Message);
                                context.Database.RollbackTransaction();
                            }
                        }
                    }
                }
                else if (e.Column.FieldName == "remise4")
                {
                    // Same steps again, for remise4 and prixttc4.
                    if ((val < 0) || (val >= 100))
                    {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                        e.ErrorContent = "Remise non valide";
                    }
                    else
                    {
                        decimal ancienprix = _myentity.ancienprix;
                        decimal prix = Math.Round(ancienprix * (1M - val / 100), 3);

                        prix = mydbinit.ArrondirMillimes(prix, mydbinit.valeurarrondisolde);
                        _myentity.prixttc4 = prix;
                        _myentity.remise4 = val;
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                context.Database.ExecuteSqlRaw("update detcodesoldepromos set remise4={0},prixttc4={1} where produitid={2} and codesoldepromoid = {3}", _myentity.remise4, _myentity.prixttc4, _myentity.produitid, Entity.codesoldepromoid);
                                context.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                marquerinvalide(e, ex.Message);
                                context.Database.RollbackTransaction();
                            }
                        }
                    }
                }
                else if (e.Column.FieldName == "remise5")
                {
                    // Same steps again, for remise5 and prixttc5.
                    if ((val < 0) || (val >= 100))
                    {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                        e.ErrorContent = "Remise non valide";
                    }
                    else
                    {
                        decimal ancienprix = _myentity.ancienprix;
                        decimal prix = Math.Round(ancienprix * (1M - val / 100), 3);

                        prix = mydbinit.ArrondirMillimes(prix, mydbinit.valeurarrondisolde);
                        _myentity.prixttc5 = prix;
                        _myentity.remise5 = val;
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                context.Database.ExecuteSqlRaw("update detcodesoldepromos set remise5={0},prixttc5={1} where produitid={2} and codesoldepromoid = {3}", _myentity.remise5, _myentity.prixttc5, _myentity.produitid, Entity.codesoldepromoid);
                                context.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                marquerinvalide(e, ex.Message);
                                context.Database.RollbackTransaction();
                            }
                        }
                    }
                }
                else if (e.Column.FieldName == "prixttc")
                {
                    // A typed price goes to enregistrerprix. The suffix picks the column pair, and
                    // the lambda stores the rate and price on this row; "" targets remise and
                    // prixttc.
                    enregistrerprix(e, _myentity, "", (remise, prix) => { _myentity.remise = remise; _myentity.prixttc = prix; });
                }
                else if (e.Column.FieldName == "prixttc2")
                {
                    enregistrerprix(e, _myentity, "2", (remise, prix) => { _myentity.remise2 = remise; _myentity.prixttc2 = prix; });
                }
                else if (e.Column.FieldName == "prixttc3")
                {
                    enregistrerprix(e, _myentity, "3", (remise, prix) => { _myentity.remise3 = remise; _myentity.prixttc3 = prix; });
                }
                else if (e.Column.FieldName == "prixttc4")
                {
                    enregistrerprix(e, _myentity, "4", (remise, prix) => { _myentity.remise4 = remise; _myentity.prixttc4 = prix; });
                }
                else if (e.Column.FieldName == "prixttc5")
                {
                    enregistrerprix(e, _myentity, "5", (remise, prix) => { _myentity.remise5 = remise; _myentity.prixttc5 = prix; });
                }


            }
            catch (Exception ex)
            {
                // Catches whatever the branches did not handle, such as a null value, a row of
                // another type or an unparsable price in enregistrerprix, and shows Prix non
                // valide.
                marquerinvalide(e, "Prix non valide");
            }

        }

        /// <summary>
        /// Handles a price typed in one of the five price columns: the rate is worked back from the
        /// typed price, the row gets both through <paramref name="ecrire"/> (rate, then price), and
        /// only that pair, remise{numero} and prixttc{numero}, is written to the database; the
        /// other rates are left as they are. The price itself is stored unrounded. Example: prix
        /// 75 against ancienprix 100 gives (1 − 0.75) × 100 = 25.
        /// </summary>
        private void enregistrerprix(GridCellValidationEventArgs e, Model.vdetcodesoldepromo _myentity, string numero, Action<decimal, decimal> ecrire)
        {
            // Convert.ToDecimal turns a null value into 0, which the check below rejects.
            // Non-numeric text throws and is reported by TableView_ValidateCell's catch.
            decimal prix = Convert.ToDecimal(e.Value);
            decimal ancienprix = _myentity.ancienprix;
            // A valid price is above 0 and at most ancienprix, so the derived rate falls between 0
            // inclusive and 100 exclusive.
            if (prix <= 0 || (prix > ancienprix))
            {
                marquerinvalide(e, "Prix non valide");
            }
            else if (ancienprix <= 0)
            {
                marquerinvalide(e, "Prix non valide");
            }
            else
            {
                // The rate is not rounded: a price of 100 against 300 stores 66.666… at full
                // decimal precision.
                decimal remise = (1M - (prix / ancienprix)) * 100;
                ecrire(remise, prix);
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        // numero is always one of the literals "", "2", "3", "4" or "5" passed by
                        // TableView_ValidateCell and only names the column pair. The values
                        // themselves go in as parameters.
                        context.Database.ExecuteSqlRaw("update detcodesoldepromos set remise" + numero + "={0},prixttc" + numero + "={1} where produitid={2} and codesoldepromoid = {3}", remise, prix, _myentity.produitid, Entity.codesoldepromoid);
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        marquerinvalide(e, ex.Message);
                        context.Database.RollbackTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Marks the edited cell as invalid with a critical error showing <paramref name="message"/>.
        /// </summary>
        private void marquerinvalide(GridCellValidationEventArgs e, string message)
        {
            e.IsValid = false;
            e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
            e.ErrorContent = message;
        }
        /// <summary>
        /// This setter and the datedebutprive, datedebut, datefin and Myremiseduau setters ignore
        /// an unchanged value, notify, and then copy the value into Entity, so Entity must be set
        /// before they run. Myremise and Myproduitid only notify.
        /// </summary>
        public bool promoactif
        {
            get
            {
                return _promoactif;
            }
            set
            {
                if (_promoactif == value) return;
                _promoactif = value;
                RaisePropertyChanged("promoactif");
                Entity.isactif = promoactif;
            }
        }
        public decimal Myremise
        {
            get { return _Myremise; }
            set
            {
                if (_Myremise == value) return;
                _Myremise = value;
                RaisePropertyChanged("Myremise");
            }
        }

        public decimal Myremiseduau
        {
            get
            {
                return _Myremiseduau;
            }
            set
            {
                if (_Myremiseduau == value) return;
                _Myremiseduau = value;
                RaisePropertyChanged("Myremiseduau");
                Entity.remiseduau = Myremiseduau;
            }
        }

        public DateTime datedebutprive
        {
            get
            {
                return _datedebutprive;
            }
            set
            {
                if (_datedebutprive == value) return;
                _datedebutprive = value;
                RaisePropertyChanged("datedebutprive");
                Entity.datedebutprive = datedebutprive;
            }
        }

        public DateTime datedebut
        {
            get
            {
                return _datedebut;
            }
            set
            {
                if (_datedebut == value) return;
                _datedebut = value;
                RaisePropertyChanged("datedebut");
                Entity.datedebut = datedebut;
            }
        }

        public long? Myproduitid
        {
            get { return _Myproduitid; }
            set
            {
                if (_Myproduitid == value) return;
                _Myproduitid = value;
                RaisePropertyChanged("Myproduitid");
            }
        }

        public DateTime datefin
        {
            get
            {
                return _datefin;
            }
            set
            {
                if (_datefin == value) return;
                _datefin = value;
                RaisePropertyChanged("datefin");
                Entity.datefin = datefin;
            }
        }
        /// <summary>
        /// Compared by reference: assigning a different list holding the same ids still notifies,
        /// while changing the current list in place does not.
        /// </summary>
        public List<object> Selectedsites
        {
            get
            {
                return selectedsites;
            }
            set
            {
                if (selectedsites != value)
                {
                    selectedsites = value;
                    RaisePropertyChanged("Selectedsites");
                }
            }
        }

        /// <summary>
        /// These fields have no initializer, so they start as null.
        /// </summary>
        private ObservableCollection<Model.famille> _familles;
        private ObservableCollection<Model.category4> _saisons;
        private ObservableCollection<Model.category> _rayons;
        private ObservableCollection<Model.sousfamille> _sousfamilles;
        private ObservableCollection<Model.produitsview> _LookUpproduits;
        private ObservableCollection<Model.fournisseur> _LookUpfournisseurs;

        private produitsview _SelectedProduct;
        private Nullable<long> _Myfournisseurid;
        private fournisseur _SelectedFournisseur;

        /// <summary>
        /// Unlike selectedsites, these selection lists start as null.
        /// </summary>
        List<object> selectedsaisons;
        List<object> selectedrayon;
        List<object> selectedfamilles;
        List<object> selectedsousfamilles;

        private ObservableCollection<Column> _Columns;


        /// <summary>
        /// Returns the collection created with the control unless it has been replaced through the
        /// setter, which notifies bindings.
        /// </summary>
        public ObservableCollection<vdetcodesoldepromo> Myprodselects
        {
            get
            {
                try
                {
                    return _Myprodselects;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Myprodselects = value;
                RaisePropertyChanged("Myprodselects");
            }
        }


        /// <summary>
        /// Both flags start as false.
        /// </summary>
        bool ischangeref = false;
        bool ischangeprod = false;
    }
}
