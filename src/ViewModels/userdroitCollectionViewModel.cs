/*
 * Lists userdroit entities in a DevExpress grid and opens, edits and deletes them through detail
 * tabs. The constructor chooses a saved column layout, first the default one and otherwise the
 * standard one. It also hooks two refresh paths: changes to the Entities collection, and
 * GoToPageMessage from the messenger. Lookupviews reads the saved layouts for this view and
 * creates a "Standard" layout the first time none exists. The grid is only known once loadgrid
 * receives it, so the code paths that touch grid_detail before then fail and are caught.
 */
#region

using System;
using System.Windows;
using Galvalia.Common;
using System.Linq;
using System.Collections.Generic;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using System.Collections.Specialized;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.DataModel;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using System.Windows.Input;
using DevExpress.Mvvm.POCO;
using Galvalia.Views.users;
using Galvalia.Localization;

#endregion

namespace Galvalia.ViewModels
{
    public class userdroitCollectionViewModel : CollectionViewModel<userdroit, int, IdepartmentContextUnitOfWork>,IDisposable
    {
        /// <summary>
        /// Layout changes send "Myviewrefrech" only while _is_first is false and refrechcolumns is
        /// true.
        /// </summary>
        private bool _isloaded , _is_first;
        private int _Myviewid;
        private bool refrechcolumns;
        private masterview _Selectedview;
        private List<masterview> _view;
        private bool disposedValue;

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress runtime proxy for this type. Callers should
        /// use this method rather than the protected constructor.
        /// </summary>
        public static userdroitCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new userdroitCollectionViewModel(unitOfWorkFactory));
        }

        public ICommand FilterCommand { get; set; }

        /// <summary>
        /// Uses the given unit-of-work factory or the shared one. The base reads the userdroits set
        /// and projects each query through userdroit.GetInfo.
        /// </summary>
        protected userdroitCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.userdroits, query => userdroit.GetInfo(query))
        {
            Classename = "userdroitCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // The getter of Lookupviews queries the database, and may insert rows, each time it is
            // read. Here it is read once for the default layout and, if none is found, again for
            // the standard one. If neither exists, Myviewid stays 0.
            var pview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (pview != null)
            {
                Myviewid = pview.masterviewid;
            }
            else
            {
                var pview1 = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (pview1 != null)
                {
                    Myviewid = pview1.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // Both values are copied from the rights of the current user held by mydbinit.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            // Any change to the Entities collection refreshes the grid. A GoToPageMessage reloads
            // every userdroit from a new context.
            Entities.CollectionChanged += Entities_CollectionChanged;
            Messenger.Default.Register<GoToPageMessage>(this, action => ReceiveMessage(action));
        }

        private void ReceiveMessage(GoToPageMessage action)
        {
            try
            {
                var context = new departmentContext();
                // The grid is bound directly to a full list from a new context. A null grid throws
                // here, and the exception is swallowed.
                grid_detail.ItemsSource = context.userdroits.ToList();
            }
            catch (Exception)
            {


            }
        }

        private void Entities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Wrapping the refresh in BeginDataUpdate and EndDataUpdate makes the grid redraw
                // once at the end rather than for each change.
                grid_detail.BeginDataUpdate();
                base.Refresh();
                grid_detail.EndDataUpdate();
            }
            catch (Exception)
            {


            }
        }

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<userdroit> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }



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

        protected override void OnInitializeInRuntime()
        {

            base.OnInitializeInRuntime();

        }



        public override void New()
        {
            try
            {
                // The tab id is "userdroitViewNew" plus the long date string of the current day. A
                // null entity passed to userdroitView marks the tab as a new record.
                string pDocumentId = "userdroitViewNew" + DateTime.Now.ToLongDateString();
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new userdroitView(null, pDocumentId, this), "Nouveau Userdroit", pDocumentId));

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }
        public override void Edit(userdroit projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    // Keyed by the entity's id, so that Showdetail can tell tabs for different
                    // records apart. New uses Adddetail instead.
                    string pDocumentId = $"userdroit {projectionEntity.userdroitid}";
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new userdroitView(projectionEntity, pDocumentId, this), $"Userdroit {projectionEntity.libelle}", pDocumentId));
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public override void Delete(userdroit projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                {
                    return;
                }
                else
                {
                    // Nothing is deleted unless the user answers Yes.
                    var pResult = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                    if (pResult == System.Windows.MessageBoxResult.No)
                    {
                        return;
                    }
                    else
                    {
                        // Checks through the shared context that the row still exists. If it does
                        // not, an information message is shown and the method returns without
                        // reloading.
                        var query1 = mycontext.userdroits.Where(x => x.userdroitid == projectionEntity.userdroitid).FirstOrDefault();
                        if (query1 == null)
                        {
                            System.Windows.MessageBox.Show("Suppression impossible ,des  affectés à cette formule", "Information");
                            return;
                        }
                        else
                        {
                            using (var context = new departmentContext())
                            {
                                try
                                {
                                    // Remove on a new context attaches the detached projection
                                    // entity, and SaveChanges deletes it by key.
                                    context.userdroits.Remove(projectionEntity);
                                    context.SaveChanges();
                                }
                                catch (Exception ex)
                                {
                                    // No transaction is begun on this context. A failed delete
                                    // shows its error, then falls through to the reload.
                                    DXMessageBox.Show(ex.Message);

                                }

                            }
                        }

                    }
                }
                // Reached both after a successful delete and after a failed delete whose error was
                // shown, so the list is reloaded in either case.
                this.LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// When refrechcolumns is true, the layout list is read again. The current Myviewid is
        /// saved first and put back afterwards, so reloading the list does not change the selected
        /// layout.
        /// </summary>
        public override void Refresh()
        {

            base.Refresh();
            if (refrechcolumns == true)
            {
                var saveviewid = Myviewid;
                _view = mydbinit.GetListMasterview("userdroitCollectionViewModel", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = saveviewid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }
        }

        public GridControl grid_detail { get; set; }

        /// <summary>
        /// The setter always raises PropertyChanged. It asks the view to rebuild its columns only
        /// after loadgrid has run and only while refrechcolumns is set.
        /// </summary>
        public int Myviewid
        {
            get => _Myviewid;
            set
            {

                _Myviewid = value;

                this.RaisePropertyChanged(x => x.Myviewid);
                if (_is_first == false && refrechcolumns == true)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }

            }
        }


        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }



        public List<masterview> Lookupviews
        {
            get
            {
                try
                {

                    // Read from the database on every get, through the shared context.
                    _view = mydbinit.GetListMasterview("userdroitCollectionView", mycontext);
                    if (_view.Any() == false)
                    {

                        {
                            // A layout is created only when neither a layout nor the
                            // masterviewclasse row for this view exists. In that case both rows
                            // are inserted together in a separate context.
                            var pcontext = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "userdroitCollectionView").FirstOrDefault();
                            if (pcontext == null)
                            {
                                try
                                {
                                    using (var workcontext = new departmentContext())
                                    {
                                        workcontext.masterviewclasses.Add(new masterviewclasse
                                        {
                                            libelle = "userdroitCollectionView",
                                            tablename = "userdroit",
                                            titre = "User droit",
                                            isvisible = true,
                                        });

                                        workcontext.masterviews.Add(new masterview
                                        {
                                            classename = "userdroitCollectionView",
                                            libelle = "Standard",
                                            standard = true,
                                            ispublic = true,
                                        });
                                        workcontext.SaveChanges();
                                    }

                                }
                                catch (Exception)
                                {

                                }
                                // Queried again so that the returned list includes the newly
                                // inserted "Standard" layout. If the insert failed, the list stays
                                // empty.
                                _view = mydbinit.GetListMasterview("userdroitCollectionView", mycontext);

                            }
                        }
                    }
                    return _view;
                }

                catch (Exception)
                {
                }
                // A null return is reached only when a lookup throws; a null list leaves the
                // constructor's Myviewid at 0.
                return null;

            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }

        /// <summary>
        /// Clears the date range, the tile texts, the selected states and the status index.
        /// Selectedetats is cleared only when it is not null.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyReset()
        {
            try
            {
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null)
                    Selectedetats.Clear();
                Tileetat = "";
                indexstatus = 0;

            }
            catch (Exception)
            {
            }

        }

        protected override void OnEntitiesAssigned(Func<userdroit> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    // Binds the grid to the loaded entities with the newest id first. Nothing is
                    // bound before loadgrid has supplied the grid.
                    grid_detail.ItemsSource = Entities.OrderByDescending(x => x.userdroitid);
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
        /// Receives the GridControl as the command parameter. Only the first non-null value is kept
        /// and used to build the columns for the current layout. Later calls leave the grid and its
        /// columns as they are.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        grid_detail = (GridControl)obj;
                        Affectcolumns(grid_detail, Myviewid, Classename);
                    }


                }

                // From this point on, changes to Myviewid can send the rebuild message.
                _is_first = false;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Disposes the shared context once and sets it to null, so that a second call does
        /// nothing.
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
            // The full cleanup has already run, so the runtime does not need to call a finalizer
            // for this object.
            GC.SuppressFinalize(this);
        }
    }
}
