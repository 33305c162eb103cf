/*
 * Drives the cash-register ticket screen. It holds the open journal, the current ticket and its
 * lines, the chosen client, seller and product, and a set of totals bound to the view. Choosing a
 * line through MyCurrentItem loads the line's product, its stock on hand for the current site and
 * its supplier name, then calls Remplirprix. ValidationCalcul takes the number typed in the
 * BarCode box and applies it as the line's quantity (saving the line), as a discount rate or as a
 * discount value. Commands open modal editors for an expense, a line's price and a product's
 * purchase history. Reads go through one lazily created departmentContext, while the quantity save
 * opens its own short-lived context.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Galvalia.Localization;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    public partial class caisseViewModel : ViewModelBase
    {
        private bool _showDefaultPanel = true;
        bool Isreglement = false;
        decimal Myrendu = 0;
        decimal Myrecu = 0;
        OperationActionwindow MyoperationActionwindow;

        bool IsMyReglement;
        TextBox Vbarcode;
        bool is_load;
        DataGrid griddet;
        /// <summary>
        /// Setting this to true moves keyboard focus back to the Vbarcode text box, so Vbarcode
        /// must already be assigned before the panel is shown.
        /// </summary>
        public bool ShowDefaultPanel
        {
            get { return _showDefaultPanel; }
            set
            {
                _showDefaultPanel = value;
                if (_showDefaultPanel)
                    Vbarcode.Focus();
            }
        }
        #region "Common Properties"

        /// <summary>
        /// Creates one departmentContext on first read and keeps it in _context. Every later read
        /// through this property reuses that same context.
        /// </summary>
        protected departmentContext mycontext => _context ??= new departmentContext();

        public bool ShowBalance { get; set; }
        public bool Showlastachat { get; set; }

        /// <summary>
        /// Reads mydbinit.Isbalance on each get, so no change notification is needed. Collapsed,
        /// not Hidden, is used so the hidden part takes no layout space.
        /// </summary>
        public Visibility Isbalance
        {
            get
            {
                if (mydbinit.Isbalance) return Visibility.Visible; else return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Always the opposite of Isbalance, so exactly one of the two bound areas is visible.
        /// </summary>
        public Visibility IsNObalance
        {
            get
            {
                if (mydbinit.Isbalance) return Visibility.Collapsed; else return Visibility.Visible;
            }
        }

        /// <summary>
        /// Built on each read. For example, raison "R" and caisse libelle "C1" give "R  |  Caisse :
        /// C1".
        /// </summary>
        public string MyIdentite
        {

            get
            {
                return mydbinit.mysociete.raison + "  |  Caisse : " + mydbinit.mycaisse.libelle;
            }
        }
        public string MyCaissier
        {

            get
            {
                return "Caissier : " + mydbinit.CurrentUser.login;
            }
        }
        /// <summary>
        /// The configured size is converted to double on every get because WPF width and height
        /// bindings use double.
        /// </summary>
        public double Widthbutton_toolproduit
        {
            get
            {
                return Convert.ToDouble(mydbinit.Widthbutton_toolproduit);
            }
        }
        public double Widthbutton_cltvendeur
        {
            get
            {
                return Convert.ToDouble(mydbinit.Widthbutton_cltvendeur);
            }
        }
        public double Height_toolproduit
        {
            get
            {
                return Convert.ToDouble(mydbinit.Height_toolproduit);
            }
        }
        public int Height_toolbarCaisse
        {
            get
            {
                return mydbinit.Height_toolbarCaisse;
            }
        }

        public virtual journalcaisse CurrentJournalCaisse { get; set; }
        public virtual cticket CurrentCtickt { get; set; }
        public virtual detcticket Selecteddetcticket { get; set; }
        public virtual string BarCode { get; set; }


        public virtual int Activiteid { get; set; }

        public virtual string TxTRetour { get; set; }
        private bool _isRetour;

        /// <summary>
        /// Raises IsRetour first, then sets TxTRetour to "Retour" or to an empty string and raises
        /// it as well, so the label always follows the flag.
        /// </summary>
        public bool IsRetour
        {
            get => _isRetour;
            set
            {
                _isRetour = value;
                RaisePropertyChanged("IsRetour");
                if (IsRetour)
                {
                    TxTRetour = "Retour";

                }
                else
                {
                    TxTRetour = "";
                }
                RaisePropertyChanged("TxTRetour");
            }
        }

        /// <summary>
        /// Points at the most recently constructed instance, because the constructor assigns it as
        /// its first step.
        /// </summary>
        public static caisseViewModel DefaultCaisse { get; private set; }
        /// <summary>
        /// Any exception here is shown in a message box and not rethrown. If a read from mydbinit
        /// fails, the instance is still created with the remaining properties unset.
        /// </summary>
        public caisseViewModel(journalcaisse jc)
        {
            try
            {
                DefaultCaisse = this;
                CurrentJournalCaisse = jc;
                Activiteid = mydbinit.activiteid;

                ShowBalance = mydbinit.Isbalance;
                Showlastachat = mydbinit.Showlastachat;
                RaisePropertyChanged("Showlastachat");
                RaisePropertyChanged("ShowBalance");

            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message);
            }
        }
        #endregion
        /// <summary>
        /// obj selects what the typed number means: "qte" changes the current line's quantity,
        /// "remise" sets the discount rate, and any other non-null value sets the discount amount.
        /// When obj or BarCode is null, only the current-line fallback runs.
        /// </summary>
        public void ValidationCalcul(object obj)
        {
            try
            {
                // With no line selected, the line with the highest detcticketid is taken. An empty
                // ticket ends the method here.
                if (MyCurrentItem == null)
                {
                    MyCurrentItem = LookUpdetctickets.OrderByDescending(x => x.detcticketid).FirstOrDefault();
                    if (MyCurrentItem == null)
                    {
                        return;
                    }
                }

                if (obj != null && BarCode != null)
                {
                    // A negative entry is made positive, so "-3" acts as 3. Text that is not a
                    // number throws in Convert.ToDecimal and is reported by the catch below.
                    var vex = Math.Abs(Convert.ToDecimal(BarCode));
                    if (obj.ToString() == "qte")
                    {

                        if (vex > 0)
                        {
                            // Any non-zero amount typed here becomes the quantity of the line, and
                            // a zero asks to delete the line. Myqte and the line's qte are set
                            // together so the display and the stored line stay equal.
                            Myqte = MyCurrentItem.qte = vex;
                            RaisePropertyChanged("Myqte");
                            MychangePrix("qte");
                            Selecteddetcticket.totalttcnet = Mynetttc;
                            Selecteddetcticket.totalttc = Mytotalttc;
                            // A fresh context is used for this save, and the local variable hides
                            // the shared mycontext property. Attach followed by Modified makes
                            // SaveChanges write every column of the line, not only the changed
                            // ones.
                            using (departmentContext mycontext = new departmentContext())
                            {
                                mycontext.detctickets.Attach(Selecteddetcticket);
                                mycontext.Entry(Selecteddetcticket).State = EntityState.Modified;
                                mycontext.SaveChanges();
                            }

                        }
                        else
                        {
                            // Typing 0 (or -0) reaches this branch. Declining the prompt clears
                            // the input and leaves the line as it is.
                            if (DXMessageBox.Show(ViewResources.Confirmation_Caption, "Cette ligne va être supprimer !!", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                            {
                                BarCode = "";
                                return;
                            }
                            // After the delete, remplir_grid runs so the grid stops showing the
                            // removed line.
                            Deletedetcticket("001");
                            remplir_grid();

                            BarCode = "";

                        }
                    }
                    else
                    {
                        // Both the rate and the value are stored on the single discount entry
                        // whose code is "remise" in itemsremise.
                        Detailitemsremise detailitemsremise = itemsremise.Where(item => item.code == "remise").FirstOrDefault();
                        if (obj.ToString() == "remise")
                        {
                            detailitemsremise.taux = vex;
                        }
                        else
                        {
                            detailitemsremise.valeur = vex;
                        }
                    }

                    // The input is cleared on success. The finally block raises BarCode even after
                    // an early return or an error, so the bound box always shows the current text.
                    BarCode = null;
                    if (!Vbarcode.Focus())
                        Vbarcode.Focus();
                }
            }
            catch (Exception y)
            {
                DXMessageBox.Show(y.Message);
            }
            finally
            {
                RaisePropertyChanged("BarCode");
            }
        }


        #region Validationdocument

        #endregion
        #region vendeur et client

        employee _selectedVendeur;
        private bool isbalance;

        public employee SelectedVendeur
        {
            get { return _selectedVendeur; }
            set
            {
                _selectedVendeur = value;
                RaisePropertyChanged("SelectedVendeur");
            }
        }



        public employee SelectedCaissier { get => mydbinit.mycaissier; }

        public string Soldeclient { get; set; }
        bool _Isclient = true;

        public bool Isclient
        {
            get => _Isclient; set
            {
                _Isclient = value;
                RaisePropertyChanged("Isclient");
            }
        }

        client selectedclient;
        public client Selectedclient
        {
            get => selectedclient;
            set
            {
                // Assigning the same client again returns here without any notification.
                if (selectedclient == value) return;

                selectedclient = value;
                // A balance is shown only for a named account client. "Passager" and counter-sale
                // clients get an empty text.
                if (selectedclient is not null && selectedclient.nom != "Passager" && !selectedclient.isventecomptoir)
                {
                    // Math.Round with no digit count rounds to a whole number, and midpoints go to
                    // the even number, so 12.5 gives 12. The pattern then groups digits with
                    // literal spaces and adds three zero decimals, so 1234567.6 becomes "1 234
                    // 568.000", using the culture's decimal separator.
                    Soldeclient = Math.Round(selectedclient.solde).ToString("### ### ##0.000");

                }
                else
                {
                    Soldeclient = "";
                }

                RaisePropertyChanged("Selectedclient");
                // A "Passager" client still counts as a client here. Only null or a counter-sale
                // client sets Isclient to false.
                Isclient = Selectedclient != null && !Selectedclient.isventecomptoir;
                RaisePropertyChanged("Isclient");

            }
        }

        private vproduit2stock CurrentProduct2 { get; set; }
        private dynamic SelectedProduct2 { get; set; }

        #endregion

        bool ISADD = true;
        #region Product Properties
        private decimal quantite_art;

        private produit _SelectedProduct;

        /// <summary>
        /// Besides storing the product, this setter fills a missing last purchase price and decides
        /// whether the packaging picker or the scent picker is shown. At most one of the two is
        /// shown.
        /// </summary>
        public produit SelectedProduct
        {
            get { return _SelectedProduct; }
            set
            {
                _SelectedProduct = value;
                RaisePropertyChanged("SelectedProduct");
                try
                {
                    if (SelectedProduct != null)
                    {
                        // A last purchase price of 0 is replaced by the net purchase price. For
                        // example, ht_achat 10 with remise_achat 20 gives 10 × (1 − 0.2) = 8.
                        if (SelectedProduct.dernachat == 0)
                        {
                            SelectedProduct.dernachat = SelectedProduct.ht_achat * (1 - (SelectedProduct.remise_achat / 100));
                        }
                    }


                    if(SelectedProduct != null)
                    {
                        // The packaging list runs from 1 up to the smaller of qtecolisage and 20.
                        // A qtecolisage of 5 gives 1 to 5, and 24 gives 1 to 20.
                        if (SelectedProduct.qtecolisage > 1)
                        {
                            LookUpcolisages = new ObservableCollection<int>();
                            for (int i = 1; i <= SelectedProduct.qtecolisage && i <= 20; i++)
                            {
                                LookUpcolisages.Add(i);
                            }
                            RaisePropertyChanged("LookUpcolisages");
                            ShowColisage = true;
                            RaisePropertyChanged("ShowColisage");
                            ShowParfum = false;
                            RaisePropertyChanged("ShowParfum");
                        }
                        else
                        {
                            ShowColisage = false;
                            RaisePropertyChanged("ShowColisage");
                            // For products with a packaging of 1 or less, the scent picker appears
                            // only for type ids 10, 11 and 2.
                            if (SelectedProduct.typeproduitid == 10 || SelectedProduct.typeproduitid == 11 || SelectedProduct.typeproduitid == 2)
                            {
                                ShowParfum = true;
                                RaisePropertyChanged("ShowParfum");
                            }
                            else
                            {
                                ShowParfum = false;
                                RaisePropertyChanged("ShowParfum");
                            }
                        }
                    }
                    else
                    {
                        ShowColisage = false;
                        RaisePropertyChanged("ShowColisage");
                        ShowParfum = false;
                        RaisePropertyChanged("ShowParfum");
                    }

                }
                catch (Exception ex)
                {

                }

            }
        }
        private ObservableCollection<int> _LookUpcolisages = new ObservableCollection<int>();

        public decimal QuantiteArticle
        {
            get { return quantite_art; }
            set
            {
                quantite_art = value;
                RaisePropertyChanged("QuantiteArticle");
            }
        }

        /// <summary>
        /// Holds the lines of the current ticket. ValidationCalcul falls back to this list, and
        /// UpdatePrix passes it to the price editor.
        /// </summary>
        private List<detcticket> _LookUpdetctickets;

        public List<detcticket> LookUpdetctickets
        {
            get => _LookUpdetctickets;
            set
            {
                _LookUpdetctickets = value;

                RaisePropertyChanged("LookUpdetctickets");
            }
        }
        public decimal QteStock { get; set; }
        public string MyFournisseur { get; set; }
        #endregion

        #region PopUpremise and colisage
        Popup mypopup;
        Popup mypopupremise;
        #endregion


        detcticket myCurrentItem;



        /// <summary>
        /// Selecting a line fills QteStock, MyFournisseur, QuantiteArticle and SelectedProduct from
        /// that line, then calls Remplirprix last, once all of them are set.
        /// </summary>
        public detcticket MyCurrentItem
        {
            get
            {

                return myCurrentItem;
            }
            set
            {


                // Focus returns to the barcode box before the equality check, so even reselecting
                // the same line restores focus.
                if (Vbarcode != null)
                    Vbarcode.Focus();
                if (myCurrentItem == value) return;
                myCurrentItem = value;



                RaisePropertyChanged("MyCurrentItem");
                // The stock and supplier values are reset and raised before the null check, so
                // clearing the selection also clears these displays.
                QteStock = 0;
                RaisePropertyChanged("QteStock");
                MyFournisseur = null;

                RaisePropertyChanged("MyFournisseur");
                if (myCurrentItem != null)
                {
                    Selecteddetcticket = myCurrentItem;
                    // ISADD is set to false once an existing line is selected.
                    ISADD = false;
                    // A line loaded without its product gets the product through
                    // produit.GetProduitInfo on the shared context, matched by produitid.
                    if (Selecteddetcticket.produit is null)
                        Selecteddetcticket.produit = produit.GetProduitInfo(mycontext.produits,false, 0).Where(x => x.produitid == Selecteddetcticket.produitid).FirstOrDefault();

                    MyCurrentItem.produit = Selecteddetcticket.produit;
                    stock Mystock = null;
                    // A product with declinaison and a variant on the line is matched on
                    // produitid, produit2id and the current site. Every other case is matched on
                    // produitid and site only. The first matching row wins, and no row gives a
                    // stock of 0.
                    if (Selecteddetcticket.produit.declinaison)
                    {

                        if (Selecteddetcticket.produit2id != null)
                        {
                            Mystock = mycontext.stocks.AsNoTracking().Where(x => x.produitid == MyCurrentItem.produitid && x.produit2id == Selecteddetcticket.produit2id && x.siteid == mydbinit.mysite.siteid).FirstOrDefault();
                        }
                        else
                        {
                            Mystock = mycontext.stocks.AsNoTracking().Where(x => x.produitid == MyCurrentItem.produitid && x.siteid == mydbinit.mysite.siteid).FirstOrDefault();
                        }
                    }
                    else
                    {
                        Mystock = mycontext.stocks.AsNoTracking().Where(x => x.produitid == MyCurrentItem.produitid && x.siteid == mydbinit.mysite.siteid).FirstOrDefault();
                    }
                    if (Mystock != null)
                    {
                        QteStock = Mystock.qtestock;
                    }
                    else
                    {
                        QteStock = 0m;
                    }

                    QuantiteArticle = myCurrentItem.qte;
                    // This assignment runs the SelectedProduct setter, which rebuilds the
                    // packaging and scent pickers for this line's product.
                    SelectedProduct = Selecteddetcticket.produit;
                    RaisePropertyChanged("QteStock");
                    if (SelectedProduct.fournisseurid != null)
                        MyFournisseur = mycontext.fournisseurs.Where(x => x.fournisseurid == SelectedProduct.fournisseurid).FirstOrDefault().nom;
                    else
                        MyFournisseur = null;
                    RaisePropertyChanged("MyFournisseur");
                    Remplirprix(null);
                }

            }
        }
        #region Sous-Menu


        public ICommand AdddepenseCommand
        {
            get
            {
                return new Command(Adddepense, true);
            }
        }
        [Obsolete]
        public void Adddepense(object arg)
        {
            try
            {
                MydepenseEditor mydepenseEditor = new MydepenseEditor();

         
                // When the dialog closes, the grid selection is set back to mylastindex. This
                // method does not update mylastindex, so the restored index is the one last stored
                // by UpdatePrix, or 0 if UpdatePrix has not run.
                mydepenseEditor.Closed += (s, e) =>
                {
                    griddet.SelectedIndex = mylastindex;
                };
                mydepenseEditor.ShowDialog();

            }
            catch (Exception ex)
            {

                 DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Modifier prix

        private bool IsLockedPrix;
        private bool Is_tk_en_attente;
         
        private departmentContext _context;

        public ICommand UpdatePrixCommand
        {
            get
            {
                return new Command(UpdatePrix, true);
            }
        }
        int mylastindex = 0;
        [Obsolete]
        public void UpdatePrix(object arg)
        {
            try
            {
                if (MyCurrentItem == null)
                {
                    return;
                }
                if (mydbinit.CurrentUserdroit.userdroitid > 1)
                {
                    return;
                }
                if (CurrentCtickt == null || CurrentCtickt.totalqte == 0)
                {
                    return;
                }
                if (CurrentCtickt.journalcaisseid !=mydbinit.CurrentJournalCaisse.journalcaisseid)
                {
                    DXMessageBox.Show("Information", "Ce ticket est non modifiable !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (CurrentCtickt.acompte > 0 )
                {
                    DXMessageBox.Show("Information", "Merci de supprimer le paiement pour  modifier ce ticket !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The grid index is saved before the modal editor opens and is reapplied when it
                // closes, so the same row is selected again afterwards.
                mylastindex =  griddet.SelectedIndex;

                // The in-memory line list is wrapped with AsQueryable and passed to the editor
                // together with the current line and ticket.
                var Mylist = LookUpdetctickets.AsQueryable();
                MyPrixEditor mpdprod = new MyPrixEditor(MyCurrentItem, CurrentCtickt, Mylist);




                mpdprod.Closed += (s, e) =>
                {
                    griddet.SelectedIndex = mylastindex;
                };
                mpdprod.ShowDialog();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }



        }
        #endregion

        #endregion

        public ICommand JournalachatCommand
        {
            get
            {
                return new Command(Journalachat, true);
            }
        }

        /// <summary>
        /// Opens the purchase history for the selected product, using the selected line's ticket id
        /// as documentid. Nothing happens without a selected line, and any error is ignored.
        /// </summary>
        public void Journalachat(object arg)
        {
            try
            {

                if (MyCurrentItem == null)
                {
                    return;
                }

                historiqueproduitView MyView = new historiqueproduitView(null);
                historiqueproduitViewModel MyDataContext = new historiqueproduitViewModel(MyView);
                // historiqueproduitViewModel reads its parameters by these key names, so the keys
                // have to match exactly. The ids 16 and 15 are passed as they stand.
                Dictionary<string, object> obj = new Dictionary<string, object>();
                obj.Add("documentid", MyCurrentItem.cticketid);
                obj.Add("typeid", 16);
                obj.Add("type2id", 15);
                obj.Add("Mytitle", "Historique Achat : " + SelectedProduct.produitlibelle);
                obj.Add("prodid", SelectedProduct.produitid);
                obj.Add("isachat", true);
                MyDataContext.getparams(obj);
                MyView.DataContext = MyDataContext;
                MyView.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

    
    
        #region tirroirmonnaie
 

        #endregion

        #region prix
        private decimal _Mytotalqte;
        /// <summary>
        /// Like most totals below, this setter raises PropertyChanged even when the value does not
        /// change, so bound fields refresh on every assignment.
        /// </summary>
        public decimal Mytotalqte
        {
            get { return _Mytotalqte; }
            set
            {
                if (_Mytotalqte != value)
                {
                    _Mytotalqte = value;
                }
                RaisePropertyChanged("Mytotalqte");
            }
        }

        private int _Mynbrligne;

        public int MyNbrligne
        {
            get { return _Mynbrligne; }
            set
            {
                if (_Mynbrligne != value)
                {
                    _Mynbrligne = value;
                }
                RaisePropertyChanged("MyNbrligne");
            }
        }
        private long myNumTicket;
        /// <summary>
        /// Unlike the other totals, assigning the current number returns early and raises nothing.
        /// </summary>
        public long MyNumTicket
        {
            get { return myNumTicket; }
            set
            {
                if (myNumTicket == value) return;

                myNumTicket = value;
                RaisePropertyChanged("MyNumTicket");
            }
        }
        private decimal _Myqte;
        public decimal Myqte
        {
            get { return _Myqte; }
            set
            {
                if (_Myqte != value)
                {
                    _Myqte = value;
                }
                RaisePropertyChanged("Myqte");
            }
        }
        private decimal _Myht;

        public decimal Myht
        {
            get
            {
                return _Myht;
            }
            set
            {
                if (_Myht != value)
                {
                    _Myht = value;
                }
                RaisePropertyChanged("Myht");
            }
        }
        private decimal _Mybrutht;

        public decimal Mybrutht
        {
            get
            {
                return _Mybrutht;
            }
            set
            {
                if (_Mybrutht != value)
                {
                    _Mybrutht = value;

                }
                RaisePropertyChanged("Mybrutht");
            }
        }
        private decimal _Mynetht;

        public decimal Mynetht
        {
            get
            {
                return _Mynetht;
            }
            set
            {
                if (_Mynetht != value)
                {
                    _Mynetht = value;

                }
                RaisePropertyChanged("Mynetht");
            }
        }
        private decimal _Myttc;

        public decimal Myttc
        {
            get
            {
                return _Myttc;
            }
            set
            {
                if (_Myttc != value)
                {
                    _Myttc = value;

                }
                RaisePropertyChanged("Myttc");
            }
        }

        private decimal _Mynetttc;

        /// <summary>
        /// ValidationCalcul copies this value into the line's totalttcnet after a quantity change.
        /// </summary>
        public decimal Mynetttc
        {
            get
            {
                return _Mynetttc;
            }
            set
            {
                if (_Mynetttc != value)
                {
                    _Mynetttc = value;

                }
                RaisePropertyChanged("Mynetttc");
            }
        }
        private decimal _Mytotalfidelite;

        public decimal Mytotalfidelite
        {
            get
            {
                return _Mytotalfidelite;
            }
            set
            {
                if (_Mytotalfidelite != value)
                {
                    _Mytotalfidelite = value;

                }
                RaisePropertyChanged("Mytotalfidelite");
            }
        }


        private decimal _Mytotalttc;

        /// <summary>
        /// ValidationCalcul copies this value into the line's totalttc after a quantity change.
        /// </summary>
        public decimal Mytotalttc
        {
            get
            {
                return _Mytotalttc;
            }
            set
            {
                if (_Mytotalttc != value)
                {
                    _Mytotalttc = value;

                }
                RaisePropertyChanged("Mytotalttc");
            }
        }
        private decimal _Myremise;

        public decimal Myremise
        {
            get
            {
                return _Myremise;
            }
            set
            {
                if (_Myremise != value)
                {
                    _Myremise = value;

                }
                RaisePropertyChanged("Myremise");
            }
        }
        private decimal _Myvremise;

        public decimal Myvremise
        {
            get
            {
                return _Myvremise;
            }
            set
            {
                if (_Myvremise != value)
                {
                    _Myvremise = value;

                }
                RaisePropertyChanged("Myvremise");
            }
        }
        /// <summary>
        /// Holds the discount entries. ValidationCalcul writes the typed rate or value into the
        /// entry whose code is "remise".
        /// </summary>
        private ObservableCollection<Detailitemsremise> itemsremise = new ObservableCollection<Detailitemsremise>();

        #endregion
        #region Methode

        ProduitRapideView myprodrapid;

        private decimal _dernierprix;
        public decimal Dernierprixht
        {
            get
            {
                return _dernierprix;
            }
            set
            {
                if (_dernierprix != value)
                {
                    _dernierprix = value;
                }
                RaisePropertyChanged("Dernierprixht");
            }

        }

        /// <summary>
        /// These three are static, so every caisseViewModel instance shares the same values.
        /// </summary>
        public static decimal Dernierremise { get; set; }
        public static decimal Dernierprixttc { get; set; }
        public static string Myfournisseurlibelle { get; set; }


        private void getdernierprix()
        {
        }
        private string mydescription = "";
        public string Mydescription
        {
            get { return mydescription; }
            set
            {
                if (mydescription != value)
                {

                    mydescription = value;
                }
                RaisePropertyChanged("Mydescription");
            }
        }


        #endregion
        #region tarif
        bool IsLoadedtarif;
        private List<tarifclientdet> mytarif;
        #endregion

 
        bool stocknegatif;

        public decimal myqtereduction;
        public decimal myprixreduction;

        #region lookup
        /// <summary>
        /// Each read runs a new query on the shared context and returns a new collection, leaving
        /// out the client named "Passager".
        /// </summary>
        public ObservableCollection<client> LookupClient
        {
            get => new ObservableCollection<client>(mycontext.clients.Where(x => x.nom != "Passager"));
        }

        #endregion
        int focuserowgrid = 0;
 

        editionproduitView mpdprod;
        produit selectedbot;

         

        ObservableCollection<produit> _LookUpbots;
 

        private List<produit> LookUpProduits = new List<produit>();
        /// <summary>
        /// A field initializer runs before the constructor body, so this keeps the site id current
        /// when the instance is created and does not follow later changes to mydbinit.mysite.
        /// </summary>
        public int Mysiteid = mydbinit.mysite.siteid;
        ProgressDialog pb;
        private ContentControl myfram;


    }
}
