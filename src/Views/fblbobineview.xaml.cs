/*
 * Edits one supplier receipt header (an fbl) and its coil lines (detfbl rows) in a WPF user
 * control that serves as its own DataContext. The My* header properties write each change straight
 * into Entity and set IsEntitychanged. buttonsave_Click inserts or updates the header, and lines
 * can only be added once it exists. A line starts as an 18-digit barcode, which remplirallitem
 * splits into type, grammage, width, weight and length; btadd_Click then prices the line and saves
 * it. Reads use one lazily created shared context, while each write opens its own short-lived
 * departmentContext and then remplir_det reloads the grid list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Mvvm.POCO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Syncfusion.UI.Xaml.Grid;
using DataModel=Galvalia.departmentContextDataModel;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Management;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ViewModel;
using System.Text.RegularExpressions;
namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for fblbobineView.xaml
    /// </summary>
    public partial class fblbobineView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read creates a context.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Shared context for lookups and grid reads, created on first access and kept for the life
        /// of the control. Inserts, updates and deletes do not use it; they open their own
        /// departmentContext, so entities read here are not the instances that get saved.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                {
                    _context = value;
                    RaisePropertyChanged("mycontext");
                }
            }
        }


    
        #region propchanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        /// <summary>
        /// The receipt header being edited. The My* setters write into it, and buttonsave_Click
        /// either inserts it or copies its fields onto the stored row. After an existing header is
        /// saved, it is replaced by the freshly loaded row.
        /// </summary>
        public fbl Entity { get; set; }


        public bool Isadd { get; set; }

        /// <summary>
        /// Optional list view that btn_Cancel_Click refreshes when this control closes, so the list
        /// shows the header changes.
        /// </summary>
        private fblbobineCollectionViewModel Parentcollection
        {
            get; set;
        }

        /// <summary>
        /// A null _entity starts a new receipt. Setting IsNew also sets Isedit to false, and line
        /// entry stays blocked until the header is saved. _docid is the key used later to remove
        /// the document tab on cancel. Any exception is caught and ignored, and the control keeps
        /// whatever had loaded up to that point.
        /// </summary>
        public fblbobineView(fbl _entity = null, string _docid = "fblbobineView",
            fblbobineCollectionViewModel _parentcollection = null)
        {
            try
            {
                if (_entity == null)
                {
                    IsNew = true;
                    this.Entity = new fbl();

                }
                else
                {
                    this.IsNew = false;

                    this.Entity = _entity;

                }
                // Must run before the loaders below, because remplir_frs, remplir_fabriquant and
                // remplir_det (through focusnewrow) use named controls.
                InitializeComponent();
                // The control is its own DataContext, so XAML bindings resolve against the My* and
                // Lookup properties of this class.
                this.DataContext = this;
                Mydocid = _docid;
                Parentcollection = _parentcollection;
                // Every added line uses this product: the first produit with typeproduitid 77. If
                // no such product exists, btadd_Click refuses to add lines.
                Myproduit = mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 77).FirstOrDefault();


                // Material types are loaded once here. remplirallitem looks them up by the
                // two-digit code at the start of a barcode.
                Listetypes = mycontext.typematieres.ToList();   
               remplir_frs();
                remplir_fabriquant();
                initdata();
                remplir_det();
                // initdata sets the header through the My* setters, which set IsEntitychanged to
                // true whenever a value differs. Resetting the flag here leaves a loaded receipt
                // unflagged and a new one flagged until its first save.
                IsEntitychanged = IsNew;
            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Copies the header fields from Entity into the bound My* properties. Each setter writes
        /// the same value back into Entity and flags a change. A value equal to the property's
        /// current default returns early instead: for example, a siteid of 0 leaves Mysiteid
        /// untouched.
        /// </summary>
        private void initdata()
        {


            try
            {
                Mysiteid = Entity.siteid;
                Myfournisseurid = Entity.fournisseurid;
                Mydate = Entity.fbldate;
              Myfabriquantid=Entity.fabriquantid;  
                Mynumerointerne = Entity.numerointerne;
                Mydescription = Entity.description;
            }
            catch (Exception ex)
            {


            }
        }
        bool _Isedit;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even an unchanged one, so bound
        /// controls refresh each time IsNew is set.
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
                RaisePropertyChanged("Isedit");
            }
        }
        bool _IsEntitychanged;
        /// <summary>
        /// Every header setter sets this to true when its value changes. It is reset to IsNew after
        /// construction and after buttonsave_Click, and it notifies only on a real change.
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
                    RaisePropertyChanged("IsEntitychanged");
                }
            }
        }


        bool _IsNew;
        /// <summary>
        /// Every assignment also sets Isedit to the opposite value, so leaving the new state after
        /// the first save turns editing on.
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
                    RaisePropertyChanged("IsNew");

                }
                Isedit = !value;
            }
        }
        int? _Myemplacementid;

        /// <summary>
        /// Location picked in choixemplacementView and stamped on each line that btadd_Click adds.
        /// remplirallitem does not reset it, so consecutive scans keep reusing the same location
        /// until another one is chosen.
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
                RaisePropertyChanged("Myemplacementid");
            }
        }
        List<emplacement> _LookUpemplacements;

        /// <summary>
        /// Loaded lazily through emplacement.Getinfo on an untracked query. If loading throws, the
        /// getter returns null and the next read tries again.
        /// </summary>
        public List<emplacement> LookUpemplacements
        {
            get
            {

                try
                {
                    if (_LookUpemplacements == null)
                        _LookUpemplacements = emplacement.Getinfo(mycontext.emplacements.AsNoTracking()).ToList();
                    return _LookUpemplacements;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            set
            {
                _LookUpemplacements = value;
                RaisePropertyChanged("LookUpemplacements");
            }
        
        }

        int Mytypeid {  get; set; } 
        /// <summary>
        /// Reloads the grid lines of the current receipt. Listedets is set to an empty list before
        /// any query, which also keeps the Listedets getter from calling back in here. A new
        /// receipt stops at that empty list because it has no fblid yet. Lines are sorted by ordre
        /// descending, so the first item holds the highest ordre, which btadd_Click uses to number
        /// the next line.
        /// </summary>
        private void remplir_det()
        {
            try
            {
                this.Listedets = new List<Detailvente>();
                if (IsNew)
                    return;
                Listedets = Detailvente.GetInfofbl(mycontext.detfblviews.AsNoTracking().Where(x => x.documentid == Entity.fblid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument).ToList(); 
                // After each reload, the entry fields are cleared and focus returns to the barcode
                // box, ready for the next scan.
                focusnewrow();

            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Enter moves keyboard focus to the next element, like Tab, and is marked handled so the
        /// focused control does not also act on it. Escape clears the entry fields through
        /// focusnewrow.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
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
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Deletes the selected line after a Yes/No confirmation, using its own context and
        /// transaction. The matching stockbybobines row is removed first. If that row's qtesortie
        /// is above zero, the coil has already been drawn from stock and the deletion is refused.
        /// After a commit or a rollback, the grid is reloaded from the database.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Detailvente MyCurrentItem = griddet.CurrentItem as Detailvente;
                if (MyCurrentItem == null)
                {
                    return;
                }

                var ss = DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row,
                                               MessageBoxButton.YesNo);
                if (ss == MessageBoxResult.No)
                {
                    return;
                }
                using (var context = new departmentContext())
                {
                    try
                    {
                   
                        // Both deletions share one transaction, so the stock row and the line are
                        // removed together or not at all.
                        context.Database.BeginTransaction();
                        // MyCurrentItem.id holds the detfblid that remplir_det loaded. If no row
                        // matches, nothing is removed, but the transaction is still committed.
                        var existt = context.detfbls.Where(x => x.detfblid == MyCurrentItem.id).FirstOrDefault();
                        if (existt != null)
                        {
                            var mm = context.stockbybobines.Where(x => x.detfblid == existt.detfblid).FirstOrDefault();
                            if(mm!=null)
                            {
                                if (mm.qtesortie > 0) 
                                {
                                    DXMessageBox.Show("Erreur,Supression impossible Stock Utilisé");
                                    return;
                                }
                                context.stockbybobines.Remove(mm);
                                context.SaveChanges(); 
                            }
                          
                            context.detfbls.Remove(existt);
                            context.SaveChanges();
                        }
              

                        context.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                       
                        // Any failure inside the transaction is rolled back and is not reported to
                        // the user.
                        context.Database.RollbackTransaction();

                    }

                }
                remplir_det();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);



            }
        }
        produit _Myproduit;

        private produit Myproduit
        {
            get
            {
                return _Myproduit;
            }
            set
            {
                _Myproduit = value;
            }
        }
        /// <summary>
        /// Adds one coil line to a saved receipt. The checks run in this order: header saved, coil
        /// product found, lot present, weight above zero, location chosen, and finally a lot of
        /// exactly 18 digits. The line is priced by weight, not by quantity, and saved in its own
        /// context. The grid then reloads, and the finally block returns focus to the barcode box
        /// in every case.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new receipt has no fblid yet, so no line can be attached to it; in that state
                // the click does nothing.
                if (IsNew)
                    return;
                if(Myproduit == null)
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
                if(!Myemplacementid.HasValue) 
                {
                    DXMessageBox.Show("Veuillez choisir Emplacement");
                    return;
                }
                if (string.IsNullOrEmpty(txtlot.Text) ||
                     !Regex.IsMatch(txtlot.Text, @"^\d+$") || txtlot.Text.Length != 18)
                {
                    DXMessageBox.Show("Erreur,Format barcode non valide");
                    return;
                }
                Detailvente newrow = new Detailvente();
                newrow.produitid = this.Myproduit.produitid;
                newrow.prixht = txtpuht.Value;
                // Each line is a single coil, so the amounts below come from price times weight,
                // not from qte.
                newrow.qte = 1;
                #region calcul
                // Worked example: a price of 2 and a weight of 500 give totalhtnet 1000. If the
                // row carries dc 1, fodec 1 and tva 19, totalttc is 1000 × 1.02 × 1.19 = 1213.8,
                // and prixttc is 2 × 1.02 × 1.19 = 2.4276.
                newrow.totalhtnet = newrow.prixht * txtpoids.Value;
                newrow.totalht = newrow.totalhtnet;
                newrow.totalttc = newrow.totalhtnet * (1 + (newrow.dc + newrow.fodec) / 100) * ( 1 + (newrow.tva/100));
                newrow.totalttcnet = newrow.totalttc;
                newrow.prixttc = newrow.prixht * (1 + (newrow.dc + newrow.fodec) / 100) * (1 + (newrow.tva / 100));
                // The fabriquant comes from the header Entity, while typematiereid and the
                // dimensions come from the last barcode parsed by remplirallitem.
                newrow.fabriquantid = Entity.fabriquantid;  
                newrow.emplacementid = Myemplacementid;
                newrow.typematiereid = Mytypematiereid;
                newrow.grammagegr = txtgrammage.Value;
                newrow.largeurmm = txtlargeur.Value;
                newrow.longueurm = txtlongueur.Value;
                newrow.lot = txtlot.Text;
                newrow.poids = txtpoids.Value;

                #endregion
                using (var context = new departmentContext())
                {
                    try
                    {
                        // tva applies to the net amount already raised by dc and fodec, while dc
                        // and fodec each apply to the net amount alone. With the numbers above,
                        // vtva is 1000 × 1.02 × 0.19 = 193.8, and vtaxe1 and vtaxe2 are 10 each.
                        decimal TVAVal = (newrow.totalhtnet * (1 + ((newrow.dc + newrow.fodec) / 100)) * ((newrow.tva) / 100));
                        decimal DCVal = (newrow.totalhtnet * (newrow.dc / 100));
                        decimal FODECVal = (newrow.totalhtnet * (newrow.fodec / 100));
                        // Listedets is sorted by ordre descending, so its first item holds the
                        // highest ordre. Lines with ordre 1, 2 and 3 give the new row ordre 4; an
                        // empty list gives 1.
                        var mym = Listedets.FirstOrDefault();
                        int MyOrdre = 1;
                        if (mym != null)
                            MyOrdre = mym.ordre + 1;
                        // The line takes its site, date and modestock from the header.
                        // modereceptionid 1 matches the value buttonsave_Click gives the header.
                        context.detfbls.Add(new detfbl() { fblid = Entity.fblid, 
                            produitid = newrow.produitid.Value, produit2id = newrow.produit2id, taxefamilleid = newrow.taxefamilleid, qte = newrow.qte,
                            ht = newrow.prixht, ttc = newrow.prixttc, totalht = newrow.totalht,
                            totalhtnet = newrow.totalhtnet, totalttc = newrow.totalttc, totalttcnet
                            = newrow.totalttcnet, remise = newrow.remise, remise2 = newrow.remise2, remise3 = newrow.remise3,
                            tva = newrow.tva, vtva = TVAVal, taxe1 = newrow.dc, vtaxe1 = DCVal,
                            taxe2 = newrow.fodec, vtaxe2 = FODECVal, siteid = Mysiteid, date = Entity.fbldate, description =
                            newrow.description, ordre = MyOrdre,prodid=newrow.prodid,
                            poids=newrow.poids,lot=newrow.lot,dlc=newrow.dlc, grammagegr = newrow.grammagegr, 
                            largeurmm = newrow.largeurmm,longueurm=newrow.longueurm,
                            typematiereid = newrow.typematiereid, emplacementid = newrow.emplacementid, 
                            fabriquantid = newrow.fabriquantid, modestock = Entity.modestock, modereceptionid = 1
                        });
                        context.SaveChanges();

                    }
                        catch (Exception ex)
                    {
                        // A failed save is shown, but the grid below still reloads and shows what
                        // the database actually holds.
                        DXMessageBox.Show(ex.Message, "Error");

                    } 

                }

                remplir_det();


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");



            }
            finally
            {
                txtbarcode.Focus();
            }
        }
        /// <summary>
        /// Key of the document tab hosting this view. btn_Cancel_Click passes it to RemoveByid when
        /// the control is not placed directly in a Window.
        /// </summary>
        public string Mydocid { get; set; }

        /// <summary>
        /// Closes the view. If the parent is a Window, that window is closed; otherwise the tab
        /// keyed by Mydocid is removed from the default menu. In both cases the parent list, if
        /// any, is refreshed. Pending header changes are not saved here.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Parent is Window)
                {
                    var myr = this.Parent as Window;
                    if (myr != null)
                    {
                        myr.Close();
                    }
                }
                else
                {
                    DevAVDbViewModel.DefaultMenu.RemoveByid(Mydocid);
                }
                if (Parentcollection != null)
                {
                    Parentcollection.Refresh();
                }

            }
            catch (Exception ex)
            {


            }
        }

        int _Mysiteid;

        /// <summary>
        /// All the My* setters follow this pattern: an equal value returns early with no
        /// notification; otherwise the value is copied into Entity and IsEntitychanged is set.
        /// buttonsave_Click does not copy siteid onto an existing row, so the site reaches the
        /// database only when a new receipt is inserted.
        /// </summary>
        public int Mysiteid
        {
            get
            {
                return _Mysiteid;
            }
            set
            {
                if (_Mysiteid == value) return;

                _Mysiteid = value;
                RaisePropertyChanged("Mysiteid");
                Entity.siteid = Mysiteid;
                IsEntitychanged = true;
            }
        }
        DateTime _Mydate;

        /// <summary>
        /// Besides the header, buttonsave_Click copies this date onto every line of the receipt,
        /// and new lines take Entity.fbldate when they are added. The year of this date is also
        /// passed to Getnumber2 when a new receipt is numbered.
        /// </summary>
        public DateTime Mydate
        {
            get
            {
                return _Mydate;
            }
            set
            {
                if (_Mydate == value) return;

                _Mydate = value;
                RaisePropertyChanged("Mydate");
                Entity.fbldate = Mydate;
                IsEntitychanged = true;
            }
        }
        string _Mynumerointerne;

        public string Mynumerointerne
        {
            get
            {
                return _Mynumerointerne;
            }
            set
            {
                if (_Mynumerointerne == value) return;

                _Mynumerointerne = value;
                RaisePropertyChanged("Mynumerointerne");
                Entity.numerointerne = Mynumerointerne;
                IsEntitychanged = true;
            }
        }
        string _Mydescription;

        public string Mydescription
        {
            get
            {
                return _Mydescription;
            }
            set
            {
                if (_Mydescription == value) return;

                _Mydescription = value;
                RaisePropertyChanged("Mydescription");
                Entity.description = Mydescription;
                IsEntitychanged = true;
            }
        }

        int? _Myfabriquantid;

        /// <summary>
        /// Copied into Entity, and from there onto each new line by btadd_Click.
        /// Wppfabriquant_Closed can also fill it automatically.
        /// </summary>
        public int? Myfabriquantid
        {
            get
            {
                return _Myfabriquantid;
            }
            set
            {
                if (_Myfabriquantid == value) return;
                _Myfabriquantid = value;
                RaisePropertyChanged("Myfabriquantid");
                Entity.fabriquantid = Myfabriquantid;
                IsEntitychanged = true;
            }
        }
        long? _Myfournisseurid;

        /// <summary>
        /// Entity.fournisseurid is written only when a value is present. Clearing the selection
        /// leaves the previous supplier on the entity but still flags a change. buttonsave_Click
        /// refuses to save while this property has no value.
        /// </summary>
        public long? Myfournisseurid
        {
            get
            {
                return _Myfournisseurid;
            }
            set
            {
                if (_Myfournisseurid == value) return;

                _Myfournisseurid = value;
                RaisePropertyChanged("Myfournisseurid");
                if (Myfournisseurid.HasValue)
                    Entity.fournisseurid = Myfournisseurid.Value;
                IsEntitychanged = true;
            }
        }

        List<site> _Lookupsite;

        /// <summary>
        /// Loaded from the shared context on first read, but only once Entity exists; later reads
        /// return the same list.
        /// </summary>
        public List<site> Lookupsite
        {
            get
            {
                if (Entity != null && _Lookupsite == null)
                {
                    _Lookupsite = mycontext.sites.ToList();
                }
                return _Lookupsite;
            }
            set
            {
                if (_Lookupsite == value) return;

                _Lookupsite = value;
                RaisePropertyChanged("Lookupsite");
            }
        }
        List<fournisseur> _Lookupfournisseurs;

        /// <summary>
        /// Filled by remplir_frs with suppliers whose bloque is false; this property has no lazy
        /// load of its own.
        /// </summary>
        public List<fournisseur> Lookupfournisseurs
        {
            get
            {
                return _Lookupfournisseurs;
            }
            set
            {
                if (_Lookupfournisseurs == value) return;

                _Lookupfournisseurs = value;
                RaisePropertyChanged("Lookupfournisseurs");
            }
        }
        List<fabriquant> _Lookupfabriquants;

        /// <summary>
        /// The getter loads all fabriquants if nothing has been set yet. During construction,
        /// remplir_fabriquant normally sets the list first with an untracked query.
        /// </summary>
        public List<fabriquant> Lookupfabriquants
        {
            get
            {
                if (Entity != null && _Lookupfabriquants == null)
                {
                    _Lookupfabriquants = mycontext.fabriquants.ToList();
                }
                return _Lookupfabriquants;
            }
            set
            {
                if (_Lookupfabriquants == value) return;

                _Lookupfabriquants = value;
                RaisePropertyChanged("Lookupfabriquants");
            }
        }

        List<Detailvente> _Listedets;

        /// <summary>
        /// Source list of the detail grid. A null backing field triggers remplir_det, which assigns
        /// an empty list before querying, so the getter does not recurse. The setter notifies only
        /// when a different list instance is assigned.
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
                catch (Exception ex)
                {


                }
                return _Listedets;
            }
            set
            {
                if (_Listedets != value)
                {
                    _Listedets = value;
                    RaisePropertyChanged("Listedets");
                }
            }
        }
        /// <summary>
        /// Material type found for the last parsed barcode. remplirallitem resets it to null before
        /// parsing, and btadd_Click copies it onto the new line.
        /// </summary>
        int? Mytypematiereid {  get; set; } 

        List<typematiere> Listetypes
        {
            get; set; 
        }
        /// <summary>
        /// Resets every entry field, then fills them from a scanned lot. An 18-digit lot is split
        /// by position: digits 0–1 are the material type code, 2–4 grammage, 5–8 width, 9–12 weight
        /// and 13–17 length. For example, 123456789012345678 gives code 12, grammage 345, width
        /// 6789, weight 123 and length 45678. An empty lot only clears the fields and focuses the
        /// barcode box.
        /// </summary>
        private void remplirallitem(string lott)
        {
            try
            {
                this.txtpoids.EditValue = 0;
                this.txtgrammage.EditValue = 0;
                this.txtlargeur.EditValue = 0;
                this.txtlongueur.EditValue = 0;
                this.txttype.Text = "";
                Mytypematiereid = null;
                this.txtlot.Text = "";
                this.txtqte.Value = 1;
                if (!string.IsNullOrEmpty(lott))
                {
                    this.txtlot.Text = lott;
                 
                    if (
                    Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18)
                    {
                        // The enclosing if has already checked for 18 digits, so inside this block
                        // each conditional expression takes its Substring branch.
                        var mypoids = !string.IsNullOrEmpty(lott) &&
                                       Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ?
                                       Convert.ToDecimal(lott.Substring(9, 4)) : 0;
                        var mylargeur = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(5, 4)) : 0;
                        var mylongueur = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(13, 5)) : 0;
                        var mygram = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(2, 3)) : 0;
                        this.txtpoids.EditValue = mypoids;
                        this.txtgrammage.EditValue = mygram;
                        this.txtlargeur.EditValue = mylargeur;
                        this.txtlongueur.EditValue = mylongueur;
                        string codetype = !string.IsNullOrEmpty(lott) &&
                                      Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? lott.Substring(0, 2) : "";
                        if(!string.IsNullOrEmpty(codetype))
                        {
                            // The code is matched against typematiere.code in the list loaded by
                            // the constructor. With no match, Mytypematiereid stays null and a
                            // warning is shown.
                            var mtype = Listetypes.Where(x => x.code == codetype).FirstOrDefault();
                            if(mtype!=null)
                            {
                                this.txttype.Text= mtype.libelle;
                                Mytypematiereid = mtype.typematiereid;
                            }    
                        }
                        if(Mytypematiereid==null)
                         DXMessageBox.Show("Type matière non valide");
                        
                    }
                    else
                    {
                        // The rejected lot stays in txtlot, but the weight stays at zero, so
                        // btadd_Click rejects it at the weight check.
                        DXMessageBox.Show("Barcode non valide");
                        txtbarcode.Focus();
                        txtbarcode.SelectAll();
                    }
                }
                else
                    txtbarcode.Focus();
            }
            catch (Exception ex)
            {


            }
        }
        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// Prepares the entry row for the next coil: it clears the parsed fields and the barcode
        /// text, then focuses the barcode box. On a new receipt, where lines cannot be entered, it
        /// does nothing.
        /// </summary>
        private void focusnewrow()
        {
            try
            {
                if (IsNew)
                    return;
                remplirallitem("");
                
                this.txtqte.Value = 1;
               
              
                    this.txtbarcode.Text = "";

             


              
               
                this.txtbarcode.Focus();
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Saves the header. A new receipt gets its fblnumero from fbl.Getnumber2, which receives
        /// the receipts with modereceptionid 1, the year of Mydate and the site. The receipt is
        /// then inserted, and IsNew turns false, which enables line entry. An existing receipt is
        /// reloaded by fblid in a fresh context, and its editable fields are copied onto the stored
        /// row. Errors are shown in a message box.
        /// </summary>
        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            fbl icfbl = null;
            try
            {
                if (!Myfournisseurid.HasValue)
                {
                    DXMessageBox.Show("Erreur,Fournisseur non valide");
                    return;
                }
                var mys = Mysiteid;
                if (IsNew)
                {


                    using (var context = new departmentContext())
                    {
                        Entity.fblnumero = fbl.Getnumber2(context.fbls.Where(x => x.modereceptionid == 1), Mydate.Year, Entity.siteid);

                        Entity.modereceptionid = 1;
                        context.fbls.Add(Entity);
                        context.SaveChanges();


                    }
                    IsNew = false;

                }
                else
                {


                    using (var context = new departmentContext())
                    {

                        icfbl = context.fbls.Where(x => x.fblid == Entity.fblid).FirstOrDefault();
                        if (icfbl != null)
                        {

                            icfbl.fbldate = Entity.fbldate;
                            icfbl.fournisseurid = Entity.fournisseurid;
                            icfbl.numerointerne = Entity.numerointerne;
                            icfbl.description = Entity.description;
                            icfbl.fabriquantid = Entity.fabriquantid;
                            // The row is already tracked from the query. Setting its state to
                            // Modified makes the update write every column, not only the changed
                            // ones.
                            context.fbls.Attach(icfbl);
                            context.Entry(icfbl).State = EntityState.Modified;
                            context.SaveChanges()
                                ;
                            // ExecuteSqlRaw sends {0} and {1} as parameters, not as text spliced
                            // into the SQL. The statement keeps every line's date equal to the
                            // header date.
                            context.Database.ExecuteSqlRaw("update detfbls set date={0} where fblid={1}",
                                icfbl.fbldate, icfbl.fblid);
                            context.SaveChanges();
                        }

                    }


                    // Entity is replaced by the row just saved, so later saves and new lines work
                    // from the stored values.
                    Entity = icfbl;
                }
                focusnewrow();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
            // This runs after a successful save or a shown error, but not after the early return
            // for a missing supplier. After a successful save IsNew is false, so the changed flag
            // is cleared.
            this.IsEntitychanged = IsNew;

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
        /// Writes the prices, totals, discounts, taxes, description, location and fabriquant of an
        /// edited line back to its detfbl row. The row is matched on both the line id and the
        /// current fblid, so only a line of this receipt is updated. Tax amounts are recomputed
        /// with the same formulas as btadd_Click. Failures are caught and not reported, and the
        /// grid is not reloaded here.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {

                using (var context = new departmentContext())
                {
                    try
                    {
                        decimal TVAVal = (rr.totalhtnet * (1 + ((rr.dc + rr.fodec) / 100)) * ((rr.tva) / 100));
                        decimal DCVal = (rr.totalhtnet * (rr.dc / 100));
                        decimal FODECVal = (rr.totalhtnet * (rr.fodec / 100));
                        var detailfbl = context.detfbls.Where(x => x.detfblid == rr.id && x.fblid == Entity.fblid).FirstOrDefault();
                        if (detailfbl != null)
                        {
                            detailfbl.vtva = TVAVal;
                            detailfbl.vtaxe1 = DCVal;
                            detailfbl.vtaxe2 = FODECVal;
                            detailfbl.ht = rr.prixht;
                            detailfbl.ttc = rr.prixttc;
                            detailfbl.totalht = rr.totalht;
                            detailfbl.totalhtnet = rr.totalhtnet;
                            detailfbl.totalttc = rr.totalttc;
                            detailfbl.totalttcnet = rr.totalttcnet;
                            detailfbl.ttcnet = rr.prixttcnet;

                            detailfbl.remise = rr.remise;
                            detailfbl.remise2 = rr.remise2;
                            detailfbl.remise3 = rr.remise3;
                            detailfbl.remiseglobal = rr.remiseg;
                            detailfbl.description = rr.description;
                            detailfbl.emplacementid = rr.emplacementid;
                            detailfbl.fabriquantid = rr.fabriquantid;
                            context.detfbls.Attach(detailfbl);
                            context.Entry(detailfbl).State = EntityState.Modified;
                            context.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {


                    }



                }

            }
            catch (Exception ex)
            {


            }


        }

        /// <summary>
        /// Opens addeditbobineView on the current line, passing it the header and this view; when
        /// that window closes, Editbobine_Closed reloads the lines. The constructor selects
        /// Myproduit by typeproduitid 77, so a loaded product always passes the type check, and
        /// only a missing product blocks the edit.
        /// </summary>
        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var cell = griddet.CurrentItem;
                if (cell != null)
                {
    
                  
                    var rr = (Detailvente)cell;
                   

                    if (Myproduit != null && Myproduit.typeproduitid == 77)
                    {
                        var editbobine = new addeditbobineView(this.Entity, rr, this, 15,false);
                        editbobine.Closed += Editbobine_Closed;
                        mydbinit.Showwindow(editbobine); 
                    }
                }
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Reloads the lines so the grid shows the changes made in the coil editor.
        /// </summary>
        private void Editbobine_Closed(object sender, EventArgs e)
        {
            try
            {
                remplir_det();
            }
            catch (Exception ex)
            {


            }
        }


        /// <summary>
        /// Applies the saved column layout for fblbobineView. The first pass sets visibility,
        /// caption and minimum width on every column not fixed left or right. The second pass
        /// places the visible, configured, unfixed columns in ordree order, numbering VisibleIndex
        /// from j so they come after the left-fixed columns. Columns without a config entry keep
        /// their XAML settings.
        /// </summary>
        private void loadcolumns()
        {
            try
            {
                var MyListmaster = mydbinit.GetListMasterview("fblbobineView",mycontext);
                if (MyListmaster == null || !MyListmaster.Any())
                {
                    return;
                }
                int MyViewid = MyListmaster.FirstOrDefault().masterviewid;
                var Mydets = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);
                // j starts from mycalcul.Count of the left-fixed columns, and each column placed
                // below takes the next index.
                int j = mycalcul.Count(griddet.Columns.Where(x => x.Fixed == DevExpress.Xpf.Grid.FixedStyle.Left));
                foreach (var col in griddet.Columns)
                {
                    if (col.Fixed != DevExpress.Xpf.Grid.FixedStyle.Left
                        && col.Fixed != DevExpress.Xpf.Grid.FixedStyle.Right)
                    {
                        // Config rows are matched on libelle equal to the column FieldName. Mydets
                        // is a deferred query, so each lookup here runs its own database query.
                        var configcolonne = Mydets.Where(x => x.libelle == col.FieldName).FirstOrDefault();
                        if (configcolonne != null)
                        {
                            col.Visible = configcolonne.visible;
                            col.Header = configcolonne.caption;
                            col.MinWidth = configcolonne.minlargeur;
                        }
                    }
                }
                foreach (var cc in Mydets.Where(x => x.visible).OrderBy(x => x.ordree))
                {

                    var cold = griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == DevExpress.Xpf.Grid.FixedStyle.None).FirstOrDefault();
                    if (cold != null)
                    {
                        cold.Header = cc.caption;
                        cold.VisibleIndex = j;
                        cold.ActualVisibleIndex = j;
                        cold.MinWidth = cc.minlargeur;
                        cold.TabStop = cc.isfocusable;
                        cold.ReadOnly = cc.isreadonly;
                        j++;
                    }
                }
                griddet.RefreshData();
            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Reapplies the layout after the column chooser closes, picking up whatever it saved.
        /// </summary>
        private void Choixcolonne_Closed(object sender, EventArgs e)
        {
            try
            {
                loadcolumns();
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// The layout is applied once the control has loaded, when the grid columns exist.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                loadcolumns();
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Opens the column chooser for this grid as a modal dialog. It is owned by the first open
        /// MetroWindow, and an error while finding that owner does not stop the dialog. When it
        /// closes, the layout is reapplied.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cc = new ChoixColonneWindow("fblbobineView", "Detailvente", griddet);
                cc.Closed += Choixcolonne_Closed;
                try
                {
                    var MyWindow = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (MyWindow != null)
                    {
                        cc.Owner = MyWindow;
                    }
                }
                catch (Exception ex)
                {


                }
                cc.ShowDialog();
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Prints the receipt through mycalcul.PrintMyfbl; btprint_Click makes the same call with
        /// false instead of true as the second argument.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.PrintMyfbl(Entity, true, false);
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Prints barcode labels for the rows the grid currently shows, under a title built from
        /// the receipt number. Any error is shown in a message box.
        /// </summary>
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string Myh = "";
                var newlist = (griddet.VisibleItems as ObservableCollection<object>).Select(x => x as Detailvente).ToList();

                Myh = "Impression Code à Barre Reception Achat N° " + Entity.fblnumero.ToString();
                barcodeprintctView ss = new barcodeprintctView(newlist, Myh, 15,false);
                ss.ShowDialog();

              
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);


            }
        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.PrintMyfbl(Entity, false, false);     
            }
            catch (Exception ex)
            {

           
            }

        }

        private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

        }

        /// <summary>
        /// Escape inside the grid also resets the entry row. Unlike the other handlers, this one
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
            catch (Exception ex)
            {

                throw;
            }
        }

        /// <summary>
        /// On Enter, a non-empty barcode must be exactly 18 digits; otherwise it is rejected and
        /// selected so it can be rescanned. An empty box passes through to remplirallitem, which
        /// only clears the fields. Parsing fills the fields but does not add the line; btadd_Click
        /// does that.
        /// </summary>
        private void txtbarcode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    var lott = txtbarcode.Text;
                    if (!string.IsNullOrEmpty(txtbarcode.Text))
                    {

                        if (
                          !Regex.IsMatch(lott, @"^\d+$")
                          || lott.Length != 18)
                        {
                            DXMessageBox.Show("Barcode non valide");
                            txtbarcode.Focus();
                            txtbarcode.SelectAll();
                            return;


                        }
                    }
                    remplirallitem(lott);
                }


            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Opens a maximized modal window with a new fournisseurViewModel for creating a supplier,
        /// and sets this view as its ParentViewModel. The key joins a fixed prefix with today's
        /// long date string. Closing the window triggers Wdd_Closed.
        /// </summary>
        private void btnewfrs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var frsview = new fournisseurView(1);
                var viewModelInitInfo1 = new ViewModelInitInfo()
                {
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                var MyKey = "fournisseurViewNew" + DateTime.Now.ToLongDateString();
                var MyNewdata = fournisseurViewModel.Create(null, viewModelInitInfo1, MyKey);
                MyNewdata.ParentViewModel = this;
                var ww = new Window();
                frsview.DataContext = MyNewdata;
                ww.DataContext = MyNewdata;
                ww.Content = frsview;
                ww.WindowState = WindowState.Maximized;
                ww.Title = string.Format("Nouveau fournisseur");
                ww.Closed += Wdd_Closed;
                ww.ShowDialog();
            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Called at construction and after the supplier window closes. Only suppliers with bloque
        /// false are offered, and the list is set directly on lookfournisseur as well as on
        /// Lookupfournisseurs.
        /// </summary>
        private void remplir_frs()
        {
            try
            {
                Lookupfournisseurs = mycontext.fournisseurs.AsNoTracking().Where(x => x.bloque == false).ToList();
                lookfournisseur.ItemsSource = Lookupfournisseurs;
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Called at construction and after the fabriquant window closes. All fabriquants are
        /// offered, and the list is set directly on lookfabriquant as well as on Lookupfabriquants.
        /// </summary>
        private void remplir_fabriquant()
        {
            try
            {
                Lookupfabriquants = mycontext.fabriquants.AsNoTracking().ToList();
                lookfabriquant.ItemsSource = Lookupfabriquants;
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Reloads the suppliers after the creation window closes. On a new receipt with no
        /// supplier chosen yet, the last supplier in the reloaded list is selected, which also
        /// flags the header as changed. The query sets no order, so the last entry is whatever row
        /// the database returns last.
        /// </summary>
        private void Wdd_Closed(object sender, EventArgs e)
        {
            try
            {
                remplir_frs();
                if (IsNew)
                {
                    if (!Myfournisseurid.HasValue)
                    {
                        var dernierfournisseur = Lookupfournisseurs.LastOrDefault();
                        if (dernierfournisseur != null)
                        {
                            Myfournisseurid = dernierfournisseur.fournisseurid;
                        }
                    }
                }
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Opens the fabriquant list in a window shown through mydbinit.Showwindow; closing it
        /// triggers Wppfabriquant_Closed.
        /// </summary>
        private void btnewfabriquant_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fabriquantview = new fabriquantView();
                var ww = new Window();
                ww.Content = fabriquantview;
                ww.Title = "Fabriquants";
                ww.Closed += Wppfabriquant_Closed;
                mydbinit.Showwindow(ww);
            }
            catch (Exception ex)
            {


            }
        }
            /// <summary>
            /// Same as Wdd_Closed, but for fabriquants: the list is reloaded, and a new receipt
            /// with no fabriquant yet takes the last entry of the unordered list.
            /// </summary>
            private void Wppfabriquant_Closed(object sender, EventArgs e)
            {
                try
                {
                    remplir_fabriquant();
                    if (IsNew)
                    {
                        if (!Myfabriquantid.HasValue)
                        {
                            var dernierfabriquant = Lookupfabriquants.LastOrDefault();
                            if (dernierfabriquant != null)
                            {
                            Myfabriquantid  = dernierfabriquant.fabriquantid;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {


                }

            }

        /// <summary>
        /// Opens the location chooser; its result is read in Choixemplacement_Closed.
        /// </summary>
        private void btsearchemp_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                var cc = new choixemplacementView();
                cc.Closed += Choixemplacement_Closed;
                mydbinit.Showwindow(cc);
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Takes the chosen location only when the dialog result is true. A cancelled chooser
        /// leaves the current location unchanged, and that location then applies to every following
        /// line.
        /// </summary>
        private void Choixemplacement_Closed(object sender, EventArgs e)
        {
            try
            {
                var myform = sender as choixemplacementView;
                if (myform.DialogResult.GetValueOrDefault())
                {
                    this.Myemplacementid = myform.Myemplacementid;
                }
            }
            catch (Exception ex)
            {


            }
        }
    }
}
