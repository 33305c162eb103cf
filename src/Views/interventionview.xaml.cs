/*
 * Edits one intervention record in a WPF form. Binding properties mirror the fields of Entity, and
 * their setters copy each new value back into it and raise IsEntitychanged. Two grids hold
 * detintervention rows read from the database by typeid: product parts with typeid 0 in Listedets,
 * and labour labels with typeid 1 in Listedet2s, both ordered by priorite. Detail additions, cell
 * edits, deletions and reorders are written at once through short-lived departmentContext
 * instances, and then the grid is reloaded. The header is written only by the save button, which
 * either inserts a numbered new record or copies the fields onto the stored row. Detail actions
 * return early while IsNew is true, so the header must be saved before any lines can be added.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour interventionView.xaml
    /// </summary>
    public partial class interventionView : UserControl, INotifyPropertyChanged
    {
        #region//Poperties...
        private departmentContext _context;
        /// <summary>
        /// Creates a departmentContext on the first read and keeps it for the life of the control.
        /// Lookups, detail reads and dialog-close reloads use this shared context. The write paths
        /// each open and dispose their own context instead.
        /// </summary>
        protected departmentContext mycontext { get => _context ?? (_context = new departmentContext()); set { _context = value; RaisePropertyChanged("mycontext"); } }
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name so bound controls re-read that property.
        /// Nothing is raised while no handler is attached.
        /// </summary>
        private void RaisePropertyChanged(String propertyName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        public intervention Entity { get; set; }
        public bool Isadd { get; set; }
        /// <summary>
        /// Collection that opened this form. Cancel calls Refresh on it, when one was passed, so
        /// its list shows what was saved here.
        /// </summary>
        private interventionCollectionViewModel Parentcollection { get; set; }
        /// <summary>
        /// The order of steps matters. IsNew is set first, and its setter also sets Isedit. Entity
        /// must exist before initdata runs, because each field setter writes into it. The lookups
        /// and the detail grids are filled after InitializeComponent, because they set ItemsSource
        /// on named controls that exist only from then on.
        /// </summary>
        public interventionView(intervention _entity = null, String _docid = "interventionView", interventionCollectionViewModel _parentcollection = null)
        {
            try
            {
                if (_entity == null)
                {
                    IsNew = true;
                    Entity = new intervention();
                }
                else
                {
                    IsNew = false;
                    Entity = _entity;
                }

                InitializeComponent();
                DataContext = this;
                Mydocid = _docid;
                Parentcollection = _parentcollection;

                // Offers products that are not hidden and have typeproduitid 1. They are read
                // through mydbinit.mycontext, not this control's own context. The combo shows
                // produitlibelle and stores produitid, which btadd later reads as Mycomposantid.
                LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo3(mydbinit.mycontext.produits.Where(x => !x.ismasque && x.typeproduitid == 1)));
                lookproduct.ItemsSource = LookUpproduits;
                lookproduct.DisplayMember = "produitlibelle";
                lookproduct.ValueMember = "produitid";
                remplir_frs();
                remplir_employee();


                // Only a new record takes its employee and site from the logged-in user. An
                // existing record keeps its stored values, which initdata loads just below.
                if (IsNew)
                {
                    user auser = mydbinit.CurrentUser;
                    if (auser.employeeid.HasValue)
                    {
                        Myemployeeid = auser.employeeid;
                        Entity.employeeid = Myemployeeid;
                    }
                    if (auser.siteid.HasValue)
                    {
                        Mysiteid = auser.siteid.Value;
                        Entity.siteid = Mysiteid;
                    }

                }

                // Users whose userdroitid is above 1 see the employee chosen for them and cannot
                // change it.
                lookemployee.IsReadOnly = mydbinit.CurrentUser.userdroitid > 1;


                // Loads the stored fields into the bound properties before the grids are filled.
                // The grids read Entity.interventionid, and remplir_det sets Mytotalpiece, which
                // calcultotal adds to the fees initdata has just loaded.
                initdata();

                remplir_det2();
                remplir_det();


                // Loading through the setters flags IsEntitychanged for each field that differs
                // from its default. Resetting it here makes an existing record start clean and a
                // new one start dirty.
                IsEntitychanged = IsNew;

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        ///Initialise les données
        /// </summary>
        private void initdata()
        {
            // Copies each stored field into its binding property. A setter that sees a different
            // value writes the same value back into Entity and sets IsEntitychanged, so a caller
            // that wants a clean state must reset that flag afterwards. Mytotalpiece is not loaded
            // here; it comes from remplir_det.
            try
            {
                Mysiteid = Entity.siteid;
                Myclientid = Entity.clientid;
                Mycontactclient = Entity.contactclient;
                Mytravaileffectue = Entity.travaileffectue;
                Mytypeinterventionid = Entity.typeinterventionid;
                Myetatid = Entity.etatficheprodid;

                Mydate = Entity.interventiondate;

                Myemployeeid = Entity.employeeid;
                Mydescription = Entity.description;
                Mylibelle = Entity.libelle;
                Mylot = Entity.lot;
                Mymarqueid = Entity.category2id;
                Mymodeleid = Entity.category3id;
                // The three fee setters each call calcultotal, so Mytotalvente is recomputed as
                // each fee is loaded.
                Myfraisdeplacement = Entity.fraisdeplacement;
                Myfraislivraison = Entity.fraislivraison;
                Myfraismo = Entity.fraismo;

                // The boolean flags are loaded in the same way. A flag that is still false matches
                // the field's default and does not mark the record changed.
                Isremplacement = Entity.remplacement;
                Isreglage = Entity.reglage;
                Isnettoyage = Entity.nettoyage;
                Isdiagnostic = Entity.diagnostic;
                Isamelioration = Entity.amelioration;
                Iscontrole = Entity.controle;
                Iscorrective = Entity.corrective;
                Ispreventive = Entity.preventive;
                Isusenormale = Entity.usenormal;
                Isdefautuser = Entity.defautuser;
                Isdefautmaintenance = Entity.defautmaintenance;
                Isdefautconception = Entity.defautconception;
                Isdefautenvironnement = Entity.defautenvironnement;
                Isdefautproduit = Entity.defautproduit;

                 Istransfere = Entity.transfere;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Typical pattern for a header field. When the value changes, the setter stores it,
        /// notifies the bindings, writes it into Entity and sets IsEntitychanged. Assigning the
        /// same value does nothing, so repeated bindings do not flag the record as changed.
        /// </summary>
        public String Mycontactclient
        {

            get => _Mycontactclient;
            set

            {

                if (_Mycontactclient != value)

                {

                    _Mycontactclient = value;

                    RaisePropertyChanged("Mycontactclient");

                    Entity.contactclient = Mycontactclient;



                    IsEntitychanged = true;

                }

            }

        }



        private String _Mycontactclient;

        /// <summary>
        /// Raises PropertyChanged even when the value is unchanged, so bindings re-read it on every
        /// assignment, including the one the IsNew setter always makes.
        /// </summary>
        public bool Isedit

        {

            get => _Isedit;
            set

            {

                if (_Isedit != value)

                {

                    _Isedit = value;

                }

                RaisePropertyChanged("Isedit");

            }

        }



        private bool _Isedit;

        /// <summary>
        /// Dirty flag for the header. Field setters set it to true. The constructor and the end of
        /// buttonsave reset it to match IsNew.
        /// </summary>
        public bool IsEntitychanged

        {

            get => _IsEntitychanged;
            set

            {

                if (_IsEntitychanged != value)

                {

                    _IsEntitychanged = value;

                    RaisePropertyChanged("IsEntitychanged");

                }

            }

        }



        private bool _IsEntitychanged;

        /// <summary>
        /// Keeps Isedit as the opposite of IsNew. That assignment runs even when IsNew does not
        /// change, so both stay consistent after any write. buttonsave sets IsNew to false once a
        /// new record has been inserted.
        /// </summary>
        public bool IsNew

        {

            get => _IsNew;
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



        private bool _IsNew;

        /// <summary>
        /// Location chosen in the location dialog. It notifies on every assignment and is not
        /// copied into Entity, so saving does not store it.
        /// </summary>
        public int? Myemplacementid


        {

            get => _Myemplacementid;
            set

            {

                if (_Myemplacementid != value)

                {

                    _Myemplacementid = value;

                }

                RaisePropertyChanged("Myemplacementid");

            }

        }


        private int? _Myemplacementid;

        private int Mytypeid { get; set; }

        /// <summary>
        /// Clears the labour list first, so a new record shows an empty grid. For a saved record it
        /// reads rows with typeid 1 and this intervention id, without tracking, sorted by priorite
        /// and passed through detintervention.GetInfo. It then resets the labour input row.
        /// </summary>
        private void remplir_det2()
        {
            try
            {
                Listedet2s = new ObservableCollection<detintervention>();
                if (IsNew) return;
                // AsNoTracking keeps these display copies detached from mycontext. Later edits are
                // made on fresh copies loaded by other contexts, so they cannot clash with these.
                List<detintervention> contacts = detintervention.GetInfo(mycontext.detinterventions.AsNoTracking().Where(x => x.interventionid == Entity.interventionid && x.typeid == 1).OrderBy(x => x.priorite)).ToList();
                Listedet2s = new ObservableCollection<detintervention>(contacts);

                focusnewrow2();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same load as remplir_det2, for the parts grid (typeid 0). It also resets the product
        /// input row and recomputes the parts total. For a new record it returns before the total,
        /// so Mytotalpiece keeps its previous value, which is 0 on first load.
        /// </summary>
        private void remplir_det()
        {
            try
            {
                Listedets = new ObservableCollection<detintervention>();
                if (IsNew) return;
                List<detintervention> contacts = detintervention.GetInfo(mycontext.detinterventions.AsNoTracking().Where(x => x.interventionid == Entity.interventionid && x.typeid == 0).OrderBy(x => x.priorite)).ToList();
                Listedets = new ObservableCollection<detintervention>(contacts);

                focusnewrow();
                // The parts total is the sum of each line's totalvht (ht_vente times qte), before
                // tax like the fees. For example, two lines of 10 × 3 and 4.5 × 2 give 39. Setting
                // the total also recomputes Mytotalvente.
                Mytotalpiece = Listedets.Sum(x => x.totalvht);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Enter moves focus to the next control in tab order. The key is marked handled, so the
        /// focused control does not act on it as well. Escape clears the product input row and puts
        /// the cursor back in the search box.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement keyboardFocus)
                        keyboardFocus.MoveFocus(request);
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                {
                    focusnewrow();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the current row of the parts grid. Nothing happens for an unsaved or already
        /// transferred intervention. The row is looked up by id in its own context and transaction.
        /// If any detcbls line points at it, deletion is refused and a message is shown. The grid
        /// is reloaded afterwards, which also recomputes the totals.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsNew) return;
                if (Entity.transfere) return;
                // This local variable hides the MyCurrentItem property and reads the grid's
                // current item directly. The result does not depend on the CurrentItemChanged
                // handler having run.
                detintervention MyCurrentItem = griddet.CurrentItem as detintervention;
                if (MyCurrentItem != null)
                {
                    MessageBoxResult result = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                    // Any answer other than No, including closing the box, carries on with the
                    // deletion.
                    if (result == MessageBoxResult.No) return;
                    using (var dd = new departmentContext())
                        try
                        {
                            dd.Database.BeginTransaction();
                            var ligne = dd.detinterventions.Where(x => x.detinterventionid == MyCurrentItem.detinterventionid).FirstOrDefault();
                            if (ligne != null)
                            {
                                // A detcbls row that refers to this detail line means the line has
                                // been used elsewhere, so it is kept.
                                var lignebl = dd.detcbls.Where(x => x.detinterventionid == ligne.detinterventionid).FirstOrDefault();
                                if (lignebl != null)
                                {
                                    DXMessageBox.Show("Erreur,Supression impossible Ligne transferé Utilisé");
                                    return;
                                }

                                dd.detinterventions.Remove(ligne);
                                dd.SaveChanges();
                            }

                            dd.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            // Any error while deleting undoes the transaction. The grid reload
                            // that follows then still shows the row.
                            dd.Database.RollbackTransaction();
                        }
                   
                    remplir_det();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private produit Myproduit { get; set; }

        /// <summary>
        /// Adds a part line to a saved intervention. It needs a product id above 0 and a quantity
        /// above 0. The cost is the unit price times the quantity, for example 12.5 × 4 = 50. The
        /// new line goes after the current last line in priorite order.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsNew) return;

                if (Mycomposantid<=0)
                {
                    DXMessageBox.Show("Erreur,Produit non valide");
                    return;
                }
                if (txtqte.Value <= 0)
                {
                    DXMessageBox.Show("Erreur,Qte non valide");
                    return;
                }

                detintervention item = new detintervention();
                item.interventionid = Entity.interventionid;
                item.siteid = Entity.siteid;
                item.produitid = Mycomposantid;

                // The price comes from the price editor. lookproduct_SelectedIndexChanged fills
                // that editor with the discounted purchase price, and the user may overwrite it.
                item.prixuht = txtprixht.Value;

                item.qte = txtqte.Value;
                item.coutht = txtprixht.Value * item.qte;

                item.description = Mydescriptionproduit;
                item.lot = Mylotproduit;

                using (departmentContext dd = new departmentContext())
                    try
                    {
                        // The next priorite is the last row's value plus 1, or 1 for an empty
                        // grid. After a reorder has numbered rows 0, 1, 2, the next line gets 3,
                        // so it still sorts last.
                        var lastdet = Listedets.LastOrDefault();
                        int pp = 1;
                        if (lastdet != null)
                        {
                            pp = lastdet.priorite + 1;
                        }
                        else
                        {
                            pp = 1;
                        }

                        item.priorite = pp;
                        dd.detinterventions.Add(item);
                        // Errors from this save are swallowed. The reload below shows whether the
                        // line was stored.
                        dd.SaveChanges();

                    }
                    catch (Exception)
                    {

                    }

                remplir_det();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
            }
        }

        public string Mydocid { get; set; }
        /// <summary>
        /// Leaves without saving. When the control is the direct content of a Window, that window
        /// is closed. Otherwise the document registered under Mydocid is removed from
        /// DevAVDbViewModel.DefaultMenu. In both cases the parent collection, if any, is refreshed.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Parent is Window)
                {
                    Window ParentWindow = Parent as Window;
                    if (ParentWindow != null)
                        ParentWindow.Close();

                }
                else
                    DevAVDbViewModel.DefaultMenu.RemoveByid(Mydocid);

                if (Parentcollection != null)
                {
                    Parentcollection.Refresh();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Site of the intervention. It follows the same write-through pattern as the other header
        /// fields. The constructor sets it from the user for new records, and Entity.siteid is
        /// stored on each added detail line.
        /// </summary>
        public int Mysiteid

        {

            get => _Mysiteid;
            set

            {

                if (_Mysiteid != value)

                {

                    _Mysiteid = value;

                    RaisePropertyChanged("Mysiteid");

                    Entity.siteid = Mysiteid;



                    IsEntitychanged = true;

                }

            }

        }



        private int _Mysiteid;

        /// <summary>
        /// The year of this date is passed to intervention.Getnumber when a new record is numbered
        /// on save. On update it is copied to every detail row as dateoperation.
        /// </summary>
        public DateTime Mydate

        {

            get => _Mydate;
            set

            {

                if (_Mydate != value)

                {

                    _Mydate = value;

                    RaisePropertyChanged("Mydate");

                    Entity.interventiondate = Mydate;



                    IsEntitychanged = true;

                }

            }

        }



        private DateTime _Mydate;

        /// <summary>
        /// Sale total equals travel fee plus delivery fee plus labour fee plus parts total. For
        /// example 20 + 5 + 30 + 39 = 94. It runs from each fee setter and from the Mytotalpiece
        /// setter, so the total follows any of the four.
        /// </summary>
        private void calcultotal()
        {
            try
            {
                Mytotalvente = Myfraisdeplacement + Myfraislivraison + Myfraismo + Mytotalpiece;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Display-only total. It is never written into Entity, so saving does not store it.
        /// </summary>
        public decimal Mytotalvente

        {

            get => _Mytotalvente;
            set

            {

                if (_Mytotalvente != value)

                {

                    _Mytotalvente = value;

                    RaisePropertyChanged("Mytotalvente");

                }

            }

        }
        private decimal _Mytotalvente;

        /// <summary>
        /// Set only by remplir_det from the parts rows. A change triggers calcultotal, so a parts
        /// edit, add or delete updates Mytotalvente after the grid reloads.
        /// </summary>
        public decimal Mytotalpiece

        {

            get => _Mytotalpiece;
            set

            {

                if (_Mytotalpiece != value)

                {

                    _Mytotalpiece = value;

                    RaisePropertyChanged("Mytotalpiece");
                    calcultotal();


                }

            }

        }



        private decimal _Mytotalpiece;

        /// <summary>
        /// Labour fee. Besides writing through to Entity.fraismo and marking the record changed, it
        /// recomputes the sale total.
        /// </summary>
        public decimal Myfraismo

        {

            get => _Myfraismo;
            set

            {

                if (_Myfraismo != value)

                {

                    _Myfraismo = value;

                    RaisePropertyChanged("Myfraismo");
                    Entity.fraismo = Myfraismo;

                    IsEntitychanged = true;
                    calcultotal();
                }

            }

        }

        private decimal _Myfraismo;



        private decimal _Myfraisdeplacement;

        /// <summary>
        /// Travel fee, written to Entity.fraisdeplacement. Like the other two fees, it feeds
        /// calcultotal.
        /// </summary>
        public decimal Myfraisdeplacement

        {

            get => _Myfraisdeplacement;
            set

            {

                if (_Myfraisdeplacement != value)

                {

                    _Myfraisdeplacement = value;

                    RaisePropertyChanged("Myfraisdeplacement");
                    Entity.fraisdeplacement = Myfraisdeplacement;

                    IsEntitychanged = true;
                    calcultotal();
                }

            }

        }







        private decimal _Myfraislivraison;

        /// <summary>
        /// Delivery fee, written to Entity.fraislivraison. It is included in Mytotalvente through
        /// calcultotal.
        /// </summary>
        public decimal Myfraislivraison

        {

            get => _Myfraislivraison;
            set

            {

                if (_Myfraislivraison != value)

                {

                    _Myfraislivraison = value;

                    RaisePropertyChanged("Myfraislivraison");
                    Entity.fraislivraison = Myfraislivraison;

                    IsEntitychanged = true;
                    calcultotal();
                }

            }

        }





        /// <summary>
        /// Transferred flag. When Entity.transfere is true, both delete buttons and the transfer
        /// button return early. Transfert_Closed refreshes it from the database through initdata.
        /// </summary>
        public bool Istransfere

        {

            get => _Istransfere;
            set

            {

                if (_Istransfere != value)

                {

                    _Istransfere = value;

                    RaisePropertyChanged("Istransfere");

                    Entity.transfere = Istransfere;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Istransfere;



        /// <summary>
        /// First of the checkbox flags. Each one writes its own boolean column on Entity and marks
        /// the record changed, and buttonsave copies them all onto the stored row.
        /// </summary>
        public bool Isremplacement

        {

            get => _Isremplacement;
            set

            {

                if (_Isremplacement != value)

                {

                    _Isremplacement = value;

                    RaisePropertyChanged("Isremplacement");

                    Entity.remplacement = Isremplacement;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Isremplacement;



        public bool Isreglage

        {

            get => _Isreglage;
            set

            {

                if (_Isreglage != value)

                {

                    _Isreglage = value;

                    RaisePropertyChanged("Isreglage");

                    Entity.reglage = Isreglage;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Isreglage;



        public bool Isnettoyage

        {

            get => _Isnettoyage;
            set

            {

                if (_Isnettoyage != value)

                {

                    _Isnettoyage = value;

                    RaisePropertyChanged("Isnettoyage");

                    Entity.nettoyage = Isnettoyage;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Isnettoyage;



        public bool Isdiagnostic

        {

            get => _Isdiagnostic;
            set

            {

                if (_Isdiagnostic != value)

                {

                    _Isdiagnostic = value;

                    RaisePropertyChanged("Isdiagnostic");

                    Entity.diagnostic = Isdiagnostic;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Isdiagnostic;



        public bool Isamelioration

        {

            get => _Isamelioration;
            set

            {

                if (_Isamelioration != value)

                {

                    _Isamelioration = value;

                    RaisePropertyChanged("Isamelioration");

                    Entity.amelioration = Isamelioration;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Isamelioration;



        public bool Iscontrole

        {

            get => _Iscontrole;
            set

            {

                if (_Iscontrole != value)

                {

                    _Iscontrole = value;

                    RaisePropertyChanged("Iscontrole");

                    Entity.controle = Iscontrole;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Iscontrole;



        public bool Iscorrective

        {

            get => _Iscorrective;
            set

            {

                if (_Iscorrective != value)

                {

                    _Iscorrective = value;

                    RaisePropertyChanged("Iscorrective");

                    Entity.corrective = Iscorrective;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Iscorrective;



        public bool Ispreventive

        {

            get => _Ispreventive;
            set

            {

                if (_Ispreventive != value)

                {

                    _Ispreventive = value;

                    RaisePropertyChanged("Ispreventive");

                    Entity.preventive = Ispreventive;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Ispreventive;



        /// <summary>
        /// The property name differs from the entity column: it writes Entity.usenormal.
        /// </summary>
        public bool Isusenormale

        {

            get => _Isusenormale;
            set

            {

                if (_Isusenormale != value)

                {

                    _Isusenormale = value;

                    RaisePropertyChanged("Isusenormale");

                    Entity.usenormal = Isusenormale;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Isusenormale;



        public bool Isdefautuser

        {

            get => _Isdefautuser;
            set

            {

                if (_Isdefautuser != value)

                {

                    _Isdefautuser = value;

                    RaisePropertyChanged("Isdefautuser");

                    Entity.defautuser = Isdefautuser;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Isdefautuser;



        public bool Isdefautmaintenance

        {

            get => _Isdefautmaintenance;
            set

            {

                if (_Isdefautmaintenance != value)

                {

                    _Isdefautmaintenance = value;

                    RaisePropertyChanged("Isdefautmaintenance");

                    Entity.defautmaintenance = Isdefautmaintenance;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Isdefautmaintenance;



        public bool Isdefautconception

        {

            get => _Isdefautconception;
            set

            {

                if (_Isdefautconception != value)

                {

                    _Isdefautconception = value;

                    RaisePropertyChanged("Isdefautconception");

                    Entity.defautconception = Isdefautconception;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Isdefautconception;



        public bool Isdefautenvironnement

        {

            get => _Isdefautenvironnement;
            set

            {

                if (_Isdefautenvironnement != value)

                {

                    _Isdefautenvironnement = value;

                    RaisePropertyChanged("Isdefautenvironnement");

                    Entity.defautenvironnement = Isdefautenvironnement;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Isdefautenvironnement;



        public bool Isdefautproduit

        {

            get => _Isdefautproduit;
            set

            {

                if (_Isdefautproduit != value)

                {

                    _Isdefautproduit = value;

                    RaisePropertyChanged("Isdefautproduit");

                    Entity.defautproduit = Isdefautproduit;

                    IsEntitychanged = true;

                }

            }

        }



        private bool _Isdefautproduit;

        /// <summary>
        /// Free text for the work done, stored in Entity.travaileffectue and copied on save.
        /// </summary>
        public string Mytravaileffectue

        {

            get => _Mytravaileffectue;
            set

            {

                if (_Mytravaileffectue != value)

                {

                    _Mytravaileffectue = value;

                    RaisePropertyChanged("Mytravaileffectue");

                    Entity.travaileffectue = Mytravaileffectue;

                    IsEntitychanged = true;

                }

            }

        }



        private String _Mytravaileffectue;

        /// <summary>
        /// Header lot, stored in Entity.lot. Mylotproduit, below, is a separate value for the part
        /// line being entered.
        /// </summary>
        public String Mylot

        {

            get => _Mylot;
            set

            {

                if (_Mylot != value)

                {

                    _Mylot = value;

                    RaisePropertyChanged("Mylot");

                    Entity.lot = Mylot;



                    IsEntitychanged = true;

                }

            }

        }



        private String _Mylot;

        /// <summary>
        /// Input-row value only, never written into Entity. btadd copies it into the new part line,
        /// and focusnewrow clears it.
        /// </summary>
        public String Mydescriptionproduit

        {

            get => _Mydescriptionproduit;
            set

            {

                if (_Mydescriptionproduit != value)

                {

                    _Mydescriptionproduit = value;

                    RaisePropertyChanged("Mydescriptionproduit");

                }

            }

        }



        private String _Mydescriptionproduit;

        /// <summary>
        /// Description for the labour line being entered. btadd2 copies it into the new row, and
        /// focusnewrow2 clears it.
        /// </summary>
        public String Mydescriptionproduit2

        {

            get => _Mydescriptionproduit2;
            set

            {

                if (_Mydescriptionproduit2 != value)

                {

                    _Mydescriptionproduit2 = value;

                    RaisePropertyChanged("Mydescriptionproduit2");

                }

            }

        }



        private String _Mydescriptionproduit2;

        /// <summary>
        /// Lot for the part line being entered. btadd copies it into the new line, and focusnewrow
        /// empties it.
        /// </summary>
        public String Mylotproduit

        {

            get => _Mylotproduit;
            set

            {

                if (_Mylotproduit != value)

                {

                    _Mylotproduit = value;

                    RaisePropertyChanged("Mylotproduit");

                }

            }

        }



        private String _Mylotproduit;

        public String Mydescription

        {

            get => _Mydescription;
            set

            {

                if (_Mydescription != value)

                {

                    _Mydescription = value;

                    RaisePropertyChanged("Mydescription");

                    Entity.description = Mydescription;



                    IsEntitychanged = true;

                }

            }

        }



        private String _Mydescription;

        public String Mylibelle

        {

            get => _Mylibelle;
            set

            {

                if (_Mylibelle != value)

                {

                    _Mylibelle = value;

                    RaisePropertyChanged("Mylibelle");

                    Entity.libelle = Mylibelle;



                    IsEntitychanged = true;

                }

            }

        }



        private String _Mylibelle;

        /// <summary>
        /// Uses an early return for an unchanged value instead of wrapping the body. The effect is
        /// the same as the other setters: notify, write Entity.employeeid and mark the record
        /// changed.
        /// </summary>
        public int? Myemployeeid

        {

            get => _Myemployeeid;
            set

            {

                if (_Myemployeeid == value)

                {

                    return;

                }



                _Myemployeeid = value;

                RaisePropertyChanged("Myemployeeid");

                Entity.employeeid = Myemployeeid;



                IsEntitychanged = true;

            }

        }



        private int? _Myemployeeid;

        /// <summary>
        /// Intervention state. buttonsave compares the stored state with this value to decide
        /// whether to send the state-change email. TableView_RowEditStarting blocks part-row edits
        /// when Entity.etatficheprodid is 3.
        /// </summary>
        public int Myetatid

        {

            get => _Myetatid;
            set

            {

                if (_Myetatid != value)

                {

                    _Myetatid = value;

                    RaisePropertyChanged("Myetatid");

                    Entity.etatficheprodid = Myetatid;



                    IsEntitychanged = true;

                }

            }

        }



        private int _Myetatid;

        /// <summary>
        /// Stored in Entity.category2id. Wppmarque_Closed may replace it after the brand dialog
        /// closes.
        /// </summary>
        public int? Mymarqueid

        {

            get => _Mymarqueid;
            set

            {

                if (_Mymarqueid == value)

                {

                    return;

                }



                _Mymarqueid = value;

                RaisePropertyChanged("Mymarqueid");

                Entity.category2id = Mymarqueid;



                IsEntitychanged = true;

            }

        }



        private int? _Mymarqueid;



        /// <summary>
        /// Stored in Entity.category3id. Wppmodele_Closed may replace it after the model dialog
        /// closes.
        /// </summary>
        public int? Mymodeleid

        {

            get => _Mymodeleid;
            set

            {

                if (_Mymodeleid == value)

                {

                    return;

                }



                _Mymodeleid = value;

                RaisePropertyChanged("Mymodeleid");

                Entity.category3id = Mymodeleid;



                IsEntitychanged = true;

            }

        }



        private int? _Mymodeleid;

        public int Mytypeinterventionid

        {

            get => _Mytypeinterventionid;
            set

            {

                if (_Mytypeinterventionid != value)

                {

                    _Mytypeinterventionid = value;

                    RaisePropertyChanged("Mytypeinterventionid");

                    Entity.typeinterventionid = Mytypeinterventionid;



                    IsEntitychanged = true;

                }

            }

        }



        private int _Mytypeinterventionid;

        /// <summary>
        /// Label chosen for the next labour line. It marks the record changed but is not written
        /// into Entity. btadd2 requires it to be above 0, and focusnewrow2 sets it back to 0.
        /// </summary>
        public int Mylibelleinterventionid

        {

            get => _Mylibelleinterventionid;
            set

            {

                if (_Mylibelleinterventionid != value)

                {

                    _Mylibelleinterventionid = value;

                    RaisePropertyChanged("Mylibelleinterventionid");



                    IsEntitychanged = true;

                }

            }

        }



        private int _Mylibelleinterventionid;

        /// <summary>
        /// The client is written into Entity only when it has a value. Clearing the selection
        /// leaves Entity.clientid as it was, while buttonsave still refuses to save without a
        /// client.
        /// </summary>
        public long? Myclientid

        {

            get => _Myclientid;
            set

            {

                if (_Myclientid == value)

                {

                    return;

                }



                _Myclientid = value;

                RaisePropertyChanged("Myclientid");

                if (Myclientid.HasValue)
                {
                    Entity.clientid = Myclientid.Value;
                }



                IsEntitychanged = true;

            }

        }



        private long? _Myclientid;
        #endregion



        #region//Lookup...
        /// <summary>
        /// Backing fields for the lookup lists. Most are filled on first read of the matching
        /// property and replaced by the dialog-close handlers.
        /// </summary>
        private List<site> _Lookupsite;
        private List<client> _Lookupclients;
        private List<category2> _Lookupmarques;
        private List<category3> _Lookupmodeles;
        private List<etatficheprod> _Lookupetats;
        private List<typeintervention> _Lookuptypeinterventions;
        private List<employee> _Lookupemployees;

        /// <summary>
        /// Loads all sites from mycontext on the first read once Entity exists, then returns the
        /// cached list. The setter lets a caller replace the list and notify the bindings.
        /// </summary>
        public List<site> Lookupsite
        {
            get { if (Entity != null && _Lookupsite == null) _Lookupsite = mycontext.sites.ToList(); return _Lookupsite; }
            set { if (_Lookupsite != value) { _Lookupsite = value; RaisePropertyChanged("Lookupsite"); } }
        }

        /// <summary>
        /// Has no lazy load. remplir_frs fills it with unblocked clients in the constructor and
        /// again after the new-client dialog closes.
        /// </summary>
        public List<client> Lookupclients
        {
            get => _Lookupclients;
            set
            {
                if (_Lookupclients != value)
                {
                    _Lookupclients = value;
                    RaisePropertyChanged("Lookupclients");
                }
            }
        }



        public List<category2> Lookupmarques
        {
            // Brand list, loaded without tracking on first read while Entity is set.
            // Wppmarque_Closed reloads it.
            get { if (Entity != null && _Lookupmarques == null) _Lookupmarques = mycontext.categories2.AsNoTracking().ToList(); return _Lookupmarques; }
            set { if (_Lookupmarques != value) { _Lookupmarques = value; RaisePropertyChanged("Lookupmarques"); } }
        }

        public List<category3> Lookupmodeles
        {
            get { if (Entity != null && _Lookupmodeles == null) _Lookupmodeles = mycontext.categories3.AsNoTracking().ToList(); return _Lookupmodeles; }
            set { if (_Lookupmodeles != value) { _Lookupmodeles = value; RaisePropertyChanged("Lookupmodeles"); } }
        }

        /// <summary>
        /// State list, also used by EnvoyerEmailEtatChange to turn state ids into labels. Because
        /// of that, the first read may happen there if no binding has loaded it.
        /// </summary>
        public List<etatficheprod> Lookupetats
        {
            get { if (Entity != null && _Lookupetats == null) _Lookupetats = mycontext.etatficheprods.AsNoTracking().ToList(); return _Lookupetats; }
            set { if (_Lookupetats != value) { _Lookupetats = value; RaisePropertyChanged("Lookupetats"); } }
        }

        public List<typeintervention> Lookuptypeinterventions
        {
            get { if (Entity != null && _Lookuptypeinterventions == null) _Lookuptypeinterventions = mycontext.typeinterventions.ToList(); return _Lookuptypeinterventions; }
            set { if (_Lookuptypeinterventions != value) { _Lookuptypeinterventions = value; RaisePropertyChanged("Lookuptypeinterventions"); } }
        }



        /// <summary>
        /// Lazily loaded like the others. remplir_employee also sets it in the constructor, so the
        /// lazy branch runs only if that failed.
        /// </summary>
        public List<employee> Lookupemployees
        {
            get { if (Entity != null && _Lookupemployees == null) _Lookupemployees = mycontext.employees.ToList(); return _Lookupemployees; }
            set { if (_Lookupemployees != value) { _Lookupemployees = value; RaisePropertyChanged("Lookupemployees"); } }
        }
        #endregion








        #region//collection ...
        /// <summary>
        /// Current row of the parts grid, kept up to date by gridControl_CurrentItemChanged and
        /// read by the up and down buttons.
        /// </summary>
        public detintervention MyCurrentItem { get; set; }
        /// <summary>
        /// Current row of the labour grid, read by btuprow2 and btdownrow2. Each button returns
        /// when it is null.
        /// </summary>
        public detintervention MyCurrentItem2 { get; set; }
        /// <summary>
        /// Product chosen for the next part line. txtsearch_EditValueChanged sets it, focusnewrow
        /// sets it back to 0, and btadd requires it to be above 0.
        /// </summary>
        public long Mycomposantid { get; set; }
        public ObservableCollection<produit> LookUpproduits { get; set; }
        public ObservableCollection<detintervention> Listedets
        {
            // Reading the list while it is null fills it through remplir_det. That method assigns
            // through the setter, so the getter returns the freshly loaded collection.
            get
            {
                try
                {
                    if (_Listedets == null) remplir_det();
                }
                catch (Exception)
                {
                }
                return _Listedets;
            }

            set { if (_Listedets != value) { _Listedets = value; RaisePropertyChanged("Listedets"); } }
        }

        private ObservableCollection<detintervention> _Listedets;

        private List<libelleintervention> _Listetravails;
        public List<libelleintervention> Listetravails
        {
            // Labour labels, loaded without tracking on first read. The nested assignment goes
            // through the setter, so bindings are told about the new list.
            get
            {
                try
                {
                    if (_Listetravails == null) Listetravails = mycontext.libelleinterventions.AsNoTracking().ToList();
                }
                catch (Exception)
                {
                }
                return _Listetravails;
            }
            set { if (_Listetravails != value) { _Listetravails = value; RaisePropertyChanged("Listetravails"); } }
        }
        public ObservableCollection<detintervention> Listedet2s
        {
            // Same first-read fill as Listedets, using remplir_det2 for the labour rows.
            get
            {
                try
                {
                    if (_Listedet2s == null) remplir_det2();
                }
                catch (Exception)
                {
                }
                return _Listedet2s;
            }

            set { if (_Listedet2s != value) { _Listedet2s = value; RaisePropertyChanged("Listedet2s"); } }
        }

        private ObservableCollection<detintervention> _Listedet2s;


        #endregion

        /// <summary>
        /// Resets the labour input row and focuses the label lookup. It also sets the shared
        /// quantity editor back to 1, which the part input row uses too.
        /// </summary>
        private void focusnewrow2()
        {
            try
            {
                if (IsNew) return;
                txtqte.Value = 1;
                Mydescriptionproduit2 = "";
                Mylibelleinterventionid = 0;
                looklibelle.Focus();
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Clears the part input row, including the product choice and the search text, and focuses
        /// the search box. It does nothing for an unsaved record, where the grid inputs are not
        /// used.
        /// </summary>
        private void focusnewrow()
        {
            try
            {
                if (IsNew) return;
                txtqte.Value = 1;
                Mycomposantid = 0;
                lookproduct.EditValue = null;
                Mydescriptionproduit = "";
                Mylotproduit = "";
                txtsearch.Text = "";
                txtsearch.Focus();
            }
            catch (Exception)
            { }

        }

        /// <summary>
        /// Saves the header. A client is required, and a missing one returns before the dirty flag
        /// is touched. A new record gets a number and is inserted in its own context. An existing
        /// record has its stored row loaded, the edited fields copied onto it, and the row updated.
        /// After the save, the input row is reset and, if the state changed, an email is awaited.
        /// </summary>
        private async void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            bool IsChangedEtat = false;
            int nouvelEtatid =0;
            int ancienEtatId = 0;
            intervention existt = null;
            try
            {

                if (!Myclientid.HasValue)
                {
                    DXMessageBox.Show("Erreur,client non valide");
                    return;
                }
                if (IsNew)
                {
                    using (departmentContext dd = new departmentContext())
                    {

                        // The number comes from intervention.Getnumber, given the intervention
                        // set, the year of Mydate and the record's site. It is set on Entity
                        // before the insert, so the saved row carries it.
                        long number = intervention.Getnumber(dd.interventions, Mydate.Year, Entity.siteid);
                        Entity.interventionnumero = number;
                        dd.interventions.Add(Entity);
                        dd.SaveChanges();
                    }
                    // Leaving new mode also sets Isedit through the IsNew setter and unblocks the
                    // detail buttons, now that interventionid exists.
                    IsNew = false;
                }
                else
                {
                    using (departmentContext dd = new departmentContext())
                    {
                        existt = dd.interventions.Where(x => x.interventionid == Entity.interventionid).FirstOrDefault();
                        if (existt != null)
                        {
                            // The state comparison must come before the copy below, which
                            // overwrites the stored state with the edited one. After that, the old
                            // value could no longer be read.
                            if (existt.etatficheprodid != Entity.etatficheprodid)
                            {
                                IsChangedEtat = true;
                                nouvelEtatid = Entity.etatficheprodid ;
                                ancienEtatId = existt.etatficheprodid ;
                            }

                            // Fields are copied one by one onto the instance loaded by this
                            // context, so only the properties listed here reach the database.
                            existt.interventiondate = Entity.interventiondate;
                            existt.clientid = Entity.clientid;
                            existt.contactclient = Entity.contactclient;
                            existt.category2id = Entity.category2id;
                            existt.category3id = Entity.category2id;
                            existt.description = Entity.description;
                            existt.libelle = Entity.libelle;
                            existt.employeeid = Entity.employeeid;
                            existt.lot = Entity.lot;
                            existt.travaileffectue = Entity.travaileffectue;
                            existt.transfere = Entity.transfere;
                            existt.category2id = Entity.category2id;
                            existt.category3id = Entity.category3id;
                            existt.totalcoutht = Entity.totalcoutht;
                            existt.totalqte = Entity.totalqte;
                            existt.etatficheprodid = Entity.etatficheprodid;
                            existt.typeinterventionid = Entity.typeinterventionid;
                            existt.datecloture = Entity.datecloture;
                            existt.datelivraison = Entity.datelivraison;
                            existt.datereception = Entity.datereception;
                            existt.remplacement = Entity.remplacement;
                            existt.reglage = Entity.reglage;
                            existt.nettoyage = Entity.nettoyage;
                            existt.diagnostic = Entity.diagnostic;
                            existt.amelioration = Entity.amelioration;
                            existt.controle = Entity.controle;
                            existt.corrective = Entity.corrective;
                            existt.preventive = Entity.preventive;
                            existt.usenormal = Entity.usenormal;
                            existt.defautuser = Entity.defautuser;
                            existt.defautmaintenance = Entity.defautmaintenance;
                            existt.defautconception = Entity.defautconception;
                            existt.defautenvironnement = Entity.defautenvironnement;
                            existt.defautproduit = Entity.defautproduit;
                            existt.totalht = Entity.totalht;
                            existt.totalttc = Entity.totalttc;
                            existt.pmarge = Entity.pmarge;
                            existt.fraisdeplacement = Entity.fraisdeplacement;
                            existt.fraismo = Entity.fraismo;
                            existt.fraislivraison = Entity.fraislivraison;
                            dd.interventions.Attach(existt);
                            // Setting the state to Modified marks every property of the entry as
                            // modified in EF Core. The UPDATE therefore writes all columns, not
                            // just the ones assigned above.
                            dd.Entry(existt).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            dd.SaveChanges();

                            // Keeps dateoperation on every detail row equal to the header date.
                            // ExecuteSqlRaw sends the {0} and {1} placeholders as parameters, not
                            // as text spliced into the SQL.
                            dd.Database.ExecuteSqlRaw("update detinterventions set dateoperation={0} where interventionid={1}", existt.interventiondate, existt.interventionid);
                            dd.SaveChanges();
                        }


                    }
                    // From here on the form edits the instance loaded by the disposed context, so
                    // later setters write into that object.
                    Entity = existt;
                }
                focusnewrow();
                if (IsChangedEtat)
                {
                    // Awaited only when the state id differs from the stored one. Errors while
                    // sending are handled inside the called method.
                    await EnvoyerEmailEtatChange(nouvelEtatid, ancienEtatId);
                }
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }


            // After a successful save the record counts as clean. If the insert failed, IsNew
            // stays true and the flag stays true too.
            IsEntitychanged = IsNew;
        }

        /// <summary>
        /// Looks up the labels of the new and old states in Lookupetats. An id with no match leaves
        /// its label empty. It builds a subject and a body from the intervention number and both
        /// labels, and sends them with the company mail settings from mydbinit.mysociete.
        /// mydbinit.mailinterventionto is the recipient when it is not empty; otherwise the company
        /// email is used. A failure is shown in a message box and not rethrown.
        /// </summary>
        private async Task EnvoyerEmailEtatChange(int nouvelEtatid, int ancienetatid)
        {
            string EtatLibelle="", EtatLibelle2="";
            try
            {
                var p = Lookupetats.Where(x => x.etatficheprodid == nouvelEtatid).FirstOrDefault();
                if (p != null)
                    EtatLibelle = p.libelle;

                var p2 = Lookupetats.Where(x => x.etatficheprodid ==  ancienetatid ).FirstOrDefault();
                if (p2 != null)
                    EtatLibelle2 = p2.libelle;

                string password = mydbinit.mysociete.emailpassword;
                string Objet = "Changement Etat intervention N° " + Entity.interventionnumero.ToString();

                string reponseemail = string.Format("L'intervention N° {0} est passée de l'état {1} vers  l'état {2}",
                    Entity.interventionnumero, EtatLibelle2, EtatLibelle);
                var mailto = mydbinit.mailinterventionto;
                if (String.IsNullOrEmpty(mailto))
                    mailto = mydbinit.mysociete.email;
                await EmailService.SendEmailAsync(mydbinit.mysociete.emailadresse, mailto, Objet, reponseemail,
                    mydbinit.mysociete.emailhost, mydbinit.mysociete.emailport, mydbinit.mysociete.emailusername, password);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de l’envoi de l’e-mail : " + ex.Message);
            }
        }

        private void txtqte_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
        }

        private void txtpuht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
        }

        private void griddet_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Updates one stored part line, matched by rr.id and the current intervention, with the
        /// quantity and price now in the editors. Cost is their product, and the description is
        /// cleared. Errors are swallowed, and the grid is not reloaded here.
        /// </summary>
        public void editrowdet(Galvalia.ViewModels.Detailvente rr)
        {
            try
            {
                using (departmentContext dd = new departmentContext())
                {
                    try
                    {
                        var existdet = dd.detinterventions.Where(x => x.detinterventionid == rr.id && x.interventionid == Entity.interventionid).FirstOrDefault();
                        if (existdet != null)
                        {
                            existdet.qte = txtqte.Value;
                            existdet.prixuht = txtprixht.Value;
                            existdet.coutht = txtprixht.Value * txtqte.Value;
                            existdet.description = "";

                            dd.detinterventions.Attach(existdet);
                            dd.Entry(existdet).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            dd.SaveChanges();
                        }

                    }
                    catch (Exception)
                    {

                    }


                }
            }
            catch (Exception)
            {
            }
        }

        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Reloads the part lines when the window this handler is attached to is closed, which also
        /// recomputes the totals.
        /// </summary>
        private void Remplirdet_Closed(object sender, EventArgs e)
        {
            try
            {

                remplir_det();

            }
            catch (Exception)
            {
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Prints this intervention with the flag set to true, and only for users whose userdroitid
        /// is 1 or below.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mydbinit.CurrentUserdroit.userdroitid > 1) return;
                mycalcul.PrintMyintervention(Entity.interventionid, true);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Prints this intervention with the flag set to false. There is no rights check.
        /// </summary>
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.PrintMyintervention(Entity.interventionid, false);
            }
            catch (Exception)
            {
            }
        }


        private void griddet_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {

        }

        /// <summary>
        /// Escape inside the parts grid clears the input row and returns focus to the search box.
        /// Errors are rethrown.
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
        /// Opens client creation in a maximized modal window, backed by a new clientViewModel whose
        /// parent is this control. ShowDialog blocks until that window closes, and Wdd_Closed then
        /// reloads the client list.
        /// </summary>
        private void btnewfrs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var uowInitInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                string fvmmId = "clientViewNew" + DateTime.Now.ToLongDateString();
                clientViewModel ressourcevm = clientViewModel.Create(null, uowInitInfo, fvmmId);
                ressourcevm.ParentViewModel = this;
                Window Wdd = new Window() { DataContext = ressourcevm };
                Wdd.Content = new clientView(1) { DataContext = ressourcevm };
                Wdd.WindowState = WindowState.Maximized;
                Wdd.Title = string.Format("Nouveau client");

                Wdd.Closed += new EventHandler(Wdd_Closed);

                Wdd.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Offers only clients that are not blocked, read without tracking, as the client lookup
        /// source. It runs in the constructor and after a new client is created.
        /// </summary>
        private void remplir_frs()
        {
            try
            {
                Lookupclients = mycontext.clients.AsNoTracking().Where(x => x.bloque == false).ToList();
                lookclient.ItemsSource = Lookupclients;

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Loads all employees without tracking into the employee lookup. It runs in the
        /// constructor and after the employee dialog closes.
        /// </summary>
        private void remplir_employee()
        {
            try
            {
                Lookupemployees = mycontext.employees.AsNoTracking().ToList();
                lookemployee.ItemsSource = Lookupemployees;

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// After the client dialog closes, the list is reloaded. A new record with no client takes
        /// the last entry of the reloaded list, in the order the query returns it.
        /// </summary>
        private void Wdd_Closed(object sender, EventArgs e)
        {
            try
            {
                remplir_frs();
                if (IsNew)
                {
                    if (!Myclientid.HasValue)
                    {
                        var first = Lookupclients.LastOrDefault();
                        if (first != null)
                            Myclientid = first.clientid;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only users whose userdroitid is 1 or below may open employee management. When it closes,
        /// the list is reloaded.
        /// </summary>
        private void btnewemployee_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mydbinit.CurrentUser.userdroitid > 1)
                {
                    return;
                }

                employeeView Myview = new employeeView();
                Window Wdd = new Window();
                Wdd.Content = Myview;
                Wdd.Title = "employees";
                Wdd.Closed += new EventHandler(Wppemployee_Closed);
                mydbinit.Showwindow(Wdd);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reloads employees. A new record with no employee takes the last entry of the reloaded
        /// list.
        /// </summary>
        private void Wppemployee_Closed(object sender, EventArgs e)
        {
            try
            {
                remplir_employee();
                if (IsNew)
                {
                    if (!Myemployeeid.HasValue)
                    {
                        var first = Lookupemployees.LastOrDefault();
                        if (first != null)
                            Myemployeeid = first.employeeid;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Opens the location picker. Choixemplacement_Closed reads the choice when the window
        /// closes.
        /// </summary>
        private void btsearchemp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                choixemplacementView Myview = new choixemplacementView();
                Myview.Closed += new EventHandler(Choixemplacement_Closed);
                mydbinit.Showwindow(Myview);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The location is taken only when the picker closed with DialogResult true. Closing it any
        /// other way leaves Myemplacementid unchanged.
        /// </summary>
        private void Choixemplacement_Closed(object sender, EventArgs e)
        {
            try
            {
                choixemplacementView Myview = sender as choixemplacementView;
                if (Myview.DialogResult == true)
                {
                    Myemplacementid = Myview.Myemplacementid;
                }
            }
            catch (Exception)
            {
            }
    
        }

        /// <summary>
        /// Validates an edited cell of the parts grid and writes it straight to the stored row.
        /// Each write uses its own context and transaction. It handles quantity, lot, description
        /// and unit price, and any valid edit reloads the grid.
        /// </summary>
        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                // Any other column returns without touching IsValid, so the grid's own validation
                // result stands.
                if (e.Column.FieldName != "qte" && e.Column.FieldName != "lot" && e.Column.FieldName != "description" && e.Column.FieldName != "prixuht") return;

                bool isValid = false;
                try
                {
                    // The edited row supplies the ids for the lookup and the unchanged factor of
                    // the cost.
                    var rr = (detintervention)e.Row;
                    if (e.Column.FieldName == "qte")
                    {
                        if (e.CellValue != null)
                        {
                            Decimal num;
                            isValid = Decimal.TryParse(e.Value.ToString(), out num);
                            // The quantity must parse as a decimal and be greater than 0. Only
                            // then is the write below attempted, with the cost recomputed as the new
                            // quantity times the stored unit price.
                            e.IsValid = isValid && num > 0;
                            if (!e.IsValid) return;

                            // The value is converted again from e.Value. The cost uses the new
                            // quantity and the row's stored price, for example 3 × 12.5 = 37.5.
                            decimal qte2 = Convert.ToDecimal(e.Value);
                            decimal coutht = qte2 * rr.prixuht;

                            using (departmentContext dd = new departmentContext())
                            {
                                try
                                {
                                    // Filtering on both the intervention id and the detail id
                                    // means the update only ever touches a line of this
                                    // intervention.
                                    var existdet = dd.detinterventions.Where(x => x.interventionid == Entity.interventionid && x.detinterventionid == rr.detinterventionid).FirstOrDefault();
                                    if (existdet != null)
                                    {
                                        // The transaction is opened only once the row is found. A
                                        // missing row skips the write without an error.
                                        dd.Database.BeginTransaction();
                                        existdet.qte = qte2;
                                        existdet.coutht = coutht;
                                        dd.detinterventions.Attach(existdet);
                                        dd.Entry(existdet).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                        dd.SaveChanges();

                                        dd.Database.CommitTransaction();
                                    }

                                }
                                catch (Exception)
                                {
                                    // A failed save undoes the quantity and cost change. The grid
                                    // reload below then shows the stored values again.
                                    dd.Database.RollbackTransaction();
                                }


                            }

                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }

                    else if (e.Column.FieldName == "lot")
                    {
                        if (e.CellValue != null)
                        {
                            // Lot and description must not be empty to count as valid. The grid
                            // uses IsValid to decide whether to accept the edit.
                            isValid = !String.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = isValid;
                            String lot = e.Value.ToString();

                            using (departmentContext dd = new departmentContext())
                            {
                                try
                                {
                                    var existdet = dd.detinterventions.Where(x => x.interventionid == Entity.interventionid && x.detinterventionid == rr.detinterventionid).FirstOrDefault();
                                    if (existdet != null)
                                    {
                                        dd.Database.BeginTransaction();
                                        existdet.lot = lot;

                                        dd.detinterventions.Attach(existdet);
                                        dd.Entry(existdet).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                        dd.SaveChanges();

                                        dd.Database.CommitTransaction();
                                    }

                                }
                                catch (Exception)
                                {
                                    dd.Database.RollbackTransaction();
                                }


                            }

                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "description")
                    {
                        // Description edits follow the same steps as lot, writing only the
                        // description column of the matched row.
                        if (e.CellValue != null)
                        {
                            isValid = !String.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = isValid;
                            String description = e.Value.ToString();

                            using (departmentContext dd = new departmentContext())
                            {
                                try
                                {
                                    var existdet = dd.detinterventions.Where(x => x.interventionid == Entity.interventionid && x.detinterventionid == rr.detinterventionid).FirstOrDefault();
                                    if (existdet != null)
                                    {
                                        dd.Database.BeginTransaction();
                                        existdet.description = description;

                                        dd.detinterventions.Attach(existdet);
                                        dd.Entry(existdet).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                        dd.SaveChanges();

                                        dd.Database.CommitTransaction();
                                    }

                                }
                                catch (Exception)
                                {
                                    dd.Database.RollbackTransaction();
                                }


                            }

                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "prixuht")
                    {
                        if (e.CellValue != null)
                        {
                            Decimal num;
                            // The price is checked and converted from Value. It
                            // must be greater than 0 to count as valid, and the cost is the new
                            // price times the row's quantity.
                            isValid = Decimal.TryParse(e.Value.ToString(), out num);
                            e.IsValid = isValid && num > 0;
                            if (!e.IsValid) return;

                            decimal prixuht2 = Convert.ToDecimal(e.Value);
                            // The cost uses the new price and the row's stored quantity, for
                            // example 15 × 2 = 30.
                            decimal coutht = prixuht2 * rr.qte;

                            using (departmentContext dd = new departmentContext())
                            {
                                try
                                {
                                    var existdet = dd.detinterventions.Where(x => x.interventionid == Entity.interventionid && x.detinterventionid == rr.detinterventionid).FirstOrDefault();
                                    if (existdet != null)
                                    {
                                        dd.Database.BeginTransaction();
                                        existdet.prixuht = prixuht2;
                                        existdet.coutht = coutht;
                                        dd.detinterventions.Attach(existdet);
                                        dd.Entry(existdet).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                        dd.SaveChanges();

                                        dd.Database.CommitTransaction();
                                    }

                                }
                                catch (Exception)
                                {
                                    dd.Database.RollbackTransaction();
                                }


                            }

                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    // A reload after a valid edit replaces the rows with fresh copies from the
                    // database and recomputes Mytotalpiece through remplir_det.
                    if (e.IsValid) remplir_det();
                }
                catch (Exception)
                {


                }





            }
            catch (Exception)
            {


            }
        }


        private void lookproduct_PopupOpened(object sender, RoutedEventArgs e)
        {
        }



        private void lookproduct_PopupClosed(object sender, DevExpress.Xpf.Editors.ClosePopupEventArgs e)
        {
        }

        /// <summary>
        /// Fills the price editor with the purchase price less the purchase discount percent, for
        /// example 80 with 25 gives 80 × 0.75 = 60. It also sets the quantity to 1. It reads
        /// Mycomposantid, so that id must already hold the new selection. When no loaded product
        /// has that id, the price is 0.
        /// </summary>
        private void lookproduct_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // A negative index means nothing is selected, so the editors are left as they are.
                if (lookproduct.SelectedIndex < 0) return;
                if (lookproduct.SelectedItem != null)
                {
                    decimal Myprixuht = 0;
                    produit Mycurrenitem = LookUpproduits.Where(x => x.produitid == Mycomposantid).FirstOrDefault();
                    if (Mycurrenitem != null)
                        Myprixuht = Mycurrenitem.ht_achat * (1 - (Mycurrenitem.remise_achat / 100));

                    txtprixht.Value = Myprixuht;
                    txtqte.Value = 1;

                }
                else
                {
                    txtprixht.Value = 0;
                }
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Moves the current part line up one place in the collection. reorder then stores the new
        /// order and reloads the grid, and the moved line is selected again at its new index. For
        /// example, the line at index 2 moves to index 1.
        /// </summary>
        private void btuprow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem == null) return;

                int oldIndex = Listedets.IndexOf(MyCurrentItem);
                // Index 0 is already the top. -1 means the row is no longer in the list, for
                // example after a reload replaced the collection.
                if (oldIndex <= 0) return; // déjà en première position

                int newIndex = oldIndex - 1;

                Listedets.Move(oldIndex, oldIndex - 1); ;

                reorder();

                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = newIndex;
                griddet.SelectItem(newIndex);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the current order of one list back to the database. Mode 0 uses the part lines;
        /// any other value uses the labour lines. Each row gets priorite equal to its position,
        /// starting at 0, so three rows become 0, 1 and 2. All updates share one transaction, and
        /// the matching grid is reloaded afterwards.
        /// </summary>
        private void reorder(int modeprodid = 0)
        {
            try
            {
                using (departmentContext dd = new departmentContext())
                {
                    try
                    {
                        int pp = 0;
                        dd.Database.BeginTransaction();

                        if (modeprodid == 0)
                        {
                            foreach (var p2 in Listedets)
                            {
                                // One parameterized UPDATE per row, matched by detail id. The
                                // numbering follows the collection order after Move, not the
                                // stored values.
                                dd.Database.ExecuteSqlRaw("update detinterventions set priorite={0} where detinterventionid={1}", pp, p2.detinterventionid);
                                pp++;
                            }
                        }
                        else
                        {
                            foreach (var p2 in Listedet2s)
                            {
                                dd.Database.ExecuteSqlRaw("update detinterventions set priorite={0} where detinterventionid={1}", pp, p2.detinterventionid);
                                pp++;
                            }
                        }

                        dd.Database.CommitTransaction();

                    }
                    catch (Exception)
                    {
                        dd.Database.RollbackTransaction();
                    }



                }

                // The reload happens even if the transaction rolled back, so the grid always
                // matches the database afterwards.
                if (modeprodid == 0)
                { remplir_det(); }
                else
                { remplir_det2(); }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves the current part line down one place. It stops when the line is already last or is
        /// not in the list, then renumbers and reselects like the up button.
        /// </summary>
        private void btdownrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem == null) return;

                int oldIndex = Listedets.IndexOf(MyCurrentItem);
                if (oldIndex < 0 || oldIndex >= Listedets.Count - 1) return; // déjà en dernière position

                int newIndex = oldIndex + 1;

                Listedets.Move(oldIndex, oldIndex + 1); ;
                reorder();
                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = newIndex;
                griddet.SelectItem(newIndex);

            }
            catch (Exception)
            {
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)

        {
        }


        /// <summary>
        /// Keeps MyCurrentItem pointing at the parts grid's current row, or null when there is
        /// none, for the up and down buttons.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem != null)
                {
                    MyCurrentItem = griddet.CurrentItem as detintervention;
                }
                else
                {
                    MyCurrentItem = null;
                }
            }
            catch (Exception)
            {

            }
        }

        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {
        }

        /// <summary>
        /// Part rows cannot be edited while the intervention's state id is 3. Any other state lets
        /// the edit start.
        /// </summary>
        private void TableView_RowEditStarting(object sender, DevExpress.Xpf.Grid.RowEditStartingEventArgs e)
        {
            try { if ((Galvalia.Model.detintervention)e.Row == null) return;
                if (Entity.etatficheprodid == 3) e.Cancel = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Opens intervention type management. When it closes, Wpptypeintervention_Closed reloads
        /// the types.
        /// </summary>
        private void btnewtype_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                typeinterventionView Myview = new typeinterventionView();
                Window Wdd = new Window();
                Wdd.Content = Myview;
                Wdd.Title = "typeinterventions";
                Wdd.Closed += new EventHandler(Wpptypeintervention_Closed);
                mydbinit.Showwindow(Wdd);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reloads the types without tracking. A new record then takes the last type in the
        /// reloaded list.
        /// </summary>
        private void Wpptypeintervention_Closed(object sender, EventArgs e)
        {
            try
            {
                Lookuptypeinterventions = mycontext.typeinterventions.AsNoTracking().ToList();

                if (IsNew)
                {
                    var last = Lookuptypeinterventions.LastOrDefault();
                    if (last != null)
                        Mytypeinterventionid = last.typeinterventionid;
                }
            }
            catch (Exception)
            {

            }
        }

       

        private void btupdate_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the transfer window for this intervention. It is skipped when the intervention is
        /// already transferred and refused for users whose userdroitid is above 1. Transfert_Closed
        /// refreshes the record when the window closes.
        /// </summary>
        private void bttransfert2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Entity.transfere) return;
                if (mydbinit.CurrentUserdroit.userdroitid > 1)
                {
                    DXMessageBox.Show("Opération non autorisé !");
                    return;
                }
                transfertinterventionView Myview = new transfertinterventionView(Entity.interventionid);
                Window Wdd = new Window();
                Wdd.Content = Myview;
                Wdd.Title = "Transfert vers BL";
                Wdd.Closed += new EventHandler(Transfert_Closed);
                mydbinit.Showwindow(Wdd);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Re-reads the intervention through intervention.GetInfo without tracking, then pushes its
        /// values into the bindings with initdata. The transferred flag and other fields the
        /// transfer may have changed therefore show up.
        /// </summary>
        private void Transfert_Closed(object sender, EventArgs e)
        {
            try
            {
                Entity = intervention.GetInfo(mycontext.interventions.AsNoTracking().Where(i => i.interventionid == Entity.interventionid)).FirstOrDefault();
            
                initdata();
            }
            catch (Exception)
            {
            }
        }

        private void griddet2_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {

        }

        private void TableView2_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {

        }

        private void TableView2_RowEditStarting(object sender, DevExpress.Xpf.Grid.RowEditStartingEventArgs e)
        {

        }

        /// <summary>
        /// Deletes the current labour line. It follows the same checks, transaction and detcbls
        /// refusal as the part-line delete, then reloads the labour grid.
        /// </summary>
        private void btdelete2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsNew) return;
                if (Entity.transfere) return;
                detintervention MyCurrentItem = griddet2.CurrentItem as detintervention;
                if (MyCurrentItem != null)
                {
                    MessageBoxResult result = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.No) return;
                    using (var dd = new departmentContext())
                        try
                        {
                            dd.Database.BeginTransaction();
                            var ligne = dd.detinterventions.Where(x => x.detinterventionid == MyCurrentItem.detinterventionid).FirstOrDefault();
                            if (ligne != null)
                            {
                                var lignebl = dd.detcbls.Where(x => x.detinterventionid == ligne.detinterventionid).FirstOrDefault();
                                if (lignebl != null)
                                {
                                    DXMessageBox.Show("Erreur,Supression impossible Ligne transferé Utilisé");
                                    return;
                                }

                                dd.detinterventions.Remove(ligne);
                                dd.SaveChanges();
                            }

                            dd.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            dd.Database.RollbackTransaction();
                        }



                    remplir_det2();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Moves the current labour line up one place. It renumbers the labour lines with
        /// reorder(1) and reselects the moved line.
        /// </summary>
        private void btuprow2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem2 == null) return;

                int oldIndex = Listedet2s.IndexOf(MyCurrentItem2);
                if (oldIndex <= 0) return; // déjà en première position

                int newIndex = oldIndex - 1;

                Listedet2s.Move(oldIndex, oldIndex - 1); ;

                reorder(1);

                griddet2.UnselectAll();
                griddet2.View.FocusedRowHandle = newIndex;
                griddet2.SelectItem(newIndex);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves the current labour line down one place, unless it is already last, then renumbers
        /// with reorder(1) and reselects it.
        /// </summary>
        private void btdownrow2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem2 == null) return;

                int oldIndex = Listedet2s.IndexOf(MyCurrentItem2);
                if (oldIndex < 0 || oldIndex >= Listedet2s.Count - 1) return; // déjà en dernière position

                int newIndex = oldIndex + 1;

                Listedet2s.Move(oldIndex, oldIndex + 1); ;
                reorder(1);
                griddet2.UnselectAll();
                griddet2.View.FocusedRowHandle = newIndex;
                griddet2.SelectItem(newIndex);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds a labour line to a saved intervention. A label must be chosen. Quantity is 1, and
        /// price and cost are 0. The chosen label's text is copied into libelle, and typeid 1 puts
        /// the line in the labour grid. Its produitid points at the product whose reference is
        /// "frais".
        /// </summary>
        private void btadd2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsNew) return;

                if (Mylibelleinterventionid<=0)
                {
                    DXMessageBox.Show("Erreur,Libelle non valide");
                    return;
                }
             
                detintervention item = new detintervention();
                item.interventionid = Entity.interventionid;
                item.siteid = Entity.siteid;

                item.prixuht =  0;

                item.qte = 1;
                item.coutht = 0;
                item.description = Mydescriptionproduit2;

                // The label text is read through the shared context without tracking. If the id
                // matches no label, the line is stored without a libelle.
                var libellechoisi = mycontext.libelleinterventions.AsNoTracking().Where(x => x.libelleinterventionid == Mylibelleinterventionid).FirstOrDefault();
                if (libellechoisi != null)
                {
                    item.libelle = libellechoisi.libelle;

                }
                item.typeid = 1;

                produit prod = null;
                using (departmentContext dd = new departmentContext())
                    try
                    {
                        try
                        {
                            // Finds the product with reference "frais". When there is none, it
                            // creates it with a placeholder label. After SaveChanges, the
                            // EntityEntry returned by Add holds the database-generated id.
                            prod = dd.produits.Where(x => x.reference == "frais").FirstOrDefault();
                            if (prod == null)
                            {
                                var pp = dd.produits.Add(new produit() { reference = "frais", produitcode = "frais", produitlibelle = "." });
                                dd.SaveChanges();
                                if (pp != null)
                                {
                                    prod = pp.Entity;
                                }
                            }
                        }
                        catch (Exception )
                        {
                        }

                        if (prod != null)
                        {
                            item.produitid = prod.produitid;
                            // The labour line gets the next priorite after the last labour line,
                            // or 1 when the grid is empty, counted separately from the part lines.
                            var lastdet = Listedet2s.LastOrDefault();
                            int pp = 1;
                            if (lastdet != null)
                            {
                                pp = lastdet.priorite + 1;
                            }
                            else
                            {
                                pp = 1;
                            }

                            item.priorite = pp;
                            dd.detinterventions.Add(item);
                            dd.SaveChanges();
                        }
                        else
                        {
                            // Without a "frais" product no line is stored. The return skips the
                            // reload below.
                            DXMessageBox.Show("Erreur,Produit frais non existant");
                            return;
                        }
                    }
                    catch (Exception)
                    {

                    }

                remplir_det2();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
            }
        }

        /// <summary>
        /// Looks for a loaded product whose barcode2, reference or produitcode matches the search
        /// text exactly, ignoring case. The first match becomes the chosen product, and focus moves
        /// to the add button. Empty text or no match leaves the current choice as it is.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

            try
            {
                var rftxt = txtsearch.Text.ToLower();

                if (!string.IsNullOrEmpty(rftxt))
                {
                    var item = LookUpproduits.Where(x => (x.barcode2 != null && x.barcode2.ToLower() == rftxt) || (x.reference != null && x.reference.ToLower() == rftxt) || (x.produitcode != null && x.produitcode.ToLower() == rftxt)).FirstOrDefault();
                    if (item != null)
                    {
                        Mycomposantid = item.produitid;
                        lookproduct.EditValue = item.produitid;
                        btadd.Focus();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens brand management. When it closes, Wppmarque_Closed reloads the brands.
        /// </summary>
        private void btnewmarque_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                category2View Myview = new category2View();
                Window Wdd = new Window();
                Wdd.Content = Myview;
                Wdd.Title = "Marques";
                Wdd.Closed += new EventHandler(Wppmarque_Closed);
                mydbinit.Showwindow(Wdd);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reloads the brands without tracking. For a new record that already has a brand set, it
        /// then picks the last brand in the reloaded list.
        /// </summary>
        private void Wppmarque_Closed(object sender, EventArgs e)
        {
            try
            {

                Lookupmarques = mycontext.categories2.AsNoTracking().ToList();

                if (IsNew)
                {
                    if (Mymarqueid.HasValue)
                    {
                        var last = Lookupmarques.LastOrDefault();
                        if (last != null)
                            Mymarqueid = last.category2id;
                    }
                }


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads the models without tracking. For a new record that already has a model set, it
        /// then picks the last model in the reloaded list.
        /// </summary>
        private void Wppmodele_Closed(object sender, EventArgs e)
        {
            try
            {

                Lookupmodeles = mycontext.categories3.AsNoTracking().ToList();

                if (IsNew)
                {
                    if (Mymodeleid.HasValue)
                    {
                        var last = Lookupmodeles.LastOrDefault();
                        if (last != null)
                            Mymodeleid = last.category3id;
                    }
                }


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens model management. When it closes, Wppmodele_Closed reloads the models.
        /// </summary>
        private void btnewmodele_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                category3View Myview = new category3View();
                Window Wdd = new Window();
                Wdd.Content = Myview;
                Wdd.Title = "Modeles";
                Wdd.Closed += new EventHandler(Wppmodele_Closed);
                mydbinit.Showwindow(Wdd);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Opens labour label management. When it closes, Wpplibelle_Closed reloads the labels.
        /// </summary>
        private void btnewlibelle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                libelleinterventionView Myview = new libelleinterventionView();
                Window Wdd = new Window();
                Wdd.Content = Myview;
                Wdd.Title = "Libelle interventions";
                Wdd.Closed += new EventHandler(Wpplibelle_Closed);
                mydbinit.Showwindow(Wdd);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reloads the labour labels. For a new record with a model set, the last label in the
        /// reloaded list becomes the chosen label.
        /// </summary>
        private void Wpplibelle_Closed(object sender, EventArgs e)
        {
            try
            {

                Listetravails = mycontext.libelleinterventions.AsNoTracking().ToList();

                if (IsNew)
                {
                    if (Mymodeleid.HasValue)
                    {
                        var last = Listetravails.LastOrDefault();
                        if (last != null)
                            Mylibelleinterventionid = last.libelleinterventionid;
                    }
                }


            }
            catch (Exception)
            {
            }
        }

       
    }
}
