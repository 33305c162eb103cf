/*
 * Backs the editing screen for one produit entity, built on the DevExpress single-object view
 * model, whose unit of work reads the produits set and uses produitlibelle as the display name.
 * The constructor copies configuration flags from mydbinit and sets the decimal count to 3 when
 * the setting is zero or less. For a saved product it also reads the stock quantity. Several id
 * properties write each change straight into Entity and cascade: a sub-family id sets the family
 * id, and the family id sets the group id. Because these setters dereference Entity, it must be
 * set before they run. Two promotion methods share the current-discount fields. getremiseactuel
 * reads the discount for the active promotion's current tier. Updateremiseactuel writes an edited
 * discount back to that promotion's detail row inside its own transaction.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Media;
using MimeKit.Encodings;


namespace Galvalia.ViewModels
{
    public partial class ProduitViewModel : SingleObjectViewModel<produit, long, IdepartmentContextUnitOfWork>
    {
        public bool Loaded { get; set; }
        public bool Istarifbyqte { get; set; }
        public bool Ismultitarif { get; set; }
        /// <summary>
        /// True only when multi-tariff is on and modemultitarif is 0 or 3, as the constructor sets
        /// it.
        /// </summary>
        public bool Showtarif2 { get; set; }
        /// <summary>
        /// Quantity from the first stocks row for this product, read in the constructor only for a
        /// saved entity; it stays 0 for a new product or when no row exists.
        /// </summary>
        public decimal Myqtestock { get; set; }
        /// <summary>
        /// Decimal places from mydbinit; the constructor replaces any value of zero or less with 3.
        /// </summary>
        public int Nombrechiffresdecimal { get; set; }


        private string myafixer;
     

        LookUpEdit mysousfamilles;

        /// <summary>
        /// Each read wraps items in a new ListCollectionView, so current item, sorting or filtering
        /// set on one returned view don't carry over to the next read.
        /// </summary>
        public System.Windows.Data.ListCollectionView View
        {
            get { return new System.Windows.Data.ListCollectionView(items); }
        }
        /// <summary>
        /// Backing list for View; this collection persists while the view around it is rebuilt on
        /// every read.
        /// </summary>
        ObservableCollection<Datataxe> items = new ObservableCollection<Datataxe>();


        /// <summary>
        /// Built fresh on every read like View; it reads the Alignments field at that moment, so it
        /// sees the three-entry collection the constructor assigns.
        /// </summary>
        public System.Windows.Data.ListCollectionView View2
        {
            get { return new System.Windows.Data.ListCollectionView(Alignments); }
        }
        /// <summary>
        /// Replaced in the constructor by a list of three AlignmentObject entries with indices 0 to
        /// 2.
        /// </summary>
        public ObservableCollection<AlignmentObject> Alignments = new ObservableCollection<AlignmentObject>();


        /// <summary>
        /// Product type passed to the constructor, default 1.
        /// </summary>
        int Mytypeprodid = 1;
        int? mygroupeid = 0;
        produit Myprod;



        List<string> listref = new List<string>();
        Brush brred = Brushes.Red;
        Brush brblack = Brushes.Black;


        bool Ismp;
        private decimal _Myremiseactuel;
        private string _Myremiseactuelibelle;
        Datataxe mytaxe;
        bool _Mystate = true;
        bool _Showtypefacture = true;
        bool Loadedprix = false;
        sousfamille selectedsousfamille;
        int? mysousfamilleid;
        /// <summary>
        /// After notifying, the value is written to Entity.codesimilaire, so Entity must exist
        /// before assignment; an unchanged value returns early and touches nothing.
        /// </summary>
        public int Mycodesimilaire
        {
            get { return _Mycodesimilaire; }
            set
            {
                if (this._Mycodesimilaire == value)
                    return;
                _Mycodesimilaire = value;
                RaisePropertyChanged(x => x.Mycodesimilaire);
                Entity.codesimilaire = Mycodesimilaire;


            }
        }
        int _Mycodesimilaire;
        famille selectedfamille;
        int myfamilleid;
        typeproduit selectedtypeproduit;
        category selectedcategory;
        int? mysiteid;
        int mycategoryid;
        Galvalia.Model.category2 selectedcategory2;
        int mycategory2id;
        Galvalia.Model.category3 selectedcategory3;
        int mycategory3id;
        Galvalia.Model.category4 selectedcategory4;
        int mycategory4id;
        Galvalia.Model.groupe selectedgroupe;
        Galvalia.Model.taxefamille selectedtaxefamille;
        int mytypeproduitid;
        int? mymodecommissionid;
        int mytaxefamilleid;
        Galvalia.Model.unite selectedunite;
        int myuniteid;
        Galvalia.Model.fournisseur selectedfournisseur;
        long? myfournisseurid;
        int selectedIndex = 0;
        bool Loadedpiece = false;
        decimal _Myremisetarif;
        decimal _Myhttarif;
        decimal _Myttctarif;
        ObservableCollection<modecommission> _Listemodecommissions = new ObservableCollection<modecommission>();
        GridControl mygrid;
        bool calctarif;
        bool IsLocked;
        public System.Windows.Threading.Dispatcher Dispatcher;
        public ObservableCollection<string> MyItems { get; set; }
        decimal _Myfrais;
        decimal _Myvremiseachat;
        decimal _Myvremisevente;
        decimal _Myvmarge;
        decimal _Myvmarge2;
        decimal _Myvmarque;
        decimal _Myht_achat;
        decimal _Myht_vente;
        decimal _Myht_vente2;
        decimal _Myttc_achat;
        decimal _Myttc_vente;
        decimal _Myttc_vente2;
        decimal _Mytva_vente;
        decimal _Myfodec_vente;
        decimal _Mydc_vente;
        decimal _Mytva_achat;
        decimal _Myfodec_achat;
        decimal _Mydc_achat;
        decimal _Myremise_vente;
        bool iscalremise;
        decimal _Myttcnet;
        decimal _Myttcnet2;
        decimal _Myremise_vente2;
        decimal _Myremise_achat;
        decimal _Mymarge;
        decimal _Mymarge2;
        decimal _Mymarque;
        decimal _Myprixrevient;

        bool _ShowIndicator;

        TextEdit myreference;
        bool isloadreference;
        bool isloadtaxefamille;
        ObservableCollection<string> libelleCollection;
        bool loadedtaxe;
        int? _Mytypestkid;
        List<typefacture> _Looktypestks;



        public bool Isnotsimilaire { get; set; }
        #region object setting

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy that turns [Command] methods
        /// into commands; constructing with new skips that proxy.
        /// </summary>
        public static ProduitViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, produit prod = null, int typeproduitid = 1, bool ismp = false)
        {
            return ViewModelSource.Create(() => new ProduitViewModel(unitOfWorkFactory, parametre, docid, prod, typeproduitid, ismp));
        }

        // This is a constructor of the ViewModel class.
        public ProduitViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, produit prod = null, int typeproduitid = 1, bool ismp = false) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.produits, x => x.produitlibelle)
        {
            // Init info is applied first; the base constructor has already bound the view model to
            // the produits set.
            OnParameterChanged(parametre);
            this.Docid = docid;
            // Three alignment entries with indices 0, 1 and 2, one per Valstocks value.
            this.Alignments = new ObservableCollection<AlignmentObject>() { new AlignmentObject(0, Valstocks.PAMP), new AlignmentObject(1, Valstocks.DernierPrix), new AlignmentObject(2, Valstocks.PRIXACHAT) };

            produit famprod = null;
            Mytypeprodid = typeproduitid;
            Ismp = ismp;
            Istaillecouleur = mydbinit.Istaillecouleur;
            Ismultitarif = mydbinit.ismultitarif;
            Istarifbyqte = mydbinit.istarifbyqte;
            // Example: ismultitarif true with modemultitarif 1 gives false, while modemultitarif 3
            // gives true.
            Showtarif2 = mydbinit.ismultitarif && (mydbinit.modemultitarif == 0 || mydbinit.modemultitarif == 3);

            Isproduction = mydbinit.isproduction;
            Ispromotion = mydbinit.ispromotion;
            Isremisebyinterval = mydbinit.remisebyinterval;
            Nombrechiffresdecimal = mydbinit.Nombrechiffresdecimal;
            // Mysousfamilleid writes Entity and may set the family from its lookup row; the line
            // after it then assigns the configured family, which is the value that remains.
            if (Ismp)
            {
                Mytypeproduitid = typeproduitid;
                Mysousfamilleid = mydbinit.sousfamillempid;
                Myfamilleid = mydbinit.famillempid;
            }

            if (Nombrechiffresdecimal <= 0)
            {
                Nombrechiffresdecimal = 3;
            }

            // The read is untracked and takes the first matching stocks row; with none, Myqtestock
            // keeps 0.
            if (Entity != null && !IsNew())
            {
                var stockproduit = mydbinit.mycontext.stocks.AsNoTracking().Where(x => x.produitid == Entity.produitid).FirstOrDefault();
                if (stockproduit != null)
                {
                    Myqtestock = stockproduit.qtestock;
                    RaisePropertyChanged(x => x.Myqtestock);

                }
            }

            if (famprod != null)
            {
                Entity.produitlibelle = famprod.produitlibelle;
                Entity.taxefamilleid = famprod.taxefamilleid;
                Entity.uniteid = famprod.uniteid;
                Entity.groupeid = famprod.groupeid;
                Entity.familleid = famprod.familleid;
                Entity.sousfamilleid = famprod.sousfamilleid;
                Entity.ht_achat = famprod.ht_achat;
                Entity.ttc_achat = famprod.ttc_achat;
                Entity.pmarge = famprod.pmarge;
                Entity.ht_vente = famprod.ht_vente;
                Entity.ttc_vente = famprod.ttc_vente;
                Entity.isstock = famprod.isstock;

                Entity.isvente = famprod.isvente;
                Entity.isachat = famprod.isachat;
                Entity.fournisseurid = famprod.fournisseurid;
                Entity.categoryid = famprod.categoryid;
                Entity.category2id = famprod.category2id;
                Entity.category3id = famprod.category3id;
                Entity.category4id = famprod.category4id;
            }

        }

        /// <summary>
        /// Saves Myremiseactuel as this product's discount for the active promotion's current tier.
        /// It returns quietly when there is no entity, the entity is new, or no promotion is
        /// active. It refuses a TTC sale price of zero or less. A non-null obj shows a confirmation
        /// on success, so a null argument saves silently.
        /// </summary>
        [Command]
        public void Updateremiseactuel(object obj)
        {
            int Mycodepromoid;

            try
            {
                if (Entity == null)
                {
                    return;
                }
                if (IsNew())
                {
                    return;
                }
                if (Entity.ttc_vente <= 0)
                {
                    DXMessageBox.Show("Prix initial non valide");
                    return;
                }




                // Active means flagged active and ending today or later; among several, the one
                // ending last wins. This read goes through the view model's context, while the
                // write below uses a fresh one.
                var mypromo = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif == true && x.datefin >= DateTime.Now.Date).OrderByDescending(x => x.datefin).FirstOrDefault();
                DateTime datenow = DateTime.Now;
                var myindex = 1;
                // Discounted TTC for the edited percentage; for example, ttc_vente 50 and
                // Myremiseactuel 10 give 50 × 0.9 = 45.
                decimal vmontant = Entity.ttc_vente * (1 - (Myremiseactuel / 100));
                if (mypromo != null)
                {
                    Mycodepromoid = mypromo.codesoldepromoid;
                    // The tier returned for the current date selects which of the five
                    // remise/prixttc slots the switch below writes.
                    myindex = mypromo.Palieractif(datenow);

                    // A separate context with its own transaction, so a failure rolls back only
                    // this write and shows the exception message.
                    using (var mycontext = new Galvalia.Model.departmentContext())
                    {
                        try
                        {



                            mycontext.Database.BeginTransaction();
                            var vpromoitem = mycontext.detcodesoldepromos.Where(x => x.codesoldepromoid == Mycodepromoid && x.produitid == Entity.produitid).FirstOrDefault();
                            if (vpromoitem != null)
                            {
                                // A tier outside 1 to 5 writes no slot, but the prices below are
                                // still recomputed.
                                switch (myindex)
                                {
                                    case 1:
                                        vpromoitem.remise = Myremiseactuel;
                                        vpromoitem.prixttc = vmontant;
                                        break;
                                    case 2:
                                        vpromoitem.remise2 = Myremiseactuel;
                                        vpromoitem.prixttc2 = vmontant;
                                        break;
                                    case 3:
                                        vpromoitem.remise3 = Myremiseactuel;
                                        vpromoitem.prixttc3 = vmontant;
                                        break;
                                    case 4:
                                        vpromoitem.remise4 = Myremiseactuel;
                                        vpromoitem.prixttc4 = vmontant;
                                        break;
                                    case 5:
                                        vpromoitem.remise5 = Myremiseactuel;
                                        vpromoitem.prixttc5 = vmontant;
                                        break;
                                    default:
                                        break;
                                }
                                // Every tier is rebased on the current sale price and all five
                                // prices are recomputed, so older tiers follow a changed
                                // ttc_vente. A discount of zero or less keeps the full price; for
                                // example, ancienprix 50 with remise2 20 gives prixttc2 40.
                                vpromoitem.ancienprix = Entity.ttc_vente;
                                vpromoitem.prixttc = vpromoitem.remise > 0 ? vpromoitem.ancienprix * (1 - (vpromoitem.remise / 100)) : vpromoitem.ancienprix;
                                vpromoitem.prixttc2 = vpromoitem.remise2 > 0 ? vpromoitem.ancienprix * (1 - (vpromoitem.remise2 / 100)) : vpromoitem.ancienprix;
                                vpromoitem.prixttc3 = vpromoitem.remise3 > 0 ? vpromoitem.ancienprix * (1 - (vpromoitem.remise3 / 100)) : vpromoitem.ancienprix;
                                vpromoitem.prixttc4 = vpromoitem.remise4 > 0 ? vpromoitem.ancienprix * (1 - (vpromoitem.remise4 / 100)) : vpromoitem.ancienprix;
                                vpromoitem.prixttc5 = vpromoitem.remise5 > 0 ? vpromoitem.ancienprix * (1 - (vpromoitem.remise5 / 100)) : vpromoitem.ancienprix;
                                // The row was loaded by this same context, so it is already
                                // tracked; setting it to Modified makes SaveChanges update every
                                // column.
                                mycontext.detcodesoldepromos.Attach(vpromoitem);
                                mycontext.Entry(vpromoitem).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                mycontext.SaveChanges();
                            }
                            else
                            {
                                // With no detail row yet, one is created for this promotion and
                                // product and priced from the current sale price.
                                var vitemdet = new detcodesoldepromo() { codesoldepromoid = Mycodepromoid, produitid = Entity.produitid, ancienprix = Entity.ttc_vente };
                                switch (myindex)
                                {
                                    case 1:
                                        vitemdet.remise = Myremiseactuel;
                                        vitemdet.prixttc = vmontant;
                                        break;
                                    case 2:
                                        vitemdet.remise2 = Myremiseactuel;
                                        vitemdet.prixttc2 = vmontant;
                                        break;
                                    case 3:
                                        vitemdet.remise3 = Myremiseactuel;
                                        vitemdet.prixttc3 = vmontant;
                                        break;
                                    case 4:
                                        vitemdet.remise4 = Myremiseactuel;
                                        vitemdet.prixttc4 = vmontant;
                                        break;
                                    case 5:
                                        vitemdet.remise5 = Myremiseactuel;
                                        vitemdet.prixttc5 = vmontant;
                                        break;
                                    default:
                                        break;
                                }
                                vitemdet.prixttc = vitemdet.remise > 0 ? vitemdet.ancienprix * (1 - (vitemdet.remise / 100)) : vitemdet.ancienprix;
                                vitemdet.prixttc2 = vitemdet.remise2 > 0 ? vitemdet.ancienprix * (1 - (vitemdet.remise2 / 100)) : vitemdet.ancienprix;
                                vitemdet.prixttc3 = vitemdet.remise3 > 0 ? vitemdet.ancienprix * (1 - (vitemdet.remise3 / 100)) : vitemdet.ancienprix;
                                vitemdet.prixttc4 = vitemdet.remise4 > 0 ? vitemdet.ancienprix * (1 - (vitemdet.remise4 / 100)) : vitemdet.ancienprix;
                                vitemdet.prixttc5 = vitemdet.remise5 > 0 ? vitemdet.ancienprix * (1 - (vitemdet.remise5 / 100)) : vitemdet.ancienprix;
                                mycontext.detcodesoldepromos.Add(vitemdet);
                            }
                            // This save also covers the new-row branch; commit follows only if it
                            // succeeds, and any exception in the block rolls the transaction back.
                            mycontext.SaveChanges();
                            mycontext.Database.CommitTransaction();
                            if (obj != null)
                            {
                                DXMessageBox.Show("Enregistrement Remise effectué");
                            }

                        }
                        catch (Exception ex)
                        {
                            mycontext.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                        }
                    }



                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Loads this product's discount and the promotion's label for the active promotion's
        /// current tier. Both values are reset first, so they read 0 and an empty label when there
        /// is no active promotion or no detail row, or when an exception occurs and is swallowed.
        /// </summary>
        void getremiseactuel(long prodid)
        {
            int Mycodepromoid;
            try
            {
                decimal vremise = 0;
                Myremiseactuel = 0;
                Myremiseactuelibelle = "";
                var mypromo = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif == true && x.datefin >= DateTime.Now.Date).OrderByDescending(x => x.datefin).FirstOrDefault();
                DateTime datenow = DateTime.Now;
                if (mypromo != null)
                {

                    Mycodepromoid = mypromo.codesoldepromoid;
                    // GetdetInfo is applied to the untracked query for this promotion and product,
                    // and only the first result is used.
                    var myremise = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid && x.produitid == prodid)).FirstOrDefault();
                    if (myremise != null)
                    {
                        // Tiers 2 to 5 map to remise2 to remise5; tier 1 and any other value fall
                        // back to remise, so a tier of 0 reads remise.
                        vremise = mypromo.Palieractif(datenow) switch
                        {
                            5 => myremise.remise5,
                            4 => myremise.remise4,
                            3 => myremise.remise3,
                            2 => myremise.remise2,
                            _ => myremise.remise
                        };

                        Myremiseactuel = vremise;
                        Myremiseactuelibelle = mypromo.libelle;
                    }


                }

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Discount percentage shown on screen: getremiseactuel fills it and Updateremiseactuel
        /// reads it.
        /// </summary>
        public decimal Myremiseactuel
        {
            get { return _Myremiseactuel; }
            set
            {
                if (this._Myremiseactuel == value)
                    return;
                _Myremiseactuel = value;
                RaisePropertyChanged(x => x.Myremiseactuel);

            }
        }

        public string Myremiseactuelibelle
        {
            get { return _Myremiseactuelibelle; }
            set
            {
                if (this._Myremiseactuelibelle == value)
                    return;
                _Myremiseactuelibelle = value;
                RaisePropertyChanged(x => x.Myremiseactuelibelle);

            }
        }
        /// <summary>
        /// Selected tax entry; notification fires only when a different reference is assigned.
        /// </summary>
        public Datataxe MyCurrentItem
        {
            get { return mytaxe; }
            set
            {

                if (this.mytaxe == value)
                    return;
                mytaxe = value;
                RaisePropertyChanged(x => x.MyCurrentItem);
            }
        }
        /// <summary>
        /// Copies a sample into the product: its id, HT purchase price, name, chemical name,
        /// characteristic (into fonction) and, through Myfournisseurid, its supplier. Exceptions
        /// are swallowed, so a null sample fails on the first line and leaves the entity unchanged.
        /// </summary>
        public void setechantillon(echantillon echantillon)
        {
            try
            {
                if (Entity != null)
                {
                    Entity.echantillonid = echantillon.echantillonid;

                    Entity.ht_achat = echantillon.prixht;
                    // TTC purchase is recomputed only when the product's tax family is found;
                    // otherwise ttc_achat keeps its old value even though ht_achat has changed.
                    var taxeid = Entity.taxefamilleid;
                    var taxe = mycontext.taxefamilles.Where(x => x.taxefamilleid == taxeid).FirstOrDefault();
                    if (taxe != null)
                    {
                        // DC and FODEC are added first and TVA is applied on top; for example, HT
                        // 100 with DC 0, FODEC 1 and TVA 19 gives 100 × 1.01 × 1.19 = 120.19.
                        Entity.ttc_achat = Entity.ht_achat * (1 + ((taxe.dcachat + taxe.fodecachat) / 100)) * (1 + (taxe.tvaachat / 100));
                    }
                    Entity.produitlibelle = echantillon.libelle;
                    Entity.nomchimique = echantillon.nomchimique;
                    Entity.fonction = echantillon.caracteristique;

                    Myfournisseurid = echantillon.fournisseurid;





                }
            }
            catch (Exception ex)
            { }
        }

        public bool Isremisebyinterval { get; set; }
        public bool Ispromotion { get; set; }
        #endregion 



        #region chargement info excel
        public bool Loadedproduit2 { get; set; }
        bool Loadedlot { get; set; }
        bool Loadedproduct { get; set; }
        bool Loadednomenclature { get; set; }
        bool Loadedequivalent { get; set; }
        bool Loadedformule { get; set; }
        #endregion

        #region cbomodel catalog
        public sousfamille Selectedsousfamille
        {
            get { return selectedsousfamille; }
            set
            {
                if (selectedsousfamille == value)
                    return;
                selectedsousfamille = value;
                RaisePropertyChanged(x => x.Selectedsousfamille);

            }
        }
        /// <summary>
        /// Null is ignored, so the previous id stays. A new id is written to Entity.sousfamilleid.
        /// When the sub-family is in LookUpsousfamilles, its family id goes to Myfamilleid, which
        /// then updates the family and group.
        /// </summary>
        public int? Mysousfamilleid
        {
            get { return mysousfamilleid; }
            set
            {
                if (mysousfamilleid == value)
                    return;
                if (!value.HasValue) return;
                mysousfamilleid = value;
                RaisePropertyChanged(x => x.Mysousfamilleid);
                if (value.HasValue)
                {
                    Entity.sousfamilleid = mysousfamilleid.Value;
                }

                if (value.HasValue)
                {
                    var vsousfam = LookUpsousfamilles.Entities.Where(x => x.sousfamilleid == value).FirstOrDefault();
                    if (vsousfam != null)
                    {
                        Myfamilleid = vsousfam.familleid;
                        RaisePropertyChanged(x => x.Myfamilleid);
                    }
                }


            }
        }

        public famille Selectedfamille
        {
            get { return selectedfamille; }
            set
            {
                if (selectedfamille == value)
                    return;
                selectedfamille = value;
                RaisePropertyChanged(x => x.Selectedfamille);

            }
        }
        /// <summary>
        /// Writes Entity.familleid, then sets Mygroupeid to the family's groupeid, or to null when
        /// the family has none; an id not found in LookUpfamilles leaves Mygroupeid unchanged.
        /// </summary>
        public int Myfamilleid
        {
            get { return myfamilleid; }
            set
            {
                if (this.myfamilleid == value)
                    return;
                myfamilleid = value;
                RaisePropertyChanged(x => x.Myfamilleid);
               
                Entity.familleid = myfamilleid;

                var vfam = LookUpfamilles.Entities.Where(x => x.familleid == value).FirstOrDefault();
                if (vfam != null)
                {
                    if (vfam.groupeid != null)
                    {
                        Mygroupeid = vfam.groupeid;
                        RaisePropertyChanged(x => x.Mygroupeid);
                    }
                    else
                    {
                        Mygroupeid = null;
                        RaisePropertyChanged(x => x.Mygroupeid);
                    }

                }
                
            }
        }

        public typeproduit Selectedtypeproduit
        {
            get { return selectedtypeproduit; }
            set
            {
                if (selectedtypeproduit == value)
                    return;
                selectedtypeproduit = value;
                RaisePropertyChanged(x => x.Selectedtypeproduit);

            }
        }
        public category Selectedcategory
        {
            get { return selectedcategory; }
            set
            {
                if (selectedcategory == value)
                    return;
                selectedcategory = value;
                RaisePropertyChanged(x => x.Selectedcategory);

            }
        }
        /// <summary>
        /// Only a positive id reaches Entity.siteid; null, zero or a negative value stores null, so
        /// assigning 0 clears the site.
        /// </summary>
        public int? Mysiteid
        {
            get { return mysiteid; }
            set
            {
                if (mysiteid == value)
                    return;
                mysiteid = value;
                RaisePropertyChanged(x => x.Mysiteid);
                if (value.HasValue && value > 0)
                {
                    this.Entity.siteid = Mysiteid;
                }
                else
                {
                    this.Entity.siteid = null;
                }
            }
        }
        /// <summary>
        /// Every change is copied to Entity.categoryid, zero included.
        /// </summary>
        public int Mycategoryid
        {
            get { return mycategoryid; }
            set
            {
                if (this.mycategoryid == value)
                    return;
                mycategoryid = value;
                RaisePropertyChanged(x => x.Mycategoryid);
                this.Entity.categoryid = Mycategoryid;


            }
        }
        #endregion
    }
}
