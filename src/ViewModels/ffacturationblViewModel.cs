/*
 * Lets the user pick fbl records for the current ffacture and copy their detfbl lines into
 * detffacture rows of that invoice. Afficher builds a filter from datedebut, datefin, the
 * invoice's fournisseurid and the transfere flag, and loads the matching fbl rows into Listebls.
 * AfficherDetails loads the detfbl lines of the rows held in Selected into Detailbls. Transfererbl
 * copies only Selected, while Transferer copies every row in Listebls. Both run in one transaction
 * on a fresh departmentContext, flag the source fbl rows as transferred, write the invoice's
 * fblid, then ask a parent ffactureViewModel to refresh.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Edits one ffacture keyed by long; Entity is the invoice whose supplier, site, date and id
    /// drive the filters and the copied lines.
    /// </summary>
    public class ffacturationblViewModel : SingleObjectViewModel<ffacture, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Created on first read and reused for every later read; the writes in the two transfer
        /// commands use their own context instead.
        /// </summary>
        protected departmentContext mycontext => _context ?? (_context = new departmentContext());
        private departmentContext _context;
        /// <summary>
        /// Set by Getgriddet from the command parameter.
        /// </summary>
        private Syncfusion.UI.Xaml.Grid.SfDataGrid griddet;

        /// <summary>
        /// Starts true, but the constructor sets it to false, so the search panel opens closed.
        /// </summary>
        private bool _showProductsPanel = true;
        private fbl mySelectedbl;
        /// <summary>
        /// Optional bounds of the date filter in Afficher; either or both may be null.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        public static ffacturationblViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null) => ViewModelSource.Create(() => new ffacturationblViewModel(unitOfWorkFactory, parametre));

        /// <summary>
        /// Plain property with no notification of its own, which is why the panel commands and the
        /// constructor raise PropertyChanged themselves.
        /// </summary>
        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set { _showProductsPanel = value; }
        }

        [Command]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        [Command]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        /// <summary>
        /// Rows chosen by the user; AfficherDetails and Transfererbl work only on this list and do
        /// nothing when it is empty.
        /// </summary>
        public List<fbl> Selected { get; set; }
        public int GroupTypeIndex { get; set; }
        protected ffacturationblViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ffactures, x => x.fblid)
        {
            OnParameterChanged(parametre);
            ShowProductsPanel = false;
            Selected = new List<fbl>();
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            GroupTypeIndex = 0;
        }

        public override void OnLoaded()
        {
            base.OnLoaded();
            // Fills Listebls as soon as the view loads, using whatever dates are set at that
            // moment; with both null there is no date restriction.
            Afficher(null);
        }

        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        private ObservableCollection<detfbl> list_detfbl = new ObservableCollection<detfbl>();

        private ObservableCollection<detfbl> _detailbls = new ObservableCollection<detfbl>();
        private ObservableCollection<fbl> _Listebls = new ObservableCollection<fbl>();

        /// <summary>
        /// Refreshes lookups and asks the parent ffactureViewModel to refresh; if the parent is of
        /// another type the cast gives null, the call throws, and the empty catch swallows it.
        /// </summary>
        private void remplir_griddet()
        {
            try
            {
                RefreshLookUpCollections(true);
                ParentViewModel = ParentViewModel as ffactureViewModel;
                (this.ParentViewModel as ffactureViewModel).myrefresh();
            }
            catch(Exception)
            {

            }
        }

        public ObservableCollection<detfbl> Detailbls
        {
            get => _detailbls;
            set
            {
                // The notification below is raised even when the same collection is assigned
                // again, so bindings re-read it either way.
                if (_detailbls != value)
                {
                    _detailbls = value;
                }
                this.RaisePropertyChanged(x => x.Detailbls);
            }
        }

        /// <summary>
        /// Header texts built by Afficher and AfficherDetails.
        /// </summary>
        public string Tilebls { get; set; }
        public string Tilebl { get; set; }
        // Commande permettant d'afficher les BL non facturés
        // contenus dans une intervalle de deux dates
        [Command]
        public void Afficher(object obj)
        {
            try
            {
                Tilebls = "BLS Non Facturés";
                // One of six filter expressions is chosen. Each keeps only rows with transfere
                // false and the invoice's fournisseurid, and, when mydbinit.modestock is positive,
                // only rows whose own modestock is zero.
                System.Linq.Expressions.Expression<Func<fbl, bool>> myfilter;
                // Vérification des dates saisies
                if (datedebut != null && datefin != null)
                {
                    // Vérifie si les deux dates sélectionnées sont égales
                    if (datedebut == datefin)
                    {
                        // Equal bounds select one day by comparing the date part of fbldate with
                        // datedebut.
                        myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.fournisseurid == Entity.fournisseurid && m.fbldate.Date == datedebut;
                    }
                    // Vérifie si la date du debut est inferieure à celle de fin
                    else if (datedebut < datefin)
                    {
                        // Inclusive range on the date part: bounds of the 1st and the 5th keep
                        // notes dated from the 1st through the 5th.
                        myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.fournisseurid == Entity.fournisseurid && (m.fbldate.Date >= datedebut && m.fbldate.Date <= datefin);
                    }
                    else
                    {
                        // When datedebut is after datefin the end bound is dropped: a start of the
                        // 10th and an end of the 5th keep every note from the 10th on.
                        myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.fournisseurid == Entity.fournisseurid && m.fbldate.Date >= datedebut;
                    }
                }
                else if (datefin != null)
                {
                    // Only an end bound: everything up to and including datefin.
                    myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.fournisseurid == Entity.fournisseurid && m.fbldate.Date <= datefin;
                }
                else if (datedebut != null)
                {
                    myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.fournisseurid == Entity.fournisseurid && m.fbldate.Date >= datedebut;
                }
                else
                {
                    // No dates: every untransferred note of the supplier.
                    myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.fournisseurid == Entity.fournisseurid;
                }

                // Attribue les BL selon la requête choisie 
                _Listebls = new ObservableCollection<fbl>(fbl.GetblInfo(mycontext.fbls.AsNoTracking(), 0).Where(myfilter).OrderBy(x => x.fbldate).ThenBy(x => x.fblnumero));
                // The field was replaced rather than the property, so the change is announced
                // here; rows are ordered by date, then by number.
                this.RaisePropertyChanged(x => x.Listebls);

                int nb = _Listebls.Count;
                // An empty list gives a count of 0 and a total of 0.
                decimal ca = _Listebls.Sum(x => x.totalttc);


                // Appends the count and the TTC total, shown with three decimals, to the header.
                Tilebls = Tilebls + "    Nombre :" + nb.ToString() + "   TotalTTC : " + ca.ToString("### ### ##0.000");
                this.RaisePropertyChanged(x => x.Tilebls);
            }
            catch (Exception ex)
            {
                // The query runs while the new collection is built, so a failing query leaves the
                // previous list in place.
                MessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Getgriddet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // A parameter of any other type yields null here.
                    griddet = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                }
            }
            catch (Exception)
            {

            }
        }

        public fbl Selectedbl
        {
            get => mySelectedbl;
            set
            {
                // Notifies only when a different reference is assigned; Transfererbl reads this
                // row's fblid.
                if (mySelectedbl == value)
                    return;
                mySelectedbl = value;
                this.RaisePropertyChanged(x => x.Selectedbl);
            }
        }

        public ObservableCollection<fbl> Listebls
        {
            get
            {
                try
                {
                    return _Listebls;
                }
                catch (Exception)
                {
                }

                return null;
            }
            set
            {
                _Listebls = value;
                this.RaisePropertyChanged(x => x.Listebls);
            }
        }

        public void AfficherDetails()
        {
            try
            {
                // The current collection is cleared in place first, so an empty selection leaves
                // an empty grid and a blank header.
                _detailbls.Clear(); Tilebl = ""; this.RaisePropertyChanged(x => x.Tilebl);
                if (Selected == null || Selected.Count == 0)
                    return;
                // Deferred: the ids are read from Selected when the query below runs, and Contains
                // becomes an IN list in SQL.
                IEnumerable<long> distfbl = Selected.Select(x => x.fblid);

                // A new collection replaces the cleared one, so the notification below is what
                // rebinds the grid.
                _detailbls = new ObservableCollection<detfbl>(detfbl.GetProduitInfo(mycontext.detfbls.Where(x => distfbl.Contains(x.fblid))));


                this.RaisePropertyChanged(x => x.Detailbls);
                // Totals come from the selected fbl rows themselves, not from the detail lines;
                // two notes of 100 and 50 TTC give a TotalTTC of 150.
                Tilebl = string.Format("BLS Sélectionnés Nombre : {0}  TotalHT : {1}  TotalTTC : {2}", Selected.Count, Selected.Sum(x => x.totalnetht).ToString("# ##0.000"), Selected.Sum(x => x.totalttc).ToString("# ##0.000"));
                this.RaisePropertyChanged(x => x.Tilebl);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The detail query is built on mycontext, outside the transaction below, and runs once for
        /// Any and again in the copy loop.
        /// </summary>
        [Command]
        public void Transfererbl()  // Attribution des BL sélectionnés à la facture
        {
            try
            {
                if (Selected == null || Selected.Count == 0)
                    return;
                IEnumerable<long> distcbl = Selected.Select(x => x.fblid);

                var detfactures = mycontext.detfbls.Where(x => distcbl.Contains(x.fblid));
                // Nothing is written when the selected notes have no detail lines.
                if (detfactures == null || !detfactures.Any())
                    return;



                // A separate context owns the transaction, so the raw updates, the inserted lines
                // and the invoice update commit or roll back together.
                using (var contextTransaction = new departmentContext())
                {
                    try
                    {
                        contextTransaction.Database.BeginTransaction();
                        // Flags each selected note as transferred so Afficher no longer lists it;
                        // the id goes in as an SQL parameter through the {0} placeholder.
                        foreach (var fblid in distcbl) contextTransaction.Database.ExecuteSqlRaw("update fbls set transfere=true where fblid={0}", fblid);
                        foreach (var item in detfactures)
                        {
                            // Each detfbl line becomes one detffacture line of the invoice,
                            // keeping its amounts, taxes and detfblid as a link back, while site
                            // and date come from the invoice.
                            var temp = new detffacture()
                            {
                                ffactureid = Entity.ffactureid,
                                produitid = item.produitid,
                                taxefamilleid = item.taxefamilleid,
                                qte = item.qte,
                                ht = item.ht,
                                ttc = item.ttc,
                                totalht = item.totalht,
                                totalhtnet = item.totalhtnet,
                                totalttc = item.totalttc,
                                totalttcnet = item.totalttcnet,
                                remise = item.remise,
                                remise2 = item.remise2,
                                tva = item.tva,
                                vtva = item.vtva,
                                taxe1 = item.taxe1,
                                vtaxe1 = item.vtaxe1,
                                taxe2 = item.taxe2,
                                vtaxe2 = item.vtaxe2,
                                taxe3 = item.taxe3,
                                vtaxe3 = item.vtaxe3,
                                taxe4 = item.taxe4,
                                vtaxe4 = item.vtaxe4,
                                detfblid = item.detfblid,
                                siteid = Entity.siteid,
                                date = Entity.ffacturedate,
                                description = item.description,
                            };
                            contextTransaction.detffactures.Add(temp);
                        }
                        // Inserts the new lines; the raw updates are not tracked by the context
                        // and have already run.
                        contextTransaction.SaveChanges();
                        // The invoice's fblid comes from Selectedbl, the highlighted row, not from
                        // Selected; it is set in memory and in the database so Entity matches the
                        // stored row.
                        Entity.fblid = Selectedbl.fblid;
                        contextTransaction.Database.ExecuteSqlRaw("update ffactures set fblid={0} where ffactureid={1}", Selectedbl.fblid, Entity.ffactureid);
                        contextTransaction.SaveChanges();
                        contextTransaction.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Any failure undoes the flags, the lines and the invoice update together.
                        contextTransaction.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }

                }
                // Runs after the using block, whether the transaction committed or rolled back; a
                // parent of another type gets no refresh.
                ParentViewModel = ParentViewModel as ffactureViewModel;
                var myviewModel = (this.ParentViewModel as ffactureViewModel);
                myviewModel?.myrefreshTab();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same copy as Transfererbl, but for every note in Listebls, with each note flagged inside
        /// the loop as its first line is met.
        /// </summary>
        [Command]
        public void Transferer()  // Attribution de tous les BL listés à la facture
        {
            try
            {
                // Note ids in the order their detail lines come back, so each note is flagged only
                // once.
                List<long> idlist = new List<long>();
                // Distinct keeps repeated ids out of the IN list.
                IEnumerable<long> distfbl = Listebls.Select(x => x.fblid).Distinct();

                var detfactures = mycontext.detfbls.Where(x => distfbl.Contains(x.fblid));
                if (detfactures == null || !detfactures.Any())
                    return;


                using (var contextTransaction = new departmentContext())
                {
                    try
                    {
                        contextTransaction.Database.BeginTransaction();
                        foreach (var item in detfactures)
                        {
                            // Lines of notes 7, 7 and 9 flag 7 on the first line, skip it on the
                            // second and flag 9 on the third.
                            if (!idlist.Contains(item.fblid))
                            {
                                idlist.Add(item.fblid);
                                contextTransaction.Database.ExecuteSqlRaw("update fbls set transfere=true where fblid={0}", item.fblid);
                            }
                            var temp = new detffacture()
                            {
                                ffactureid = Entity.ffactureid,
                                produitid = item.produitid,
                                taxefamilleid = item.taxefamilleid,
                                qte = item.qte,
                                ht = item.ht,
                                ttc = item.ttc,
                                totalht = item.totalht,
                                totalhtnet = item.totalhtnet,
                                totalttc = item.totalttc,
                                totalttcnet = item.totalttcnet,
                                remise = item.remise,
                                remise2 = item.remise2,
                                tva = item.tva,
                                vtva = item.vtva,
                                taxe1 = item.taxe1,
                                vtaxe1 = item.vtaxe1,
                                taxe2 = item.taxe2,
                                vtaxe2 = item.vtaxe2,
                                taxe3 = item.taxe3,
                                vtaxe3 = item.vtaxe3,
                                taxe4 = item.taxe4,
                                vtaxe4 = item.vtaxe4,
                                detfblid = item.detfblid,
                                siteid = Entity.siteid,
                                date = Entity.ffacturedate,
                                description = item.description,
                            };
                            contextTransaction.detffactures.Add(temp);
                        }
                        contextTransaction.SaveChanges();
                        // idlist holds at least one id because the loop ran over the lines the Any
                        // check found; the first note met becomes the invoice's fblid.
                        Entity.fblid = idlist[0];
                        contextTransaction.Database.ExecuteSqlRaw("update ffactures set fblid={0} where ffactureid={1}", idlist[0], Entity.ffactureid);
                        contextTransaction.SaveChanges();
                        contextTransaction.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Any failure undoes the flags, the lines and the invoice update together.
                        contextTransaction.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }

                }
                // As in Transfererbl, the parent refresh runs whether or not the transaction
                // committed.
                ParentViewModel = ParentViewModel as ffactureViewModel;
                var myviewModel = (this.ParentViewModel as ffactureViewModel);
                myviewModel?.myrefreshTab();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
