/*
 * Lets a user split one customer payment across that customer's invoices, tickets, delivery notes
 * or orders, and record the withholding tax (retenue) linked to it. The constructor copies the
 * payment into bound properties and editors, then fills two collections: documents already
 * allocated (Listedets) and unpaid documents that can still be chosen (Listedet2s). The add,
 * delete and save handlers each write allocation rows through their own short-lived
 * departmentContext, then rebuild both collections in the same order. The three retenue editors
 * recompute one another, guarded by a shared flag. validaters stores the retenue and spreads it
 * over invoices whose tax is still unpaid.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour caffectation.xaml
    /// </summary>
    public partial class caffectation : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext, left null until its first read.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Context used only by the fill methods to read data, created on first use and kept for
        /// the window's lifetime. Every write path opens its own context instead.
        /// </summary>
        protected departmentContext mycontext
        {
            get => _context ?? (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged();                 
            } 
        }
        /// <summary>
        /// The payment being allocated. Its creglementid, typeid, documentid and amounts drive
        /// every query in this window.
        /// </summary>
        private creglement Myentity { get; set; }
        /// <summary>
        /// Retenue record linked to the payment; null until validaters creates one.
        /// </summary>
        private cretenue Myrsentity { get; set; }
        long myclientid;
        /// <summary>
        /// Set by the Mytypeid setter but not read in this window.
        /// </summary>
        bool firstin;
        int mytypeid;
        /// <summary>
        /// Set by btadd_Click from the retenue editor; when true, an invoice's unpaid tax is taken
        /// off the amount offered to it.
        /// </summary>
        private bool Isretenue { get; set; }
        /// <summary>
        /// Both arguments are used as received, and _Myrsentity may be null. All setup runs inside
        /// one try block, so an exception leaves the window only partly filled.
        /// </summary>
        public caffectation(creglement _Myentity, cretenue _Myrsentity)
        {
            try 
            {
                InitializeComponent();
                Myentity = _Myentity;
                Myrsentity = _Myrsentity;
                DataContext = this;
                // The retenue group is shown only for payment types 0 and 4 and is hidden for
                // every other type.
                if (Myentity.typeid == 0 || Myentity.typeid == 4)
                {
                    grpretenue.Visibility = Visibility.Visible;
                }
                else
                {
                    grpretenue.Visibility = Visibility.Hidden;
                }
                if (Myentity != null)
                {
                    // Setting Mytypeid runs its setter, which already calls
                    // remplir_gridreglementdet once before the lists are filled below.
                    Myid = Myentity.creglementid;
                    Mymultipleid = Myentity.multipleid;
                    Mytypeid = Myentity.typeid;
                    // The allocated amount is derived from the other two. Example: net 1000 and
                    // unallocated 300 gives an allocated amount of 700.
                    txtmontant.Value = Myentity.montantnet;
                    txtnonaffecte.Value = Myentity.nonaffecte;
                    txtaffecte.Value = Myentity.montantnet - Myentity.nonaffecte;
                    Myclientid = Myentity.clientid;
                }
                // An existing retenue is shown as stored. Without one, default values come from
                // the company rate.
                if (Myrsentity != null)
                {
                    txtmontantbrut.Value = Myrsentity.montantbrut;
                    txttaux.Value = Myrsentity.tauxrs;
                    txtretenue.Value = Myrsentity.montant;
                }
                else
                {
                    // Without a stored retenue, the gross amount is worked back from the payment
                    // amount. Example: montant 980 at rate 2 gives 980 / 0.98 = 1000 gross and a
                    // retenue of 1000 × 2 / 100 = 20.
                    txttaux.Value = mydbinit.mysociete.tauxrs;
                    txtmontantbrut.Value = Myentity.montant / (1 - (txttaux.Value / 100));
                    txtretenue.Value = txtmontantbrut.Value * txttaux.Value / 100;
                }
                // The window takes 70% of the primary screen in each dimension.
                Height = SystemParameters.PrimaryScreenHeight * 0.7;
                Width = SystemParameters.PrimaryScreenWidth * 0.7;
                // Listedets must be filled first, because remplir_gridreglementdet leaves out the
                // document ids already in it.
                rempliraffectation();
                remplir_gridreglementdet(1);

               
            }
            catch (Exception dc) { }
        }
        /// <summary>
        /// Customer whose documents are listed. Every query in this window filters on it.
        /// </summary>
        public long Myclientid
        {
            get => myclientid;
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                RaisePropertyChanged();                
            }
        }

  

        /// <summary>
        /// Re-entrancy flag shared by the three retenue editors, so a value written by one handler
        /// does not start the reverse calculation in another.
        /// </summary>
        private bool currentcalc;
        /// <summary>
        /// Payment type that selects the document table: 0 invoices, 1 tickets, 2 delivery notes, 3
        /// orders.
        /// </summary>
        public int Mytypeid
        {
            get => mytypeid;
            set
            {
                if (mytypeid == value)
                    return;
                // Equal values have already returned above, so this branch always sets firstin to
                // true.
                if (mytypeid != value)
                    firstin = true;
                else
                    firstin = false;
                mytypeid = value;             
                RaisePropertyChanged();
                // The self-assignment meets the equality check and returns at once.
                Mytypeid = Mytypeid;
                // Each new type rebuilds the candidate list for that type's table.
                remplir_gridreglementdet(1);
            }
        }

  


        /// <summary>
        /// Documents already allocated to the payment. btdelete_Click reads its selected item back
        /// through griddet1.
        /// </summary>
        ObservableCollection<Detailreglements> _Listedets;
        public ObservableCollection<Detailreglements> Listedets
        {
            get => _Listedets;
            set
            {
                if (_Listedets == value)
                    return;
                _Listedets = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Unpaid documents of the customer that are not yet allocated. btadd_Click reads its
        /// selected item back through griddet2.
        /// </summary>
        ObservableCollection<Detailreglements> _Listedet2s;
        public ObservableCollection<Detailreglements> Listedet2s
        {
            get => _Listedet2s;
            set
            {
                if (_Listedet2s == value)
                    return;
                _Listedet2s = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilds Listedets from the payment. A payment with a documentid &gt; 0 is tied to a
        /// single document and takes its whole net amount. Otherwise each creglementdet row of the
        /// payment is joined to its document. Any exception leaves the list as far as it got.
        /// </summary>
        private void rempliraffectation()
        {
            try
            {
                IQueryable<creglementdet> _creglementdetlist = null;
                Listedets = new ObservableCollection<Detailreglements>();
                // This query is deferred: it runs once for listid and again when the foreach loops
                // below enumerate it.
                _creglementdetlist = mycontext.creglementdets.Where(x => x.creglementid == Myentity.creglementid);

                // Distinct ids of the allocated documents, used as an IN filter so only documents
                // with allocation rows are fetched.
                IQueryable<long> listid = _creglementdetlist.Select(p => p.documentid).Distinct();


                string typelibelle = "";
                // Only types 0 to 3 produce rows; any other type leaves Listedets empty.
                switch (Mytypeid)
                {
                    case 0:
                        {
                           
                            // Direct link: at most one invoice, filtered on both customer and id,
                            // so no row is added if it belongs to another customer.
                            if (Myentity.documentid > 0)
                            {
                                var itemss = cfacture.GetfactureInfo(mycontext.cfactures.Where(x => x.clientid == Myclientid && x.cfactureid == Myentity.documentid)).FirstOrDefault();
                                if (itemss != null)
                                {
                                    if (itemss.typefacture != null)
                                    {
                                        typelibelle = itemss.typefacture.libelle;
                                    }
                                    else
                                    {
                                        typelibelle = "";
                                    }
                                    // Amount left to pay is the total minus deposits. Example:
                                    // totalttc 1200 with acompte 200 gives 1000.
                                    Listedets.Add(new Detailreglements()
                                    {
                                        id = itemss.cfactureid,
                                        numero = itemss.cfacturenumero,
                                        libelle = typelibelle,
                                        date = itemss.cfacturedate,
                                        totalttc = itemss.totalttc,
                                        rs = itemss.totalrs,       
                                        rspaye = itemss.rspaye,
                                        dejapaye = itemss.acompte,
                                        resteapaye = itemss.totalttc - itemss.acompte,
                                        montantaffecte = Myentity.montantnet,
                                        iselected = true
                                    });
                                }
                            }
                            else
                            {
                                // Invoices of every allocated id are read once through
                                // GetfactureInfo, then matched per allocation row below.
                                var itemss = cfacture.GetfactureInfo(mycontext.cfactures.Where(x => x.clientid == Myclientid && listid.Contains(x.cfactureid)).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero));
                                // One row per allocation line. Two lines for the same document
                                // therefore appear as two rows.
                                foreach (var ccdet in _creglementdetlist)
                                {
                                    // Allocation lines with documentid 0 or less are skipped here.
                                    if (ccdet.documentid > 0)
                                    {
                                        // The allocation shown is the line amount minus its tax
                                        // part. Example: montant 500 with montantrs 10 shows 490.
                                        var item = itemss.Where(x => x.cfactureid == ccdet.documentid).FirstOrDefault();
                                        if (item.typefacture != null)
                                        {
                                            typelibelle = item.typefacture.libelle;
                                        }
                                        else
                                        {
                                            typelibelle = "";
                                        }
                                        Listedets.Add(new Detailreglements()
                                        {
                                            id = item.cfactureid,
                                            numero = item.cfacturenumero,
                                            libelle = typelibelle,
                                            date = item.cfacturedate,
                                            totalttc = item.totalttc,
                                            rs = item.totalrs,
                                            rspaye = item.rspaye,
                                            dejapaye = item.acompte,
                                            resteapaye = item.totalttc - item.acompte,
                                            montantaffecte = ccdet.montant - ccdet.montantrs,
                                            iselected = true
                                        });

                                    }
                                }
                            }

                          
                            break;
                        }
                    case 1:
                        {
                            // Ticket branch, same layout as invoices but without type label or tax
                            // columns.
                            if (Myentity.documentid > 0)
                            {
                                var itemss = mycontext.ctickets.Where(x => x.clientid == Myclientid && x.cticketid == Myentity.documentid).FirstOrDefault();
                                Listedets.Add(new Detailreglements()
                                {
                                    id = itemss.cticketid,
                                    numero = itemss.cticketnumero,
                                    date = itemss.cticketdate,
                                    totalttc = itemss.totalttc,
                                    dejapaye = itemss.acompte,
                                    resteapaye = itemss.totalttc - itemss.acompte,
                                    montantaffecte = Myentity.montantnet,
                                    iselected = true
                                });
                            }
                            else
                            {
                                // Candidate tickets are matched per allocation line; unlike the
                                // invoice branch, lines with documentid 0 are not skipped.
                                var itemss = mycontext.ctickets.Where(x => x.clientid == Myclientid  && listid.Contains(x.cticketid)).OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero);

                                foreach ( var ccdet in _creglementdetlist)
                                {
                                    var item = itemss.Where(x => x.cticketid == ccdet.documentid).FirstOrDefault();
                                    Listedets.Add(new Detailreglements()
                                    {
                                        id = item.cticketid,
                                        numero = item.cticketnumero,
                                        date = item.cticketdate,
                                        totalttc = item.totalttc,
                                        dejapaye = item.acompte,
                                        resteapaye = item.totalttc - item.acompte,
                                        montantaffecte = ccdet.montant - ccdet.montantrs,
                                        iselected = true
                                    });
                                }
                            }

                            break;
                        }
                    case 2:
                        {
                            // Delivery-note branch, built like the ticket branch.
                            if (Myentity.documentid > 0)
                            {
                                var itemss = mycontext.cbls.Where(x => x.clientid == Myclientid && x.cblid == Myentity.documentid).FirstOrDefault();
                                Listedets.Add(new Detailreglements()
                                {
                                    id = itemss.cblid,
                                    numero = itemss.cblnumero,
                                    date = itemss.cbldate,
                                    totalttc = itemss.totalttc,
                                    dejapaye = itemss.acompte,
                                    resteapaye = itemss.totalttc - itemss.acompte,
                                    montantaffecte = Myentity.montantnet,
                                    iselected = true
                                });
                            }
                            else
                            {
                                var itemss = mycontext.cbls.Where(x => x.clientid == Myclientid  && listid.Contains(x.cblid)).OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero);

                                foreach (var ccdet in _creglementdetlist)
                                {
                                    // As in the invoice branch, allocation lines without a
                                    // document are skipped.
                                    if (ccdet.documentid > 0)
                                    {
                                        var item = itemss.Where(x => x.cblid == ccdet.documentid).FirstOrDefault();
                                        Listedets.Add(new Detailreglements()
                                        {
                                            id = item.cblid,
                                            numero = item.cblnumero,
                                            date = item.cbldate,
                                            totalttc = item.totalttc,
                                            dejapaye = item.acompte,
                                            resteapaye = item.totalttc - item.acompte,
                                            montantaffecte = ccdet.montant - ccdet.montantrs,
                                            iselected = true
                                        });

                                    }

                                }
                            }
                            break;
                        }
                    case 3:
                        {
                            // Order branch, built like the ticket branch.
                            if (Myentity.documentid > 0)
                            {
                                var itemss = mycontext.ccommandes.Where(x => x.clientid == Myclientid &&  x.ccommandeid == Myentity.documentid).FirstOrDefault();
                                Listedets.Add(new Detailreglements()
                                {
                                    id = itemss.ccommandeid,
                                    numero = itemss.ccommandenumero,
                                    date = itemss.ccommandedate,
                                    totalttc = itemss.totalttc,
                                    dejapaye = itemss.acompte,
                                    resteapaye = itemss.totalttc - itemss.acompte,
                                    montantaffecte = Myentity.montantnet,
                                    iselected = true
                                });
                            }
                            else
                            {
                                var itemss = mycontext.ccommandes.Where(x => x.clientid == Myclientid  && listid.Contains(x.ccommandeid)).OrderBy(x => x.ccommandedate).ThenBy(x => x.ccommandenumero);

                                foreach (var ccdet in _creglementdetlist)
                                {
                                    var item = itemss.Where(x => x.ccommandeid == ccdet.documentid).FirstOrDefault();
                                    Listedets.Add(new Detailreglements()
                                    {
                                        id = item.ccommandeid,
                                        numero = item.ccommandenumero,
                                        date = item.ccommandedate,
                                        totalttc = item.totalttc,
                                        dejapaye = item.acompte,
                                        resteapaye = item.totalttc - item.acompte,
                                        montantaffecte = ccdet.montant - ccdet.montantrs,
                                        iselected = true
                                    });

                                }
                            }
                            break;
                        }
                  
                    // Types 4 to 6 from Typereglements have no document table here.
                    default:
                        break;
                }
            }
            catch (Exception dc) { }

        }
        /// <summary>
        /// Rebuilds Listedet2s, the candidate documents still to be paid (netapayer above 0.001, a
        /// tolerance for decimal remainders). Only mode 1 is handled; any other value leaves the
        /// grid unchanged. Documents already present in Listedets are left out.
        /// </summary>
        public void remplir_gridreglementdet(int modeaffcihage)
        {
            try
            {
                string typelibelle = "";
                // The collection is replaced, not cleared, so bindings receive a PropertyChanged
                // for Listedet2s.
                if (modeaffcihage == 1)
                {

                    Listedet2s = new ObservableCollection<Detailreglements>();
                    // The ids are copied to a list so the provider can translate Contains into an
                    // SQL IN filter.
                    var distid = Listedets.Select(x => x.id).ToList().Distinct().ToList();
                    switch (Mytypeid)
                    {
                        
                        case 0:
                            {
                                // Invoices have no transfere filter, unlike the other three
                                // tables. The ToList loads them all before rows are added.
                                foreach (var item in cfacture.GetfactureInfo(mycontext.cfactures.Where(x => x.clientid == Myclientid &&  !distid.Contains(x.cfactureid)
                                    && x.netapayer > 0.001m).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero)).ToList())
                                {
                                    if (item.typefacture != null)
                                    {
                                        typelibelle = item.typefacture.libelle;
                                    }
                                    else
                                    {
                                        typelibelle = "";
                                    }
                                    Listedet2s.Add(new Detailreglements() {
                                        id = item.cfactureid, 
                                        numero = item.cfacturenumero, 
                                        libelle = typelibelle, 
                                        date = item.cfacturedate, 
                                        totalttc = item.totalttc, 
                                        rs = item.totalrs,
                                        rspaye = item.rspaye,
                                        dejapaye = item.acompte, 
                                        resteapaye = item.totalttc - item.acompte,
                                        montantaffecte = 0 });
                                }

                                break;
                            }
                        case 1:
                            {
                                // Tickets, delivery notes and orders marked transfere are left out
                                // of the candidates.
                                foreach (var item in mycontext.ctickets.Where(x => x.clientid == Myclientid && !distid.Contains(x.cticketid)
                                    && x.netapayer > 0.001m && x.transfere == false).OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero))
                                {
                                    Listedet2s.Add(new Detailreglements() { id = item.cticketid, numero = item.cticketnumero, date = item.cticketdate, totalttc = item.totalttc, dejapaye = item.acompte, resteapaye = item.totalttc - item.acompte, montantaffecte = 0 });
                                }
                                break;
                            }

                        case 2:
                            {
                                foreach (var item in mycontext.cbls.Where(x => x.clientid == Myclientid && !distid.Contains(x.cblid)
                                    && x.netapayer > 0.001m && x.transfere == false).OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero))
                                {
                                    Listedet2s.Add(new Detailreglements() { id = item.cblid, numero = item.cblnumero, date = item.cbldate, totalttc = item.totalttc, dejapaye = item.acompte, resteapaye = item.totalttc - item.acompte, montantaffecte = 0 });
                                }
                                break;
                            }

                        case 3:
                            {
                                foreach (var item in mycontext.ccommandes.Where(x => x.clientid == Myclientid && !distid.Contains(x.ccommandeid)
                                    && x.netapayer > 0.001m && x.transfere == false).OrderBy(x => x.ccommandedate).ThenBy(x => x.ccommandenumero))
                                {
                                    Listedet2s.Add(new Detailreglements() { id = item.ccommandeid, numero = item.ccommandenumero, date = item.ccommandedate, totalttc = item.totalttc, dejapaye = item.acompte, resteapaye = item.totalttc - item.acompte, montantaffecte = 0 });
                                }
                                break;
                            }
                      

                        default:
                            break;
                    }

                }
            }
            catch (Exception er)
            {
                // This is the only fill path that reports errors; the others discard them.
                MessageBox.Show(er.Message);
            }
        }


        #region MyRegion


        public DateTime Mydate { get; set; }
        public long Mymultipleid { get; set; }
       
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this without
        /// arguments.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Choices of payment type, ids 0 to 6. The fill methods only handle ids 0 to 3.
        /// </summary>
        ObservableCollection<TypereglementObject> _Typereglements;
        public ObservableCollection<TypereglementObject> Typereglements
        {
            get
            {
                // The list is rebuilt on a read whenever it is null or empty, so an empty assigned
                // collection is replaced by the default seven.
                if (_Typereglements == null || !_Typereglements.Any())
                {
                    _Typereglements = new ObservableCollection<TypereglementObject>
                    {
                        new TypereglementObject(0, Typereglement.Facture)
                        , new TypereglementObject(1, Typereglement.Ticket)
                        , new TypereglementObject(2, Typereglement.BL)
                        , new TypereglementObject(3, Typereglement.Commande)
                        , new TypereglementObject(4, Typereglement.Acomptesursolde)
                        , new TypereglementObject(5, Typereglement.Avoir)
                        , new TypereglementObject(6, Typereglement.Retour)
                    };
                }
                return _Typereglements;
            }
            set
            {
                if (_Typereglements == value)
                    return;
                _Typereglements = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The payment id taken from Myentity. It is written into new allocation rows and used as
        /// the filter when one is deleted.
        /// </summary>
        public long Myid { get; set; }
        long? _Myreglementid;
        public long? Myreglementid
        {
            get => _Myreglementid;
            set
            {
                if (_Myreglementid == value)
                    return;
                _Myreglementid = value;
                RaisePropertyChanged();

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Removes the allocation of the document selected in griddet1, then rebuilds both lists.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is selected, so there is nothing to remove.
                if (griddet1.CurrentItem == null)
                    return;
                Detailreglements item = griddet1.CurrentItem as Detailreglements;
                using (departmentContext context = new departmentContext())
                {
                    // Looks for an allocation row for this payment and document first.
                    var ccdet = context.creglementdets.Where(x => x.creglementid == Myid && x.documentid == item.id).FirstOrDefault();
                    // Only the first matching row is removed; other lines for the same document
                    // remain.
                    if (ccdet != null)
                    {
                        context.creglementdets.Remove(ccdet);
                        context.SaveChanges();
                    }
                    else if (Myentity.documentid > 0)
                    {
                        // No row, but the payment is linked directly to a document, so the link
                        // itself is cleared in storage.
                        var temp = context.creglements.Where(x => x.creglementid == Myid).FirstOrDefault();
                        if (temp != null)
                        {
                            // Clearing the link makes the full gross amount unallocated again.
                            temp.documentid = 0;
                            temp.nonaffecte = temp.montant;
                            context.creglements.Attach(temp);
                            context.Entry(temp).State = EntityState.Modified;
                            context.SaveChanges();
                            // The in-memory payment is updated too, so the next rempliraffectation
                            // takes the allocation-row branch and no longer shows the document.
                            Myentity.documentid = 0;
                            Myentity.nonaffecte = temp.montant;
                        }
                    }
                }
                // Listedets is rebuilt before the candidates so the removed document is offered
                // again.
                rempliraffectation();
                remplir_gridreglementdet(1);
            }
            catch (Exception er)
            {
            }
        }
        public decimal Mymontant { get; set; }
        public decimal Mymontantnonaffecte { get; set; }
        public decimal Mymontantaffecte { get; set; }
        /// <summary>
        /// Allocates the document selected in griddet2 for as much of the remaining payment as it
        /// can take. A single allocation row is written.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    if (griddet2.CurrentItem == null)
                        return;
                    Detailreglements item = griddet2.CurrentItem as Detailreglements;
                    // Any retenue entered enables the tax deduction below.
                    Isretenue = txtretenue.Value > 0;
                    // The remainder compares the editor amount with what is already shown as
                    // allocated.
                    var affecte = Listedets.Sum(x => x.montantaffecte);
                    decimal newmnt = 0;
                    // Example: amount 1000 with 700 allocated leaves 300. At 0 or below nothing is
                    // added.
                    var reste = txtmontant.Value - affecte;
                    if (reste <= 0)
                        return;
                    // The offer starts from the document's amount left to pay. With retenue active
                    // and the tax not yet paid, the tax is deducted. Example: 500 left with rs 15
                    // gives 485.
                    var montant = item.resteapaye;
                    if (Isretenue)
                    {
                        if (item.rspaye == 0)
                            montant = montant - item.rs;
                    }
                    // The offer is capped by the remainder. Continuing the example, 485 becomes
                    // 300.
                    if (montant > reste)
                        montant = reste;
                    // The row is saved immediately in its own context, so it exists before the
                    // lists are reloaded.
                    using (departmentContext context = new departmentContext())
                    {
                        context.creglementdets.Add(new creglementdet()
                        {
                            clientid = Myclientid,
                            typeid = Mytypeid,
                            creglementid = Myid,
                            documentid = item.id,
                            montant = montant
                        });
                        context.SaveChanges();

                    }
                    // Reloads so the new document moves from the candidates to the allocated list.
                    rempliraffectation();
                    remplir_gridreglementdet(1);
                }
                catch (Exception er)
                {
                }
            }
            catch (Exception er)
            {
            }
        }

        /// <summary>
        /// Retenue = gross × rate / 100. Example: 1000 at 2 gives 20.
        /// </summary>
        private void txtmontantbrut_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // A value written by another handler is ignored while the flag is set.
                if (currentcalc)
                    return;
                currentcalc = true;
                // Writing txtretenue raises its own handler, which returns at once because the
                // flag is still set.
                txtretenue.Value = txtmontantbrut.Value * txttaux.Value / 100;
                currentcalc = false;
            }
            catch (Exception er)
            {
                currentcalc = false;
            }
        }

        private void txttaux_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                txtretenue.Value = txtmontantbrut.Value * txttaux.Value / 100;
                currentcalc = false;
            }
            catch (Exception er)
            {
                currentcalc = false;
            }

        }

        /// <summary>
        /// Reverse calculation: gross = retenue / (rate / 100). Example: 30 at rate 2 gives 1500.
        /// </summary>
        private void txtretenue_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                // A rate of 0 or less sets the gross to 0 instead of dividing.
                if (txttaux.Value > 0)
                    txtmontantbrut.Value = txtretenue.Value / (txttaux.Value / 100);
                else
                    txtmontantbrut.Value = 0;
                currentcalc = false;
            }
            catch (Exception er)
            {
                currentcalc = false;
            }

        }
        /// <summary>
        /// Saves an edited payment amount and spreads any unallocated remainder over the customer's
        /// unpaid invoices, oldest first. Both steps run in one transaction and are rolled back
        /// together on error.
        /// </summary>
        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Zero or negative amounts are refused before any write.
                if (txtmontant.Value <= 0)
                {
                    DXMessageBox.Show("montant non valide");
                    return;
                }
                using (departmentContext context = new departmentContext())
                {
                    

                    try
                    {
                        context.Database.BeginTransaction();
                        // The stored payment changes only when the editor differs from the loaded
                        // net amount.
                        if (txtmontant.Value != Myentity.montantnet)
                        {
                            var r = context.creglements.Where(x => x.creglementid == Myentity.creglementid).FirstOrDefault();
                            if (r != null)
                            {
                                // The gross keeps the existing tax part on top of the new net.
                                // Example: new net 1000 with montantrs 20 stores montant 1020.
                                r.montant = txtmontant.Value + r.montantrs;
                                r.montantnet = txtmontant.Value;
                                context.creglements.Attach(r);
                                context.Entry(r).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            // The in-memory payment is kept in step with the stored one.
                            Myentity.montant = txtmontant.Value + Myentity.montantrs;
                            Myentity.montantnet = txtmontant.Value;
                        }


                        // Allocations are summed from storage inside the transaction, not from
                        // Listedets.
                        var sommeaffecte = context.creglementdets.Where(x => x.creglementid == Myentity.creglementid).Sum(x => x.montant);
                        // Automatic allocation runs only when the remainder is positive.
                        var reste = txtmontant.Value - sommeaffecte;
                        if (reste > 0)
                        {
                            decimal montantaffecte = reste;
                            decimal montant = 0;
                            // Only invoices are used here, whatever Mytypeid is, though new rows
                            // still carry Mytypeid as their type.
                            foreach (var item in cfacture.GetfactureInfo(context.cfactures.Where(x => x.clientid == Myclientid  && x.netapayer > 0.001m).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero)))
                            {

                                // Each invoice takes the lesser of its net due and the remainder.
                                // Example: remainder 250 against invoices of 100 and 400 gives
                                // lines of 100 and 150. Once the remainder reaches zero, the loop
                                // stops, so no zero-amount line is added.
                                if (montantaffecte <= 0) break;
                                if (item.netapayer <= montantaffecte)
                                    montant = item.netapayer;
                                else
                                    montant = montantaffecte;
                                context.creglementdets.Add(new creglementdet()
                                {
                                    clientid = Myclientid,
                                    typeid = Mytypeid,
                                    creglementid = Myid,
                                    documentid = item.cfactureid,
                                    montant = montant
                                });
                                montantaffecte = montantaffecte - montant;
                            }
                            // All new rows are saved together before the commit.
                            context.SaveChanges();
                        }
                        context.Database.CommitTransaction();

                    }
                    catch (Exception er)
                    {
                        // On any error the payment update and the new rows are all undone.
                        context.Database.RollbackTransaction();

                    }
                }

                // The lists are rebuilt after the transaction, whether it committed or rolled
                // back.
                rempliraffectation();
                remplir_gridreglementdet(1);
            }
            catch (Exception er)
            {
            }
        }


        /// <summary>
        /// Stores the retenue inside one transaction. With an amount above 0, the retenue record is
        /// created or updated and then spread over invoices. With 0, the records tied to this
        /// payment are deleted.
        /// </summary>
        private void validaters()
        {
            try
            {
                using (departmentContext context = new departmentContext())
                {


                    try
                    {
                        context.Database.BeginTransaction();
                        if (txtretenue.Value > 0)
                        {
                            // The first save creates the record. Later saves update it, and only
                            // when the amount changed.
                            if (Myrsentity == null)
                            {
                                var rs = context.cretenues.Add(new cretenue()
                                {
                                    clientid = Myclientid,
                                    date = Myentity.date,
                                    montantbrut = txtmontantbrut.Value,
                                    tauxrs = txttaux.Value,
                                    montant = txtretenue.Value,              
                                    statusreglementid = Myentity.statusreglementid,
                                });
                                context.SaveChanges();
                                // After SaveChanges the entry holds the generated cretenueid,
                                // which the detail rows below need.
                                Myrsentity = rs.Entity;
                            }
                            else
                            {
                                // Only a change in amount triggers the update; a changed gross or
                                // rate with the same amount is not written.
                                if (txtretenue.Value != Myrsentity.montant)
                                {
                                    var temp1 = context.cretenues.Where(x => x.cretenueid == Myrsentity.cretenueid).FirstOrDefault();
                                    if (temp1 != null)
                                    {
                                        temp1.montant = txtretenue.Value;
                                        temp1.montantbrut = txtmontantbrut.Value;
                                        temp1.tauxrs = txttaux.Value;
                                        context.cretenues.Attach(temp1);
                                        context.Entry(temp1).State = EntityState.Modified;
                                        context.SaveChanges();
                                        Myrsentity.montant = txtretenue.Value;
                                        Myrsentity.montantbrut = txtmontantbrut.Value;
                                        Myrsentity.tauxrs = txttaux.Value;

                                    }
                                }
                            }


                            // The retenue is spread over the customer's invoices with tax still
                            // unpaid, oldest first.
                            decimal reste = txtretenue.Value;
                            decimal montanrs = 0;
                            if (reste > 0.001m)
                            {
                                foreach (var item in context.cfactures.Where(x => x.clientid == Myclientid && x.totalrs > 0 && x.rspaye == 0).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero))
                                {

                                    // Each invoice takes the smaller of its tax and the remainder.
                                    // Example: 30 over invoices with tax 20 and 25 gives 20, then
                                    // 10.
                                    if (item.totalrs <= reste)
                                        montanrs = item.totalrs;
                                    else
                                        montanrs = reste;

                                    // Gross and rate come from the invoice total and the editor;
                                    // the payment and status ids come from the stored retenue.
                                    context.detcretenues.Add(new detcretenue()
                                    {
                                        cretenueid = Myrsentity.cretenueid,
                                        clientid = Myclientid,
                                        montantbrut = item.totalttc,
                                        tauxrs = txttaux.Value,
                                        montant = montanrs,
                                        cfactureid = item.cfactureid,
                                        statusreglementid = Myrsentity.statusreglementid,
                                        creglementid = Myrsentity.creglementid
                                    });
                                    reste = reste - montanrs;
                                }
                                context.SaveChanges();
                            }
                        }
                        else
                        {
                            // Placeholder {0} is sent as a database parameter. Rows are matched on
                            // the payment id.
                            context.Database.ExecuteSqlRaw("delete from cretenues where creglementid={0}", Myentity.creglementid);
                        }



                        // The commit covers the retenue record, its detail rows or the delete.
                        context.Database.CommitTransaction();

                    }
                    catch (Exception er)
                    {
                        context.Database.RollbackTransaction();

                    }
                }

            }
            catch (Exception er)
            {
            }
        }

        /// <summary>
        /// Saves the retenue first so the editor window receives an up-to-date record.
        /// </summary>
        private void bteditrs_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                validaters();
                // The dialog is modal and shares the same payment and retenue objects, so changes
                // made there are visible here afterwards.
                cretenueView waffectation = new cretenueView(Myrsentity, Myentity);
                waffectation.Closed += Rr_Closed;
                waffectation.ShowDialog();
            }
            catch (Exception er) { }

        }

        private void Rr_Closed(object sender, EventArgs e)
        {
            
        }
        private void btsavers_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
