/*
 * Lists fichesuiveuse records whose typeprodid is 1 within a date window, and opens, deletes and
 * prints them from a DevExpress grid. The constructor picks a saved column layout and a start
 * date, then calls Valider, which rebuilds FilterExpression through filterfichesuiveuse and
 * composes the Tilefiltre summary text. Choosing a supplier, an invoice type or a status, and
 * MyReset, all run that same Valider path. loadgrid captures the view's GridControl once and
 * applies its columns; after that, Myviewid changes broadcast a refresh message and each reload of
 * Entities is pushed into that grid. New and Edit open detail tabs bound to fichesuiveuseViewModel
 * instances parented to this one, and Dispose releases mycontext.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Xml.Linq;
using Galvalia.Localization;


namespace Galvalia.ViewModels
{
    /// <summary>
    /// Collection view model keyed by fichesuiveuseid (long), working through an
    /// IdepartmentContextUnitOfWork; it also implements IDisposable so the shared context can be
    /// released.
    /// </summary>
    public  class fichesuiveusesfCollectionViewModel : CollectionViewModel<fichesuiveuse,  long, IdepartmentContextUnitOfWork>, IDisposable
    {
        ObservableCollection<user> _myusers;
        /// <summary>
        /// Users read without change tracking, loaded on first access only. If the query throws,
        /// null is returned and the field stays null, so the next read retries the load.
        /// </summary>
        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    if (_myusers==null)
                    {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    }
                    return _myusers;
                }
                catch (Exception)
                { }
                return null;
            }
            set
            {                
                _myusers = value;
                this.RaisePropertyChanged(x => x.myusers);                
            }
        }

        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                
            }
            catch (Exception)
            { }            
        }

        public static fichesuiveusesfCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new fichesuiveusesfCollectionViewModel(unitOfWorkFactory));
        }
        ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();

        public ObservableCollection<mygroupeproduit> Listefournisseurs
        {
            get
            {
                try
                {
                    return _Listefournisseurs;
                }
                catch (Exception)
                { }
                return null;
            }
            set
            {
                _Listefournisseurs = value;
                this.RaisePropertyChanged(x => x.Listefournisseurs);
            }
        }

        mygroupeproduit mySelectedfournisseur;

        /// <summary>
        /// Supplier group choice. Assigning a new non-null value reruns Valider before the change
        /// notification is raised; assigning null clears the choice without refiltering, and
        /// assigning the same instance does nothing.
        /// </summary>
        public mygroupeproduit Selectedfournisseur
        {
            get
            {
                return mySelectedfournisseur;
            }
            set
            {
                if(mySelectedfournisseur != value)
                {
                    mySelectedfournisseur = value;
                    if(mySelectedfournisseur != null)
                    {
                        Valider();
                    }
                    this.RaisePropertyChanged(x => x.Selectedfournisseur);
                }                
            }
        }

        typefacture _SelectedTypefacture;
        /// <summary>
        /// Invoice type choice, with the same rules as Selectedfournisseur; its libelle is placed
        /// in the Tilefiltre summary.
        /// </summary>
        public typefacture SelectedTypefacture
        {
            get
            {
                return _SelectedTypefacture;
            }
            set
            {
                if (_SelectedTypefacture != value)
                {
                    _SelectedTypefacture = value;
                    if (_SelectedTypefacture != null)
                    {
                        Valider();
                    }
                    this.RaisePropertyChanged(x => x.SelectedTypefacture);
                }
            }
        }

        ObservableCollection<typefacture> _ListeTypes;
        /// <summary>
        /// Invoice types built once from mycontext.typefactures, with an extra "Tous" entry
        /// (typefactureid 0) appended after the database rows so that it appears last.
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
                        _ListeTypes.Add(new() { typefactureid = 0, libelle = "Tous", description = "" });
                    }
                    return _ListeTypes;
                }
                catch (Exception)
                { }
                return null;
            }
            set
            {
                _ListeTypes = value;
                this.RaisePropertyChanged(x => x.ListeTypes);
            }
        }

        ObservableCollection<etatbl> _etats;

        /// <summary>
        /// States read from mycontext.etatbls on first access; on failure null is returned and the
        /// load is retried on the next read.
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
                { }
                return null;
            }
            set
            {
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);
            }
        }

        public ICommand FilterCommand { get; set; }

        public string TypeGroupe { get; set; } // //types de groupage regroupement
        /// <summary>
        /// When true, filterfichesuiveuse leaves the current filter untouched until a supplier has
        /// been selected.
        /// </summary>
        public bool IsGroup { get; set; }
        /// <summary>
        /// Supplier text inserted into the Tilefiltre summary.
        /// </summary>
        public string Tilefournisseur { get; set; }

        /// <summary>
        /// Falls back to the department context's default unit-of-work factory when none is passed,
        /// and gives the base the fichesuiveuses set together with the GetfichesuiveuseInfo
        /// projection.
        /// </summary>
        protected fichesuiveusesfCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(),
              x => x.fichesuiveuses, query => fichesuiveuse.GetfichesuiveuseInfo(query))
        {
            // Classename is the view name that loadgrid hands to Affectcolumns; it matches the
            // name Lookupviews uses to fetch saved layouts.
            Classename = "fichesuiveuseCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // A layout flagged isdefault wins; otherwise the first standard layout is used. Each
            // read of Lookupviews reloads the list, so this can fetch it twice. _is_first is still
            // true here, so setting Myviewid sends no refresh message.
            var mymasterview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (mymasterview != null)
            {
                Myviewid = mymasterview.masterviewid;
            }
            else
            {
                var mymasterview1 = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (mymasterview1 != null)
                {
                    Myviewid = mymasterview1.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // The display mode comes from the current user's rights.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.reculfichesuiveuse;
            // A positive lookback counts back in days from now, e.g. a value of 30 starts the
            // window 30 days ago; zero or less starts it on 1 January of the current year. The
            // time of day kept by AddDays has no effect, because the filter compares only the Date
            // parts.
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
            // Builds the initial filter and summary from the start date just set; datefin is not
            // set here.
            Valider();
        }

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<fichesuiveuse> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }

        bool _isloaded;
        public int TypefilterIndex { get; set; }

        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Same base condition that filterfichesuiveuse starts from: only typeprodid 1 rows.
            FilterExpression = m => m.typeprodid == 1;
        }

        /// <summary>
        /// Opens an empty detail form in a new tab, with its own unit of work and with this view
        /// model as parent so the detail can reach the list.
        /// </summary>
        public override void New()
        {
            try
            {
                ViewModelInitInfo info = new()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = default,
                    IsSharedTreeRoot = false
                };
                // The tab key adds today's long date text to a fixed prefix, so it changes only
                // once per day.
                string mykey = "fichesuiveuseViewNew" + DateTime.Now.ToLongDateString();
                fichesuiveuseViewModel mymodel = fichesuiveuseViewModel.Create(default, info, mykey);
                mymodel.ParentViewModel = this;
                // The detail form is fixed to product type 1, matching the list filter.
                mymodel.Mytypeprodid = 1;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.fichesuiveuseView() { DataContext = mymodel },
                                                                "Nouveau " + mydbinit.libellefichesuiveuse, mykey));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the selected record in a detail tab loaded by primary key; the key "fichesuiveuse
        /// {id}" is tied to the record, and the tab title uses the record's fichesuiveusenumero.
        /// </summary>
        public override void Edit(fichesuiveuse projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    ViewModelInitInfo info = new()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.fichesuiveuseid,
                        UnitOfWorkFactory = default,
                        IsSharedTreeRoot = false
                    };
                    string mykey = $"fichesuiveuse {projectionEntity.fichesuiveuseid}";
                    fichesuiveuseViewModel mymodel = fichesuiveuseViewModel.Create(default, info, mykey);
                    mymodel.ParentViewModel = this;
                    mymodel.Mytypeprodid = 1;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fichesuiveuseView() { DataContext = mymodel },
                                                         $"{mydbinit.libellefichesuiveuse} {projectionEntity.fichesuiveusenumero}", mykey));
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Deletes through a new departmentContext that is separate from mycontext; the row is
        /// removed only after the user answers Yes.
        /// </summary>
        public override void Delete(fichesuiveuse projectionEntity)
        {
            try
            {
                if (projectionEntity == null) return;

                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    return;

                using (departmentContext destinationContext = new departmentContext())
                {
                    try
                    {
                        // Remove on an entity this context is not tracking attaches it and marks
                        // it Deleted, so SaveChanges issues the delete by its key.
                        destinationContext.fichesuiveuses.Remove(projectionEntity);
                        destinationContext.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }
                // The deletion notice and the reload run only when SaveChanges succeeded; the
                // inner catch shows the error and returns.
                OnEntityDeleted(projectionEntity.fichesuiveuseid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After the base reload, the layout list is fetched again and the current Myviewid is put
        /// back, so the chosen layout survives the list being rebound.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                var myid = Myviewid;
                _view = mydbinit.GetListMasterview("fichesuiveuseCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                // Once a grid has been captured, this assignment also sends the Myviewrefrech
                // message through the Myviewid setter.
                Myviewid = myid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }

        /// <summary>
        /// Guards Dispose so that mycontext is released once however often it is called.
        /// </summary>
        bool disposedValue;
        bool _is_first = true;
        /// <summary>
        /// Gates both the layout reload in Refresh and the refresh message in the Myviewid setter;
        /// _is_first stays true until loadgrid has run.
        /// </summary>
        bool refrechcolumns = true;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    mycontext?.Dispose();
                    mycontext = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Grid captured by loadgrid; OnEntitiesAssigned and Print read it, and it stays null until
        /// loadgrid receives a grid.
        /// </summary>
        public GridControl grid_detail { get; set; }

        /// <summary>
        /// Called by the view with its grid. Only the first non-null argument is captured and given
        /// the columns of the current layout; a non-GridControl argument fails the cast, and the
        /// error is shown in a message box.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                this.MyfirstSorting = true;
                if (obj != null && grid_detail == null)
                {
                    grid_detail = (GridControl)obj;
                    Affectcolumns(grid_detail, Myviewid, Classename);
                }
                // From here on, Myviewid changes send the refresh message.
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        int _Myviewid;
        /// <summary>
        /// Id of the saved column layout. Every set raises the change notification, even when the
        /// value is the same, and sends "Myviewrefrech" through Messenger.Default only after
        /// loadgrid has run.
        /// </summary>
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first)
                {
                    if (refrechcolumns)
                    {
                        Messenger.Default.Send("Myviewrefrech");
                    }
                }
            }
        }

        masterview _Selectedview;
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }

        List<masterview> _view;
        /// <summary>
        /// Each read reloads the layouts for fichesuiveuseCollectionView from mycontext and
        /// overwrites _view; if that throws, null is returned.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("fichesuiveuseCollectionView", mycontext);
                    return _view;
                }
                catch (Exception)
                { }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }

        /// <summary>
        /// Clears both dates, the status and state labels, the selected states and the status
        /// index, then refilters; with no dates, the filter keeps only typeprodid 1 and the date
        /// part of the summary is empty.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                datedebut = default;
                datefin = default;
                Tilestatus = "";
                if (Selectedetats != null) Selectedetats.Clear();
                Tileetat = "";
                indexstatus = 0;
                Valider();
            }
            catch (Exception)
            {
                return;
            }
        }

        [Command]
        public void ValiderDate()
        {
            try
            {
                Valider();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets ISOPEN to false, rebuilds FilterExpression, then composes Tilefiltre from the type,
        /// supplier, date, state and status texts. The "Type :" part appears only when an invoice
        /// type is selected.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterfichesuiveuse();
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
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Takes a status code: "2", for example, sets indexstatus to 2 and Tilestatus to "Status :
        /// Acompte" before refiltering. A code outside 0–3 still updates indexstatus but keeps the
        /// previous label. A non-numeric argument throws in Convert.ToInt32 and is silently
        /// ignored, with nothing changed.
        /// </summary>
        [Command]

        public void FilterStatus(object obj)
        {
            try
            {
                if (obj == null)
                    return;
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
                return;
            }

        }

        /// <summary>
        /// The expression built here depends only on typeprodid and on datedebut and datefin;
        /// Selectedfournisseur counts only as a required choice when IsGroup is set.
        /// </summary>
        private void filterfichesuiveuse()
        {
            try
            {
                if (IsGroup)
                {
                    if (Selectedfournisseur == null)
                        return;
                }
                // typeprodid 1 with no date bounds is the default when neither date is set.
                Expression<Func<fichesuiveuse, bool>> filter = m => m.typeprodid == 1;
                Expression<Func<fichesuiveuse, bool>> aggregateFilter = null;
                MycurrentFilterDate = "";
                if (datedebut != null)
                {
                    if (datefin != null)
                    {
                        // Both bounds are inclusive and compare whole days. The lambdas read
                        // datedebut and datefin from this instance, so their values are taken when
                        // the query is evaluated, not when the expression is built.
                        filter = m => m.typeprodid == 1 && m.fichesuiveusedate.Date >= Convert.ToDateTime(datedebut).Date && m.fichesuiveusedate.Date <= Convert.ToDateTime(datefin).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                    }
                    else
                    {
                        filter = m => m.typeprodid == 1 && m.fichesuiveusedate.Date >= Convert.ToDateTime(datedebut).Date;
                        MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                    }
                }
                else if (datefin != null)
                {
                    filter = m => m.typeprodid == 1 && m.fichesuiveusedate.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                // aggregateFilter is still null at this point, so in practice the last branch
                // copies filter.
                if (aggregateFilter != null && filter != null)
                {
                    aggregateFilter = And(filter, aggregateFilter);
                }
                else if (aggregateFilter != null)
                {
                    aggregateFilter = aggregateFilter;
                }
                else if (filter != null)
                {
                    aggregateFilter = filter;
                }
                // Assigning FilterExpression lets the base collection reload its entities, which
                // ends in OnEntitiesAssigned.
                FilterExpression = aggregateFilter;
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #region OnFilterExpressionChanged
        /// <summary>
        /// After the base assigns the reloaded Entities, they are pushed into the captured grid
        /// when there is one; any error is ignored.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<fichesuiveuse> getSelectedEntityCallback)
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
            { }
        }
        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();
        }

        #endregion OnFilterExpressionChanged

        /// <summary>
        /// Print codes: "1" prints the grid's selected rows as a list titled with the date range;
        /// "0", "2", "3" and "4" print SelectedEntity with one of four report names; any other code
        /// prints nothing.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string printtitle = "";
                if (obj != null)
                {
                    // With only datedebut set, the title is "Periode DU : " plus that date;
                    // datefin adds " AU : " plus its date, with a leading space even when there is
                    // no start date.
                    if (obj.ToString() == "1")
                    {
                        if (datedebut != null)
                        {
                            printtitle = printtitle + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin != null)
                        {
                            printtitle = printtitle + " AU : " + datefin.Value.ToShortDateString();
                        }
                        if (grid_detail.SelectedItems != null)
                        {
                            // The selected items are read as an ObservableCollection<object>, and
                            // each one is converted with as, so any item that is not a
                            // fichesuiveuse becomes null in the printed list. Before loadgrid has
                            // run, grid_detail is null and the resulting error is shown in a
                            // message box.
                            mycalcul.PrintMyListeFicheSuiveuse(new ObservableCollection<fichesuiveuse>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as fichesuiveuse).ToList()),
                                "fichesuiveuseliste", printtitle);
                        }
                    }
                    else if (obj.ToString() == "0")
                    {
                        mycalcul.PrintMyFicheSuiveuse(SelectedEntity, "fichesuiveuse", null, null);
                    }
                    else if (obj.ToString() == "2")
                    {
                        mycalcul.PrintMyFicheSuiveuse(SelectedEntity, "demande_de_sortie", null, null);
                    }
                    else if (obj.ToString() == "3")
                    {
                        mycalcul.PrintMyFicheSuiveuse(SelectedEntity, "fichesuiveuse2", null, null);
                    }
                    else if (obj.ToString() == "4")
                    {
                        mycalcul.PrintMyFicheSuiveuse(SelectedEntity, "fichesuiveuse3", null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

    }
}
