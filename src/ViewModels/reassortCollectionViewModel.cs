/*
 * Lists reassort rows from the vcollreassortsview projection through a DevExpress collection view
 * model and narrows them with a date predicate built from datedebut and datefin. The constructor
 * picks the starting saved view (the default one, else the standard one) from Lookupviews, sets
 * datedebut from the current user's rights, then calls Valider. Valider rebuilds FilterExpression
 * through filterreassort and composes the Tilefiltre summary text; the selection setters,
 * FilterStatus, MyReset, ValiderDate and Refresh all lead back to it. New and Edit open
 * reassorttcView dialogs, and Delete removes the reassort through a separate departmentContext
 * before reloading. loadgrid must run once the grid exists, because only after it do changes to
 * Myviewid broadcast "Myviewrefrech".
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using Galvalia.departmentContextDataModel;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Entities are keyed by the long reassortid, and IDisposable releases mycontext.
    /// </summary>
    public class reassortCollectionViewModel : CollectionViewModel<vcollreassortsview, long, IdepartmentContextUnitOfWork>, IDisposable
    {
        
        /// <summary>
        /// Building through ViewModelSource.Create yields the DevExpress POCO proxy, which turns
        /// the [Command] methods into bindable commands and supplies the RaisePropertyChanged calls
        /// used throughout.
        /// </summary>
        public static reassortCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new reassortCollectionViewModel(unitOfWorkFactory));
        }
        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// When no factory is passed, the one from UnitOfWorkSource is used, and the projection is
        /// read from the vcollreassortsviews set.
        /// </summary>
        protected reassortCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.vcollreassortsviews)
        {
            Classename = "reassortCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Reading Lookupviews runs its getter, which on first use may insert a Standard view.
            // A view flagged isdefault wins over a standard one, and if neither exists Myviewid
            // keeps 0. _is_first is still true here, so the Myviewid setter sends no message.
            var defaut = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaut != null)
            {
                Myviewid = defaut.masterviewid;
            }
            else
            {
                var standard = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standard != null)
                {
                    Myviewid = standard.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);

                }
            }

            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // A positive day count starts the filter that many days back, e.g. 30 gives today
            // minus 30 days. Otherwise it starts on 1 January of the current year; the time part
            // does not matter because filterreassort compares dates only.
            if (Myreculid > 0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            var t = Entities.Count;
            Valider();

        }

        /// <summary>
        /// Starts as an empty collection, so the getter returns null only after an explicit null
        /// assignment.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid runs, which keeps the Myviewid setter from broadcasting while
        /// the view model is being built.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Gates both the view-list reload in Refresh and the broadcast in the Myviewid setter.
        /// </summary>
        private bool refrechcolumns = true;
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<vcollreassortsview> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        /// <summary>
        /// Users are read once without change tracking and then cached. If the read throws, null is
        /// returned and _myusers stays null, so the next access queries again.
        /// </summary>
        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    if (_myusers == null)
                    {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {

                _myusers = value;
                this.RaisePropertyChanged(x => x.myusers);
            }

        }
        private ObservableCollection<user> _myusers;

        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
            }
            catch (Exception)
            {


            }
        }

        public ObservableCollection<mygroupeproduit> Listefournisseurs
        {
            get
            {
                try
                {
                    return _Listefournisseurs;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {

                _Listefournisseurs = value;
                this.RaisePropertyChanged(x => x.Listefournisseurs);
            }
        }

        private mygroupeproduit mySelectedfournisseur;

        /// <summary>
        /// Setting the same instance returns early with no refilter and no notification. Setting
        /// null skips Valider; while IsGroup is true, filterreassort then leaves the previous
        /// FilterExpression in place.
        /// </summary>
        public mygroupeproduit Selectedfournisseur
        {
            get => mySelectedfournisseur;
            set
            {
                if (mySelectedfournisseur == value)
                {
                    return;
                }
                mySelectedfournisseur = value;
                if (mySelectedfournisseur != null)
                {
                    Valider();

                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);

            }
        }
        private typefacture _SelectedTypefacture;

        /// <summary>
        /// The chosen type only changes the "Type :" prefix of Tilefiltre, because filterreassort
        /// does not read it. A null selection skips Valider, as with Selectedfournisseur.
        /// </summary>
        public typefacture SelectedTypefacture
        {
            get => _SelectedTypefacture;
            set
            {
                if (_SelectedTypefacture == value)
                {
                    return;
                }
                _SelectedTypefacture = value;
                if (_SelectedTypefacture != null)
                {
                    Valider();

                }
                this.RaisePropertyChanged(x => x.SelectedTypefacture);

            }
        }
        private ObservableCollection<typefacture> _ListeTypes;

        /// <summary>
        /// Built once from the stored types, with a synthetic "Tous" entry (id 0) appended at the
        /// end; that entry is never added to mycontext.
        /// </summary>
        public ObservableCollection<typefacture> ListeTypes
        {
            get
            {
                try
                {
                    if (_ListeTypes == null)
                    {
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid =0,libelle= "Tous",description="" });
                    }
                    return _ListeTypes;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {

                _ListeTypes = value;
                this.RaisePropertyChanged(x => x.ListeTypes);
            }
        }

        private ObservableCollection<etatbl> _etats;

        /// <summary>
        /// Loaded once from mycontext.etatbls and cached; a failed load returns null and is retried
        /// on the next access.
        /// </summary>
        public ObservableCollection<etatbl> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls);
                    }
                    return _etats;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {

                _etats = value;
                this.RaisePropertyChanged(x => x.etats);
            }
        }
        public string Tilefournisseur { get; set; }

        /// <summary>
        /// Any EntityMessage for creglement sent on Messenger.Default, whatever its content,
        /// triggers a full Refresh, which also rebuilds the filter.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, (x) =>
            {
                Refresh();
            });
        }

        /// <summary>
        /// The dialog is modal, so this call returns only after the new reassort window closes; any
        /// exception is shown in a message box.
        /// </summary>
        public override void New()
        {
            try
            {
                var mbox = new reassorttcView()
                {
                    Title = "Nouveau Réassort Stock"
                };
                mbox.ShowDialog();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// The full reassort entity is loaded from mycontext by the projection's id and handed to
        /// the dialog. If no row matches, building the Title throws, and the inner catch displays
        /// that message.
        /// </summary>
        public override void Edit(vcollreassortsview projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {

                    try
                    {
                        var myreassort = mycontext.reassorts.Where(x => x.reassortid == projectionEntity.reassortid).FirstOrDefault();
                        var mbox = new reassorttcView(myreassort)
                        {
                            Title = $"Réassort Stock {myreassort.reassortid}"
                        };
                        mbox.ShowDialog();
                    }
                    catch (Exception e2)
                    {
                        DXMessageBox.Show(e2.Message);
                    }
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Nothing happens for a null row or when the user answers No to the confirmation prompt.
        /// </summary>
        public override void Delete(vcollreassortsview projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row,System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No) return;
                // The removal runs in its own context, disposed at the end of the using block, so
                // mycontext's tracked entities are untouched. Any failure there is shown and
                // returns at once.
                using (var bnkContext = new departmentContext())
                {
                    try
                    {                        
                        var myreassort = bnkContext.reassorts.Where(x => x.reassortid == projectionEntity.reassortid).FirstOrDefault();
                        bnkContext.reassorts.Remove(myreassort);
                        bnkContext.SaveChanges();

                    }
                    catch (Exception e)
                    {
                        DXMessageBox.Show(e.Message);
                        return;
                    }

                }
                // The deleted event is raised and the list is reloaded only after the removal above
                // succeeded.
                OnEntityDeleted(projectionEntity.reassortid, projectionEntity);
                this.LoadEntities(true);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// The base refresh runs first, then the filter is rebuilt. The view list is reloaded while
        /// the current Myviewid is saved and restored, so the chosen view survives the reload. Once
        /// loadgrid has run, restoring the id through the setter broadcasts "Myviewrefrech".
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            Valider();
            if (refrechcolumns)
            {
                var id1 = Myviewid;
                _view = mydbinit.GetListMasterview("reassortCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = id1;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }
        public GridControl grid_detail { get; set; }
        /// <summary>
        /// The setter has no equality check: every assignment notifies, and after loadgrid it also
        /// sends "Myviewrefrech" on Messenger.Default, even when the id is unchanged.
        /// </summary>
        public int Myviewid
        {
            get => _Myviewid;
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);

                if (!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }

            }

        }
        public masterview Selectedview
        {
            get => _Selectedview;
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);

            }
        }

        private List<masterview> _view;
        private int _Myviewid;
        private masterview _Selectedview;

        /// <summary>
        /// The list is queried again on every get. When it is empty, the masterviewclasse row and a
        /// public Standard masterview are created as needed through a fresh context, and the list
        /// is read again.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {

                try
                {
                    _view = mydbinit.GetListMasterview("reassortCollectionView", mycontext);
                    // With no class row, both rows are inserted, the class first. With a class row
                    // but no masterview for it, only the Standard view is inserted. When both
                    // already exist, the empty list is returned as it is.
                    if (!_view.Any())
                    {                       
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "reassortCollectionView").FirstOrDefault() == null)
                        {
                            try
                            {
                                using (departmentContext newContext = new departmentContext())
                                {
                                    // The class is saved before the view, so the view's classename
                                    // refers to a class that already exists; an insert failure is
                                    // ignored and the list is reread anyway.
                                    newContext.masterviewclasses.Add(new masterviewclasse { libelle = "reassortCollectionView", tablename = "vcollreassortsview", titre = "Reassorts", isvisible = true });
                                    newContext.SaveChanges();
                                    newContext.masterviews.Add(new masterview { classename = "reassortCollectionView", libelle = "Standard", standard = true, ispublic = true});
                                    newContext.SaveChanges();
                                    }
                            }
                            catch (Exception)
                            {
                               
                            }
                            _view = mydbinit.GetListMasterview("reassortCollectionView", mycontext);
                        }
                        else
                        {
                            if (mycontext.masterviews.AsNoTracking().Where(x => x.classename == "reassortCollectionView").FirstOrDefault() == null)
                            {
                                try
                                {
                                    using (departmentContext newContext = new departmentContext())
                                    {                                        
                                        newContext.masterviews.Add(new masterview { classename = "reassortCollectionView", libelle = "Standard", standard = true, ispublic = true});
                                        newContext.SaveChanges();
                                    }
                                }
                                catch (Exception)
                                {

                                }
                                _view = mydbinit.GetListMasterview("reassortCollectionView", mycontext);
                            }
                        }
                    }
                    return _view;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);

            }
        }
        /// <summary>
        /// Unlike the constructor, the reset leaves both dates null, so after Valider,
        /// FilterExpression no longer restricts dates. The status text and the state selection are
        /// cleared as well.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null)
                {
                    Selectedetats.Clear();
                }
                Tileetat = "";
                indexstatus = 0;
                Valider();
            }
            catch (Exception)
            {


            }
        }
        [Command]
        public void ValiderDate()
        {
            try
            {
                Valider();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Each run closes whatever ISOPEN drives, rebuilds the filter, then joins the type,
        /// supplier, date, state and status texts into Tilefiltre. An empty piece still leaves its
        /// separating spaces.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                foreach (var item in mycontext.vcollreassortsviews.ToList())
                {

                }
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterreassort();
                if (SelectedTypefacture != null)
                {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                else
                {
                    Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                }
                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception e)
            {

                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// A null argument is ignored. A value that Convert.ToInt32 cannot parse throws, and that
        /// exception is caught without any message.
        /// </summary>
        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }
                // Values outside 0 to 3 still set indexstatus but leave Tilestatus unchanged.
                // Neither value is read by filterreassort; Tilestatus only feeds Tilefiltre.
                indexstatus = Convert.ToInt32(obj);
                switch (obj.ToString())
                {
                    case "0":
                        Tilestatus = "Status : Tous";
                        break;
                    case "1":
                        Tilestatus = "Status : Soldée";
                        break;
                    case "2":
                        Tilestatus = "Status : Acompte";
                        break;
                    case "3":
                        Tilestatus = "Status : Non Soldée";
                        break;
                    default:
                        break;
                }
                this.RaisePropertyChanged(x => x.Tilestatus);
                Valider();
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// In group mode with no supplier chosen, the method returns without touching
        /// FilterExpression or MycurrentFilterDate.
        /// </summary>
        private void filterreassort()
        {
            try
            {
                if (IsGroup && Selectedfournisseur == null)
                {
                    return;
                }
                Expression<Func<vcollreassortsview, bool>> filterExpressionDate = null;
                Expression<Func<vcollreassortsview, bool>> selection2 = m => true;
                
                MycurrentFilterDate = "";
                var cultureInfo = CultureInfo.CurrentCulture;
                List<int> _selectetats = new List<int>();
                if (Selectedetats != null)
                {
                    foreach (etatbl item in Selectedetats)
                    {
                        _selectetats.Add(item.etatblid);
                    }
                }
                // The bounds compare dates only and include both ends. For example, datedebut of
                // 10 March at 15:30 and datefin of 12 March keep rows dated 10, 11 and 12 March at
                // any time of day.
                if (datedebut != null && datefin != null)
                {

                    // The lambdas read datedebut and datefin through this, so the query uses the
                    // field values at the moment it is evaluated, not copies taken here.
                    filterExpressionDate = (m => m.datereassort.Date >= Convert.ToDateTime(datedebut).Date && m.datereassort.Date <= Convert.ToDateTime(datefin).Date);
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else if (datedebut != null)
                {
                    filterExpressionDate = (m => m.datereassort.Date >= Convert.ToDateTime(this.datedebut).Date);
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datefin != null)
                {
                    filterExpressionDate = (m => m.datereassort.Date <= Convert.ToDateTime(datefin).Date);
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }

                Expression<Func<vcollreassortsview, bool>> combinedExpression = null;

                
                // With a date bound, the result is that bound ANDed with the always-true
                // selection2; without one, FilterExpression becomes m => true.
                if (selection2 != null && filterExpressionDate != null)
                {
                    combinedExpression = CollectionViewModel<vcollreassortsview, vcollreassortsview, long, IdepartmentContextUnitOfWork>.And<vcollreassortsview>(filterExpressionDate, selection2);
                }
                else if (selection2 != null)
                {
                    combinedExpression = selection2;
                }
                else if (filterExpressionDate != null)
                {
                    combinedExpression = filterExpressionDate;
                }

                FilterExpression = combinedExpression;
            }
            catch (Exception e)
            {

                DXMessageBox.Show(e.Message);
            }

        }
       
        /// <summary>
        /// After each load, the stored grid is bound again to the new Entities collection; before
        /// loadgrid has run, grid_detail is null and nothing is bound.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<vcollreassortsview> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }
            }
            catch (Exception)
            {
                
            }
        }
        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();
        }
        /// <summary>
        /// The grid is stored and its columns are laid out for the current view only on the first
        /// call with a non-null grid. _is_first is cleared on every call, even with a null
        /// argument, so later Myviewid changes broadcast.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null && grid_detail == null)
                {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, _Myviewid, Classename);
                }
                _is_first = false;
            }
            catch (Exception e1)
            {
                DXMessageBox.Show(e1.Message);
            }

        }
        /// <summary>
        /// Option "0" does nothing. Option "1" builds a period text such as "Periode DU : … AU :
        /// …"; with only datefin set, it starts with " AU : ". It then copies the grid's visible
        /// rows, so grid_detail must already be set by loadgrid.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string Myfilter = "";
                switch (obj)
                {
                    case "0":
                        break;
                    case "1":
                        if (datedebut != null)
                        {
                            Myfilter += "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            Myfilter += " AU : " + datefin.Value.ToShortDateString();
                        }
                        var infos = grid_detail.VisibleItems;
                        var Mylist = new ObservableCollection<vcollreassortsview>((infos as ObservableCollection<object>).Select(x => x as vcollreassortsview).ToList());
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// mycontext is disposed and set to null at most once; a second call finds disposedValue
        /// set and does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    mycontext?.Dispose();
                    mycontext = null;
                }
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Set by the first Dispose so that repeated calls skip the cleanup.
        /// </summary>
        private bool disposedValue = false;
        #endregion
    }
}
