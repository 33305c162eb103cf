/*
 * Provides a screen for recording incoming reels (bobines) as entreeprod rows and for listing,
 * editing and deleting them. The operator scans an 18-digit barcode, and remplirallitem splits it
 * into type code, grammage, width, weight and length fields. btadd_Click then checks those fields
 * and inserts a row through a short-lived departmentContext. After every write, remplir_det
 * reloads the grid from ventreeprods, filtered by the optional datedebut/datefin range, and
 * focusnewrow clears the entry fields for the next scan. The lazily created mycontext serves only
 * reads and lookups; inserts, updates and deletes each open their own context.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Galvalia.ViewModels.DevAVDbViewModel;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour entreeprodbobineview.xaml
    /// </summary>
    public partial class entreeprodbobineView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first access, then reused for all lookups and list reloads in this view, so
        /// entities read through it stay cached for the control's lifetime unless queries use
        /// AsNoTracking.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }
        departmentContext _context;

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged so the XAML bindings (DataContext is this control) refresh; it
        /// does nothing when no handler is attached.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public entreeprod Entity { get; set; }
        public bool Isadd { get; set; }
        fblbobineCollectionViewModel Parentcollection { get; set; }
        /// <summary>
        /// The order matters here. initdata sets Mysiteid and Mydate, and both setters flip
        /// IsEntitychanged to true. The last line then resets IsEntitychanged to IsNew, which is
        /// still false at that point. Any exception in these steps is swallowed, so the control can
        /// appear with Myproduit or Listetypes left null.
        /// </summary>
        public entreeprodbobineView()
        {
            try
            {
                this.InitializeComponent();
                // Insert code required on object creation below this point.
                this.DataContext = this;
                // Picks the first product whose typeproduitid is 77; btadd_Click refuses to add
                // anything while this is null, and double-click editing also requires it.
                Myproduit = mycontext.produits.AsNoTracking().Where(x=>x.typeproduitid==77).FirstOrDefault();
                Listetypes = mycontext.typematieres.ToList();
                initdata();
                remplir_det();
                IsEntitychanged = IsNew;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Seeds the site from mydbinit.mysite, stamps the current time as the document date and
        /// clears the description; btadd_Click later copies Mysiteid and Mydate into each new row.
        /// </summary>
        private void initdata()
        {
            try
            {
                Mysiteid = mydbinit.mysite.siteid;
                Mydate = DateTime.Now;
                Mydescription = "";
            }
            #region standard catch block
            catch (Exception)
            {
            }
            #endregion
        }
        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged, which forces
        /// bindings to re-read it; IsNew's setter drives it as the inverse of IsNew.
        /// </summary>
        public bool Isedit
        {
            get
            {
                return _Isedit;
            }
            set
            {
                if (_Isedit != value)
                {
                    _Isedit = value;
                }
                RaisePropertyChanged(nameof(Isedit));
            }
        }
        bool _Isedit;

        /// <summary>
        /// Only raises a notification on a real change; the Mysiteid, Mydate, Mydescription and
        /// Myfabriquantid setters set it to true whenever their value changes.
        /// </summary>
        public bool IsEntitychanged
        {
            get
            {
                return _IsEntitychanged;
            }
            set
            {
                if (_IsEntitychanged != value)
                {
                    _IsEntitychanged = value;
                    RaisePropertyChanged(nameof(IsEntitychanged));
                }
            }
        }
        bool _IsEntitychanged;


        /// <summary>
        /// Setting this always also sets Isedit to the opposite value, even when IsNew itself does
        /// not change; focusnewrow only resets the entry fields while IsNew is false.
        /// </summary>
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
                    RaisePropertyChanged(nameof(IsNew));
                }
                Isedit = !value;
            }
        }
        bool _IsNew;

        /// <summary>
        /// Filled only from the emplacement chooser dialog (Choixemplacement_Closed); btadd_Click
        /// stops with a message while it is null.
        /// </summary>
        public int? Myemplacementid
        {
            get
            {
                return _Myemplacementid;
            }
            set
            {
                if (_Myemplacementid != value)
                {
                    _Myemplacementid = value;
                }
                RaisePropertyChanged(nameof(Myemplacementid));
            }
        }
        int? _Myemplacementid;

        /// <summary>
        /// Loaded once from mycontext through emplacement.Getinfo. It stays cached until the setter
        /// replaces it, and returns null if the query throws.
        /// </summary>
        public List<emplacement> LookUpemplacements
        {
            get
            {
                try
                {
                    if (_LookUpemplacements == null)
                    {
                        _LookUpemplacements = emplacement.Getinfo(mycontext.emplacements.AsNoTracking()).ToList();
                    }
                    return _LookUpemplacements;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                _LookUpemplacements = value;
                RaisePropertyChanged(nameof(LookUpemplacements));
            }
        }
        List<emplacement> _LookUpemplacements;
        int Mytypeid { get; set; }
        /// <summary>
        /// Rebuilds the grid rows from ventreeprods, newest document date first. Listedets is set
        /// to an empty list first, so the Listedets getter, which calls this method when its field
        /// is null, cannot loop back into it. The end date is moved to midnight of the following
        /// day and compared with &lt;, so the whole last day is included: an end of 15:30 on a
        /// given day still matches rows timed 23:59 that day. A null bound drops that side of the
        /// filter.
        /// </summary>
        void remplir_det()
        {
            DateTime? vdatedeb, vdatefin;
            try
            {
                Listedets = new List<Detailvente>();
                vdatedeb = datedebut == null ? null : datedebut.Value;
                vdatefin = datefin == null ? null : datefin.Value.Date.AddDays(1);
                Listedets = Detailvente.GetInfoentreeprod(mycontext.ventreeprods.AsNoTracking().Where(x => true && (datedebut.HasValue ? x.datedocument >= vdatedeb : true) && (datefin.HasValue ? x.datedocument < vdatefin : true)).OrderByDescending(x => x.datedocument)).ToList();
                // After each reload, clears the entry fields and returns focus to the barcode box
                // so the next reel can be scanned at once.
                focusnewrow();
            }
            #region standard catch block
            catch (Exception)
            {
            }
            #endregion
        }
        /// <summary>
        /// Enter moves focus to the next control the way Tab does, and is marked handled so no
        /// other control acts on it; Escape abandons the current entry and resets the fields.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(request);
                    }
                    e.Handled = true;
                }
                else
                if (e.Key == Key.Escape)
                {
                    focusnewrow();
                }
                
            }
            #region standard catch block
            catch (Exception)
            {
            }
            #endregion
        }
       
        /// <summary>
        /// Deletes the grid's current row after a Yes/No confirmation. It works in a separate
        /// context inside a transaction. If the row is already gone, nothing is removed but the
        /// transaction still commits. A failure inside the transaction is rolled back without a
        /// message, and the list is reloaded in both cases.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Detailvente MyCurrentItem = griddet.CurrentItem as Detailvente;
                if(MyCurrentItem == null) { return; }
                if (DXMessageBox.Show("Confirmation",Galvalia.Localization.ViewResources.Confirmation_Delete_row,MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }
                using (var mm = new departmentContext())
                {
                    try
                    {
                        mm.Database.BeginTransaction();
                        // Detailvente.id holds the entreeprodid, so the grid row is mapped back to
                        // its entreeprod record through that key.
                        entreeprod entt = mm.entreeprods.Where(x => x.entreeprodid == MyCurrentItem.id).FirstOrDefault();

                        // remove row
                        if (entt != null)
                        {
                            mm.entreeprods.Remove(entt);
                            mm.SaveChanges();
                        }
                        mm.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        mm.Database.RollbackTransaction();
                    }
                }

                remplir_det();
            }
            #region standard catch block
            catch (Exception ex) 
            {
                MessageBox.Show(ex.Message,"",MessageBoxButton.OK, MessageBoxImage.Error);
            }
            #endregion
        }
        produit Myproduit { get; set; }
        /// <summary>
        /// Writes only the description and emplacement of the row rr back to its entreeprod record.
        /// The record is loaded in a fresh context and then marked Modified, so SaveChanges writes
        /// every column of the entity, not just the two changed ones. A missing record or a failed
        /// save is ignored silently.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {
                using (var mm = new departmentContext())
                {
                    try
                    {

                        // update row 
                        entreeprod entt = mm.entreeprods.Where(x => x.entreeprodid == rr.id).FirstOrDefault();
                        if (entt != null)
                        {
                            entt.description = rr.description;
                            entt.emplacementid = rr.emplacementid;
                            mm.entreeprods.Attach(entt);
                            mm.Entry(entt).State = EntityState.Modified;
                            mm.SaveChanges();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            #region standard catch block
            catch (Exception)
            {
            }
            #endregion
        }
        /// <summary>
        /// Validates in this order: product present, lot not empty, weight above zero, material
        /// type, location chosen, then the lot as exactly 18 digits. Each failure except the
        /// material-type check shows a message and stops. The finally block puts focus back on the
        /// barcode box after both success and failure.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Myproduit == null)
                {
                    DXMessageBox.Show("Erreur,Produit Bobine non existant");
                    return;
                }
                if (string.IsNullOrEmpty(txtlot.Text))
                {
                    DXMessageBox.Show("Erreur,Lot non valide");
                    return;
                }
                if (txtpoids.Value <= 0)
                {
                    DXMessageBox.Show("Erreur,Poids non valide");
                    return;
                }
                if (Mytypematiereid == null)
                {
                    DXMessageBox.Show("Type matière non valide");
                }

                if (Myemplacementid == null)
                {
                    DXMessageBox.Show("Veuillez choisir Emplacement");
                    return;
                }
                // Every added reel is saved with a null fabriquantid, whatever was held in
                // Myfabriquantid before.
                Myfabriquantid = null;
                if (string.IsNullOrEmpty(txtlot.Text) || !Regex.IsMatch(txtlot.Text, @"^\d+$") || txtlot.Text.Length != 18)
                {
                    DXMessageBox.Show("Erreur,Format barcode non valide");
                    return;
                }
                // A Detailvente is filled first and then copied field by field into the new
                // entreeprod. Quantity is fixed at 1, modereceptionid at 5, and datecreation takes
                // the current time, while date takes Mydate.
                Detailvente rr;
                rr = new Detailvente();
                rr.produitid = Myproduit.produitid;
                rr.qte = 1;
                rr.fabriquantid = Myfabriquantid;
                rr.emplacementid = Myemplacementid;
                rr.typematiereid = Mytypematiereid;
                rr.grammagegr = txtgrammage.Value;
                rr.largeurmm = txtlargeur.Value;
                rr.longueurm = txtlongueur.Value;
                rr.lot= txtlot.Text;
                rr.poids= txtpoids.Value;
                // add row
                using (var mm = new departmentContext())
                {
                    mm.entreeprods.Add(new entreeprod()
                    {
                        produitid = rr.produitid.Value,
                        qte = rr.qte,
                        siteid = Mysiteid,
                        date = Mydate,
                         datecreation=DateTime.Now,
                        description = rr.description,
                        poids=rr.poids, lot = rr.lot, grammagegr = rr.grammagegr,largeurmm= rr.largeurmm, longueurm = rr.longueurm,typematiereid = rr.typematiereid,
                         emplacementid = rr.emplacementid,fabriquantid = rr.fabriquantid,modereceptionid=5
                    });
                    mm.SaveChanges();
                }
                // Reloading also triggers focusnewrow, which clears the scanned values so the same
                // barcode is not saved twice by accident.
                remplir_det();
                return;
            }
            #region standard catch block
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
                return;
            }
            #endregion
            finally 
            { 
                txtbarcode.Focus();
            }
        }
        
        public string Mydocid { get; set; }
        /// <summary>
        /// When hosted directly in a Window it closes that window; otherwise it removes its
        /// document tab by Mydocid. In both cases Parentcollection is refreshed afterwards if one
        /// was set.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Parent is Window)
                {
                    Window host = (this.Parent as Window);
                    if (host != null)
                    {
                        host.Close();
                    }
                }
                else
                {
                    DefaultMenu.RemoveByid(this.Mydocid);
                }
                if (this.Parentcollection != null) { this.Parentcollection.Refresh(); }
            }
            #region standard catch block

            catch (Exception)
            {
            }
            #endregion
        }
        #region properties

        /// <summary>
        /// Sitecontext
        /// </summary>

          public int Mysiteid
        {
            get
            {
                return _Mysiteid;
            }
            set
            {
                if (_Mysiteid != value)
                {
                    _Mysiteid = value;
                    RaisePropertyChanged(nameof(Mysiteid));
                    IsEntitychanged = true;
                }
            }
        }
        int _Mysiteid;

        /// <summary>
        /// Optional lower bound of the list filter. Changing it does not reload the grid;
        /// btafficher_Click does.
        /// </summary>
        public DateTime? datedebut
        {
            get
            {
                return _datedebut;
            }
            set
            {
                if (_datedebut != value)
                {
                    _datedebut = value;
                    RaisePropertyChanged(nameof(datedebut));
                }
            }
        }
        DateTime? _datedebut;

        /// <summary>
        /// Optional upper bound of the list filter; remplir_det treats it as inclusive of the whole
        /// day.
        /// </summary>
        public DateTime? datefin
        {
            get
            {
                return _datefin;
            }
            set
            {
                if (_datefin != value)
                {
                    _datefin = value;
                    RaisePropertyChanged(nameof(datefin));
                }
            }
        }
        DateTime? _datefin;

        /// <summary>
        /// Mydate
        /// </summary>

        public DateTime Mydate
        {
            get
            {
                return _Mydate;
            }
            set
            {
                if (_Mydate != value)
                {
                    _Mydate = value;
                    RaisePropertyChanged(nameof(Mydate));
                    IsEntitychanged = true;
                }
            }
        }
        DateTime _Mydate;


        /// <summary>
        /// description
        /// </summary>
        public string Mydescription
        {
            get
            {
                return _Mydescription;
            }
            set
            {
                if (_Mydescription != value)
                {
                    _Mydescription = value;
                    RaisePropertyChanged(nameof(Mydescription));
                    IsEntitychanged = true;
                }
            }
        }
        string _Mydescription;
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
                RaisePropertyChanged(nameof(Myfabriquantid));
                IsEntitychanged = true;
            }
        }
        int? _Myfabriquantid;

        /// <summary>
        /// Lookupsite
        /// </summary>
        public List<site> Lookupsite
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
                if (object.Equals(_Lookupsite,value))
                {
                    return;
                }
                _Lookupsite = value;
                RaisePropertyChanged(nameof(Lookupsite));
            }
        }
        List<site> _Lookupsite;

        /// <summary>
        /// Lookupfabriquants
        /// </summary>
        public List<fabriquant> Lookupfabriquants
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
                if (object.Equals(_Lookupfabriquants,value))
                {
                    return;
                }
                _Lookupfabriquants = value;
                RaisePropertyChanged(nameof(Lookupfabriquants));
            }
        }
        List<fabriquant> _Lookupfabriquants;

        /// <summary>
        /// Listedets
        /// </summary>
        public List<Detailvente> Listedets
        {
            get
            {
                try
                {
                    if (_Listedets == null)
                    {
                        remplir_det();
                    }
                }
                catch (Exception)
                {
                }
                return _Listedets;
            }
            set
            {
                if (!object.Equals(_Listedets, value))
                {
                    _Listedets = value;
                    RaisePropertyChanged(nameof(Listedets));
                }
            }
        }
        List<Detailvente> _Listedets;
        /// <summary>
        /// Set by remplirallitem from the barcode's two-digit type code; it stays null when no
        /// typematiere has a matching code.
        /// </summary>
        int? Mytypematiereid { get; set; }
        List<typematiere> Listetypes { get; set; }
        /// <summary>
        /// Clears all entry fields and then, for a non-empty lot, fills them from fixed positions
        /// of the 18-digit code. Characters 0–1 are the type code, 2–4 the grammage, 5–8 the width,
        /// 9–12 the weight and 13–17 the length. For example, "012345678901234567" gives type "01",
        /// grammage 234, width 5678, weight 9012 and length 34567. An empty lot only clears the
        /// fields and refocuses the barcode box.
        /// </summary>
        void remplirallitem(string lott)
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
                if (!string.IsNullOrEmpty(lott))
                {
                    txtlot.Text = lott;
                    if (Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18)
                    {
                        // Leading zeros disappear in the decimal conversion, so a weight slice
                        // "0950" becomes 950.
                        decimal lpoids = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(9, 4)) : 0;
                        decimal llargeur = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(5, 4)) : 0;
                        decimal llongueur = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(13, 5)) : 0;
                        decimal lgrammage = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(2, 3)) : 0;
                        string codetype = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? lott.Substring(0, 2) : "";
                        txtpoids.EditValue = lpoids;
                        txtgrammage.EditValue = lgrammage;
                        txtlargeur.EditValue = llargeur;
                        txtlongueur.EditValue = llongueur;
                        if (!string.IsNullOrEmpty(codetype))
                        {
                            // Looks up the type code in Listetypes, loaded once in the
                            // constructor, so material types added to the database later are not
                            // seen until the view is recreated.
                            typematiere typee = Listetypes.Where(x=>x.code==codetype).FirstOrDefault();
                            if (typee != null) 
                            {
                                txttype.Text = typee.libelle;
                                Mytypematiereid = typee.typematiereid;
                            }
                        }
                        if (Mytypematiereid == null) 
                        {
                            DXMessageBox.Show("Type matière non valide");
                        }
                    }
                    else
                    {
                        // A non-empty lot that is not exactly 18 digits still remains in txtlot,
                        // but every measurement stays at 0; the barcode text is selected so a
                        // rescan replaces it.
                        DXMessageBox.Show("Barcode non valide");
                        txtbarcode.Focus();
                        txtbarcode.SelectAll();
                    }
                }
                else
                {
                    txtbarcode.Focus();
                }


            }
            #region standard catch block

            catch (Exception)
            {
            }
            #endregion
        }
        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

        }
        /// <summary>
        /// Resets the entry area only while IsNew is false. Quantity goes to 1, the barcode box is
        /// emptied and focused, and all parsed fields are cleared through remplirallitem with an
        /// empty lot.
        /// </summary>
        void focusnewrow()
        {
            try
            {
                if(IsNew == false)
                {
                    remplirallitem("");
                    txtqte.Value = 1;
                    txtbarcode.Text = "";
                    txtbarcode.Focus();
                }

            }
            #region standard catch block

            catch (Exception)
            {
            }
            #endregion
        }
        private void txtqte_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

        }

        private void txtpuht_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

        }

        private void griddet_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Double-clicking a row opens addeditbobineView in its own window for that row. This
        /// happens only when the reel product exists and has typeproduitid 77. The list is reloaded
        /// when that window closes, so edits made there appear in the grid.
        /// </summary>
        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                object cc = griddet.CurrentItem ;
                if(cc != null)
                {
                    Detailvente rr = (Detailvente)cc;
                    if(Myproduit !=null && Myproduit.typeproduitid == 77)
                    {
                        addeditbobineView cc1 = new addeditbobineView(this.Entity, rr, this, 34, false);
                        cc1.Closed += Editbobine_Closed;
                        mydbinit.Showwindow(cc1);
                    }

                }
            }
            catch (Exception)
            {
                
            }
        }

        private void Editbobine_Closed(object sender, EventArgs e)
        {
            try
            {
                remplir_det();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies the saved column layout for "entreeprodbobineView". The first pass copies
        /// visibility, caption and minimum width to every column that is not fixed on either side.
        /// The second pass numbers the visible configured non-fixed columns in ordree order,
        /// starting after the left-fixed ones. For example, with 2 left-fixed columns and visible
        /// settings ordered 1, 3, 5, the matching columns get indexes 2, 3 and 4. Settings that
        /// match no column are skipped.
        /// </summary>
        private void loadcolumns()
        {
            try
            {
                var lookcolumns = mydbinit.GetListMasterview("entreeprodbobineView", mycontext);
                if (lookcolumns == null || lookcolumns.Any() == false) { return; }
                int MyViewid = lookcolumns.FirstOrDefault().masterviewid;
                // This stays a deferred query, so each Where/FirstOrDefault below runs a separate
                // database query; one is sent for each grid column in the loop.
                var MyListemasterviews = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);
                int MyindexColumn = mycalcul.Count(griddet.Columns.Where(x => x.Fixed == DevExpress.Xpf.Grid.FixedStyle.Left));
                foreach (DevExpress.Xpf.Grid.GridColumn col in griddet.Columns)
                {
                    if (col.Fixed != DevExpress.Xpf.Grid.FixedStyle.Left && col.Fixed != DevExpress.Xpf.Grid.FixedStyle.Right)
                    {
                        var configcolonne = MyListemasterviews.Where(x => x.libelle == col.FieldName).FirstOrDefault();
                        if (configcolonne != null)
                        {
                            col.Visible = configcolonne.visible;
                            col.Header = configcolonne.caption;
                            col.MinWidth = configcolonne.minlargeur;
                        }
                    }
                }
                foreach (var item in MyListemasterviews.Where(x => x.visible == true).OrderBy(x => x.ordree))
                {
                    DevExpress.Xpf.Grid.GridColumn colu = griddet.Columns.Where(x => x.FieldName == item.libelle && x.Fixed == DevExpress.Xpf.Grid.FixedStyle.None).FirstOrDefault();
                    if (colu != null)
                    {
                        colu.Header = item.caption;
                        colu.VisibleIndex = MyindexColumn;
                        colu.ActualVisibleIndex = MyindexColumn;
                        colu.MinWidth = item.minlargeur;
                        colu.TabStop = item.isfocusable;
                        colu.ReadOnly = item.isreadonly;
                        MyindexColumn = MyindexColumn + 1;
                    }
                }
                griddet.RefreshData();
            }
            #region standard catch block
            catch (Exception)
            {
            }
            #endregion
        }

        private void Choixcolonne_Closed(object sender, EventArgs e)
        {
            try
            {
                loadcolumns();
            }
            #region standard catch block
            catch (Exception)
            {
            }
            #endregion
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadcolumns();
            }
            #region standard catch block
            catch (Exception)
            {
            }
            #endregion
        }

        /// <summary>
        /// Opens the column chooser as a modal dialog for this grid, owned by the first MetroWindow
        /// found, if any. Closing it calls loadcolumns, so the saved layout is applied at once.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                ChoixColonneWindow cc = new ChoixColonneWindow("entreeprodbobineView", "Detailvente", griddet);
                cc.Closed += Choixcolonne_Closed;
                try
                {
                    var window = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                    if (window != null)
                        cc.Owner = window;
                }
                catch (Exception)
                {
                }
                cc.ShowDialog();
            }
            #region standard catch block
            catch (Exception)
            {
            }
            #endregion
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

        }

        /// <summary>
        /// Escape inside the grid returns to the entry area; unlike the other handlers, this one
        /// rethrows any exception.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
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
        /// On Enter, a non-empty code that is not exactly 18 digits is rejected and selected for
        /// rescanning. An empty box falls through to remplirallitem, which just clears the fields.
        /// </summary>
        private void txtbarcode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    string ilott = txtbarcode.Text;
                    if(string.IsNullOrEmpty(ilott) == false)
                    {
                        if (!Regex.IsMatch(ilott, @"^\d+$") || ilott.Length != 18)
                        {
                            DXMessageBox.Show("Barcode non valide");
                            this.txtbarcode.Focus();
                            this.txtbarcode.SelectAll();
                            return;
                        }
                    }
                    remplirallitem(ilott);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the location chooser; the chosen location reaches Myemplacementid only through
        /// Choixemplacement_Closed.
        /// </summary>
        private void btsearchemp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                choixemplacementView cc = new choixemplacementView();
                cc.Closed += Choixemplacement_Closed;
                mydbinit.Showwindow(cc);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The selection is taken only when the dialog was confirmed (DialogResult true);
        /// cancelling keeps the previous location.
        /// </summary>
        private void Choixemplacement_Closed(object sender, EventArgs e)
        {
            try
            {
                choixemplacementView cc = sender as choixemplacementView;
                if(cc.DialogResult == true)
                {
                    Myemplacementid = cc.Myemplacementid;
                }
            }
            catch (Exception)
            {
            }
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Reloads the list with the current datedebut/datefin values, which also resets the entry
        /// fields.
        /// </summary>
        private void btafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                remplir_det();
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
