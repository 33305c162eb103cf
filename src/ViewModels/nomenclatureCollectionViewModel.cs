/*
 * Lists nomenclature records (shown in tabs as "Formule") from the department context unit of
 * work, with a filter expression that keeps only rows whose typeprodid is 0. The constructor picks
 * the starting saved grid view, sets the start date from the current user's rights, subscribes to
 * changes in Entities and applies the filter through Valider. The view hands its GridControl to
 * loadgrid, which stores it in grid_detail, applies the columns and clears _is_first. After that,
 * changing Myviewid broadcasts a "Myviewrefrech" message. New and Edit open nomenclatureViewModel
 * instances in tabs, Delete refuses rows referenced by fichesuiveuses, and Dispose releases
 * mycontext.
 */
namespace Galvalia.ViewModels
{
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.DataModel;
    using DevExpress.Mvvm.DataAnnotations;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Mvvm.UI;
    using DevExpress.Mvvm.ViewModel;
    using DevExpress.Xpf.Grid;
    using global::Galvalia.Common;
    using global::Galvalia.departmentContextDataModel;
    using global::Galvalia.Localization;
    using global::Galvalia.Model;
    using global::Galvalia.Services;
    using global::Galvalia.Views;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;


    public class nomenclatureCollectionViewModel : CollectionViewModel<nomenclature, int, IdepartmentContextUnitOfWork>, IDisposable
    {

        /// <summary>
        /// Built through ViewModelSource so that the generated POCO descendant supplies the
        /// commands for the public methods and the property-change support RaisePropertyChanged
        /// relies on; creating the class with new directly would lose both.
        /// </summary>
        public static nomenclatureCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new nomenclatureCollectionViewModel(unitOfWorkFactory));
        }

        public System.Windows.Input.ICommand FilterCommand { get; set; }

        /// <summary>
        /// Starts as an empty collection rather than null; the setter replaces it and notifies
        /// bindings.
        /// </summary>
        private ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        /// <summary>
        /// Stays true until loadgrid runs, so Myviewid assignments made during construction do not
        /// send the "Myviewrefrech" message before a grid exists.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Gates both the view-list reload in Refresh and the message sent by the Myviewid setter;
        /// it starts true and nothing here sets it false.
        /// </summary>
        private bool refrechcolumns = true;

        /// <summary>
        /// With a null factory the base falls back to UnitOfWorkSource.GetUnitOfWorkFactory(); the
        /// other two lambdas choose the nomenclatures set and project each query through
        /// nomenclature.GetnomenclatureInfo.
        /// </summary>
        protected nomenclatureCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.nomenclatures, query => nomenclature.GetnomenclatureInfo(query))
        {
            Classename = "nomenclatureCollectionView";
            this.RaisePropertyChanged(x => x.Classename);

            // Each read of Lookupviews queries the saved views again, and the ?. covers the null
            // the getter returns when that query throws. The view flagged isdefault wins, then the
            // first standard one; if neither exists Myviewid stays 0.
            masterview view = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (view != null)
            {
                Myviewid = view.masterviewid;
            }
            else
            {
                masterview master = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (master != null)
                {
                    Myviewid = master.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

            // Both values come from the logged-in user's rights record; Myreculid is used as a
            // number of days to look back.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // Example: Myreculid 30 puts datedebut thirty days before the present moment, keeping
            // the current time of day; 0 or a negative value gives January 1 of the current year
            // instead.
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

            
            // From here on, every change to Entities runs Refresh inside a
            // BeginDataUpdate/EndDataUpdate pair on the grid.
            Entities.CollectionChanged += Entities_CollectionChanged;

            Valider();
        }

        /// <summary>
        /// Until loadgrid has stored the grid, grid_detail is null, so the first call throws before
        /// Refresh runs and the handler leaves through the catch without refreshing.
        /// </summary>
        private void Entities_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                grid_detail.BeginDataUpdate();
                Refresh();
                grid_detail.EndDataUpdate();
            }
            catch (Exception ex)
            {
                
            }
        }

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<nomenclature> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }

        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }

        public Int32 TypefilterIndex { get; set; }


        private ObservableCollection<user> _myusers;
        /// <summary>
        /// Loads all users without change tracking on the first read and caches them; if the query
        /// throws, the getter returns null and the next read tries again because _myusers is still
        /// null.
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
                catch (Exception ex)
                {
                }
                return null;
            }
            set { _myusers = value; this.RaisePropertyChanged(x => x.myusers); }
        }

        private bool _isloaded;
        /// <summary>
        /// Only forwards to the base OnLoaded; any exception it raises is discarded.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                try
                {
                    base.OnLoaded();

                }
                catch (Exception ex)
                {

                }

            }
            catch (Exception ex)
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
                catch (Exception ex)
                {
                }
                return null;
            }
            set { _Listefournisseurs = value; this.RaisePropertyChanged(x => x.Listefournisseurs); }
        }

        private mygroupeproduit mySelectedfournisseur;
        /// <summary>
        /// Assigning the same reference does nothing. A non-null value re-runs Valider before
        /// notifying, while null is stored without reapplying the filter. filternomenclature also
        /// leaves the filter unchanged while IsGroup is true and this is null.
        /// </summary>
        public mygroupeproduit Selectedfournisseur
        {
            get { return mySelectedfournisseur; }
            set
            {
                if (mySelectedfournisseur == value)
                    return;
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
        /// Same pattern as Selectedfournisseur. The chosen type only appears in the Tilefiltre text
        /// built by Valider, because filternomenclature does not read it.
        /// </summary>
        public typefacture SelectedTypefacture
        {
            get { return _SelectedTypefacture; }
            set
            {
                if (_SelectedTypefacture == value)
                    return;
                _SelectedTypefacture = value;

                if (_SelectedTypefacture != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }

        private ObservableCollection<typefacture> _ListeTypes;
        public ObservableCollection<typefacture> ListeTypes
        {
            get
            {
                try
                {
                    if (_ListeTypes == null)
                    {
                        // The "Tous" entry with id 0 is appended after the loaded types, and only
                        // to this in-memory list, not to the typefactures set.
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous", description = "" });
                    }
                    return _ListeTypes;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set { _ListeTypes = value; this.RaisePropertyChanged(x => x.ListeTypes); }
        }

        private ObservableCollection<etatbl> _etats;
        public ObservableCollection<etatbl> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        // Loaded once from etatbls and cached until the setter replaces it; a
                        // failed query returns null and is retried on the next read.
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls);
                    }
                    return _etats;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set { _etats = value; this.RaisePropertyChanged(x => x.etats); }
        }

        public string Tilefournisseur { get; set; }

        /// <summary>
        /// Installs the same typeprodid == 0 filter that filternomenclature builds, so the list is
        /// restricted before any filter command runs.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            this.FilterExpression = m => m.typeprodid == 0;
        }




        /// <summary>
        /// Opens an empty detail form: no PrimaryKey is given and ConsumeExisting is the policy.
        /// The dock key joins a fixed prefix with today's long date, so it only changes from one
        /// day to the next. Mytypeprodid 0 matches the list filter.
        /// </summary>
        public override void New()
        {
            try
            {
                ViewModelInitInfo viewModelInitInfo = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.ConsumeExisting, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                string dockKey = "nomenclatureViewNew" + DateTime.Now.ToLongDateString();
                nomenclatureViewModel nomenclatureViewModel = nomenclatureViewModel.Create(null, viewModelInitInfo, dockKey);
                nomenclatureViewModel.ParentViewModel = this;
                nomenclatureViewModel.Mytypeprodid = 0;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new nomenclatureView() { DataContext = nomenclatureViewModel }, "Nouveau Formule", dockKey));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A null row does nothing. Example: id 42 gives dock key "nomenclature 42" and tab title
        /// "Formule 42". Showdetail is used here, whereas New uses Adddetail.
        /// </summary>
        public override void Edit(nomenclature projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    ViewModelInitInfo viewModelInitInfo = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.ConsumeExisting, PrimaryKey = projectionEntity.nomenclatureid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    string dockKey = $"nomenclature {projectionEntity.nomenclatureid}";
                    nomenclatureViewModel nomenclatureViewModel = nomenclatureViewModel.Create(null, viewModelInitInfo, dockKey);
                    nomenclatureViewModel.ParentViewModel = this;
                    nomenclatureViewModel.Mytypeprodid = 0;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new nomenclatureView() { DataContext = nomenclatureViewModel }, $"Formule {projectionEntity.nomenclatureid}", dockKey));

                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Order matters: confirmation first, then the fichesuiveuses reference check on mycontext,
        /// then removal in a fresh departmentContext. Finally the list is notified and reloaded.
        /// Only a "No" answer stops before the reference check.
        /// </summary>
        public override void Delete(nomenclature projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    System.Windows.MessageBoxResult dialogResult = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo);
                    if (dialogResult == System.Windows.MessageBoxResult.No)
                    {
                        return;
                    }

                    fichesuiveuse fic = mycontext.fichesuiveuses.Where(x => x.nomenclatureid == projectionEntity.nomenclatureid).FirstOrDefault();
                    if (fic != null)
                    {
                        System.Windows.MessageBox.Show("Suppression impossible ,des fichesuiveuses affectés à cette formule", "Information");
                        return;
                    }

                    // Remove on an entity this new context does not track attaches it and marks it
                    // Deleted, so SaveChanges issues the delete by its key. The rollback runs only
                    // when a transaction is open on that context.
                    using (var ctx = new Galvalia.Model.departmentContext())
                    {

                        try
                        {
                            ctx.nomenclatures.Remove(projectionEntity);
                            ctx.SaveChanges();
                        }
                        catch (Exception ex)
                        {
                            if (ctx.Database.CurrentTransaction != null)
                                ctx.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                        }

                    }

                    OnEntityDeleted(projectionEntity.nomenclatureid, projectionEntity);
                    LoadEntities(true);
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Myviewid is saved before the view list is reloaded and assigned back afterwards, so
        /// reloading keeps the selection. Once loadgrid has run, that assignment also sends
        /// "Myviewrefrech".
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                int id = Myviewid;
                _view = mydbinit.GetListMasterview("nomenclatureCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = id;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }

        public GridControl grid_detail { get; set; }
        /// <summary>
        /// Every assignment notifies, even with an unchanged value. The message goes out as a plain
        /// string through Messenger.Default, and only after loadgrid has cleared _is_first.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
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


        private masterview _Selectedview;
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        private List<masterview> _view;

        private int _Myviewid;

        /// <summary>
        /// The getter queries GetListMasterview on every read and overwrites _view, so a value
        /// given to the setter lasts only until the next read. A failed query yields null.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("nomenclatureCollectionView", mycontext);
                    return _view;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set { _view = value; this.RaisePropertyChanged(x => x.Lookupviews); }
        }
        [Command]
        public void MyReset()
        {
            try
            {
                datedebut = default(DateTime?);
                datefin = default(DateTime?);
                Tilestatus = "";

                if (Selectedetats != null)
                    Selectedetats.Clear();
                Tileetat = "";
                indexstatus = 0;
                Valider();
            }
            catch (Exception ex)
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
            catch(Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                
                filternomenclature();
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

        [Command]
        public void FilterStatus(Object obj)
        {
            try
            {
                if (obj == null) return;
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
                }
                this.RaisePropertyChanged(x => x.Tilestatus);

                Valider();
            }
            catch (Exception ex)
            {
            }

        }



        /// <summary>
        /// Returns without touching the filter when IsGroup is true and no supplier is selected.
        /// Otherwise it resets MycurrentFilterDate and assigns a new FilterExpression.
        /// </summary>
        private void filternomenclature()
        {
            try
            {


                if (IsGroup && Selectedfournisseur == null)
                    return;

                Expression<Func<nomenclature, Boolean>> expression = m => m.typeprodid == 0;

                Expression<Func<nomenclature, Boolean>> otherexp = null;
                MycurrentFilterDate = "";
                var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;


                List<int> MesItemssort = new List<int>();
                if (Selectedetats != null)
                {

                    foreach (etatbl item in Selectedetats)
                    {
                        MesItemssort.Add(item.etatblid);
                    }
                }


                Expression<Func<nomenclature, Boolean>> myexp = null;


                // otherexp is still null at this point, so the branches pick expression, and the
                // assigned filter is typeprodid == 0 whatever the dates, states or type selected.
                if (otherexp != null && expression != null)
                {
                    myexp = And<nomenclature>(expression, otherexp);

                }
                else
                {
                    if (otherexp != null)
                        myexp = otherexp;
                    else
                    if (expression != null)
                        myexp = expression;
                }

                this.FilterExpression = myexp;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// After the base has assigned the entities, the stored grid, if any, is pointed at the
        /// same Entities collection.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<nomenclature> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }
            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnFilterExpressionChanged()
        {

            base.OnFilterExpressionChanged();

        }


        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {


                MyfirstSorting = true;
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


        [Command]
        public void Print(string obj)
        {
            try
            {
                if (obj != null)
                {
                    switch (obj.ToString())
                    {
                        case "1":

                            mycalcul.PrintMyNomenclature(SelectedEntity,"etat_nomenclature",null,null);
                            break;
                        case "2":
                            mycalcul.PrintMyNomenclature(SelectedEntity, "etat_nomenclature2",null,null);
                            break;
                        case "3":
                            mycalcul.PrintMyNomenclature(SelectedEntity, "etat_nomenclature3",null,null);
                            break;


                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private bool disposedValue;
        /// <summary>
        /// Disposes mycontext once and sets it to null; repeated calls do nothing because
        /// disposedValue is set on the first call.
        /// </summary>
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
            // Ne changez pas ce code. Placez le code de nettoyage dans la méthode 'Dispose(bool disposing)'
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
