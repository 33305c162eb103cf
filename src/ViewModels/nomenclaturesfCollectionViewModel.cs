/*
 * Lists and manages nomenclature records, shown to the user as formulas and narrowed to product
 * type 1, on top of a generic CollectionViewModel that does the loading. The constructor picks a
 * saved grid layout (isdefault first, then standard), derives a start date from the current user's
 * look-back setting, hooks Entities changes to a grid refresh, and applies the first filter.
 * Selection setters, FilterStatus, MyReset and ValiderDate all end in Valider, which rebuilds
 * FilterExpression and the Tilefiltre summary. loadgrid must run to capture the GridControl; until
 * then grid-bound steps do nothing and layout changes send no "Myviewrefrech" message. New and
 * Edit open detail tabs, and Delete refuses formulas that fichesuiveuses still point to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Data;
using System.Data.Common;
using System.Globalization;


using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Keyed by the int nomenclatureid and working through an IdepartmentContextUnitOfWork; Dispose
    /// releases mycontext, which the lookup lists below also read from.
    /// </summary>
    public class nomenclaturesfCollectionViewModel : CollectionViewModel<nomenclature, int, IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// Cache behind myusers; filled on first read and then reused until the setter replaces it.
        /// </summary>
        ObservableCollection<user> _myusers = null;
        bool _isloaded = false;


        public static nomenclaturesfCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new nomenclaturesfCollectionViewModel(unitOfWorkFactory));
        }

        public ICommand FilterCommand { get; set; }

        public bool IsGroup
        {
            get;
            set;
        }
        public int TypefilterIndex
        {
            get;
            set;
        }



        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    if (_myusers == null)
                    {
                        // Users are read without change tracking, so edits to them are never saved
                        // through mycontext. If the query throws, the getter returns null and the
                        // cache stays null, so the next read tries the query again.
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
        /// <summary>
        /// Both catch blocks swallow any exception from the base load, so a failed load leaves the
        /// list without showing any error message.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                try
                {   
                    base.OnLoaded();
                }
                catch (Exception)
                {
                      
                }
                
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts as an empty collection rather than null, so bindings always get a list even
        /// before anything fills it.
        /// </summary>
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

        mygroupeproduit mySelectedfournisseur = null;
        /// <summary>
        /// Assigning the same instance does nothing. A new non-null supplier reruns Valider before
        /// the change notification, while null only notifies; with IsGroup set, filternomenclature
        /// then keeps the previous filter.
        /// </summary>
        public mygroupeproduit Selectedfournisseur
        {
            get
            {
                return mySelectedfournisseur;
            }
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



        typefacture _SelectedTypefacture = null;
        /// <summary>
        /// Same pattern as Selectedfournisseur: only a new non-null type reruns Valider, and its
        /// libelle becomes the "Type :" part of Tilefiltre.
        /// </summary>
        public typefacture SelectedTypefacture
        {
            get
            {
                return _SelectedTypefacture;
            }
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

        ObservableCollection<typefacture> _ListeTypes = null;
        public ObservableCollection<typefacture> ListeTypes
        {
            get
            {
                try
                {
                    if (_ListeTypes == null)
                    {
                        // Built once from the database types; the synthetic "Tous" entry with id 0
                        // is appended last, so it appears after the real types in the list.
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture { typefactureid = 0, libelle = "Tous", description = "" });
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







        ObservableCollection<etatbl> _etats = null;
        public ObservableCollection<etatbl> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        // Loaded once on first read; later database changes are not seen unless
                        // the setter replaces the collection.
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

        /// <summary>
        /// Stays true until loadgrid runs, which keeps Myviewid assignments made in the constructor
        /// from sending "Myviewrefrech" before a grid exists.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Gates both the view-list reload in Refresh and the broadcast in the Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// Wraps Refresh in BeginDataUpdate/EndDataUpdate so the grid redraws once per change.
        /// Before loadgrid has set grid_detail, the first call throws, the catch swallows it, and
        /// Refresh is skipped.
        /// </summary>
        private void Entities_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {

                this.grid_detail.BeginDataUpdate();

                this.Refresh();
                this.grid_detail.EndDataUpdate();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only defers to the base class.
        /// </summary>
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<nomenclature> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        public string TypeGroupe
        {
            get;
            set;
        }
        /// <summary>
        /// The base receives the given factory or the default one, the nomenclatures set as the
        /// entity source, and GetnomenclatureInfo as the projection applied to every query.
        /// </summary>
        protected nomenclaturesfCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
            x => x.nomenclatures, query => nomenclature.GetnomenclatureInfo(query))
        {


            Classename = "nomenclatureCollectionView";
            this.RaisePropertyChanged(x => x.Classename);



            // Lookupviews queries the views again on each read. An isdefault view wins over a
            // standard one; with neither, or a null list, Myviewid stays 0.
            var designview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();

            if (designview != null)
            {
                this.Myviewid = designview.masterviewid;
            }
            else
            {
                var defaultview = Lookupviews?.Where(x => x.standard).FirstOrDefault();

                if (defaultview != null)
                {
                    this.Myviewid = defaultview.masterviewid; this.RaisePropertyChanged(x => x.Myviewid);
                }
            }

            // Both values come from the current user's rights record; reculachatid is a number of
            // days to look back.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // Example: with a value of 30, datedebut becomes now minus 30 days, keeping the
            // current time of day; with 0 or less it becomes January 1 of the current year at
            // midnight.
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

            // From here on, every add, remove or reset in Entities goes through
            // Entities_CollectionChanged.
            this.Entities.CollectionChanged += Entities_CollectionChanged;
            // Applies the type 1 filter and builds the first Tilefiltre text before the view shows
            // the list.
            Valider();
        }

        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Sets the same type 1 filter that filternomenclature builds, so runtime
            // initialisation and Valider agree.
            this.FilterExpression = m => m.typeprodid == 1;
        }

        /// <summary>
        /// Opens an empty formula editor in a new tab, with its own unit of work (Individual
        /// policy) so its edits are kept apart from this list's.
        /// </summary>
        public override void New()
        {
            try
            {
                var firstNavigationParameter = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };

                // The id holds only the long date, so every New made on the same day produces the
                // same document id.
                string documentid = "nomenclatureViewNew" + DateTime.Now.ToLongDateString();
                var nomenclature = nomenclatureViewModel.Create(parametre: firstNavigationParameter, docid: documentid);
                nomenclature.ParentViewModel = this;
                // Matches the typeprodid 1 filter of this list, so the new record falls inside it.
                nomenclature.Mytypeprodid = 1;
                var detailitem = new TabItem(new Galvalia.Views.nomenclatureView() { DataContext = nomenclature }, "Nouveau Formule", documentid);
                DevAVDbViewModel.DefaultMenu.Adddetail(detailitem);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A null entity is ignored. The id "nomenclature {id}" is the same for every Edit of one
        /// record, and the tab goes through Showdetail rather than Adddetail.
        /// </summary>
        public override void Edit(nomenclature projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var firstNavigationParameter = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.nomenclatureid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    string documentid = string.Format("nomenclature {0}", projectionEntity.nomenclatureid);
                    var nomenclature = nomenclatureViewModel.Create(parametre: firstNavigationParameter, docid: documentid);
                    nomenclature.ParentViewModel = this;
                    nomenclature.Mytypeprodid = 1;
                    var detailitem = new TabItem(new Galvalia.Views.nomenclatureView() { DataContext = nomenclature }, string.Format("Formule {0}", projectionEntity.nomenclatureid), documentid);
                    DevAVDbViewModel.DefaultMenu.Showdetail(detailitem);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Order matters: null check, user confirmation, dependency check, removal, then
        /// notification and reload. Every failure ends in the outer catch, which shows the message.
        /// </summary>
        public override void Delete(nomenclature projectionEntity)
        {

            try
            {
                if (projectionEntity == null)
                {
                    return;
                }

                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                // Any fichesuiveuse referring to this nomenclatureid blocks the deletion before
                // anything is removed.
                var myfichesuiveuse = mycontext.fichesuiveuses.Where(x => x.nomenclatureid == projectionEntity.nomenclatureid).FirstOrDefault();

                if (myfichesuiveuse != null)
                {
                    System.Windows.MessageBox.Show("Suppression impossible ,des fichesuiveuses affectés à cette formule", "Information");
                    return;
                }

                // Removal uses a fresh context rather than mycontext. A save failure rolls back any
                // open transaction and is passed on, so the entity is not reported as deleted.
                using (var mycontext1 = new departmentContext())
                {
                    try
                    {
                        mycontext1.nomenclatures.Remove(projectionEntity);
                        mycontext1.SaveChanges();
                    }
                    catch (Exception)
                    {
                        if (mycontext1.Database.CurrentTransaction != null)
                            mycontext1.Database.RollbackTransaction();
                        throw;
                    }
                }

                // Reached only after SaveChanges succeeded, because a failure is rethrown past
                // these lines. The list is then reloaded so it matches the database.
                OnEntityDeleted(projectionEntity.nomenclatureid, projectionEntity);
                this.LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After the base refresh, the view list is reloaded and Myviewid restored to the value
        /// saved first. Reassigning it fires the setter, so once loadgrid has run, each Refresh
        /// also sends "Myviewrefrech".
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns==true)
            {
            var fv = Myviewid;
            _view = mydbinit.GetListMasterview("nomenclatureCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = fv;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }

        /// <summary>
        /// Set by loadgrid from the view; null until then, and every grid step in this class checks
        /// for it or swallows the failure.
        /// </summary>
        public GridControl grid_detail
        {
            get;
            set;
        }
        /// <summary>
        /// The notification is always raised. The "Myviewrefrech" message goes out only after
        /// loadgrid has cleared _is_first and while refrechcolumns is true.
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
                if (_is_first == false)
                {
                    if (refrechcolumns==true)
                    {
                    Messenger.Default.Send("Myviewrefrech");
                    }
                }
            }
        }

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
        int _Myviewid = 0;
        masterview _Selectedview = null;
        List<masterview> _view = null;

        /// <summary>
        /// Queries the saved views on every read, so callers always see current data. A failure
        /// returns null, which is why the constructor uses ?. on it.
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
        /// Clears both dates, including the default start date set in the constructor, the status
        /// and state selections, then reapplies the filter.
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
        /// <summary>
        /// Only reruns Valider, but unlike the other callers it shows any error in a message box.
        /// </summary>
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
        /// Resets ISOPEN to false, rebuilds the filter, then composes the summary text from the
        /// current tile parts.
        /// </summary>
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
                    // Example: with type "Tous" and all other parts empty, the text is "Filtre
                    // Type : Tous " followed by the fixed runs of spaces.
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

        public string Tilefournisseur
        {
            get;
            set;
        }

        /// <summary>
        /// obj is converted to an int before the switch, so a non-numeric value throws and is
        /// swallowed with nothing changed. Values outside 0 to 3 set indexstatus but keep the old
        /// Tilestatus. Example: "2" gives indexstatus 2 and "Status : Acompte".
        /// </summary>
        [Command]
        public void FilterStatus(Object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }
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
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// In group mode without a supplier it returns and keeps the current FilterExpression.
        /// Otherwise it clears MycurrentFilterDate and rebuilds the predicate.
        /// </summary>
        private void filternomenclature()
        {
            try
            {
                if (IsGroup && Selectedfournisseur == null)
                {
                    return;
                }
                Expression<Func<nomenclature, Boolean>> tFiltre = x => x.typeprodid == 1;
                Expression<Func<nomenclature, Boolean>> mPredicate = null;
                MycurrentFilterDate = "";
                var culture = CultureInfo.CurrentCulture;
                var ListINTString = new List<int>();

                if (Selectedetats != null)
                {
                    foreach (etatbl item in Selectedetats)
                    {
                        ListINTString.Add(item.etatblid);
                    }
                }

                
                mPredicate = null;

                // mPredicate is null when this chain is reached and tFiltre is set, so the last
                // branch runs and FilterExpression becomes typeprodid == 1.
                if (mPredicate != null && tFiltre != null)
                {
                    mPredicate = And(tFiltre, mPredicate);
                }
                else
                    if (mPredicate != null)
                {
                    mPredicate = tFiltre;
                }
                else
                    if (tFiltre != null)
                {
                    mPredicate = tFiltre;
                }
                FilterExpression = mPredicate;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

         

      


        /// <summary>
        /// Rebinds the captured grid to the new Entities collection after the base has assigned it;
        /// before loadgrid there is no grid and nothing is bound.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<nomenclature> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = this.Entities;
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
        /// obj must be a GridControl; any other type fails the cast and shows a message. The grid
        /// and its columns are set up only on the first call with a grid. _is_first is cleared even
        /// when obj is null, which turns on the "Myviewrefrech" broadcast.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                        Affectcolumns(grid_detail,Myviewid,Classename);
                     }
                    
                }
                _is_first = false;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Picks one of three report layouts for the selected entity from "1", "2" or "3"; any
        /// other value prints nothing.
        /// </summary>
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
                            mycalcul.PrintMyNomenclature(SelectedEntity, "etat_nomenclature", null, null);
                            break;
                        case "2":
                            mycalcul.PrintMyNomenclature(SelectedEntity, "etat_nomenclature2", null, null);
                            break;
                        case "3":
                            mycalcul.PrintMyNomenclature(SelectedEntity, "etat_nomenclature3", null, null);
                            break;

                    }
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }



        #region IDisposable Support
        private bool disposedValue = false; // Pour détecter les appels redondants

        /// <summary>
        /// The disposedValue flag makes repeated calls harmless: mycontext is disposed once, then
        /// set to null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (mycontext != null)
                    {
                        mycontext.Dispose();
                    }
                    mycontext = null;
                }
                disposedValue = true;
            }
        }

        // Ce code a été ajouté pour mettre en œuvre correctement le modèle supprimable.
        public void Dispose()
        {
            // Ne modifiez pas ce code. Placez le code de nettoyage dans Dispose (bool disposant) ci-dessus.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
