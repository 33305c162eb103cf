/*
 * Drives a promotion screen. The user picks a promotion code, Consulter builds the list of
 * products that promotion targets along with proposed discount values, Remplir can overwrite every
 * listed discount with a single value, and generer writes the list back to the produits table in
 * one transaction. One lazily created departmentContext feeds the lookup properties, which query
 * again on every read, while generer opens a separate context of its own. The grid is reached only
 * through the control handed to loadgrid, which Remplir needs for its refresh. AddPromo and
 * EditPromo open codepromo2View modally and reload data when it closes.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;   // للاستخدام CommandAttribute
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;                // DevAVDbViewModel.DefaultMenu
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Galvalia.Views
{
    public class promomanagerViewModel : ViewModelBase
    {
        #region Backing Fields & Properties

        private departmentContext _context;
        /// <summary>
        /// The context is created on first read and then shared by every lookup getter and by
        /// Consulter for the lifetime of this view model.
        /// </summary>
        protected departmentContext mycontext
        {
            get => _context ?? (_context = new departmentContext());
            set { _context = value; RaisePropertyChanged(nameof(mycontext)); }
        }

        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        private int _Mypromoid;
        /// <summary>
        /// The equality guard raises a change notification only when the selected promotion id
        /// actually changes. An id of 0 or less means no promotion is selected, and generer,
        /// Remplir and Consulter then do nothing.
        /// </summary>
        public int Mypromoid
        {
            get => _Mypromoid;
            set
            {
                if (_Mypromoid == value) return;
                _Mypromoid = value;
                RaisePropertyChanged(nameof(Mypromoid));
            }
        }

        public virtual long? Myproduitid { get; set; }
        public virtual long Myfournisseurid { get; set; }

        private fournisseur _SelectedFournisseur;
        public fournisseur SelectedFournisseur
        {
            get => _SelectedFournisseur;
            set
            {
                if (_SelectedFournisseur == value) return;
                _SelectedFournisseur = value;
                RaisePropertyChanged(nameof(SelectedFournisseur));
            }
        }

        private List<object> selectedfamilles;
        /// <summary>
        /// The comparison is by reference, so adding items to the same list instance raises no
        /// notification.
        /// </summary>
        public List<object> Selectedfamilles
        {
            get => selectedfamilles;
            set
            {
                if (selectedfamilles != value)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged(nameof(Selectedfamilles));
                }
            }
        }

        private List<object> selectedsousfamilles;
        public List<object> Selectedsousfamilles
        {
            get => selectedsousfamilles;
            set
            {
                if (selectedsousfamilles != value)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged(nameof(Selectedsousfamilles));
                }
            }
        }

        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        private ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();
        private ObservableCollection<codepromo> _Lookuppromo;
        private ObservableCollection<sousfamille> _sousfamilles;
        private ObservableCollection<famille> _familles;
        private ObservableCollection<produit> _Listeprintproduits = new ObservableCollection<produit>();

        private List<string> exeltype = new List<string>();

        public ObservableCollection<codepromo> Lookuppromo
        {
            // Each read runs a fresh untracked query and builds a new collection. Any exception
            // yields null, which the callers' null-conditional operators tolerate.
            get
            {
                try
                {
                    _Lookuppromo = new ObservableCollection<codepromo>(mycontext.codepromos.AsNoTracking());
                    return _Lookuppromo;
                }
                catch { }
                return null;
            }
            set
            {
                _Lookuppromo = value;
                RaisePropertyChanged(nameof(Lookuppromo));
            }
        }

        public decimal Myremiseremplir { get; set; }

        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    // Unlike the promotion lookup, this query is tracked by the shared context.
                    _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                    return _sousfamilles;
                }
                catch { }
                return null;
            }
            set
            {
                _sousfamilles = value;
                RaisePropertyChanged(nameof(sousfamilles));
            }
        }

        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    _familles = new ObservableCollection<famille>(mycontext.familles);
                    return _familles;
                }
                catch { }
                return null;
            }
            set
            {
                _familles = value;
                RaisePropertyChanged(nameof(familles));
            }
        }

        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    // A new collection is built from the database on every read and is not kept in
                    // the field.
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch { }
                return null;
            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged(nameof(LookUpfournisseurs));
            }
        }

        public ObservableCollection<produit> LookUpproduits
        {
            get
            {
                try
                {
                    return new ObservableCollection<produit>(produit.GetProduitInfo2(mycontext.produits));
                }
                catch { }
                return null;
            }
            set
            {
                _LookUpproduits = value;
                RaisePropertyChanged(nameof(LookUpproduits));
            }
        }

        public ObservableCollection<produit> Listeprintproduits
        {
            get
            {
                try
                {
                    return _Listeprintproduits;
                }
                catch { }
                return null;
            }
            set
            {
                _Listeprintproduits = value;
                RaisePropertyChanged(nameof(Listeprintproduits));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Preselects the active promotion with the latest datedebut. If the query fails,
        /// Lookuppromo is null and no promotion is selected.
        /// </summary>
        public promomanagerViewModel()
        {
            try
            {
                var firstActivePromo = Lookuppromo?
                    .Where(x => x.promoactif)
                    .OrderByDescending(x => x.datedebut)
                    .FirstOrDefault();
                if (firstActivePromo != null)
                {
                    Mypromoid = firstActivePromo.codepromoid;
                    RaisePropertyChanged(nameof(Mypromoid));
                }
            }
            catch { }
        }
        #endregion

        #region Commands
        [Command]
        public void AddPromo(object arg)
        {
            try
            {
                // An id of 0 opens the dialog for creating a new promotion. ShowDialog blocks, and
                // the Closed handler reloads the promotion list before it returns.
                codepromo2View AA = new codepromo2View(0);
                AA.Closed += (sender, e) =>
                {
                    remplirpromo();     // إعادة تحميل بعد الإضافة
                };
                AA.ShowDialog();
            }
            catch { }
        }

        /// <summary>
        /// Reloads the promotions and selects the active one with the highest id. For example,
        /// active ids 3 and 7 select 7. This ordering differs from the constructor, which orders by
        /// datedebut.
        /// </summary>
        private void remplirpromo()
        {
            try
            {
                Lookuppromo = new ObservableCollection<codepromo>(mycontext.codepromos.AsNoTracking());
                RaisePropertyChanged(nameof(Lookuppromo));
                var firstActivePromo = Lookuppromo?
                    .Where(x => x.promoactif)
                    .OrderByDescending(x => x.codepromoid)
                    .FirstOrDefault();

                if (firstActivePromo != null)
                {
                    Mypromoid = firstActivePromo.codepromoid;
                    RaisePropertyChanged(nameof(Mypromoid));
                }

            }
            catch { }
        }
        [Command]
        public void EditPromo(object arg)
        {
            try
            {
                // The dialog opens on the current promotion, and Consulter runs again on close so
                // the list reflects any edits to its criteria or discount.
                codepromo2View AA = new codepromo2View(this.Mypromoid);
                AA.Closed += (sender, e) =>
                {
                    Consulter(null);
                };
                AA.ShowDialog();
            }
            catch { }
        }
        [Command]
        public void generer(object obj)
        {
            try
            {


                // generer needs a selected promotion and a Yes answer before it writes anything.
                if (Mypromoid==0)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", "Voulez vous Valider Promo ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                using (departmentContext context = new departmentContext())
                {


                    try
                    {
                        // All row updates share one transaction, so a failure on any product rolls
                        // back every earlier update in the loop.
                        context.Database.BeginTransaction();
                        foreach (var it in Listeprintproduits)
                        {
                            // An active product is attached to this promotion whatever promotion
                            // it held before. A null date is sent as DBNull.Value, which stores
                            // SQL NULL.
                            if (it.promoactif)
                            {
                                context.Database.ExecuteSqlRaw("update produits set codepromoid={0},promoactif={1},remiseauau={2},datedebutremise={3},datefinremise={4} where produitid={5}",
                                    Mypromoid, it.promoactif, it.remiseduau, (object)Mydatedebut ?? DBNull.Value, (object)Mydatefin ?? DBNull.Value, it.produitid);

                            }
                            else
                            {
                                // An inactive product is updated only if it already belongs to
                                // this promotion. For example, a product held by promotion 4,
                                // while promotion 9 is being saved, is left untouched.
                                context.Database.ExecuteSqlRaw("update produits set codepromoid={0},promoactif={1},remiseauau={2},datedebutremise={3},datefinremise={4} where produitid={5} and codepromoid={6}",
                                    Mypromoid, it.promoactif, it.remiseduau, (object)Mydatedebut ?? DBNull.Value, (object)Mydatefin ?? DBNull.Value, it.produitid, Mypromoid);

                            }
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }


                }
                DXMessageBox.Show("Operation effctuée  avec sussés");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Remplir(object obj)
        {
            try
            {
                // Remplir needs a selected promotion and a discount of zero or more.
                if (Mypromoid <= 0)
                {
                    return;
                }
                if (Myremiseremplir < 0)
                {
                    DXMessageBox.Show("remise non valide");
                    return;
                }
                // Every listed product receives the same discount, replacing any values proposed
                // by Consulter. The grid must already have been captured by loadgrid; otherwise
                // RefreshData throws and the error is shown.
                foreach (var it in this.Listeprintproduits)
                {
                    it.remiseduau = this.Myremiseremplir;
                }
                RaisePropertyChanged(nameof(Listeprintproduits));
                mygrid.RefreshData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// These dates, not datedebut and datefin, are what generer writes into datedebutremise and
        /// datefinremise.
        /// </summary>
        public virtual DateTime? Mydatedebut { get; set; }
        public virtual DateTime? Mydatefin { get; set; }
        #endregion







        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // Passes this view's id to the shared menu's RemoveByid. Any exception is ignored.
                DevAVDbViewModel.DefaultMenu.RemoveByid("promomanagerView");
            }
            catch { }
        }
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                // Only the first non-null GridControl is kept. Later calls leave the stored grid
                // unchanged.
                if (obj != null)
                {
                    if (mygrid == null)
                    {
                        mygrid = (GridControl)obj;

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public int SelectedModeIndex { get; set; }


        private static ProgressDialog pb;
        private DevExpress.Xpf.Grid.GridControl mygrid;
        [Command]
        public void Consulter(object args)
        {
            try
            {
                if (Mypromoid <= 0)
                {
                    return;
                }


                List<int> distfamilleid = new List<int>();

                List<int> distsousfamilleid = new List<int>();

                List<int> distgroupe = new List<int>();
                bool isfamille = false;
                bool isgroupe = false;
                // This flag starts as true, so the sous-famille test always takes part. With an
                // empty id list it matches nothing.
                bool issousfamille = true;

                bool isfournisseur = false;

                // If the promotion no longer exists, this returns null, the next line throws, and
                // the error is shown in a message box.
                var codepromocourant = mycontext.codepromos.AsNoTracking().Where(x => x.codepromoid == Mypromoid).FirstOrDefault();

                string collectsf = codepromocourant.collectsf;
                if (!string.IsNullOrEmpty(collectsf))
                {
                    // The ids are stored as a semicolon-separated list: "3;7" gives ids 3 and 7.
                    // An empty token, such as one from a trailing ";", makes Convert.ToInt32
                    // throw, which aborts the whole load.
                    foreach (string br in collectsf.Split(';').ToList())
                    {
                        distsousfamilleid.Add(Convert.ToInt32(br));

                    }
                    if (distsousfamilleid.Count > 0)
                    {
                        issousfamille = true;
                    }

                }

                string collectf = codepromocourant.collectf;
                if (!string.IsNullOrEmpty(collectf))
                {
                    foreach (string br in collectf.Split(';').ToList())
                    {
                        distfamilleid.Add(Convert.ToInt32(br));

                    }
                    if (distfamilleid.Count > 0)
                    {
                        isfamille = true;
                    }

                }
                string collectgr = codepromocourant.collectgr;
                if (!string.IsNullOrEmpty(collectgr))
                {
                    foreach (string br in collectgr.Split(';').ToList())
                    {
                        distgroupe.Add(Convert.ToInt32(br));

                    }
                    if (distgroupe.Count > 0)
                    {
                        isgroupe = true;
                    }

                }



                // When the promotion names a supplier, its id is also stored in Myfournisseurid
                // and used as an extra filter.
                if (codepromocourant.fournisseurid != null)
                {
                    this.Myfournisseurid = (long)codepromocourant.fournisseurid;
                    isfournisseur = true;

                }


                // A product must match the supplier, when one is set, and also at least one of the
                // famille, sous-famille or groupe lists. For example, with collectf "2" and no
                // supplier, a product in famille 2 is kept, while one in famille 5 and
                // sous-famille 9 is dropped. A null groupeid is checked first, so the cast never
                // runs on null.
                var listproduit = produit.GetProduitInfo(mycontext.produits.AsNoTracking()).Where(x => true &&
    (isfournisseur == true ? x.fournisseurid == this.Myfournisseurid : true) &&
    (isfamille == true && distfamilleid.Contains(x.familleid)
    || issousfamille == true && distsousfamilleid.Contains(x.sousfamilleid)
    || (isgroupe == true && x.groupeid != null && distgroupe.Contains((int)x.groupeid))
    )).ToList();

                foreach (var it in listproduit)
                {
                    // Products not yet on this promotion get the promotion's discount and dates as
                    // proposed values, marked active. Products already on it keep their stored
                    // values. Nothing is saved until generer runs.
                    if (it.codepromoid != Mypromoid)
                    {
                        it.remiseduau = codepromocourant.remiseduau;
                        it.datedebutremise = codepromocourant.datedebut;
                        it.datefinremise = codepromocourant.datefin;
                        it.promoactif = true;
                    }
                }
                this.Listeprintproduits = new ObservableCollection<produit>(listproduit);
                RaisePropertyChanged(nameof(Listeprintproduits));
            }


            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

    }
}
