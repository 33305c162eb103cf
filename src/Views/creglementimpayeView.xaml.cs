/*
 * Shows the payments already recorded against one document and records a new payment for it; the
 * document is picked by a type id and a document id. The constructor stores the amount still due,
 * loads the bank, mode and status lists and fills the grid through remplirgrid. bvalider_Click
 * checks the entered amount against what getrestedoc reads from the document's table. It then
 * saves a creglement and a creglementdet linking it to the document, in one transaction, and
 * either refreshes the grid or closes the window. The withholding checkbox handlers adjust the net
 * amount, and the grid's current item drives deleting and printing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Syncfusion.Windows.Tools.Controls;
using System.Windows.Documents;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32.SafeHandles;
using Galvalia.Localization;
using Galvalia.Model;
using Microsoft.VisualBasic;
using FastReport;
using System.Collections.ObjectModel;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour creglementimpayeView.xaml
    /// </summary>
    public partial class creglementimpayeView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Lazily created by the mycontext property and reused for every read in this window. Saves
        /// and deletes open their own short-lived contexts instead.
        /// </summary>
        private departmentContext _context;
        private int Mytypeid;
        private long? Myjournalcaisseid;
        private long Mydocumentid;
        private long Myclientid;
        /// <summary>
        /// Amount still due when the window opened. It is the baseline the checkbox handlers
        /// subtract the withholding from, so toggling the box always restores the same starting
        /// net.
        /// </summary>
        private decimal Resteapayer;
        private decimal Mytotalttc;
        /// <summary>
        /// Withholding rate, used as a percentage (divided by 100) in the checkbox handlers.
        /// </summary>
        private decimal Tauxrs;
        private decimal retenuetva;
        private DateTime _Mydate;
        private DateTime _Mydateecheance;
        private decimal montantnet;

        protected departmentContext mycontext
        {
            get
            {
                // Creates the context on first access, so it can be read before anything assigns
                // it.
                return this._context ?? (this._context = new departmentContext());
            }
            set
            {
                this._context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public List<creglement> Listedets { get; set; }

        /// <summary>
        /// Optional source document passed in as dynamic. Members such as siteid, droittimbre,
        /// totaltva and retenuetva are resolved only at run time, so a missing member throws when
        /// the line runs.
        /// </summary>
        private dynamic Entity { get; set; }

        public DateTime Mydate
        {
            get
            {
                return _Mydate;
            }
            set
            {
                _Mydate = value;
                RaisePropertyChanged("Mydate");
            }
        }

        public DateTime Mydateecheance
        {
            get
            {
                return _Mydateecheance;
            }
            set
            {
                _Mydateecheance = value;
                RaisePropertyChanged("Mydateecheance");
            }
        }

        /// <summary>
        /// Default site. The constructor replaces it with the entity's siteid when an entity is
        /// supplied.
        /// </summary>
        private int Mysiteid = mydbinit.mysite.siteid;

        public creglementimpayeView(int _Mytypeid, decimal Myreste, Int64 docid, Int64 cltid, decimal _Mytotalttc, decimal _tauxrs, object _entity = null)
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                Mytypeid = _Mytypeid;
                Entity = _entity;
                // With no entity the default site is kept; otherwise the dynamic siteid is used
                // and becomes the siteid of the saved payment.
                Mysiteid = Entity != null ? Entity.siteid : mydbinit.mysite.siteid;
                Mydocumentid = docid;
                Myclientid = cltid;
                this.DataContext = this;
                this.Selectedreglementdet = new creglement();
                // Both the editable net and the baseline start at the remaining amount passed in
                // by the caller.
                Montantnet =Myreste;
                Resteapayer =Myreste;
                Mytotalttc = _Mytotalttc;
                Tauxrs = _tauxrs;
                banques = mydbinit.mycontext.agencebs.ToList();
                // Myjournalcaisseid has no value assigned before this test. The entity's ticket
                // date is used only when a journal id is present and the type is 1; otherwise both
                // dates default to now.
                if(Myjournalcaisseid!=null && Mytypeid == 1)
                {
                    Mydate = Entity.cticketdate;
                    Mydateecheance = Entity.cticketdate;
                }
                else
                {
                    Mydate = DateTime.Now;
                    Mydateecheance = DateTime.Now;
                }
                Lookupmodes = mydbinit.mycontext.modereglements.ToList();
                Lookupstatus = mydbinit.mycontext.statusreglements.ToList();
                mycombobanque.ItemsSource = banques;
                mycombobanque.SelectedValue = Myagencebid;
                mycombobanque.SelectedValuePath = "agencebid";
                mycombobanque.DisplayMemberPath = "libelle";
                // Finds the bank whose id matches Myagencebid. If none matches, item is null,
                // IndexOf returns -1 and the combo shows no selection.
                var item = banques.Where(x => x.agencebid == Myagencebid).FirstOrDefault();
                mycombobanque.SelectedIndex = banques.IndexOf(item);
                // The mode, status and bank ids are copied from the empty creglement created
                // above, so they start at that class's defaults.
                Mymodeid=Selectedreglementdet.modereglementid;
                Mystatusid=Selectedreglementdet.statusreglementid;
                Myagencebid=Selectedreglementdet.agencebid;
                // The withholding checkbox and amount are offered only for type 0; every other
                // type hides them.
                if (Mytypeid != 0)
                {
                    mychkretenue.Visibility = Visibility.Hidden;
                    myretenue.Visibility= Visibility.Hidden;
                }
                remplirgrid();
                // Looks up the client's name for the beneficiary box, skipping clients flagged as
                // counter sales. With no match the box keeps its XAML text.
                var itemc = mycontext.clients.AsNoTracking().Where(x => x.isventecomptoir == false && x.clientid == Myclientid).FirstOrDefault();
                if (itemc != null)
                {
                    txtbeneficiaire.Text = itemc.nom;
                }
            }
            catch (Exception w)
            {
                DXMessageBox.Show(w.Message);
            }
        }
        private void remplirgrid()
        {
            try
            {
                // Starts the list with payments whose own typeid and documentid point at this
                // document.
                Listedets = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.typeid == Mytypeid && x.documentid == Mydocumentid)).ToList();
                // Adds one row per creglementdet allocation linked to this document. Each row is
                // the allocated payment reloaded and stamped with the detail id, the allocated
                // amount and the allocated withholding. Payments saved by bvalider_Click carry
                // documentid 0, so they reach the grid only through this loop.
                foreach (var det in creglementdet.GetcreglementdetInfo(mycontext.creglementdets.AsNoTracking().Where(x => x.typeid == Mytypeid && x.documentid == Mydocumentid)).ToList())
                {
                    var item = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == det.creglementid)).FirstOrDefault();
                    if (item != null)
                    {
                        item.detid = det.creglementdetid;
                        item.montantaffecte = det.montant;
                        item.rsaffecte = det.montantrs;
                        item.documentid = det.documentid;
                        item.typeid = det.typeid;
                        Listedets.Add(item);
                    }
                }
                // For type 0 the withholding rows tied to this invoice are merged in. Each amount
                // is added to the allocated amount of the first row with the same payment and
                // document, and it replaces that row's rsaffecte. A withholding with no matching
                // row is ignored.
                if (Mytypeid == 0)
                {
                    foreach (var det in detcretenue.GetInfo(mycontext.detcretenues.AsNoTracking().Where(x => x.cfactureid != null && x.cfactureid == Mydocumentid)).ToList())
                    {
                        var item = Listedets.Where(x => x.creglementid == det.creglementid && x.documentid == det.cfactureid).FirstOrDefault();
                        if (item != null)
                        {
                            item.montantaffecte = item.montantaffecte + det.montant;
                            item.rsaffecte = det.montant;
                        }
                    }
                }
                
                gridControl.ItemsSource = Listedets;
                // For type 77 the document is itself a payment. The net and remaining amounts are
                // reset to its montantnet minus acompteimpaye, floored at zero: montantnet 500 and
                // acompteimpaye 600 give 0.
                if (Mytypeid == 77)
                {
                    var cmdv=mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Mydocumentid).FirstOrDefault();
                    var ttr = mycontext.creglementdets.AsNoTracking().Where(x => x.typeid == 77 && x.documentid == Mydocumentid).Sum(x => x.montant);
                    var rest = cmdv.montantnet - cmdv.acompteimpaye;
                    // Clamping keeps the proposed amount from going negative when the advance
                    // exceeds the net.
                    if (rest < 0) rest = 0;
                    Montantnet = rest;
                    Resteapayer = rest;
                }

            }
            catch (Exception w)
            {

            }


        }

        public List<agenceb> banques { get; set; }
        public List<statusreglement> Lookupstatus { get; set; }
        public List<modereglement> Lookupmodes { get; set; }

        /// <summary>
        /// Amount the user will pay. The constructor and the checkbox handlers set it, and
        /// bvalider_Click validates it and saves it as montantnet.
        /// </summary>
        public decimal Montantnet { get; set; }
        /// <summary>
        /// Withholding amount computed by the checkbox handlers. bvalider_Click uses it only while
        /// the checkbox is ticked.
        /// </summary>
        public decimal Montantrs { get; set; }
        public virtual creglement Selectedreglementdet { get; set; }
        public virtual depense Selecteddepense { get; set; }

        public bool Showinfocheque { get; set; }
        public int Myagencebid { get; set; }
        public int Mymodeid { get; set; }
        public int Mystatusid { get; set; }


        /// <summary>
        /// Reads the amount to pay from the table selected by Mytypeid: 0 reads cfactures, 1
        /// ctickets, 2 cbls, 3 ccommandes, each using netapayer. Type 77 reads creglements as
        /// montantnet minus acompteimpaye, floored at zero. Any other type, a missing row or an
        /// exception yields 0.
        /// </summary>
        private decimal getrestedoc()
        {
            try
            {
                decimal restedoc = 0;
                if (Mytypeid == 0)
                {
                    var cmdv = mycontext.cfactures.AsNoTracking().Where(x => x.cfactureid == Mydocumentid).FirstOrDefault();
                    if (cmdv != null)
                    {
                        restedoc = cmdv.netapayer;
                    }
                }
                else if (Mytypeid == 1)
                {
                    var cmdv = mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == Mydocumentid).FirstOrDefault();
                    if (cmdv != null)
                    {
                        restedoc = cmdv.netapayer;
                    }
                }
                else if (Mytypeid == 2)
                {
                    var cmdv = mycontext.cbls.AsNoTracking().Where(x => x.cblid == Mydocumentid).FirstOrDefault();
                    if (cmdv != null)
                    {
                        restedoc = cmdv.netapayer;
                    }
                }
                else if (Mytypeid == 3)
                {
                    var cmdv = mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == Mydocumentid).FirstOrDefault();
                    if (cmdv != null)
                    {
                        restedoc = cmdv.netapayer;
                    }
                }
                else if (Mytypeid ==77)
                {
                    var cmdv = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Mydocumentid).FirstOrDefault();
                    if (cmdv != null)
                    {
                        restedoc = cmdv.montantnet- cmdv.acompteimpaye ;
                        if (restedoc < 0) restedoc = 0;
                    }
                }
                return restedoc;
            }
            catch (Exception w)
            {

            }
            return 0;
        }
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Zero or negative amounts are refused before any database access.
                if (Montantnet <= 0)
                {
                    DXMessageBox.Show("Attention ,Montant non valide");
                    return;
                }
                var _restedoc = getrestedoc();
                // The amount may exceed the document's figure by at most 0.1. With a document
                // value of 100, entering 100.05 passes (difference 0.05), but 100.2 is refused
                // (difference 0.2). Because type 77 and unknown types can return 0, any positive
                // amount above 0.1 fails for them.
                var _restetotal = Montantnet - _restedoc;
                if (_restetotal > 0.1M)
                {
                    DXMessageBox.Show("Attention ,Montant non valide");
                    return;
                }


                // Modes 2 and 3 need the number, the owner and the bank name filled in before
                // saving.
                if (Mymodeid >= 2 && Mymodeid <= 3)
                {
                    if (string.IsNullOrEmpty(Selectedreglementdet.numero) || string.IsNullOrEmpty(Selectedreglementdet.agencereglement) || string.IsNullOrEmpty(Selectedreglementdet.raisonreglement))
                    {
                        DXMessageBox.Show("Les champs : Numero ,Propriétaire et Banque Sont obligatoire !", DXMessageBox.MessageBoxType.Error);
                        return;
                    }

                }
                decimal Montantrs = 0;
                decimal montatnt_ = this.Montantnet;
                // When withholding is applied, the gross montant is net plus withholding. A net of
                // 947.515 with a withholding of 52.485 is stored as montant 1000, montantnet
                // 947.515 and montantrs 52.485.
                if (mychkretenue.IsChecked == true )
                {
                    Montantrs = this.Montantrs;
                    montatnt_ = this.Montantnet + this.Montantrs;
                }     
                // A fresh context keeps this insert separate from the read-only context used by
                // the grid.
                using (departmentContext _context = new departmentContext())
                {
                    try
                    {
                        _context.Database.BeginTransaction();
                        creglement _creglement = new creglement()
                        {
                            clientid = Myclientid,
                            siteid = Mysiteid,
                            date = Mydate,
                            echeance = Mydateecheance,
                            montant = montatnt_,
                            montantnet = Montantnet,
                            montantrs= Montantrs,
                            modereglementid = Mymodeid,
                            statusreglementid = Mystatusid,
                            numero = Selectedreglementdet.numero,
                            raisonreglement = Selectedreglementdet.raisonreglement,
                            agencereglement = Selectedreglementdet.agencereglement,
                            telreglement = Selectedreglementdet.telreglement,
                            observation = Selectedreglementdet.observation,
                            description = Selectedreglementdet.description,
                            documentid = 0,
                            typeid = Mytypeid,
                            agencebid = Myagencebid,
                            journalcaisseid=Myjournalcaisseid,
                        };
                        _context.creglements.Add(_creglement);
                        // The first save is needed so the database assigns creglementid before the
                        // allocation row refers to it.
                        _context.SaveChanges();
                        var creglementid = _creglement.creglementid;
                        // The allocation row is what ties the new payment to this document. It
                        // carries the net amount, not the gross.
                        creglementdet _detc = new creglementdet()
                        {
                            clientid = _creglement.clientid,
                            montant = Montantnet,
                             creglementid = creglementid,
                            documentid= Mydocumentid,
                             typeid = Mytypeid,
                             journalcaisseid = Myjournalcaisseid,
                             statusreglementid = Mystatusid,
                        };
                        _context.creglementdets.Add(_detc);
                        _context.SaveChanges();
                        _context.SaveChanges();
                        _context.Database.CommitTransaction();
                    }
                    catch (Exception w)
                    {
                        // Rolls back both inserts if either fails, then rethrows so the outer
                        // handler shows the message.
                        _context.Database.RollbackTransaction();
                        throw;
                    }
                }
                // The remaining amount is read again after saving. While something is still due,
                // the window stays open with a refreshed grid; otherwise it closes.
                var _ttl = getrestedoc();
                if(_ttl > 0)
                {
                    remplirgrid();
                }
                else
                {
                    this.Close();
                }

            }
            catch (Exception v)
            {
                DXMessageBox.Show(v.Message);
            }


        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reloads the mode and status lists already fetched in the constructor, then puts
                // the cursor in the amount box.
                Lookupmodes = mydbinit.mycontext.modereglements.ToList();
                Lookupstatus = mydbinit.mycontext.statusreglements.ToList();
                mymontant.Focus();
            }
            catch (Exception w)
            {

            }

        }
        private void ComboBoxAdv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void ComboBoxAdv_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Mode 1 forces status id 2 and the second status entry; every other mode forces
                // status 1 and the first entry. The cheque details group is shown only for modes
                // above 1, the same modes that bvalider_Click checks for required fields.
                if (Mymodeid == 1)
                {
                    Mystatusid = 2;
                        mycombostatus.SelectedIndex = 1;
                }
                else
                {
                     Mystatusid =1;
                        mycombostatus.SelectedIndex=0;
                }
                mygroup.Visibility = Mymodeid > 1 ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception w)
            {

            }

        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves focus to the next control. Marking it handled stops the key from
                // being processed further.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                    if (elementWithFocus != null)
                        elementWithFocus.MoveFocus(request);
                    e.Handled = true;
                }
            }
            catch (Exception w)
            {

            }
        }

        /// <summary>
        /// Reads IsChecked rather than relying on which event fired, so it behaves the same as the
        /// Unchecked handler.
        /// </summary>
        private void mychkretenue_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mychkretenue.IsChecked == true)
                {
                    // Withholding applies only to type 0 with a positive total. It is (total minus
                    // stamp duty) times the rate / 100, plus total VAT times the VAT withholding
                    // rate / 100. Total 1000, stamp 1, rate 1.5, VAT 150 and VAT rate 25 give
                    // 14.985 + 37.5 = 52.485.
                    var retenue = Mytypeid == 0 && Mytotalttc > 0 ? ((Mytotalttc - Entity.droittimbre) * Tauxrs) / 100 + (Entity.totaltva * Entity.retenuetva) / 100 : 0;
                    myretenue.Visibility = Visibility.Visible;
                    Montantrs = retenue;
                    myretenue.Value = Montantrs;
                    // Net is always recomputed from Resteapayer, not from the current Montantnet,
                    // so repeated toggling does not compound. The editor value is set explicitly
                    // alongside the property.
                    this.Montantnet = this.Resteapayer - Montantrs;
                    mymontant.Value = this.Montantnet;
                }
                else
                {
                    // Unticking clears the withholding and restores the full remaining amount.
                    this.Montantrs = 0;
                    myretenue.Visibility = Visibility.Hidden;
                    myretenue.Value = 0;
                    this.Montantnet = this.Resteapayer;
                    mymontant.Value = this.Montantnet;
                }
            }
            catch (Exception w)
            {

            }
        }
        /// <summary>
        /// Same logic as the Checked handler, keyed on IsChecked, so either event leaves the
        /// amounts consistent with the checkbox state.
        /// </summary>
        private void mychkretenue_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mychkretenue.IsChecked == true)
                {
                    var retenue = Mytypeid == 0 && Mytotalttc > 0 ? ((Mytotalttc - Entity.droittimbre) * Tauxrs) / 100 + (Entity.totaltva * Entity.retenuetva) / 100 : 0;
                    myretenue.Visibility = Visibility.Visible;
                    Montantrs = retenue;
                    myretenue.Value = Montantrs;
                    this.Montantnet = this.Resteapayer - Montantrs;
                    mymontant.Value = this.Montantnet;
                }
                else
                {
                    this.Montantrs = 0;
                    myretenue.Visibility = Visibility.Hidden;
                    myretenue.Value = 0;
                    this.Montantnet = this.Resteapayer;
                    mymontant.Value = this.Montantnet;
                }
            }
            catch (Exception w)
            {

            }
        }
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                KeyboardManager.LaunchOnScreenKeyboard();
            }
            catch (Exception w)
            {

            }
        }

        /// <summary>
        /// Row selected in the grid, kept up to date by gridControl_CurrentItemChanged and used by
        /// delete and print.
        /// </summary>
        public creglement MyCurrentItem { get; set; }
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem == null) return;
                // Users whose rights carry notdeletereglement cannot delete; the check happens
                // before confirmation.
                if (mydbinit.CurrentUserdroit.notdeletereglement == true)
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo)  == MessageBoxResult.No) return;
                using (departmentContext _context = new departmentContext())
                {
                    try
                    {
                        _context.Database.BeginTransaction();
                        // Withholding rows are deleted before the payment itself. The id is passed
                        // as a parameter placeholder rather than spliced into the SQL text. Both
                        // deletes share one transaction.
                        _context.Database.ExecuteSqlRaw("delete from cretenues  where  creglementid={0} ", MyCurrentItem.creglementid);
                        _context.Database.ExecuteSqlRaw("delete from creglements  where  creglementid={0} ", MyCurrentItem.creglementid);
                        _context.SaveChanges();
                        _context.Database.CommitTransaction();
                    }
                    catch (Exception w)
                    {
                        // On failure the deletes are rolled back and the error is not shown. The
                        // grid is still refreshed afterwards.
                        _context.Database.RollbackTransaction();
                    }
                }
                remplirgrid();
            }
            catch (Exception w)
            {

            }
        }

        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem != null)
                {
                    // Rows that are not creglement give null through the as cast, which disables
                    // delete and print.
                    MyCurrentItem = gridControl.CurrentItem as creglement;
                }
                else
                {
                    MyCurrentItem = null;
                }
            }
            catch (Exception w)
            {

            }
        }
        public void Printretenue()
        {
            try
            {
                if (MyCurrentItem == null) return;
                // The withholding certificate is printed only for type 0 documents.
                if (Mytypeid != 0) return;
                mycalcul.PrintMyCretenue(MyCurrentItem);
            }
            catch (Exception G)
            {
                MessageBox.Show(G.Message);
            }
        }
        private void Printrecu()
        {
            try
            {
                if (MyCurrentItem == null) return;
                // Selectedreglementdet is created in the constructor, so this check only stops
                // printing if it was later cleared.
                if (Selectedreglementdet == null) return;
  
                // The receipt uses a fresh copy of the selected payment from the database, not the
                // grid row, so allocation fields set in remplirgrid are not carried over.
                var item = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == MyCurrentItem.creglementid)).FirstOrDefault();
                if (item != null)
                {
                    // Rounds the net to three decimals so the printed figure matches the amount in
                    // words built on the next line.
                    item.montantnet = Math.Round(creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == MyCurrentItem.creglementid)).FirstOrDefault().montantnet,3);
                }
                // The same rounded net is converted to words and passed to the report as its text
                // parameter.
                string _mymt = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == MyCurrentItem.creglementid)).FirstOrDefault().montantnet,3));
                Report r = new FastReport.Report();
                MyMasterObjectSource ds = new MyMasterObjectSource();
                ObservableCollection<creglement> list = new ObservableCollection<creglement>();
                list.Add(item);
                ds.creglements = list;
                ds.paramstring = _mymt;
                // The report named recucreglement receives a one-item payment list and the
                // amount-in-words string.
                mycalcul.ShowReport(ds, "recucreglement");
            }
            catch (Exception G)
            {
                MessageBox.Show(G.Message);
            }
        }

        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            
        }

        private void btaddrow_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            // Prints the receipt for the selected row.
            Printrecu();
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            // Prints the withholding certificate for the selected row; types other than 0 are
            // skipped inside Printretenue.
            Printretenue();
        }

        private void btdeleterowClick(object sender, RoutedEventArgs e)
        {

        }
    }
}
