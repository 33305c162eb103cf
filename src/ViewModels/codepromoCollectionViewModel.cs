/*
 * Backs a promotion (codepromo) list screen: rows load through the base collection view model, and
 * the code builds a date filter that it hands to the base as FilterExpression, along with a
 * caption in Tilefiltre. Changes to the supplier, invoice type, status or dates all lead to
 * Valider, which rebuilds both the filter and the caption. New and Edit open a modal codepromoView
 * with its own unit of work, while Delete removes the row through a separate departmentContext and
 * then reloads. Saved grid layouts come from Lookupviews and Myviewid. Changing the layout
 * broadcasts "Myviewrefrech" only after loadgrid has received the grid once.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Galvalia.Views;
using MahApps.Metro.Controls;
using System.Globalization;
using System.Net.Mail;
using Dapper;
using Galvalia.Model;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class codepromoCollectionViewModel : CollectionViewModel<codepromo, int, IdepartmentContextUnitOfWork>, IDisposable
    {
        /// <summary>
        /// Lazily filled from mycontext.users without change tracking and then cached until the
        /// setter replaces it; if the query throws, the getter returns null instead.
        /// </summary>
        ObservableCollection<user> _myusers;
        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    if (_myusers == null)
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    return _myusers;
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                _myusers = value;
                this.RaisePropertyChanged(x => x.myusers);
            }
        }
        /// <summary>
        /// Any exception from the base load is swallowed, so a failed load leaves the screen open
        /// with whatever data it already had.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
            }
            catch
            {
            }
        }
        private ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        bool _isloaded;
        mygroupeproduit mySelectedfournisseur;

        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }
        typefacture _SelectedTypefacture;
        bool _is_first = true;
        bool refrechcolumns = true;
        public ObservableCollection<mygroupeproduit> Listefournisseurs
        {
            get
            {
                try
                {
                    return _Listefournisseurs;
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                _Listefournisseurs = value;
                this.RaisePropertyChanged(x => x.Listefournisseurs);
            }
        }
        /// <summary>
        /// Assigning the same instance returns early without notifying. A non-null supplier
        /// triggers Valider before PropertyChanged is raised, so listeners see the new filter
        /// already applied. While IsGroup is true, filtercodepromo does nothing until a supplier is
        /// chosen.
        /// </summary>
        public mygroupeproduit Selectedfournisseur
        {
            get
            {
                return mySelectedfournisseur;
            }
            set
            {

                if (mySelectedfournisseur == value) return;
                mySelectedfournisseur = value;
                if (mySelectedfournisseur != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
        public typefacture SelectedTypefacture
        {
            get
            {

                return _SelectedTypefacture;
            }
            set
            {

                if (_SelectedTypefacture == value) return;
                _SelectedTypefacture = value;
                if (_SelectedTypefacture != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }
        /// <summary>
        /// On first read, the list holds every typefacture row plus an extra "Tous" entry with id 0
        /// appended at the end. Selecting "Tous" is still non-null, so the caption then reads "Type
        /// : Tous".
        /// </summary>
        ObservableCollection<typefacture> _ListeTypes;

        public ObservableCollection<typefacture> ListeTypes
        {
            get
            {
                try
                {
                    if (_ListeTypes == null)
                    {
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous", description = "" });
                    }

                    return _ListeTypes;
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                _ListeTypes = value;
                this.RaisePropertyChanged(x => x.ListeTypes);
            }
        }
        /// <summary>
        /// Loaded through mycontext with EF Core's default change tracking, unlike myusers. If the
        /// query throws, the getter returns null and retries on the next read.
        /// </summary>
        ObservableCollection<etatbl> _etats;
        public ObservableCollection<etatbl> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                        _etats = new ObservableCollection<etatbl>(mycontext.etatbls);
                    return _etats;
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);
            }
        }
        public string Tilefournisseur { get; set; }


        /// <summary>
        /// The constructor is protected, so instances come from Create. The initial layout is the
        /// one marked isdefault, falling back to the one marked standard. _is_first is still true
        /// here, so setting Myviewid does not broadcast a refresh. Reading Lookupviews may insert
        /// the layout records if none exist.
        /// </summary>
        protected codepromoCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
           : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.codepromos, query => codepromo.GetInfo(query))
        {
            Classename = "codepromoCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            masterview standardview = this.Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (standardview != null)
            {
                Myviewid = standardview.masterviewid;
            }
            else
            {
                masterview standardview1 = this.Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (standardview1 != null)
                {
                    Myviewid = standardview1.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // Both values come from the current user's rights. The second one is a number of days
            // used for the default start date.
            this.Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            this.Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;

            // For example, a value of 30 gives a start 30 days back, keeping the current time of
            // day. The filter later compares on .Date only. Zero or a negative value falls back to
            // January 1 of the current year.
            if (this.Myreculid > 0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);

            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);

            }


            // Builds the first filter and caption before any rows are shown. No end date is set,
            // so only the lower bound applies.
            Valider();
        }
        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<codepromo> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy. That proxy turns the [Command]
        /// methods into commands and supplies property change notification.
        /// </summary>
        public static codepromoCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new codepromoCollectionViewModel(unitOfWorkFactory));
        }



        public ICommand FilterCommand { get; set; }
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // Any creglement entity message reloads this list, whichever creglement changed.
            Messenger.Default.Register<EntityMessage<creglement, long>>(this, x =>
            {
                Refresh();
            });
        }
        /// <summary>
        /// Individual unit-of-work policy means the editor saves on its own and not through this
        /// list's unit of work.
        /// </summary>
        public override void New()
        {
            try
            {

                ViewModelInitInfo info = new ViewModelInitInfo();
                info.UnitOfWorkPolicy = UnitOfWorkPolicy.Individual;
                info.UnitOfWorkFactory = null;
                info.IsSharedTreeRoot = false;
                // The key includes only the long date, so every new-record editor opened on the
                // same day shares one key.
                string key = "codepromoViewNew" + DateTime.Now.ToLongDateString();
                var viewModel = codepromoViewModel.Create(null, info, key);
                viewModel.ParentViewModel = this;
                var view = new codepromoView(viewModel);
                view.Title = "Nouveau Promotion";
                // Errors while finding an owner are ignored, and the dialog then opens without
                // one. The owner is the first MetroWindow in the application's window list.
                try
                {
                    MetroWindow? curwin = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (curwin != null)
                    {
                        view.Owner = curwin;
                    }
                }
                catch
                {
                }
                // ShowDialog blocks until the editor closes, so nothing after it runs while the
                // editor is open.
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// The key is built from the id, so each promotion gets a distinct editor key. PrimaryKey
        /// tells the editor which row to load.
        /// </summary>
        public override void Edit(codepromo projectionEntity)
        {

            try
            {
                if (projectionEntity == null) return;
                ViewModelInitInfo info = new ViewModelInitInfo();
                info.UnitOfWorkPolicy = UnitOfWorkPolicy.Individual;
                info.PrimaryKey = projectionEntity.codepromoid;
                info.UnitOfWorkFactory = null;
                info.IsSharedTreeRoot = false;
                string key = string.Format("codepromo {0}", projectionEntity.codepromoid);
                var viewModel = codepromoViewModel.Create(null, info, key);
                viewModel.ParentViewModel = this;
                var view = new codepromoView(viewModel);
                view.Title = "Promotion";
                try
                {
                    MetroWindow? curwin = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (curwin != null)
                    {
                        view.Owner = curwin;
                    }
                }
                catch
                {
                }
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }
        public override void Delete(codepromo projectionEntity)
        {
            try
            {
                if (projectionEntity == null) return;

                // Only an explicit No cancels; any other result proceeds with the delete.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                // The row is removed through a new context instead of the view model's unit of
                // work. A failure while saving is shown and stops the delete here.
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        // The row passed in comes from the list and is not tracked by this new
                        // context. In EF Core, Remove begins tracking it in the Deleted state, so
                        // SaveChanges issues the delete by key.
                        context.codepromos.Remove(projectionEntity);

                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }

                // Other views are notified and the list is reloaded from the database after a
                // successful delete.
                OnEntityDeleted(projectionEntity.codepromoid, projectionEntity);
                LoadEntities(true);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// After the base reload, the layout list is re-read and the previous Myviewid is restored.
        /// Restoring it sends "Myviewrefrech" once loadgrid has run, so the grid reapplies the same
        /// layout.
        /// </summary>
        public override void Refresh()
        {

            base.Refresh();
            if (refrechcolumns)
            {
                int oldid = this.Myviewid;
                _view = mydbinit.GetListMasterview("codepromoCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = oldid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }



        }
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        /// <summary>
        /// The refresh message goes out only after loadgrid has cleared _is_first. Layout selection
        /// made during construction therefore stays silent.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first)
                    if (refrechcolumns)
                    {
                        Messenger.Default.Send("Myviewrefrech");
                    }
            }
        }
        int _Myviewid;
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

        /// <summary>
        /// Each read queries the layouts again and stores them in _view. If none exist and there is
        /// no masterviewclasse named "codepromoCollectionView", a class record and a public
        /// "Standard" layout are inserted through a separate context, and the query is repeated. If
        /// the class exists but has no layouts, an empty list is returned. Insert errors are
        /// ignored, and any other failure returns null, which the constructor tolerates through its
        /// null-conditional calls.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("codepromoCollectionView", mycontext);
                    if (!_view.Any())
                    {
                        masterviewclasse classemasterview = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "codepromoCollectionView").FirstOrDefault();
                        if (classemasterview == null)
                        {
                            try
                            {
                                using (Galvalia.Model.departmentContext myDataContext = new departmentContext())
                                {
                                    myDataContext.masterviewclasses.Add(new masterviewclasse() { libelle = "codepromoCollectionView", tablename = "codepromo", titre = "Promotions", isvisible = true });
                                    myDataContext.masterviews.Add(new masterview() { classename = "codepromoCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                    myDataContext.SaveChanges();
                                }
                            }
                            catch
                            {
                            }
                            _view = mydbinit.GetListMasterview("codepromoCollectionView", mycontext);
                        }
                    }
                    return _view;
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        /// <summary>
        /// Clears both dates, the status caption, the selected states and the status index, then
        /// refilters. With both dates null, no date predicate is built and the date text becomes
        /// empty.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                this.datedebut = null;
                this.datefin = null;
                Tilestatus = "";
                if (Selectedetats != null) Selectedetats.Clear();
                Tileetat = "";
                indexstatus = 0;
                Valider();
            }
            catch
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
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The popup flag is closed first. The filter is rebuilt before the caption, because the
        /// caption reads MycurrentFilterDate, which filtercodepromo fills.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filtercodepromo();
                if (this.SelectedTypefacture != null)
                {
                    // Parts are joined with fixed spacing even when empty. For example, type
                    // "Tous", no supplier, no dates and status "Status : Tous" still produce the
                    // labels separated by runs of blanks.
                    this.Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;


                }
                else
                {
                    this.Tilefiltre = "Filtre     " + Tilefournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;

                }

                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The argument is a status index as a string or number. "2" sets indexstatus to 2 and the
        /// caption to "Status : Acompte". A non-numeric value makes Convert.ToInt32 throw, and that
        /// is swallowed. A number outside 0–3 changes indexstatus but leaves the old caption.
        /// </summary>
        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                if (obj == null) return;
                indexstatus = Convert.ToInt32(obj);

                switch (obj.ToString())
                {
                    case "0":
                        Tilestatus = "Status : Tous"; break;
                    case "1":
                        Tilestatus = "Status : Soldée"; break;
                    case "2":
                        Tilestatus = "Status : Acompte"; break;
                    case "3":
                        Tilestatus = "Status : Non Soldée"; break;
                }
                this.RaisePropertyChanged(x => x.Tilestatus);
                Valider();
            }
            catch
            {
            }

        }
        /// <summary>
        /// Returns before touching FilterExpression or the date text when a group filter is on but
        /// no supplier is picked, so the previous filter stays active.
        /// </summary>
        void filtercodepromo()
        {
            try
            {
                if (this.IsGroup && Selectedfournisseur == null) return;
                Expression<Func<codepromo, bool>> customFilterExpression = null;
                Expression<Func<codepromo, bool>> customFilterExpression1 = null;
                MycurrentFilterDate = "";


                var cultureInfo = CultureInfo.CurrentCulture;

                List<int> listid = new List<int>();
                if (Selectedetats != null)
                    foreach (etatbl _selected in Selectedetats)
                    {
                        listid.Add(_selected.etatblid);
                    }


                // Bounds compare against the date part of each picker value. A start at 14:30
                // becomes midnight of that day. An end date likewise becomes midnight at its
                // start, so a row whose datedebut is later that same day falls outside the range.
                // Rows are matched on their own datedebut via .Value.
                if (datedebut.HasValue && datefin.HasValue)
                {
                    customFilterExpression1 = (m => m.datedebut.Value >= Convert.ToDateTime(datedebut).Date && m.datedebut.Value <= Convert.ToDateTime(datefin).Date);
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(this.datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(this.datefin).ToShortDateString();

                }
                else if (datedebut.HasValue)
                {
                    customFilterExpression1 = (m => m.datedebut.Value >= Convert.ToDateTime(datedebut).Date);
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(this.datedebut).ToShortDateString();
                }
                else if (datefin.HasValue)
                {
                    customFilterExpression1 = (m => m.datedebut.Value <= Convert.ToDateTime(datefin).Date);
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(this.datefin).ToShortDateString();
                }



                // When no date is set, custom stays null and the filter expression is cleared.
                Expression<Func<codepromo, bool>> custom = null;

                if (customFilterExpression1 != null && customFilterExpression != null)
                {
                    custom = And(customFilterExpression1, customFilterExpression);
                }
                else if (customFilterExpression!=null)
                {
                    custom = customFilterExpression;
                }else if (customFilterExpression1 != null)
                {
                    custom = customFilterExpression1;
                }
           
                FilterExpression = custom;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Keeps the captured grid bound to the freshly loaded Entities, since the grid instance is
        /// held here and not only bound from XAML.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<codepromo> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null) grid_detail.ItemsSource = Entities;

            }
            catch
            {
            }

        }
        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();

        }
        /// <summary>
        /// Only the first non-null grid is kept, and its columns are laid out once for the current
        /// Myviewid. _is_first is cleared on every call, even with a null argument, which enables
        /// layout refresh messages from then on.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                this.MyfirstSorting = true;
                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                        Affectcolumns(grid_detail, Myviewid, Classename);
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
        /// "0" requires a selected row. "1" builds a period label such as "Periode DU :
        /// &lt;start&gt; AU : &lt;end&gt;", either part present only if its date is set, and
        /// collects the grid's visible rows.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string mysub = "";
                switch (obj)
                {
                    case "0":
                        if (this.SelectedEntity == null) return;

                        break;
                    case "1":
                        if (datedebut.HasValue)
                        {
                            mysub = mysub + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue)
                        {
                            mysub = mysub + " AU : " + datefin.Value.ToShortDateString();
                        }
                        var items = grid_detail.VisibleItems;
                        // If VisibleItems is not an ObservableCollection<object>, the as-cast
                        // yields null, Select throws, and the message box shows the error.
                        var visibleitem = new ObservableCollection<codepromo>((items as ObservableCollection<object>).Select(x => x as codepromo).ToList());
                        break;

                }




            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #region IDisposable Support
        private bool disposedValue; // Pour détecter les appels redondants

        /// <summary>
        /// The flag makes repeated calls harmless. After disposal mycontext is null, so lazy
        /// getters not yet filled, such as myusers, ListeTypes and etats, hit an exception in their
        /// try and return null.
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


        // Ce code est ajouté pour implémenter correctement le modèle supprimable.
        public void Dispose()
        {
            // Ne modifiez pas ce code. Remettez le code de nettoyage dans Dispose(bool disposing) ci-dessus.
            Dispose(true);
            // Suppressing finalization is harmless here because the class declares no finalizer.
            GC.SuppressFinalize(this);
        }
        #endregion

    }



}
