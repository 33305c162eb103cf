/*
 * Lists the not yet transfered cbl records of the current cfacture's client, narrowed by an
 * optional date range, and copies their detcbl lines into detcfacture rows of that cfacture.
 * Afficher fills Listebls on load and after a transfer when there is no parent view model.
 * AfficherDetails loads the detcbl lines of the Selected records into Detailbls, and Transfererbl
 * reads those lines, so AfficherDetails has to run first. Transferer instead takes every record in
 * Listebls and queries their lines itself. Each transfer writes inside one transaction on a new
 * departmentContext, then refreshes the parent cfactureViewModel or the list.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.Xpf;
using DevExpress.Xpf.Core;

using Galvalia.Common;
using Galvalia.ViewModels;

using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Timers;
using System.Windows;
using System.Windows.Documents;

namespace Galvalia.ViewModels
{
    public class cfacturationblViewModel : SingleObjectViewModel<Model.cfacture, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Backing field of Selectedbl; Transfererbl copies its cblid onto the cfacture, so a
        /// record must be selected before that command runs.
        /// </summary>
        Model.cbl mySelectedbl;

        /// <summary>
        /// ViewModelSource builds the DevExpress POCO proxy, which raises change notifications for
        /// the virtual properties such as datedebut and datefin.
        /// </summary>
        public static cfacturationblViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null)
        {
            return ViewModelSource.Create(() => new cfacturationblViewModel(unitOfWorkFactory, parametre));
        }
        /// <summary>
        /// Bounds of the date filter in Afficher; either one may be null, and each non-null
        /// combination selects a different filter.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        /// <summary>
        /// Starts true, but the constructor sets it to false, so the panel is closed at first.
        /// </summary>
        private bool _showProductsPanel = true;


        /// <summary>
        /// The setter raises no notification; the two commands below and the constructor raise it
        /// themselves after assigning.
        /// </summary>
        public bool ShowProductsPanel
        {
            get
            {
                return _showProductsPanel;
            }
            set
            {
                _showProductsPanel = value;
            }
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
        /// Records picked in the view; AfficherDetails and Transfererbl treat null or empty as
        /// nothing to do.
        /// </summary>
        public List<Galvalia.Model.cbl> Selected { get; set; }

        ObservableCollection<Model.detcbl> list_detcbl = new ObservableCollection<Model.detcbl>();
        public int GroupTypeIndex { get; set; }

        /// <summary>
        /// Falls back to the default unit of work factory when none is given; OnParameterChanged
        /// runs first, and the panel flag and Selected are set after it so they hold these starting
        /// values.
        /// </summary>
        protected cfacturationblViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null)
            : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cfactures, x => x.cblid)
        {
            OnParameterChanged(parametre);

            ShowProductsPanel = false;
            Selected = new List<Model.cbl>() { };
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            GroupTypeIndex = 0;
        }

        /// <summary>
        /// Loads the list once the view is loaded, using whatever dates are set at that time.
        /// </summary>
        public override void OnLoaded()
        {
            base.OnLoaded();
            Afficher(null);

        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the lookup collections, then asks the parent cfactureViewModel to refresh; any
        /// exception here is caught and dropped.
        /// </summary>
        void remplir_griddet()
        {
            try
            {
                RefreshLookUpCollections(true);
                ParentViewModel = ParentViewModel as cfactureViewModel;
                (this.ParentViewModel as cfactureViewModel).myrefresh();

            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// The setter raises Detailbls even when the same collection is assigned; AfficherDetails
        /// replaces the backing field directly and raises the notification itself.
        /// </summary>
        private ObservableCollection<Model.detcbl> _detailbls = new ObservableCollection<Model.detcbl>();
        public ObservableCollection<Model.detcbl> Detailbls

        {
            get
            {

                return _detailbls;
            }
            set
            {
                if (_detailbls != value)
                {

                    _detailbls = value;
                }
                this.RaisePropertyChanged(x => x.Detailbls);

            }
        }



        /// <summary>
        /// Header texts for the two grids, rebuilt by Afficher and AfficherDetails with counts and
        /// totals.
        /// </summary>
        public string Tilebls { get; set; } = "";
        public string Tilebl { get; set; } = "";

        [Command]
        public void Afficher(object obj)
        {
            try
            {
                Tilebls = "BLS Non Facturés";

                // Default filter: the client's records not yet transfered; every branch below
                // replaces it.
                Expression<Func<Model.cbl, bool>> myfilter = m => m.transfere == false && m.clientid == Entity.clientid;

                // Every branch below also applies the stock rule: when mydbinit.modestock is above
                // zero, only records whose modestock is 0 pass.
                if (datedebut != null && datefin != null)
                {
                    // Equal bounds select that one day; bounds in order give an inclusive range,
                    // e.g. 1 to 31 March keeps both end days; a start after the end keeps only the
                    // lower bound.
                    if(datedebut == datefin)
                        myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.clientid == Entity.clientid && m.cbldate.Date == datedebut;
                    else if (datedebut < datefin)
                        myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.clientid == Entity.clientid && m.cbldate.Date >= datedebut && m.cbldate.Date <= datefin;
                    else
                        myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.clientid == Entity.clientid && m.cbldate.Date >= datedebut ;
                    
                }
                else if (datefin != null)
                {
                    myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.clientid == Entity.clientid && m.cbldate.Date <= datefin;
                }
                else if (datedebut != null)
                {
                    myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.clientid == Entity.clientid && m.cbldate.Date >= datedebut;
                }
                else
                {
                    myfilter = m => (mydbinit.modestock > 0 ? m.modestock == 0 : true) && m.transfere == false && m.clientid == Entity.clientid;
                }




                // GetblInfo runs on a no-tracking query, so the loaded records are not tracked by
                // mycontext; the list is ordered by date, then by cblnumero, and the collection is
                // replaced rather than refilled.
                _Listebls = new ObservableCollection<Model.cbl>(Galvalia.Model.cbl.GetblInfo(mycontext.cbls.AsNoTracking()).Where(myfilter).OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero));
                this.RaisePropertyChanged(x => x.Listebls);

                var bl = _Listebls.Count;
                var total = _Listebls.Sum(x => x.totalttc);

                // The total uses spaces as group separators, e.g. 1234567.5 becomes "1 234
                // 567.500" with the culture's decimal separator.
                Tilebls = Tilebls + "    Nombre :" + bl.ToString() + "   TotalTTC : " + total.ToString("### ### ##0.000");

                this.RaisePropertyChanged(x => x.Tilebls);
            }
            catch (Exception ex)
            {
                // On failure the list and title keep their earlier values apart from the title
                // prefix set above.
                MessageBox.Show(ex.Message);
            }


        }
        [Command]
        public void Getgriddet(object obj)
        {
            try
            {
            }
            catch (Exception ex)
            { }


        }
        /// <summary>
        /// Assigning the same instance again is ignored, so no notification is raised twice.
        /// </summary>
        public Model.cbl Selectedbl
        {
            get { return this.mySelectedbl; }
            set
            {
                if (this.mySelectedbl == value)
                    return;
                this.mySelectedbl = value;
                this.RaisePropertyChanged(x => x.Selectedbl);
            }
        }

        ObservableCollection<Model.cbl> _Listebls = new ObservableCollection<Model.cbl>();
        /// <summary>
        /// Transferer reads every record in this collection, not only the selected ones.
        /// </summary>
        public ObservableCollection<Model.cbl> Listebls
        {
            get
            {
                try
                {

                    return _Listebls;
                }
                catch (Exception ex) { }
                return null;

            }
            set
            {
                _Listebls = value;
                this.RaisePropertyChanged(x => x.Listebls);
            }
        }



        /// <summary>
        /// Clears the bound detail collection and the title first, so an empty selection leaves
        /// both blank.
        /// </summary>
        public void AfficherDetails()
        {
            try
            {
                _detailbls.Clear();
                Tilebl = "";
                this.RaisePropertyChanged(x => x.Tilebl);
                if (Selected == null || Selected.Count == 0)
                    return;
                var distcbl = Selected.Select(x => x.cblid);
                // Loads the detcbl lines whose cblid belongs to a selected record, shaped by
                // GetProduitInfo, into a new collection.
                _detailbls = new ObservableCollection<Model.detcbl>(Galvalia.Model.detcbl.GetProduitInfo(mycontext.detcbls.Where(x => distcbl.Contains(x.cblid))));

                this.RaisePropertyChanged(x => x.Detailbls);

                // TotalHT sums totalnetht and TotalTTC sums totalttc over the selected records,
                // not over their lines.
                Tilebl = $"BLS Sélectionnés Nombre : {Selected.Count}  TotalHT : {Selected.Sum(x => x.totalnetht).ToString("# ##0.000")}  TotalTTC : {Selected.Sum(x => x.totalttc).ToString("# ##0.000")}";

                this.RaisePropertyChanged(x => x.Tilebl);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }


        /// <summary>
        /// Copies the loaded detail lines of the selected records onto the current cfacture; it
        /// works only on what AfficherDetails last put into _detailbls.
        /// </summary>
        [Command]
        public void Transfererbl()
        {
            try
            {
                if (Selected == null || Selected.Count == 0)
                    return;

                var distcbl = Selected.Select(x => x.cblid);
                // A line qualifies when 0 < qtereste <= qte - qtetrans; with qte 10 and qtetrans
                // 4, a qtereste of 6 passes and 7 does not.
                var info = _detailbls.Where(x => distcbl.Contains(x.cblid) && x.qtereste > 0 && x.qtereste <= (x.qte - x.qtetrans));
                if (info == null || !info.Any())
                    return;

                using (Model.departmentContext context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        foreach (var item in info)
                        {
                            // Net HT after the remise percentage: ht 20, qtereste 3, remise 10
                            // gives 20 × 3 × 0.9 = 54.
                            var remisecalcul = item.ht * item.qtereste * (1 - item.remise / 100);

                            // With that 54, taxe1 1, taxe2 0 and tva 19: totalttcnet = 54 × 1.01 ×
                            // 1.19 = 64.9026, vtva = 54 × 1.01 × 0.19 = 10.3626, vtaxe1 = 0.54;
                            // vtaxe3 and vtaxe4 are stored as 0.
                            context.detcfactures.Add(new Model.detcfacture() { cfactureid = Entity.cfactureid, produitid = item.produitid, produit2id = item.produit2id, ordre = item.ordre, taxefamilleid = item.taxefamilleid, qte = item.qtereste, ht = item.ht, ttc = item.ttc, totalht = item.ht * item.qtereste, totalhtnet = remisecalcul, totalttc = item.ttc * item.qtereste, totalttcnet = remisecalcul * (1 + (item.taxe1 + item.taxe2) / 100) * (1 + item.tva / 100), remise = item.remise, remise2 = item.remise2, tva = item.tva, vtva = (remisecalcul * (1 + (item.taxe1 + item.taxe2) / 100) * (item.tva / 100)), taxe1 = item.taxe1, vtaxe1 = (remisecalcul * (item.taxe1 / 100)), taxe2 = item.taxe2, vtaxe2 = (remisecalcul *  (item.taxe2 / 100)), taxe3 = item.taxe3, vtaxe3 = 0, taxe4 = item.taxe4, vtaxe4 = 0,detcblid=item.detcblid, siteid = Entity.siteid, date = Entity.cfacturedate, description = item.description, longueur = item.longueur, largeur = item.largeur,htachat=item.htachat,ttcachat=item.ttcachat,uniteventeid=item.uniteventeid,lotvente=item.lotvente  });
                        }

                      
                        // Inserts the new lines inside the open transaction before the raw SQL
                        // updates run.
                        context.SaveChanges();
                   
                        // Sets cblid both on the in-memory Entity and in the table; ExecuteSqlRaw
                        // turns the {0} and {1} placeholders into database parameters.
                        Entity.cblid = Selectedbl.cblid;
                            context.Database.ExecuteSqlRaw("update cfactures set cblid={0} where cfactureid={1}", Selectedbl.cblid, Entity.cfactureid);
                            context.SaveChanges();

                            // Only under this setting are the records marked transfere; without it
                            // they still pass Afficher's filter and show up again.
                            if (mydbinit.transfertreglementauto == true)
                            {

                                foreach (var item in distcbl)
                                {
                                    if (mydbinit.transfertreglementauto == true)

                                    {
                                        // Marks the record transfere with acompte zeroed, then
                                        // repoints its creglements of typeid 2 to this cfacture
                                        // with typeid 0.
                                        context.Database.ExecuteSqlRaw("update cbls set transfere=true,acompte=0 where cblid={0}", item);

                                        context.Database.ExecuteSqlRaw("update creglements set typeid=0,documentid={0} where typeid=2 and documentid={1}", Entity.cfactureid, item);
                                }

                                


                            }
                        }  

                        // Reached only when every step succeeded; any exception rolls back the
                        // inserts and updates together.
                        context.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }
                }
                // Refreshes the parent's tab when there is a parent; otherwise reloads this list
                // so transfered records drop out.
                if (this.ParentViewModel != null)
                {
                    ParentViewModel = ParentViewModel as cfactureViewModel;
                    (this.ParentViewModel as cfactureViewModel).myrefreshTab();
                }
              else
                    Afficher(null);



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Transfers the qualifying lines of every record in Listebls, reading the lines fresh from
        /// mycontext rather than from Detailbls.
        /// </summary>
        [Command]
        public void Transferer()
        {
            try
            {
                // Collects the cblid of each line actually copied, in first-seen order; it has at
                // least one entry because info was checked with Any.
                var listbl = new List<long>() { };
                var distcbl = Listebls.Select(x => x.cblid).Distinct();
                var info = Model.detcbl.GetProduitInfo(mycontext.detcbls.Where(x => distcbl.Contains(x.cblid))).Where(x => x.qtereste > 0 && x.qtereste <= (x.qte - x.qtetrans));
                if (info == null || !info.Any())
                    return;

                using (Model.departmentContext context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        foreach (var item in info)
                        {
                            if (listbl.Contains(item.cblid) == false)
                            {
                                listbl.Add(item.cblid);
                            }
                            var remisecalcul = item.ht * item.qtereste * (1 - item.remise / 100);
                            context.detcfactures.Add(new Model.detcfacture() { cfactureid = Entity.cfactureid, produitid = item.produitid, produit2id = item.produit2id, taxefamilleid = item.taxefamilleid, qte = item.qtereste, ht = item.ht, ttc = item.ttc, totalht = item.ht * item.qtereste, totalhtnet = remisecalcul, totalttc = item.ttc * item.qtereste, totalttcnet = remisecalcul*(1+(item.taxe1+item.taxe2)/100)*(1+item.tva/100), remise = item.remise, remise2 = item.remise2, tva = item.tva, vtva = (remisecalcul * (1 + (item.taxe1 + item.taxe2) / 100) * (item.tva / 100)), taxe1 = item.taxe1, vtaxe1 = (remisecalcul * (item.taxe1 / 100)), taxe2 = item.taxe2, vtaxe2 = (remisecalcul * (item.taxe2 / 100)), taxe3 = item.taxe3, vtaxe3 = 0, taxe4 = item.taxe4, vtaxe4 = 0 ,detcblid = item.detcblid, siteid = Entity.siteid, date = Entity.cfacturedate, description = item.description, longueur = item.longueur, largeur = item.largeur, htachat = item.htachat, ttcachat = item.ttcachat, uniteventeid = item.uniteventeid, lotvente = item.lotvente });
                        }

                        context.SaveChanges();

                        // The cfacture is linked to the first record that had a copied line.
                        Entity.cblid = listbl[0];
                            context.Database.ExecuteSqlRaw("update cfactures set cblid={0} where cfactureid={1}", listbl[0], Entity.cfactureid);
                            context.SaveChanges();
                           

                      // This loop walks every record in Listebls, including those that had no
                      // qualifying line.
                      if (mydbinit.transfertreglementauto == true)
                      {
                      foreach (var item1 in distcbl)
                      {
                      if (mydbinit.transfertreglementauto == true)
                      {

                      context.Database.ExecuteSqlRaw("update cbls set transfere=true,acompte=0 where cblid={0}", item1);
                      context.Database.ExecuteSqlRaw("update creglements set typeid=0,documentid={0} where typeid=2 and documentid={1}", Entity.cfactureid, item1);
                      }
                      



                        }
                      }


                        context.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }
                }
                // Same refresh as in Transfererbl: the parent's tab if there is one, otherwise
                // this list.
                if (this.ParentViewModel != null)
                {
                    ParentViewModel = ParentViewModel as cfactureViewModel;
                    (this.ParentViewModel as cfactureViewModel).myrefreshTab();
                }
                else
                    Afficher(null);



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

    }
}
