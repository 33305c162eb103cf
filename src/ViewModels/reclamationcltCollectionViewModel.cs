/*
 * Shows a grid of client complaint records (reclamationclt), loaded through the base collection
 * view model with a projection from reclamationclt.GetInfo that is narrowed by client and commande
 * ids. Valider turns the optional date range and the commande id in Myccid into FilterExpression
 * and a caption text, so it runs at construction and again whenever setccid changes the commande.
 * Delete removes a row in its own context and transaction and then reloads the list. New and Edit
 * open a modal reclamationcltView with its own scoped context. loadgrid captures the GridControl
 * once, after which changes to Myviewid send a "Myviewrefrech" message so the columns can be
 * rebuilt.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class reclamationcltCollectionViewModel : CollectionViewModel<reclamationclt, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Factory the views use: ViewModelSource.Create wraps the protected constructor so the
        /// virtual properties and [Command] methods get notification and commands; parameter is
        /// accepted but never passed on.
        /// </summary>
        public static reclamationcltCollectionViewModel Create(
                IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null,
                ViewModelInitInfo parameter = null,
                long clientid = 0
                , long ccommandeid = 0
                )
        {
            return ViewModelSource.Create(() => new reclamationcltCollectionViewModel(unitOfWorkFactory, clientid, ccommandeid));
        }

        /// <summary>
        /// Lazily created context kept for the view model's lifetime; Lookupviews reads through it
        /// on every access, while Delete uses a separate short-lived context.
        /// </summary>
        departmentContext _context;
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
            }
        }
        /// <summary>
        /// Stays true until loadgrid runs, so setting Myviewid in the constructor does not send the
        /// refresh message before a grid exists.
        /// </summary>
        bool _is_first = true;
        bool refrechcolumns = true;
        /// <summary>
        /// The projection receives clientid and ccommandeid as given; 0 is the default for both
        /// when no id is passed.
        /// </summary>
        protected reclamationcltCollectionViewModel(
                IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null,
                long clientid = 0
                , long ccommandeid = 0
                ) : base(
                unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                x => x.reclamationclts,
                    query => reclamationclt.GetInfo(query, clientid, ccommandeid, 0)
                )
        {

            Classename = "reclamationcltCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Each read of Lookupviews queries the database again. A view flagged isdefault wins,
            // otherwise the standard one is used; if the lookup failed and returned null, Myviewid
            // keeps 0.
            masterview defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null)
            {
                Myviewid = defaultview.masterviewid;
            }
            else
            {
                masterview standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standardview != null)
                {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            Valider();
        }

        public long Myccid { get; set; }

        /// <summary>
        /// Sets the commande id and reapplies the filter so the grid shows only that commande's
        /// complaints; any exception is ignored.
        /// </summary>
        public void setccid(long ccid)
        {
            try
            {
                Myccid = ccid;
                Valider();
            }
            catch (Exception ex)
            { }

        }
        public override void Delete(reclamationclt projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                // Cancel in the confirmation box leaves the record untouched; OK continues to the
                // removal.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    return;
                // A fresh context scoped to this delete is used, not the mycontext field, so the
                // remove and save are committed or rolled back together.
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.Database.BeginTransaction();
                        mycontext.reclamationclts.Remove(projectionEntity);
                        mycontext.SaveChanges();
                        mycontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        mycontext.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // Notifies the base class and then reloads from the data source so the grid
                // reflects the deletion.
                OnEntityDeleted(projectionEntity.reclamationcltid, projectionEntity);
                LoadEntities(true);

            }
            catch (Exception err)
            {
                DXMessageBox.Show(err.Message);
            }
        }

        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                // Calls the base selection-changed handler directly, so the override below that
                // resets Busy is not run here.
                base.OnSelectedEntityChanged();
            }
            catch (Exception ex)
            { }

        }
        public override void New()
        {
            try
            {


                // OwnScopedContext gives the editor its own unit of work, separate from the one
                // that fills this list.
                var param = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.OwnScopedContext,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The key is a fixed prefix plus the long form of the current day's date, so it
                // changes only from one day to the next.
                string key = "reclamationcltViewNew" + DateTime.Now.ToLongDateString();
                // Myccid is passed on, which is 0 unless setccid was called; Edit passes 0 in the
                // same position.
                reclamationcltViewModel documentViewModel = reclamationcltViewModel.Create(null, param, key, Myccid);
                documentViewModel.ParentViewModel = this;
                var frm = new Galvalia.Views.reclamationcltView(documentViewModel);
                frm.Title = "Nouveau Reclamation";
                try
                {
                    // The first open MetroWindow, if any, becomes the owner so the modal dialog
                    // stays above it; if this lookup throws, the dialog opens without an owner.
                    MetroWindow actif = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (actif != null)
                    {
                        frm.Owner = actif;
                    }
                }
                catch (Exception ex)
                { }

                // ShowDialog blocks until the editor window closes.
                frm.ShowDialog();

            }

            catch (Exception err)
            {
                DXMessageBox.Show(err.Message);
            }
        }
        public override void Edit(reclamationclt projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                // PrimaryKey tells the editor which complaint to load into its own scoped context.
                var param = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.OwnScopedContext,
                    PrimaryKey = projectionEntity.reclamationcltid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                string key = string.Format("reclamationclt {0}", projectionEntity.reclamationcltid);
                reclamationcltViewModel documentViewModel = reclamationcltViewModel.Create(null, param, key, 0);
                documentViewModel.ParentViewModel = this;
                var frm = new Galvalia.Views.reclamationcltView(documentViewModel);
                frm.Title = "Reclamation " + projectionEntity.reclamationcltid.ToString();
                try
                {
                    MetroWindow actif = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (actif != null)
                    {
                        frm.Owner = actif;
                    }
                }
                catch (Exception ex)
                { }
                frm.ShowDialog();

            }
            catch (Exception err)
            {
                DXMessageBox.Show(err.Message);
            }
        }

        [Command]
        public void Valider()
        {
            try
            {
                // ISOPEN is cleared and announced before the filter is rebuilt.
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterdepence();
                // The caption joins the date text built by filterdepence with Tileetat and
                // Tilestatus, for example "Filtre" followed by the "Date  DU :…" text when only a
                // start date is set.
                Tilefiltre = "Filtre     " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        void filterdepence()
        {
            try
            {
                Expression<Func<reclamationclt, bool>> filterCriteria = null;
                Expression<Func<reclamationclt, bool>> filterCriteriaagence = null;
                Expression<Func<reclamationclt, bool>> finalcriteria;

                MycurrentFilterDate = "";
                List<int> source = new List<int>();
                if (Selectedetats != null)
                    foreach (agenceb item in Selectedetats)
                    {
                        source.Add(item.agencebid);
                    }


                // When Myccid is 0 or less the lambda yields true for every row, so no commande
                // restriction applies; this criterion is always assigned.
                filterCriteriaagence = m => Myccid > 0 ? m.ccommandeid == Myccid : true;


                if (datedebut != null && datefin != null)
                {
                    // Both bounds compare the date part only and are inclusive, so with a start on
                    // day 1 and an end on day 10, a row timed late on day 10 still matches.
                    filterCriteria = m => m.date.Date >= Convert.ToDateTime(datedebut).Date && m.date.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else if (datedebut != null)
                {
                    filterCriteria = m => m.date.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();

                }
                else if (datefin != null)
                {
                    filterCriteria = m => m.date.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }


                finalcriteria = null;

                // Because the commande criterion is always set, the result is either that
                // criterion alone or it combined with the date criterion through And.
                if (filterCriteriaagence != null && filterCriteria != null)
                {
                    finalcriteria = And<reclamationclt>(filterCriteria, filterCriteriaagence);
                }
                else if (filterCriteriaagence != null)
                {
                    finalcriteria = filterCriteriaagence;
                }
                else if (filterCriteria != null)
                {
                    finalcriteria = filterCriteria;
                }

                // Assigning FilterExpression hands the combined predicate to the base collection
                // view model.
                FilterExpression = finalcriteria;
            }
            catch (Exception err)
            {
                DXMessageBox.Show(err.Message);
            }
        }

        protected override void OnEntitiesAssigned(Func<reclamationclt> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                // After loadgrid has captured the grid, every entity assignment from the base
                // class is rebound to it directly.
                if (grid_detail != null)
                    grid_detail.ItemsSource = Entities;
            }
            catch (Exception ex)
            { }
        }
        public GridControl grid_detail { get; set; }
        int _Myviewid;
        /// <summary>
        /// After loadgrid has cleared _is_first, each assignment sends "Myviewrefrech" through the
        /// default messenger, even when the value is unchanged.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (_is_first == false && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }

        masterview _Selectedview;
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);

            }
        }
        List<masterview> _view;
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    // Loads the saved views for this class name through mycontext on every read,
                    // so callers get current data but pay a query each time.
                    _view = mydbinit.GetListMasterview("reclamationcltCollectionView", this.mycontext);
                    if (!_view.Any())
                    {
                        var masterclasse = this.mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "reclamationcltCollectionView").FirstOrDefault();
                        // Seeding runs only when neither views nor a class row exist: it adds the
                        // class row and a public "Standard" view in a separate context, then
                        // queries again. If the class row exists but has no views, the empty list
                        // is returned.
                        if (masterclasse == null)
                        {
                            try
                            {
                                using (departmentContext mycontextsauvegarde = new departmentContext())
                                {
                                    mycontextsauvegarde.masterviewclasses.Add(new masterviewclasse { libelle = "reclamationcltCollectionView", tablename = "reclamationclt", titre = "Reclamations Client", isvisible = true });
                                    mycontextsauvegarde.masterviews.Add(new masterview { classename = "reclamationcltCollectionView", libelle = "Standard", standard = true, ispublic = true });

                                    mycontextsauvegarde.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            { }
                            _view = mydbinit.GetListMasterview("reclamationcltCollectionView", this.mycontext);
                        }
                    }
                    return _view;
                }
                catch (Exception ex)
                { }
                // Any failure while loading returns null, which the constructor's null-conditional
                // lookups tolerate.
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                // Only the first non-null GridControl is kept and gets its columns set from
                // Myviewid and Classename; later calls just clear _is_first.
                if (obj != null && grid_detail == null)
                {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        int myagencebid;
        public int Myagencebid
        {
            get { return myagencebid; }
            set
            {
                // Setting the same value again returns early without raising a change
                // notification.
                if (myagencebid == value)
                    return;
                myagencebid = value;
                this.RaisePropertyChanged(x => x.Myagencebid);
            }
        }





        bool Busy = false;

        protected override void OnSelectedEntityChanged()
        {
            base.OnSelectedEntityChanged();

            // Busy is cleared on every selection change that goes through this override.
            Busy = false;
        }

        public override void UpdateSelectedEntity()
        {
            try
            {

                // Exceptions from the base update are swallowed, so a failed refresh leaves the
                // current selection as it was.
                base.UpdateSelectedEntity();

            }
            catch (Exception err)
            { }
        }

        public virtual string TileEdit { get; set; }
        public virtual bool ISNEW { get; set; }

        public bool CommandEnabled { get; set; }

        [Command]
        public void Printreclamationclt(object obj)
        {
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Print(string obj)
        {

            try
            {
                string listcriteria = "";
                // "0" prints the selected complaint and returns quietly when none is selected; "1"
                // prints the rows currently visible in the grid along with a period text.
                switch (obj)
                {
                    case "0":
                        if (SelectedEntity == null)
                            return;
                        mycalcul.Printreclamationclt(SelectedEntity);
                        break;
                    case "1":
                        // Builds text such as "Periode DU : <start> AU : <end>", leaving out each
                        // bound that is not set.
                        if (datedebut != null)
                            listcriteria += "Periode DU : " + datedebut.Value.ToShortDateString();
                        if (datefin != null)
                            listcriteria += " AU : " + datefin.Value.ToShortDateString();

                        // VisibleItems reflects the grid's current filtering, so the printed list
                        // matches what the user sees, not the whole loaded set.
                        var myitems = grid_detail.VisibleItems;

                        // The visible items are cast to an ObservableCollection of objects and
                        // each one to reclamationclt; any exception here, including grid_detail
                        // still being null before loadgrid, is shown in a message box.
                        mycalcul.PrintMyreclamationcltliste(new ObservableCollection<reclamationclt>((myitems as ObservableCollection<object>).Select(x => x as reclamationclt).ToList()), listcriteria);

                        break;

                }
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }

        }
    }

}
