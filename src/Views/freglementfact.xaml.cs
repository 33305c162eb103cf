/*
 * Records one supplier payment against a single document and lists the payments already tied to
 * it. The constructor loads lookups, the supplier name and, for type 0, the document's stamp duty,
 * then fills the grid. Validation compares the entered net with the document's remaining amount
 * read from the database. It then writes, in one transaction, a freglement, its freglementdet
 * allocations and, when a withholding applies, an fretenue with its detfretenue. Afterwards the
 * remaining amount is read again: the form either resets for another part-payment or closes.
 * Resteapayer, Montantnet and Montantrs are shared by the withholding checkbox handlers and
 * validation.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Controls.Input;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour freglementfact.xaml
    /// </summary>
    public partial class freglementfact : Window, INotifyPropertyChanged
    { departmentContext _context;
        /// <summary>
        /// Creates a departmentContext on first read and reuses it for the form's read-only
        /// queries. Saving and deleting open their own context instead. The setter replaces the
        /// context and raises change notification.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                    _context = new departmentContext();
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when something is subscribed. Since DataContext is the
        /// window itself, the XAML bindings are those subscribers.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Document type code set by the constructor. It chooses which document table getrestedoc
        /// reads (0, 2 or 3). Only type 0 gets the withholding controls, stamp duty and detfretenue
        /// rows.
        /// </summary>
        private int Mytypeid = -1;
        private long Mydocumentid;
        private long Myfournisseurid;
        /// <summary>
        /// Remaining amount when the form opened or after the last save. It is the baseline for the
        /// credit split in bvalider_Click and for the net computed by the checkbox handlers.
        /// </summary>
        private decimal Resteapayer;
        private decimal Mytotalttc;
        /// <summary>
        /// Withholding rate as a percentage: it is always divided by 100 before use.
        /// </summary>
        private decimal Tauxrs;
        private int _Mychequeid;
        /// <summary>
        /// Stamp duty of the ffacture, loaded only for type 0 and 0 otherwise. It is subtracted
        /// from the total before the withholding is computed.
        /// </summary>
        decimal droittimbre;
        public int Mychequeid
        {
            get { return _Mychequeid; }
            set { _Mychequeid = value; RaisePropertyChanged("Mychequeid"); }
        }
        decimal montantnet;
        private cheque _Selectedcheque;

        /// <summary>
        /// Grid rows: payments whose own type and document match, plus payments reached through
        /// freglementdet allocations, carrying the allocated amounts.
        /// </summary>
        public List<freglement> Listedets { get; set; }
        /// <summary>
        /// Receives type code, remaining amount, document id, supplier id, document total and
        /// withholding rate. Any exception here shows its message and disables the whole window, so
        /// nothing can be saved.
        /// </summary>
        public freglementfact(int _Mytypeid, decimal Myreste, long docid, long cltid, decimal _Mytotalttc, decimal _tauxrs)
        {
            try
            {

           
            InitializeComponent();
            Mytypeid = _Mytypeid; Mydocumentid = docid; Myfournisseurid = cltid;
            // Binding the window to itself lets the XAML read properties such as Montantnet,
            // Lookupmodes and Selectedreglementdet.
            DataContext = this;
            Selectedreglementdet = new freglement();
            Montantnet = Myreste;
            this.Resteapayer = Myreste;
            Mytotalttc = _Mytotalttc;
            Tauxrs = _tauxrs;
            // Banks, modes and statuses come from the shared mydbinit.mycontext rather than this
            // form's own context.
            banques = mydbinit.mycontext.agencebs.ToList();
            mydate.DateTime = DateTime.Now;
            Lookupmodes = mydbinit.mycontext.modereglements.ToList();
                Lookupstatus = mydbinit.mycontext.statusreglements.ToList();
            mycombobanque.ItemsSource = banques;

            // Myagencebid is only assigned from Selectedreglementdet further down, so here it
            // still holds its default 0. When no bank has that id, ss is null, IndexOf returns -1
            // and the combo has no selection.
            mycombobanque.SelectedValue = Myagencebid;
            mycombobanque.SelectedValuePath = "agencebid";
            mycombobanque.DisplayMemberPath = "libelle";
            var ss = banques.Where(x => x.agencebid == Myagencebid).FirstOrDefault();
            mycombobanque.SelectedIndex = banques.IndexOf(ss);
            // The ids start from whatever a new freglement holds, and the selection handlers
            // change them later.
            Mymodeid = Selectedreglementdet.modereglementid;
            Mystatusid = Selectedreglementdet.statusreglementid;
            Myagencebid = Selectedreglementdet.agencebid;

          var myct=  mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
            if (myct != null)
            {
                txtbeneficiaire.Text = myct.nom;
            }

                // Withholding only applies to type 0. For other types, the checkbox and the
                // withholding amount are hidden.
                if (Mytypeid != 0)
                {

                    mychkretenue.Visibility = Visibility.Collapsed;
                    myretenue.Visibility = Visibility.Collapsed;
                   
                }
                else
                {
                 // The stamp duty is read once here; mychkretenue_Checked and
                 // mychkretenue_Unchecked use it to build the withholding base.
                 var ff=   mycontext.ffactures.AsNoTracking().Where(x => x.ffactureid == Mydocumentid).FirstOrDefault();
                    if(ff != null)
                    {
                        droittimbre = ff.droittimbre; 

                    }
                }

                remplirgrid();
            
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                this.IsEnabled = false;
            }
        }
        /// <summary>
        /// Builds the grid in three passes, all with untracked reads. The first pass takes payments
        /// stored with this type and document. The second loads, for each freglementdet allocation,
        /// its payment and overlays the allocated amount, withholding, document and detid before
        /// adding it. Because saves store the payment with documentid 0, new payments appear
        /// through this second pass. A payment allocated twice appears twice. The third pass, for
        /// type 0 only, adds the withholding amounts from detfretenue.
        /// </summary>
        void remplirgrid()
        {
            try
            {
                Listedets = freglement.GetfichesuivedetInfo(mycontext.freglements.AsNoTracking().Where(x => x.typeid == Mytypeid && x.documentid == Mydocumentid)).ToList();
                var mydets = freglementdet.GetfreglementdetInfo(mycontext.freglementdets.AsNoTracking().Where(x => x.typeid == Mytypeid && x.documentid == Mydocumentid)).ToList();
                foreach (var det in mydets) {
                    var y = freglement.GetfichesuivedetInfo(mycontext.freglements.AsNoTracking().Where(x => x.freglementid == det.freglementid)).FirstOrDefault();
                    if (y != null) {
                        y.detid = det.freglementdetid;
                        y.montantaffecte = det.montant;
                        y.rsaffecte = det.montantrs;
                        y.documentid = det.documentid;
                        y.typeid = det.typeid;
                        Listedets.Add( y);
                    }
                }
                if (Mytypeid == 0)
                {
                    var dets = detfretenue.GetInfo(mycontext.detfretenues.AsNoTracking().Where(x => x.ffactureid != null && x.ffactureid == Mydocumentid)).ToList();
                    foreach (var item in dets)
                    {
                        // Only the first row with the same payment and invoice is updated. The
                        // withholding is added to montantaffecte, and rsaffecte is replaced by it.
                        // Example: an allocation of 95 with a withholding of 5 shows
                        // montantaffecte 100 and rsaffecte 5.
                        var dd = Listedets.Where(x => x.freglementid == item.freglementid && x.documentid == item.ffactureid).FirstOrDefault();
                        if (dd != null)
                        {
                            dd.montantaffecte = dd.montantaffecte + item.montant;
                            dd.rsaffecte =  item.montant;
                        }
                    }
                  
                }
                // Listedets is a new plain List on each call, so the grid refreshes only because
                // ItemsSource is reassigned here.
                gridControl.ItemsSource = Listedets;

            }

            catch (Exception ex)
            {

            }
        }

        public List<agenceb> banques { get; set; }


        public List<statusreglement> Lookupstatus { get; set; }
        public List<modereglement> Lookupmodes { get; set; }
        public decimal Montantnet { get; set; }
        public decimal Montantrs { get; set; }

       
        public virtual freglement Selectedreglementdet { get; set; }
        public virtual depense Selecteddepense { get; set; }

        public bool Showinfocheque { get; set; }
      
        public int Myagencebid { get; set; }
        public int Mymodeid { get; set; }
        public int Mystatusid { get; set; }

        public cheque Selectedcheque
        {
            get { return _Selectedcheque; }
            set { _Selectedcheque = value;

                RaisePropertyChanged("Selectedcheque");
            }
        }

        /// <summary>
        /// Returns the document's netapayer, read fresh from the database, as its remaining amount.
        /// Type 0 reads ffactures, 2 reads fbls and 3 reads fcommandes. Any other type, a missing
        /// document or an exception gives 0.
        /// </summary>
        decimal getrestedoc()
        {
            try
            {

                decimal r = 0;
                if (Mytypeid == 0)
                {

                    var m = mycontext.ffactures.AsNoTracking().Where(x => x.ffactureid == Mydocumentid).FirstOrDefault();
                    if (m != null)
                    {

                        r = m.netapayer;

                    }
                }
                else if (Mytypeid == 2)
                {
                    var m = mycontext.fbls.AsNoTracking().Where(x => x.fblid == Mydocumentid).FirstOrDefault();
                    if (m != null)
                    {

                        r = m.netapayer;

                    }

                }
                else if (Mytypeid == 3)
                {
                    var m = mycontext.fcommandes.AsNoTracking().Where(x => x.fcommandeid == Mydocumentid).FirstOrDefault();
                    if (m != null)
                    {

                        r = m.netapayer;

                    }
                }

                return r;

            }
            catch (Exception)
            {


            }
            return 0;
        }
        /// <summary>
        /// Validates the amounts, saves the payment in one transaction, then re-reads the remaining
        /// amount to either prepare the next part-payment or close the window.
        /// </summary>
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {

               
                // A net of zero or less is refused before any database access.
                if (Montantnet <= 0) { DXMessageBox.Show("Attention ,Montant non valide"); return; }

                var reste = getrestedoc();
               

                // The net may exceed the document's current remaining amount by at most 0.1. With
                // a remainder of 100, a net of 100.05 passes and 100.2 is refused. For an unknown
                // type the remainder is 0, so every net above 0.1 is refused.
                if (Montantnet - reste > 0.1m) { DXMessageBox.Show("Attention ,Montant non valide"); return; }
                decimal Montantrs = 0;
                // This local Montantrs shadows the property, so a withholding counts only while
                // the checkbox is checked. The payment's montant is net plus withholding: a net of
                // 985 with a withholding of 15 is stored as 1000.
                var montantttc = Montantnet; if (mychkretenue.IsChecked == true)
                {
                    Montantrs = this.Montantrs;
                    montantttc = Montantnet + Montantrs;
                }
                decimal rs = 0;
                // Any part of the net above the remainder known before this save becomes
                // unassigned credit. With Resteapayer 100 and a net of 120, rs is 20, 100 is
                // assigned to the document and 20 stays as nonaffecte.
                if (Montantnet > Resteapayer)
                {
                    rs = Montantnet - Resteapayer;
                }
                // A chequebook cheque is linked only when chequebooks are enabled, a cheque is
                // selected and the mode is 2. Its number then becomes the payment number.
                // Otherwise fchequeid is cleared so an earlier selection is not saved.
                if (ISchequier && Selectedcheque != null && ISchequier && Mymodeid == 2)
                {
                    Selectedreglementdet.fchequeid = Selectedcheque.chequeid;
                    Selectedreglementdet.numero = Selectedcheque.numero;
                }
                else
                {
                    Selectedreglementdet.fchequeid = null;
                }
                // Modes 2 and 3 need a number. For a chequebook cheque it was copied just above.
                if (Mymodeid >= 2 && Mymodeid <= 3 && string.IsNullOrEmpty(Selectedreglementdet.numero))
                {
                    DXMessageBox.Show("Numero Vide !!!", DXMessageBox.MessageBoxType.Error);
                    return;
                }
                decimal msaffecte = 0;
                // A dedicated context and transaction cover every SaveChanges below, so a failure
                // at any step rolls back all rows written here.
                using (departmentContext dc = new departmentContext())
                {
                    try
                    {
                        dc.Database.BeginTransaction();
                        if (rs > 0)
                        {



                            // Credit branch: the payment stores the excess as nonaffecte and gets
                            // two allocations, one for the document and one with documentid 0.
                            var dd = dc.freglements.Add(new freglement()
                            {
                                fournisseurid = Myfournisseurid,

                                siteid = mydbinit.mysite.siteid,

                                date = Selectedreglementdet.date,
                                echeance = Selectedreglementdet.echeance,
                                montant = montantttc,
                                montantnet = Montantnet,
                                montantrs = Montantrs,
                                nonaffecte = rs,
                                modereglementid = Mymodeid,

                                statusreglementid = Mystatusid,
                                numero = Selectedreglementdet.numero,
                                raisonreglement = txtbeneficiaire.Text,
                                agencereglement = Selectedreglementdet.agencereglement,

                                telreglement = Selectedreglementdet.telreglement,
                                observation = Selectedreglementdet.observation,
                                description = Selectedreglementdet.description,

                                documentid = 0,
                                typeid = Mytypeid,
                                agencebid = Myagencebid,
                                fchequeid = Selectedreglementdet.fchequeid
                            });
                            // Saving here makes the key of the new payment available on dd.Entity.
                            // The withholding and allocation rows below need that key.
                            dc.SaveChanges();
                            if (Mytypeid == 0 && Montantrs > 0)
                            {
                                decimal bt = 0;
                                if (Tauxrs > 0)
                                {
                                    // Gross base rebuilt from the withholding. With a withholding
                                    // of 15 at 1.5, the base is 15 / 0.015 = 1000. When the rate
                                    // is 0, the base stays 0 and no division happens.
                                    bt = Montantrs / (Tauxrs / 100);
                                }
                                // The withholding points to the new payment through both
                                // freglementid and multipleid, and takes the payment's status.
                                var retenue = dc.fretenues.Add(new fretenue()
                                {
                                    fournisseurid = Myfournisseurid,


                                    agencebid = Myagencebid,



                                    date = Selectedreglementdet.date,

                                    montantbrut = bt,
                                    tauxrs = Tauxrs,
                                    montant = Montantrs,



                                    freglementid = dd.Entity.freglementid,
                                    multipleid = dd.Entity.freglementid,
                                    statusreglementid = dd.Entity.statusreglementid
                                });
                                // Saved first so retenue.Entity.fretenueid is set before the
                                // detail row refers to it.
                                dc.SaveChanges();

                                // The ffactureid on this detail row is what remplirgrid matches to
                                // add the withholding to the invoice's allocated amount.
                                dc.detfretenues.Add(new detfretenue()
                                {
                                    fretenueid = retenue.Entity.fretenueid,
                                    fournisseurid = Myfournisseurid,
                                    montantbrut = bt,
                                    tauxrs = Tauxrs,
                                    montant = Montantrs,
                                    ffactureid = Mydocumentid,
                                    statusreglementid = retenue.Entity.statusreglementid,
                                    freglementid = retenue.Entity.freglementid
                                });

                            }
                            var freglementid = dd.Entity.freglementid;
                            // The allocated part equals the old remainder: with a net of 120 and
                            // rs of 20, 100 goes to the document.
                            msaffecte = Montantnet - rs;
                            dc.freglementdets.Add(new freglementdet()
                            {
                                fournisseurid = dd.Entity.fournisseurid,
                                montant = msaffecte,
                                freglementid = freglementid,
                                documentid = Mydocumentid,
                                typeid = Mytypeid,
                                statusreglementid = Mystatusid
                            });

                            dc.SaveChanges();
                            // The unassigned excess is kept as its own allocation with documentid
                            // 0. It is written by the final SaveChanges.
                            dc.freglementdets.Add(new freglementdet()
                            {
                                fournisseurid = dd.Entity.fournisseurid,
                                montant = rs,
                                freglementid = freglementid,
                                documentid = 0,
                                typeid = Mytypeid,
                                statusreglementid = Mystatusid
                            });

                        }
                        else
                        {
                            // No-excess branch: the whole net and the withholding are allocated to
                            // the document in one freglementdet.
                            var dd = dc.freglements.Add(new freglement()
                            {
                                fournisseurid = Myfournisseurid,

                                siteid = mydbinit.mysite.siteid,

                                date = Selectedreglementdet.date,
                                echeance = Selectedreglementdet.echeance,
                                montant = montantttc,
                                montantnet = Montantnet,
                                montantrs = Montantrs,
                                modereglementid = Mymodeid,

                                statusreglementid = Mystatusid,
                                numero = Selectedreglementdet.numero,
                                raisonreglement = txtbeneficiaire.Text,
                                agencereglement = Selectedreglementdet.agencereglement,

                                telreglement = Selectedreglementdet.telreglement,
                                observation = Selectedreglementdet.observation,
                                description = Selectedreglementdet.description,

                                documentid = 0,
                                typeid = Mytypeid,
                                agencebid = Myagencebid,
                                fchequeid = Selectedreglementdet.fchequeid
                            });
                            dc.SaveChanges();
                            var freglementid = dd.Entity.freglementid;
                            // Not saved immediately. It is flushed with the withholding rows by
                            // the SaveChanges after the fretenue, or by the final SaveChanges.
                            dc.freglementdets.Add(new freglementdet()
                            {
                                fournisseurid = dd.Entity.fournisseurid,
                                montant = Montantnet,
                                montantrs = Montantrs,
                                freglementid = freglementid,
                                documentid = Mydocumentid,
                                typeid = Mytypeid,
                                statusreglementid = Mystatusid
                            });
                            if (Mytypeid == 0 && Montantrs > 0)
                            {
                                decimal bt = 0;
                                if (Tauxrs > 0)
                                {
                                    bt = Montantrs / (Tauxrs / 100);
                                }
                                var retenue = dc.fretenues.Add(new fretenue()
                                {
                                    fournisseurid = Myfournisseurid,


                                    agencebid = Myagencebid,



                                    date = Selectedreglementdet.date,

                                    montantbrut = bt,
                                    tauxrs = Tauxrs,
                                    montant = Montantrs,



                                    freglementid = dd.Entity.freglementid,
                                    multipleid = dd.Entity.freglementid,
                                    statusreglementid = dd.Entity.statusreglementid
                                });
                                dc.SaveChanges();
                                dc.detfretenues.Add(new detfretenue()
                                {
                                    fretenueid = retenue.Entity.fretenueid,
                                    fournisseurid = Myfournisseurid,
                                    montantbrut = bt,
                                    tauxrs = Tauxrs,
                                    montant = Montantrs,
                                    ffactureid = Mydocumentid,
                                    statusreglementid = retenue.Entity.statusreglementid,
                                    freglementid = retenue.Entity.freglementid
                                });
                            }

                        }

                        // Flushes rows still pending from either branch before the commit.
                        dc.SaveChanges();

                        dc.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // After a rollback the message is shown, and execution still re-reads the
                        // remainder and refreshes the form below.
                        dc.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
               // Any positive remainder keeps the form open for another payment. Unchecking the
               // checkbox runs the Unchecked handler with the old Resteapayer. The lines after it
               // then overwrite Montantrs, Montantnet and Resteapayer with the new remainder, so
               // the order matters.
               reste = getrestedoc();
               if (reste > 0)
                {
                    remplir_cheque(null);
                    remplirgrid();
                    mychkretenue.IsChecked = false;
                    this.Montantrs = 0;
                    mymontant.Value = reste;
                    Montantnet = reste;
                    this.Resteapayer = reste;
                }

                else
                {
                    // Closes when the re-read remainder is 0 or less, which includes the cases
                    // where getrestedoc returned 0.
                    Close();
                }

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            Close();
        }
      
        /// <summary>
        /// Reads the mode and status lists again after the constructor has loaded them, then
        /// focuses the amount editor.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {

                Lookupmodes = mydbinit.mycontext.modereglements.ToList();
                Lookupstatus = mydbinit.mycontext.statusreglements.ToList();
                mymontant.Focus();
            }
            catch (Exception ex)
            {

            }
        }


        private void ComboBoxAdv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
     
        /// <summary>
        /// Initialised from mydbinit.ISchequier. It decides whether mode 2 offers the chequebook
        /// list or a free number field.
        /// </summary>
        public bool ISchequier { get { return _ischequier; } set { _ischequier = value;RaisePropertyChanged("ISchequier"); } }
        private bool _ischequier = mydbinit.ISchequier;

       
        private agenceb selectedagence;
        /// <summary>
        /// The value changes only when it differs, but the notification is raised on every
        /// assignment.
        /// </summary>
        public agenceb Selectedagence
        {
            get
            {

                return selectedagence;
            }
            set
            {
                if (selectedagence != value)
                {

                    selectedagence = value;
                }
                RaisePropertyChanged("Selectedagence");
            }
        }

        /// <summary>
        /// Empties the current cheque collection first, so the lookup shows nothing unless the
        /// conditions hold. When they hold, it builds a new collection of the selected bank's
        /// cheques with statuschequeid 4, ordered by number. Because it assigns the field rather
        /// than Detcheques, no notification is raised, and lookcheque.ItemsSource is set directly
        /// instead.
        /// </summary>
        void remplir_cheque(object obj)
        {

            try
            {
                _detcheques.Clear();
                if (ISchequier && Myagencebid > 0 && Mymodeid == 2)
                {
                    _detcheques = new ObservableCollection<cheque>(cheque.GetInfo(mycontext.cheques.AsNoTracking().Where(x => x.agencebid == Myagencebid && x.statuschequeid == 4).OrderBy(x=>x.numero)));
                }
                lookcheque.ItemsSource = Detcheques;

            }
            catch (Exception ex)
            {

            }
        }
        ObservableCollection<cheque> _detcheques = new ObservableCollection<cheque>();
        /// <summary>
        /// Backing collection for the cheque lookup. remplir_cheque replaces it without going
        /// through this setter.
        /// </summary>
        public ObservableCollection<cheque> Detcheques
        {
            get
            {
                try
                {
                    return _detcheques;


                }
                catch (Exception ex)
                {


                }
                return null;
            }
            set
            {
                _detcheques = value;
                RaisePropertyChanged("Detcheques");
            }
        }

        /// <summary>
        /// Sets a default status from the mode: mode 1 gives status 2 and the second combo entry;
        /// any other mode gives status 1 and the first entry. The free number label shows for modes
        /// above 2, or for mode 2 without chequebooks. The chequebook label shows only for mode 2
        /// with chequebooks. With mode 3, lbnumcheque is visible and lbnumcheque2 is collapsed. The
        /// cheque list is then rebuilt for the new mode.
        /// </summary>
        private void ComboBoxAdv_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                if (Mymodeid == 1)
                {
                    Mystatusid = 2;
                    mycombostatus.SelectedIndex = 1;
                }
                else
                {
                    Mystatusid = 1;
                    mycombostatus.SelectedIndex = 0;
                }
                lbnumcheque.Visibility = Mymodeid > 2 || (Mymodeid == 2 && ISchequier == false) ? Visibility.Visible : Visibility.Collapsed;
                lbnumcheque2.Visibility = (Mymodeid == 2 && ISchequier == true) ? Visibility.Visible : Visibility.Collapsed;
                remplir_cheque(null);
            }

            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Tab is handled here by moving focus to the next element. Marking the event handled keeps
        /// the default Tab navigation from moving focus a second time.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {

            try
            {
                if (e.Key == Key.Tab)
                {

                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);

                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

                    if (elementWithFocus != null) elementWithFocus.MoveFocus(request);

                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Checked and Unchecked share this body and branch on the current IsChecked, so either
        /// event leaves amounts matching the checkbox. The withholding base is the document total
        /// minus stamp duty, not the remainder. With a total of 1000, stamp 1, rate 1.5 and
        /// remainder 1000, the withholding is 999 × 1.5 / 100 = 14.985 and the net is 985.015. The
        /// editors are written directly because these properties do not notify.
        /// </summary>
        private void mychkretenue_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mychkretenue.IsChecked == true)
                {
                    Montantrs = (Mytotalttc - droittimbre) * Tauxrs / 100;
                    myretenue.Visibility = Visibility.Visible;
                    myretenue.Value = this.Montantrs;
                    Montantnet = Resteapayer - this.Montantrs;
                    mymontant.Value = Montantnet;
                }
                else
                {
                    Montantrs = 0;
                    myretenue.Visibility = Visibility.Collapsed;
                    myretenue.Value = 0;
                    Montantnet = Resteapayer;
                    mymontant.Value = Montantnet;
                }
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Same computation as mychkretenue_Checked, so unchecking restores net = Resteapayer and a
        /// zero, hidden withholding.
        /// </summary>
        private void mychkretenue_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mychkretenue.IsChecked == true)
                {
                    Montantrs = (Mytotalttc - droittimbre) * Tauxrs / 100;
                    myretenue.Visibility = Visibility.Visible;
                    myretenue.Value = this.Montantrs;
                    Montantnet = Resteapayer - this.Montantrs;
                    mymontant.Value = Montantnet;
                }
                else
                {
                    Montantrs = 0;
                    myretenue.Visibility = Visibility.Collapsed;
                    myretenue.Value = 0;
                    Montantnet = Resteapayer;
                    mymontant.Value = Montantnet;
                }
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Opens the on-screen keyboard through KeyboardManager.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                KeyboardManager.LaunchOnScreenKeyboard();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Current grid row, kept by gridControl_CurrentItemChanged. Printing and deletion act on
        /// it and stop when it is null.
        /// </summary>
        public freglement MyCurrentItem { get; set; }

        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// The as cast leaves MyCurrentItem null when the current row is not a freglement.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem != null)
                {
                    MyCurrentItem = gridControl.CurrentItem as freglement;

                }
                else
                {
                    MyCurrentItem = null;
                }
            }
            catch (Exception ex)
            {


            }
        }

        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
           
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            Printrecu();
        }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            Printretenue();
        }

        /// <summary>
        /// Prints the withholding certificate for the current row, only for type 0 documents.
        /// </summary>
        void Printretenue() {
            try
            {
                if (MyCurrentItem == null)
                {

                    return;

                }
                if (Mytypeid != 0)
                {

                    return;
                }

                mycalcul.PrintMyFretenue(MyCurrentItem);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reloads the payment by id, so the receipt shows its stored values rather than the
        /// allocation amounts overlaid in the grid. The net is rounded to three decimals before it
        /// is turned into words and printed with the recufreglement report; 1234.56789 becomes
        /// 1234.568.
        /// </summary>
        void Printrecu()
        {

            try
            {
                if (MyCurrentItem == null) {

                    return;
                
                }
                var src = freglement.GetfichesuivedetInfo(mycontext.freglements.AsNoTracking().Where(x => x.freglementid == MyCurrentItem.freglementid));

                var f = src.FirstOrDefault();
                if (f != null)

               {
                    f.montantnet = Math.Round(src.FirstOrDefault().montantnet, 3);
                }
                else
                { return; }
                string param = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(src.FirstOrDefault().montantnet,3));
                FastReport.Report repport = new FastReport.Report();


                MyMasterObjectSource objsources = new MyMasterObjectSource();
                objsources.freglements = new ObservableCollection<freglement>() { f };
                objsources.paramstring = param;
                mycalcul.ShowReport(objsources, "recufreglement");
              
               

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
           
        }
        /// <summary>
        /// Builds a print record for the current row with GetInfoRetenue2. It rounds its net to
        /// three decimals and prepares the amount in words plus a figure wrapped between #
        /// characters. Inside the imprimeravecsociete callback, mode 2 prints with the bank's own
        /// cheque report, and only when that report name is set. Every other mode prints the traite
        /// report with the company record. When modeprinttraite is 1, the choice from
        /// choixprintView is passed as paramint only if that dialog returned true.
        /// </summary>
        public void Printcheque()
        {
            try
            {
                var myfact = freglement.GetInfoRetenue2(MyCurrentItem).FirstOrDefault();

                if (myfact == null)
                    return;

                var param =ConvertisseurNombreEnLettre.NumberConverted(Math.Round(myfact.montantnet, 3));
                var activite = "#" + Math.Round(myfact.montantnet, 3).ToString("# ### ###.000") + "#";

               myfact.montantnet = Math.Round(myfact.montantnet, 3);
                FastReport.Report repport = new FastReport.Report();
                mycalcul.imprimeravecsociete(mys =>
                {
                mys.description = param;
                mys.activite = activite;
                // A non-empty adresse2 replaces the company address used in the printout.
                if(!string.IsNullOrEmpty(mydbinit.mysociete.adresse2))
                mys.adresse = mydbinit.mysociete.adresse2;
                if (myfact.modereglementid == 2)
                {
                   var bank= mycontext.agencebs.AsNoTracking().Where(x => x.agencebid == myfact.agencebid).FirstOrDefault();
                    if (bank != null) {
                        MyMasterObjectSource objsources = new MyMasterObjectSource();

                        objsources.freglements = new ObservableCollection<freglement>() { myfact };
                        objsources.paramstring = param;
                        objsources.paramstring2 = activite;
                        if(!string.IsNullOrEmpty(bank.chequemodel))   mycalcul.ShowReport(objsources,bank.chequemodel);
                    }
                   
                }
                else
                {
                    MyMasterObjectSource objsources = new MyMasterObjectSource();

                    objsources.freglements = new ObservableCollection<freglement>() { myfact };
                    
                    objsources.mysociete = mys;
                   
                    if (mydbinit.modeprinttraite == 1)
                    {
                        var choixPrintWindow = new choixprintView();
                        bool? result = choixPrintWindow.ShowDialog();

                        if (result != null && result == true)
                        {
                            objsources.paramint = choixPrintWindow.choixprintid;
                        }
                    }
                  
                    mycalcul.ShowReport(objsources, "traite");
                }
                });
                               
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            
        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            Printcheque();
        }

        /// <summary>
        /// Deletes the current payment after a rights check and a confirmation. Within one
        /// transaction it frees the linked cheque, then deletes the payment's fretenues and the
        /// payment itself. ExecuteSqlRaw turns each {0} into a parameter rather than pasting the id
        /// into the SQL text. Any failure rolls back, and the grid is rebuilt afterwards in every
        /// case that reaches that point.
        /// </summary>
        private void btdeleterowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem == null)
                {

                    return;

                }
                if (mydbinit.CurrentUserdroit.notdeletereglement==true)
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                var result1 = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row,
                                      System.Windows.MessageBoxButton.YesNo);
                switch (result1)
                {

                    case MessageBoxResult.No:

                        return;


                }
                using (departmentContext dc = new departmentContext())
                {
                    try
                    {
                        var myitem = dc.freglements.Where(x => x.freglementid == MyCurrentItem.freglementid).FirstOrDefault();

                        dc.Database.BeginTransaction();
                        if (myitem.fchequeid != null)
                        {
                            // Clears the cheque's link to this payment before the payment row is
                            // deleted.
                            dc.Database.ExecuteSqlRaw("update cheques set freglementid=null where chequeid={0}", myitem.fchequeid);
                        }
                           
                        var st = "delete from  fretenues  where freglementid={0}";
                        dc.Database.ExecuteSqlRaw(st, MyCurrentItem.freglementid);
                        st = "delete from freglements  where  freglementid={0} ";
                        dc.Database.ExecuteSqlRaw(st, MyCurrentItem.freglementid);

                        dc.Database.CommitTransaction();


                    }
                    catch (Exception ex)
                    {

                        dc.Database.RollbackTransaction();
                    }
                }

                remplirgrid();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The cheque list depends on Myagencebid, so it is rebuilt whenever the bank selection
        /// changes.
        /// </summary>
        private void mycombobanque_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                remplir_cheque(null);
            }
            catch (Exception ex )
            {

            }
        }
    }
}
