/*
 * Records a customer payment (creglement) against one document of the kind picked by Mytypeid,
 * shows the payments already tied to that document, and can delete or print them. The constructor
 * stores the caller's document data in fields, loads lookup lists and fills the grid through
 * remplirgrid. bvalider_Click checks the entered amount against getrestedoc and writes the header,
 * its allocation lines and any withholding rows in one transaction on a fresh departmentContext.
 * When lettrageauto is on, it spreads any surplus over the client's other open documents. It then
 * reloads the grid or closes the window. Delete and the three print actions work on MyCurrentItem,
 * which follows the grid's current row.
 */
namespace Galvalia.Views
{
    using Galvalia.Localization;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Grid;
    using FastReport;
    using Galvalia.Model;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Syncfusion.Windows.Tools.Controls;
    using DevExpress.Xpf.Editors;
    public partial class reglementwindow : Window , INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; stays null until the getter first needs a context.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Context for this window's reads: the grid, remaining amounts, clients, devises, caisses
        /// and journals. The save and delete handlers open their own departmentContext in a using
        /// block, so their transactions and disposal are separate from this one.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                // The ?? with assignment creates the context on first read and returns the same
                // instance afterwards. Setting the property to null makes the next read create a
                // new one.
                return _context ?? (_context = new departmentContext());
            }

            set
            {
                _context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies bindings only when a handler is attached. DataContext is this window, so XAML
        /// bindings to the notifying properties refresh through here.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Rows shown in gridControl, rebuilt on each remplirgrid call. The property raises no
        /// change notification, and a List does not report adds, so remplirgrid hands the new list
        /// to the grid directly.
        /// </summary>
        public List<creglement> Listedets { get; set; }

        /// <summary>
        /// Document kind: 0 to 3 pick the cfactures, ctickets, cbls or ccommandes table in
        /// getrestedoc and in automatic allocation. 0 also enables withholding rows, and 1 enables
        /// the journalcaisse link.
        /// </summary>
        int Mytypeid = 0;
        /// <summary>
        /// Document object passed by the caller. Because it is dynamic, members such as
        /// journalcaisseid, siteid, retenuetva, cticketdate, deviseid, droittimbre and totaltva are
        /// bound at run time. A member missing from the passed object throws when the line that
        /// reads it runs.
        /// </summary>
        dynamic Entity {get;set;}
        /// <summary>
        /// Set only for type 1 with a non-null entity. It is copied onto the new creglement and its
        /// main creglementdet, and after a save it decides whether the journal is recalculated.
        /// </summary>
        long? Myjournalcaisseid = default(long?) ;
        /// <summary>
        /// Myreste is the amount still due; it seeds both Montantnet (editable) and Resteapayer
        /// (kept for recomputing after the withholding checkbox changes). _Mytotalttc and _tauxrs
        /// feed the withholding formula, and docid and cltid scope every query in the window.
        /// </summary>
        public reglementwindow(int _Mytypeid, decimal Myreste, long docid, long cltid, decimal _Mytotalttc, decimal _tauxrs, object _entity = null)
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                Mytypeid = _Mytypeid;
                Entity = _entity;
                // With a dynamic Entity the whole conditional is evaluated at run time. Types
                // other than 1, or a null entity, give null.
                Myjournalcaisseid = _Mytypeid == 1 && Entity != null ? Entity.journalcaisseid : null;
                // Falls back to the global site when no document object is supplied; this
                // overwrites the field initializer below.
                Mysiteid = Entity != null ? Entity.siteid : mydbinit.mysite.siteid;
                Mydocumentid = docid;

                Myclientid = cltid;


                DataContext = this;
                // Blank creglement that collects the cheque and description fields the form binds
                // to. Its default ids also supply the first mode, status and bank values a few
                // lines down.
                this.Selectedreglementdet = new creglement();
                Montantnet = Myreste;
                Resteapayer = Myreste;
                Mytotalttc = _Mytotalttc;
                Tauxrs = _tauxrs;
                // Entity is dereferenced for invoices, so type 0 needs a non-null entity. A null
                // entity throws here, and the outer catch then shows the error and disables the
                // window so no payment is saved from a partly initialised one.
                retenuetva = Mytypeid == 0 ? Entity.retenuetva : 0;
                // Lookups come from mydbinit.mycontext, the shared global context, not from this
                // window's mycontext.
                banques = mydbinit.mycontext.agencebs.ToList();
                Lookupmodes = mydbinit.mycontext.modereglements.ToList();
                Lookupstatus = mydbinit.mycontext.statusreglements.ToList();
                this.mycombobanque.ItemsSource = banques;
                // The combo is filled and matched against the current Myagencebid. When no bank
                // matches, FirstOrDefault yields null and IndexOf(null) returns -1, which leaves
                // the combo with no selection.
                this.mycombobanque.SelectedValue = Myagencebid;
                this.mycombobanque.SelectedValuePath = "agencebid";
                this.mycombobanque.DisplayMemberPath = "libelle";
                var selecteditem = banques.Where(x => x.agencebid == Myagencebid).FirstOrDefault();
                this.mycombobanque.SelectedIndex = banques.IndexOf(selecteditem);
                // Mode, status and bank start from whatever a new creglement holds by default. The
                // combo handlers and bindings change them later.
                Mymodeid = this.Selectedreglementdet.modereglementid;
                Mystatusid = this.Selectedreglementdet.statusreglementid;
                Myagencebid = this.Selectedreglementdet.agencebid;
                // faire test s'il y une journalcaisse affectée au réglement
                if (Myjournalcaisseid.HasValue && Mytypeid==1)
                {
                    // A ticket tied to a cash journal takes the ticket's date as both payment date
                    // and due date, instead of today.
                    this.Mydate = Entity.cticketdate;
                    this.Mydateecheance = Entity.cticketdate;
                    // Preselects the bank of the site's caisse. With no OrderBy, if a site has
                    // several caisses, which one is taken depends on database order.
                    var maCaisse1 = mycontext.caisses.Where(x => x.siteid==Mysiteid).FirstOrDefault();
                    if (maCaisse1 != null)
                    {
                        this.Myagencebid = maCaisse1.agencebid;
                        var selecteditems = banques.Where(x => x.agencebid == Myagencebid).FirstOrDefault();
                        this.mycombobanque.SelectedIndex = banques.IndexOf(selecteditems);
                    }
                }
                else
                {
                    this.Mydate = DateTime.Now;
                    this.Mydateecheance = DateTime.Now;
                }
                // Withholding inputs are hidden for every type except 0, so Montantrs stays 0
                // unless a type-0 document is being paid.
                if (Mytypeid != 0)
                {
                    this.mychkretenue.Visibility = Visibility.Hidden;
                    this.myretenue.Visibility = Visibility.Hidden;
                }
                remplirgrid();
               // Fills the beneficiary with the client's name. Clients with isventecomptoir set
               // are excluded, so for them the field stays empty.
               client myclient = mycontext.clients.AsNoTracking().Where(x => x.isventecomptoir == false &&  x.clientid == this.Myclientid).FirstOrDefault();

                if (myclient != null)
                {
                    this.txtbeneficiaire.Text = myclient.nom;
                } 
                // Isolated in its own try so that a null entity, or one without deviseid, leaves
                // Mydeviseid null without disabling the window.
                try
                {
                    this.Mydeviseid = Entity.deviseid;
                }
                catch (Exception EX) { }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                this.IsEnabled = false;
            }

        }

        /// <summary>
        /// Loaded once from mycontext on the first read, without tracking. Assigning a different
        /// collection replaces it and notifies; assigning the same reference does nothing.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<devise> _Lookupdevises;
        public System.Collections.ObjectModel.ObservableCollection<devise> Lookupdevises
        {
            get
            {
                if (_Lookupdevises == null)
                {
                    _Lookupdevises = new System.Collections.ObjectModel.ObservableCollection<devise>(
                        this.mycontext.devises.AsNoTracking().ToList());
                }
                return _Lookupdevises;
            }

            set
            {
                if (_Lookupdevises == value)
                    return;

                _Lookupdevises = value;
                this.RaisePropertyChanged("Lookupdevises");
            }
        }

        public int? _Mydeviseid;
        /// <summary>
        /// Currency written to the new creglement as deviseid; null when the document object
        /// supplied none.
        /// </summary>
        public int? Mydeviseid
        {
            get
            {
                return _Mydeviseid;
            }

            set
            {
                if (_Mydeviseid == value)
                    return;

                _Mydeviseid = value;
                this.RaisePropertyChanged("Mydeviseid");
            }
        }



        /// <summary>
        /// Builds the grid rows from two sources. The first is creglements whose own typeid and
        /// documentid match this document. The second is creglements reached through creglementdet
        /// allocation lines for it, each copy carrying that line's amounts. Any exception is
        /// swallowed before the grid is reassigned, so the grid keeps its previous rows.
        /// </summary>
        private void remplirgrid()
        {
            try
            {
                // Headers saved by bvalider_Click carry documentid 0, so they are not found here.
                // They reach the grid only through their allocation lines below.
                Listedets = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.typeid == this.Mytypeid && x.documentid == this.Mydocumentid)).ToList();
                foreach (creglementdet det in creglementdet.GetcreglementdetInfo(mycontext.creglementdets.AsNoTracking()
                    .Where(x => x.typeid == this.Mytypeid && x.documentid == this.Mydocumentid)).ToList())
                {
                    // One query per allocation line. A payment with several lines on this document
                    // yields several rows, each showing its own share.
                    creglement dec = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x =>x.creglementid == det.creglementid)).FirstOrDefault();
                    if (dec != null)
                    {
                        // Overwrites the copy's fields with the line's values, so the row shows
                        // the amount allocated to this document rather than the payment total.
                        dec.detid = det.creglementdetid;
                        dec.montantaffecte = det.montant;
                        dec.rsaffecte = det.montantrs;
                        dec.documentid = det.documentid;
                        dec.typeid = det.typeid;
                        Listedets.Add(dec);
                    }
                }
                // For type 0, withholding lines recorded against this document are folded into the
                // matching row. For example, a row with montantaffecte 950 and a detcretenue of 50
                // becomes 1000, and rsaffecte becomes 50.
                if(this.Mytypeid==0)
                {
                    foreach (detcretenue detr in detcretenue.GetInfo(mycontext.detcretenues.AsNoTracking()
                        .Where(x=>x.cfactureid!=null && x.cfactureid == Mydocumentid)).ToList())
                    {
                        // transférer le montant
                        var itemm=Listedets.Where( x=>x.creglementid==detr.creglementid && x.documentid==detr.cfactureid)
                            .FirstOrDefault();
                        // Only the first row matching creglementid and document gets the
                        // withholding. rsaffecte is replaced rather than added to.
                        if(itemm!=null)
                        {
                            itemm.montantaffecte += detr.montant;
                            itemm.rsaffecte =detr.montant;
                        }

                    }
                }
                // Reassigning ItemsSource is what makes the grid show the rebuilt list.
                this.gridControl.ItemsSource = Listedets;
            }
            catch (Exception ex) { }


        }

        /// <summary>
        /// Bank list used by the combo and by the caisse preselection; loaded once in the
        /// constructor.
        /// </summary>
        public    List<agenceb> banques { get; set; }
        public    List<statusreglement> Lookupstatus { get; set; }
        public    List<modereglement> Lookupmodes { get; set; }
        /// <summary>
        /// Net amount paid now. It starts at the remaining amount, and the checkbox handlers lower
        /// it by Montantrs. Its setter does not notify, so those handlers push the value into
        /// mymontant themselves.
        /// </summary>
        public decimal Montantnet { get; set; }
        /// <summary>
        /// Withholding amount; it counts only when mychkretenue is checked at save time.
        /// </summary>
        public decimal Montantrs { get; set; }
        public virtual creglement Selectedreglementdet { get; set; }
        public virtual depense Selecteddepense { get; set; }
        /// <summary>
        /// Mode of payment id. Modes 2 and 3 require cheque fields on save, mode 1 forces status 2,
        /// and only mode 3 payments print as a traite.
        /// </summary>
        public bool Showinfocheque { get; set; }
        public int Myagencebid { get; set; }
        public int Mymodeid { get; set; }
        public int Mystatusid { get; set; }
        long Mydocumentid = 0;
        long Myclientid = 0;
        /// <summary>
        /// Amount due as passed to the constructor. The checkbox handlers rebuild Montantnet from
        /// it, so repeated toggles don't compound.
        /// </summary>
        decimal Resteapayer=0;
        decimal Mytotalttc = 0;
        /// <summary>
        /// Withholding rate in percent: 1.5 means 1.5 %.
        /// </summary>
        decimal Tauxrs = 0;
        decimal retenuetva = 0;
        /// <summary>
        /// Default site, replaced in the constructor when a document object is supplied.
        /// </summary>
        int Mysiteid = mydbinit.mysite.siteid;
        public System.DateTime _Mydate;
        /// <summary>
        /// Payment date, written to the new creglement and any cretenue.
        /// </summary>
        public System.DateTime Mydate
        {
            get
            {
                return _Mydate;
            }

            set
            {
                _Mydate = value;
                this.RaisePropertyChanged("Mydate");
            }
        }

        public System.DateTime _Mydateecheance;
        /// <summary>
        /// Due date, written as echeance on the new creglement.
        /// </summary>
        public System.DateTime Mydateecheance
        {
            get
            {
                return _Mydateecheance;
            }

            set
            {
                _Mydateecheance = value;
                this.RaisePropertyChanged("Mydateecheance");
            }
        }
        // Chercher le doc est voir si le reglement depasse sa valeur net à payer
        private decimal getrestedoc()
        {
            try
            {
                decimal MRestdec = 0;
                if (Mytypeid == 0)
                {
                    var itemfact = mycontext.cfactures.AsNoTracking().Where(x => x.cfactureid == this.Mydocumentid).FirstOrDefault();
                    if (itemfact != null)
                    {
                        MRestdec = itemfact.netapayer;
                    }
                }
                else if (Mytypeid == 1)
                {
                    var itemfact = mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == this.Mydocumentid).FirstOrDefault();
                    if (itemfact != null)
                    {
                        MRestdec = itemfact.netapayer;
                    }
                }
                else if (Mytypeid == 2)
                {
                    var itemfact = mycontext.cbls.AsNoTracking().Where(x => x.cblid == this.Mydocumentid).FirstOrDefault();
                    if (itemfact != null)
                    {
                        MRestdec = itemfact.netapayer;
                    }
                }
                else if (Mytypeid == 3)
                {
                    var itemfact = mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == this.Mydocumentid).FirstOrDefault();
                    if (itemfact != null)
                    {
                        MRestdec = itemfact.netapayer;
                    }
                }
                return MRestdec;

            }
            catch (Exception ex)
            {

            }
            return 0;
        }
        /// <summary>
        /// Validates the form, saves the payment in a transaction, optionally allocates any surplus
        /// to other documents, refreshes the cash journal for tickets, then reloads the grid or
        /// closes.
        /// </summary>
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Zero or negative amounts are refused before anything touches the database.
                if (this.Montantnet <= 0)
                {
                    DXMessageBox.Show("Attention ,Montant non valide");
                    return;
                }
                // Surplus is the amount entered minus the document's net due. Paying 1200 on a
                // document due 1000 gives 200. When getrestedoc returns 0, the whole amount counts
                // as surplus.
                decimal mytotally = getrestedoc();
                decimal mynonaffecte = this.Montantnet - mytotally;
                // Surplus above the 0.1 tolerance is refused only for users whose right
                // notacceptnonaffecte is set.
                if (mynonaffecte > 0.1m && mydbinit.CurrentUserdroit.notacceptnonaffecte)
                {
                    DXMessageBox.Show("Attention ,Montant non valide");
                    return;
                }
                // Modes 2 and 3 require numero, agencereglement and raisonreglement, shown to the
                // user as Numero, Banque and Propriétaire.
                if (this.Mymodeid >= 2 && this.Mymodeid <= 3)
                {
                    if (string.IsNullOrEmpty(Selectedreglementdet.numero)
                        || string.IsNullOrEmpty(Selectedreglementdet.agencereglement)
                        || string.IsNullOrEmpty(Selectedreglementdet.raisonreglement)
                        )
                    {
                        DXMessageBox.Show("Les champs : Numero ,Propriétaire et Banque Sont obligatoire !", DXMessageBox.MessageBoxType.Error);
                        return;
                    }
                }

                // faire test sur les retenues à la source
                decimal myretenuedec = 0;
                // Withholding is added on top: with Montantnet 950 and Montantrs 50, the header
                // stores montant 1000, montantnet 950 and montantrs 50. With the box unchecked,
                // montant equals Montantnet.
                decimal mymontant = this.Montantnet;
                if (this.mychkretenue.IsChecked == true)
                {
                    myretenuedec = this.Montantrs;
                    mymontant = this.Montantnet + myretenuedec;
                }
                // Picks the branch. A surplus above 0.1 records nonaffecte and allocates only the
                // document's net due to it. Otherwise the whole net amount goes to this document.
                var restfinal = mynonaffecte;
                decimal montantdet = 0;
                using (departmentContext mydepartemntcontext = new departmentContext())
                {
                    try
                    {
                        // Every SaveChanges until the commit runs inside this transaction. An
                        // exception rolls all of them back, including the generated ids.
                        mydepartemntcontext.Database.BeginTransaction();
                        if (restfinal > 0.1m)
                        {
                            // The header is not tied to the document by documentid (0). The
                            // creglementdet lines added after it carry the link.
                            var entityretenue = mydepartemntcontext.creglements.Add(new creglement()
                            {
                                clientid = this.Myclientid,
                                siteid = Mysiteid,
                                date = this.Mydate,
                                echeance = this.Mydateecheance,
                                montant = mymontant,
                                montantnet = this.Montantnet,
                                montantrs = myretenuedec,
                                nonaffecte =  restfinal,
                                modereglementid = this.Mymodeid,
                                statusreglementid = this.Mystatusid,
                                numero = this.Selectedreglementdet.numero,
                                raisonreglement = this.Selectedreglementdet.raisonreglement,
                                agencereglement = this.Selectedreglementdet.agencereglement,
                                telreglement = this.Selectedreglementdet.telreglement,
                                observation = this.Selectedreglementdet.observation,
                                description = this.Selectedreglementdet.description,
                                documentid = 0,
                                typeid = this.Mytypeid,
                                agencebid = this.Myagencebid,
                                journalcaisseid=Myjournalcaisseid,
                            deviseid= Mydeviseid
                            });

                            // Saving here fills the generated creglementid on
                            // entityretenue.Entity, which the withholding and allocation rows
                            // below need.
                            mydepartemntcontext.SaveChanges();
                            if (Mytypeid==0 && myretenuedec>0)
                            {
                                // Rebuilds the gross base from the withheld amount. With 15
                                // withheld at Tauxrs 1.5 the base is 15 / 0.015 = 1000. A rate of
                                // 0 yields 0 instead of dividing by zero.
                                var mybrut = Tauxrs > 0 ? (myretenuedec / (Tauxrs / 100)) : 0;
                                var myentityretenue=mydepartemntcontext.cretenues.Add(new cretenue() {
                                    clientid = this.Myclientid,
                                    agencebid = this.Myagencebid,
                                    date = this.Mydate,
                                    montantbrut = mybrut,
                                    tauxrs = Tauxrs,
                                    montant = myretenuedec,
                                    creglementid= entityretenue.Entity.creglementid,
                                    multipleid = entityretenue.Entity.creglementid,
                                    statusreglementid = entityretenue.Entity.statusreglementid
                                });
                                // Needed so that cretenueid is generated before the detcretenue
                                // line that points to it is added.
                                mydepartemntcontext.SaveChanges();
                                mydepartemntcontext.detcretenues.Add(new detcretenue()
                                {
                                    cretenueid= myentityretenue.Entity.cretenueid,
                                    clientid = this.Myclientid,
                                    montantbrut = mybrut,
                                    tauxrs = Tauxrs,
                                    montant = myretenuedec,
                                    cfactureid = Mydocumentid,
                                    statusreglementid=myentityretenue.Entity.statusreglementid,
                                    creglementid =myentityretenue.Entity.creglementid
                                });
                            }
                            long idcreglement = entityretenue.Entity.creglementid;
                            // The share for this document is the net amount minus surplus, i.e.
                            // its net due: 1200 - 200 = 1000.
                            montantdet = this.Montantnet - restfinal;
                            mydepartemntcontext.creglementdets.Add(new creglementdet()
                            {
                                clientid = entityretenue.Entity.clientid,
                                montant = montantdet,
                                creglementid = idcreglement,
                                documentid = Mydocumentid,
                                typeid = Mytypeid,
                                journalcaisseid=Myjournalcaisseid
                            });
                            mydepartemntcontext.SaveChanges();
                            // With lettrageauto the surplus is spread over the client's unpaid
                            // documents of the same type, oldest date first, then by number.
                            // Without it, the full surplus stays as nonaffecte.
                            if (mydbinit.CurrentUserdroit.lettrageauto)
                            {
                                // faire lettrage anto
                                decimal resttotally = restfinal;
                                // trouver les doc qui ne sont pas reglée
                                switch (Mytypeid)
                                {
                                    case 0:
                                        // Documents count as open when netapayer rounded to 3
                                        // decimals exceeds 0.001. Each one takes all of its net
                                        // due while the surplus exceeds it. The first one that the
                                        // remainder doesn't exceed takes the rest and ends the
                                        // loop. Surplus 200 over documents due 150 and 80 gives
                                        // lines of 150 and 50, with 0 left.
                                        foreach (cfacture entity in mydepartemntcontext.cfactures.Where(x => x.clientid == Myclientid && Math.Round(x.netapayer,3) > 0.001m).OrderBy(x => x.cfacturedate).ThenBy(x=>x.cfacturenumero).ToList())
                {
                                            // Strict comparison: a remainder exactly equal to a
                                            // document's due goes to the else branch, which
                                            // allocates it and stops with 0 left.
                                            if (resttotally > entity.netapayer)
                                            {
                                                mydepartemntcontext.creglementdets.Add(new creglementdet()
                                                {
                                                    clientid = entityretenue.Entity.clientid,
                                                    montant = entity.netapayer,
                                                    creglementid = idcreglement,
                                                    documentid = entity.cfactureid,
                                                    typeid = Mytypeid,
                                                    statusreglementid = this.Mystatusid,
                                                });
                                                resttotally -= entity.netapayer;
                                            }
                                            else
                                            {
                                                mydepartemntcontext.creglementdets.Add(new creglementdet()
                                                {
                                                    clientid = entityretenue.Entity.clientid,
                                                    montant = resttotally,
                                                    creglementid = idcreglement,
                                                    documentid = entity.cfactureid,
                                                    typeid = Mytypeid,
                                                    statusreglementid = this.Mystatusid,

                                                });
                                                resttotally = 0;
                                                break;
                                            }
                                        }
                                        break;
                                    case 1:
                                        // Same allocation rule over the client's ctickets, ordered
                                        // by ticket date then number.
                                        foreach (cticket entity in mydepartemntcontext.ctickets.Where(x => x.clientid == Myclientid && Math.Round(x.netapayer,3) > 0.001m).OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero).ToList())
                                        {
                                            if (resttotally > entity.netapayer)
                                            {
                                                mydepartemntcontext.creglementdets.Add(new creglementdet()
                                                {
                                                    clientid = entityretenue.Entity.clientid,
                                                    montant = entity.netapayer,
                                                    creglementid = idcreglement,
                                                    documentid = entity.cticketid,
                                                    typeid = Mytypeid,
                                                    statusreglementid = this.Mystatusid,
                                                });
                                                resttotally -= entity.netapayer;
                                            }
                                            else
                                            {
                                                mydepartemntcontext.creglementdets.Add(new creglementdet()
                                                {
                                                    clientid = entityretenue.Entity.clientid,
                                                    montant = resttotally,
                                                    creglementid = idcreglement,
                                                    documentid = entity.cticketid,
                                                    typeid = Mytypeid,
                                                    statusreglementid = this.Mystatusid,

                                                });
                                                resttotally = 0;
                                                break;
                                            }
                                        }
                                        break;
                                    case 2:
                                        // Same allocation rule over the client's cbls, ordered by
                                        // date then number.
                                        foreach (cbl entity in mydepartemntcontext.cbls.Where(x => x.clientid == Myclientid && Math.Round(x.netapayer,3) > 0.001m).OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero).ToList())
                                        {
                                            if (resttotally > entity.netapayer)
                                            {
                                                mydepartemntcontext.creglementdets.Add(new creglementdet()
                                                {
                                                    clientid = entityretenue.Entity.clientid,
                                                    montant = entity.netapayer,
                                                    creglementid = idcreglement,
                                                    documentid = entity.cblid,
                                                    typeid = Mytypeid,
                                                    statusreglementid = this.Mystatusid,
                                                });
                                                resttotally -= entity.netapayer;
                                            }
                                            else
                                            {
                                                mydepartemntcontext.creglementdets.Add(new creglementdet()
                                                {
                                                    clientid = entityretenue.Entity.clientid,
                                                    montant = resttotally,
                                                    creglementid = idcreglement,
                                                    documentid = entity.cblid,
                                                    typeid = Mytypeid,
                                                    statusreglementid = this.Mystatusid,

                                                });
                                                resttotally = 0;
                                                break;
                                            }
                                        }
                                        break;
                                    case 3:
                                        // Same allocation rule over the client's ccommandes,
                                        // ordered by date then number.
                                        foreach (ccommande entity in mydepartemntcontext.ccommandes.Where(x => x.clientid == Myclientid && Math.Round(x.netapayer,3) > 0.001m).OrderBy(x => x.ccommandedate).ThenBy(x => x.ccommandenumero).ToList())
                                        {
                                            if (resttotally > entity.netapayer)
                                            {
                                                mydepartemntcontext.creglementdets.Add(new creglementdet()
                                                {
                                                    clientid = entityretenue.Entity.clientid,
                                                    montant = entity.netapayer,
                                                    creglementid = idcreglement,
                                                    documentid = entity.ccommandeid,
                                                    typeid = Mytypeid,
                                                    statusreglementid = this.Mystatusid,
                                                });
                                                resttotally -= entity.netapayer;
                                            }
                                            else
                                            {
                                                mydepartemntcontext.creglementdets.Add(new creglementdet()
                                                {
                                                    clientid = entityretenue.Entity.clientid,
                                                    montant = resttotally,
                                                    creglementid = idcreglement,
                                                    documentid = entity.ccommandeid,
                                                    typeid = Mytypeid,
                                                    statusreglementid = this.Mystatusid,

                                                });
                                                resttotally = 0;
                                                break;
                                            }
                                        }
                                        break;
                                }
                                // Saves the allocation lines, then rewrites the header's
                                // nonaffecte with what the loop left. That amount is 0 when open
                                // documents absorbed the whole surplus.
                                mydepartemntcontext.SaveChanges();
                                // This local Entity hides the window's dynamic Entity inside this
                                // block. Marking the row Modified makes SaveChanges write all its
                                // columns, not just nonaffecte.
                                creglement Entity = mydepartemntcontext.creglements.Where(x => x.creglementid == idcreglement &&
                        x.clientid == this.Myclientid).FirstOrDefault();
                                Entity.nonaffecte = resttotally;
                                mydepartemntcontext.creglements.Attach(Entity);
                                mydepartemntcontext.Entry(Entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                mydepartemntcontext.SaveChanges();
                            }
                        }
                        else
                        {
                            // faire ajout sereglement             
                            var entityretenue = mydepartemntcontext.creglements.Add(new creglement()
                            {
                                clientid = this.Myclientid,
                                siteid = Mysiteid,
                                date = this.Mydate,
                                echeance = this.Mydateecheance,
                                montant = mymontant,
                                montantnet = this.Montantnet,
                                montantrs = myretenuedec,
                                modereglementid = this.Mymodeid,
                                statusreglementid = this.Mystatusid,
                                numero = this.Selectedreglementdet.numero,
                                raisonreglement = this.Selectedreglementdet.raisonreglement,
                                agencereglement = this.Selectedreglementdet.agencereglement,
                                telreglement = this.Selectedreglementdet.telreglement,
                                observation = this.Selectedreglementdet.observation,
                                description = this.Selectedreglementdet.description,
                                documentid = 0,
                                typeid = this.Mytypeid,
                                agencebid = this.Myagencebid,
                                journalcaisseid = Myjournalcaisseid,
                                deviseid = Mydeviseid
                            });
                            // Generates creglementid for the allocation line and the withholding
                            // rows that follow.
                            mydepartemntcontext.SaveChanges();
                            long idcreglement = entityretenue.Entity.creglementid;
                            montantdet = this.Montantnet;
                            mydepartemntcontext.creglementdets.Add(new creglementdet()
                            {
                                clientid = entityretenue.Entity.clientid,
                                montant = montantdet,
                                creglementid=idcreglement,
                                documentid = Mydocumentid,
                                typeid = Mytypeid,
                                journalcaisseid = Myjournalcaisseid,
                                statusreglementid = this.Mystatusid
                                ,
                            });
                            // Same withholding rows as in the surplus branch. The allocation line
                            // added just above is written by the SaveChanges inside this block, or
                            // otherwise by the final one.
                            if (Mytypeid==0 && myretenuedec > 0)
                            {
                                var mybrut = Tauxrs > 0 ? (myretenuedec / (Tauxrs / 100)) : 0;
                                var myentityretenue = mydepartemntcontext.cretenues.Add(new cretenue()
                                {
                                    clientid = this.Myclientid,
                                    agencebid = this.Myagencebid,
                                    date = this.Mydate,
                                    montantbrut = mybrut,
                                    tauxrs = Tauxrs,
                                    montant = myretenuedec,
                                    creglementid = entityretenue.Entity.creglementid,
                                    multipleid = entityretenue.Entity.creglementid,
                                    statusreglementid = entityretenue.Entity.statusreglementid
                                });
                                mydepartemntcontext.SaveChanges();
                                mydepartemntcontext.detcretenues.Add(new detcretenue()
                                {
                                    cretenueid = myentityretenue.Entity.cretenueid,
                                    clientid = this.Myclientid,
                                    montantbrut = mybrut,
                                    tauxrs = Tauxrs,
                                    montant = myretenuedec,
                                    cfactureid = Mydocumentid,
                                    statusreglementid = myentityretenue.Entity.statusreglementid,
                                    creglementid = myentityretenue.Entity.creglementid
                                });
                            }
                        }

                        // Flushes any rows still pending, such as the last detcretenue, before
                        // committing.
                        mydepartemntcontext.SaveChanges();
                        mydepartemntcontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // After a rollback the user sees the error, but the method goes on to the
                        // journal refresh and the reload-or-close step below.
                        mydepartemntcontext.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // refrech le jpournalcaisse
                try {
                    // Only for tickets linked to a journal. The matching journals go to
                    // mycalcul.recalculerjournee, and only when the first one is already closed;
                    // open journals are left untouched.
                    if(Mytypeid==1 && Myjournalcaisseid!=null)
                    {
                        var recherchjournalcaisse = mycontext.journalcaisses.Where(x => x.journalcaisseid == Myjournalcaisseid).ToList();
                        if (recherchjournalcaisse.Any())
                        {
                            if (recherchjournalcaisse.FirstOrDefault().isclosed)
                            {
                                mycalcul.recalculerjournee(recherchjournalcaisse);
                            }
                        }

                    }
                      } catch (Exception ex) { }

                // Reads the document's due again after saving. A positive value keeps the window
                // open with a reloaded grid for another payment. Zero or less, including the 0
                // that getrestedoc returns on failure, closes it.
                if (getrestedoc() > 0)
                {
                    // resortir le montant 
                    this.remplirgrid();
                }
                else
                {
                    this.Close();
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
        /// Reloads the mode and status lists after the window appears and puts focus on the amount
        /// field. These properties don't notify, so controls already bound keep their earlier
        /// lists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Lookupmodes = mydbinit.mycontext.modereglements.ToList();
                Lookupstatus = mydbinit.mycontext.statusreglements.ToList();
                this.mymontant.Focus();
            }
            catch (Exception ex) { }
        }

        private void ComboBoxAdv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Reacts to a mode change. Mode 1 forces status id 2 and combo index 1, and other modes
        /// force status 1 and index 0. The status list order must match these ids for the combo to
        /// show the right item. The cheque group is shown only for modes above 1.
        /// </summary>
        private void ComboBoxAdv_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (Mymodeid == 1)
                {
                    Mystatusid = 2;
                    this.mycombostatus.SelectedIndex = 1;
                }
                else
                {
                    Mystatusid = 1;
                    this.mycombostatus.SelectedIndex = 0;
                }
                mygroup.Visibility = Mymodeid > 1 ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Enter moves focus to the next control instead of reaching the focused control, so fields
        /// can be filled with Enter. Other keys pass through.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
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
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Recomputes withholding whenever the box is ticked. For type 0 it is (Mytotalttc -
        /// droittimbre) × Tauxrs / 100 plus totaltva × retenuetva / 100. With 1190, 0, 1, 190 and
        /// 25 that gives 11.9 + 47.5 = 59.4, so Montantnet becomes 1190 - 59.4 = 1130.6. Other
        /// types get 0.
        /// </summary>
        private void mychkretenue_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.mychkretenue.IsChecked == true)
                {
                    // calculer le montant rs
                    Montantrs = Mytypeid == 0 && Mytotalttc > 0 ? ((Mytotalttc - Entity.droittimbre) * Tauxrs / 100) + (Entity.totaltva * Entity.retenuetva / 100) : 0;
                    this.myretenue.Visibility = Visibility.Visible;
                    this.myretenue.Value = Montantrs;
                    Montantnet = Resteapayer - Montantrs;
                    this.mymontant.Value = Montantnet;
                }
                else
                {
                    Montantrs = 0;
                    this.myretenue.Visibility = Visibility.Hidden;
                    this.myretenue.Value = 0;
                    Montantnet = Resteapayer;
                    this.mymontant.Value = Montantnet;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same body as the Checked handler; it branches on IsChecked, so unticking resets
        /// Montantrs to 0 and Montantnet back to Resteapayer.
        /// </summary>
        private void mychkretenue_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.mychkretenue.IsChecked == true)
                {
                    // calculer le montant rs
                    Montantrs = Mytypeid == 0 && Mytotalttc > 0 ? ((Mytotalttc - Entity.droittimbre) * Tauxrs / 100) + (Entity.totaltva * Entity.retenuetva / 100) : 0;
                    this.myretenue.Visibility = Visibility.Visible;
                    this.myretenue.Value = Montantrs;
                    Montantnet = Resteapayer - Montantrs;
                    this.mymontant.Value = Montantnet;
                }
                else
                {
                    Montantrs = 0;
                    this.myretenue.Visibility = Visibility.Hidden;
                    this.myretenue.Value = 0;
                    Montantnet = Resteapayer;
                    this.mymontant.Value = Montantnet;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the on-screen keyboard through KeyboardManager; failures are ignored.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                KeyboardManager.LaunchOnScreenKeyboard();
            }
            catch
                (Exception Ex)
            { }
        }
        /// <summary>
        /// Row currently selected in the grid, kept in step by gridControl_CurrentItemChanged.
        /// Delete and all print actions act on it.
        /// </summary>
        public creglement MyCurrentItem { get; set; }
        /// <summary>
        /// Needs a selected row, the absence of the notdeletereglement right, and a Yes on the
        /// confirmation. It then deletes the payment's cretenues rows and the creglement row by id
        /// in one transaction, and reloads the grid whether or not the delete succeeded.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem == null)
                {
                    return;
                }
                if (mydbinit.CurrentUserdroit.notdeletereglement)
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }
                using (departmentContext mydepartemntcontext = new departmentContext())
                {
                    try
                    {
                        mydepartemntcontext.Database.BeginTransaction();
                        // ExecuteSqlRaw sends the {0} value as a database parameter. cretenues
                        // rows are deleted before the creglement they reference.
                        mydepartemntcontext.Database.ExecuteSqlRaw("delete from cretenues  where  creglementid={0} ", MyCurrentItem.creglementid);
                        mydepartemntcontext.Database.ExecuteSqlRaw("delete from creglements  where  creglementid={0} ", MyCurrentItem.creglementid);

                        mydepartemntcontext.SaveChanges();

                        mydepartemntcontext.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        mydepartemntcontext.Database.RollbackTransaction();

                    }
                }

                remplirgrid();
            }
            catch (Exception ex) { }
        }

        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (this.gridControl.CurrentItem != null)
                {
                    // The as cast gives null for anything that is not a creglement, so the actions
                    // treat such a row as no selection.
                    MyCurrentItem = this.gridControl.CurrentItem as creglement;

                }
                else
                {
                    MyCurrentItem = null;
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Withholding certificates exist only for type 0, so other types and an empty selection
        /// return without printing. mycalcul.PrintMyCretenue does the printing.
        /// </summary>
        public void Printretenue()
        {
            try
            {
                if (MyCurrentItem == null) { return; }
                if (Mytypeid != 0) { return; }
                mycalcul.PrintMyCretenue(MyCurrentItem);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Reloads the selected payment from the database, rounds montantnet to 3 decimals, and
        /// writes it out in words through ConvertisseurNombreEnLettre. The row and the words then
        /// go to the recucreglement report. If the payment no longer exists, the words step
        /// dereferences null and the catch shows the error.
        /// </summary>
        private void Printrecu()
        {
            try
            {
                if (MyCurrentItem == null) { return; }
                if (Selectedreglementdet == null) { return; }
                var fact = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == MyCurrentItem.creglementid));

                var entity = fact.FirstOrDefault();
                if (entity != null)
                {
                    entity.montantnet = Math.Round(fact.FirstOrDefault().montantnet, 3);
                }
                string strmontant = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(fact.FirstOrDefault().montantnet, 3));
                Report mydoc = new Report();
                var mysource = new MyMasterObjectSource();
                var listmodel = new System.Collections.ObjectModel.ObservableCollection<creglement>();
                listmodel.Add(entity);
                mysource.creglements = listmodel;
                mysource.paramstring = strmontant;
                mycalcul.ShowReport(mysource, "recucreglement");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {

        }

        private void btaddrow_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Prints the receipt for the selected payment.
        /// </summary>
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            Printrecu();
        }

        /// <summary>
        /// Prints the withholding certificate for the selected payment.
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            Printretenue();
        }

        private void btdeleterowClick(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Prints a traite for the selected payment, and only when its mode id is 3. The amount
        /// goes to the traiteclient report twice: in words, and as a 3-decimal figure wrapped in #
        /// marks. With no row selected, the query's reference to MyCurrentItem throws and the catch
        /// shows the message.
        /// </summary>
        public void Printtaite()
        {
            try
            {
                var myfact = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking()
                    .Where(x=>x.creglementid==MyCurrentItem.creglementid)).FirstOrDefault();
                if (myfact == null || myfact.modereglementid != 3)
                    return;
                string strmontant = ConvertisseurNombreEnLettre.NumberConverted(decimal.Round(myfact.montantnet, 3));
                string strmontant2 = "#" + decimal.Round(myfact.montantnet, 3).ToString("# ### ###.000") + "#";
                // Rounding the row itself makes the printed figure agree with the two strings
                // built above.
                myfact.montantnet = decimal.Round(myfact.montantnet, 3);
                Report mydoc = new Report();
                // When a second address exists it replaces the main address on the printed bill.
                // This assigns to the shared mysociete object itself, and is put back after printing.
                mycalcul.imprimeravecsociete(mydevise =>
                {
                if (!string.IsNullOrEmpty(mydbinit.mysociete.adresse2)) { mydevise.adresse = mydbinit.mysociete.adresse2; }
                var mysource = new MyMasterObjectSource();
                var listmodel = new System.Collections.ObjectModel.ObservableCollection<creglement>();
                listmodel.Add(myfact);
                // Loads the payment's client without tracking so the report can show its details
                // next to the payment.
                var listclient = mycontext.clients.AsNoTracking().Where(x => x.clientid == myfact.clientid).ToList();
                mysource.creglements = listmodel; mysource.clients = new System.Collections.ObjectModel.ObservableCollection<client>(listclient);
                // The company object handed in by imprimeravecsociete, possibly with its address
                // swapped, becomes the report's company source.
                mysource.mysociete = mydevise;
                mysource.paramstring = strmontant;
                mysource.paramstring2 = strmontant2;
                mycalcul.ShowReport(mysource, "traiteclient");
                });

            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Button entry point for the traite print; Printtaite already reports its own errors.
        /// </summary>
        private void btprint4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Printtaite();
            }
            catch (Exception ex) { }
        }
    }
}
