using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Mvvm.DataModel;

namespace DevExpress.Mvvm.ViewModel
{
    /// <summary>
    /// A view model holding a list of entities read through a repository: the list is loaded on first
    /// use (or again with LoadEntities(true)) from a new unit of work, through the projection and the
    /// filter expression.
    /// </summary>
    public abstract class EntitiesViewModelBase<TEntity, TProjection, TUnitOfWork> : ViewModelBase, IEntitiesViewModel<TProjection>, IDocumentContent
        where TEntity : class
        where TProjection : class
        where TUnitOfWork : IUnitOfWork
    {
        private readonly Func<TUnitOfWork, IReadOnlyRepository<TEntity>> getRepositoryFunc;
        private readonly Func<IRepositoryQuery<TEntity>, IQueryable<TProjection>> projection;
        private ObservableCollection<TProjection> entities;
        private Expression<Func<TEntity, bool>> filterExpression;
        private bool loading;

        protected EntitiesViewModelBase(IUnitOfWorkFactory<TUnitOfWork> unitOfWorkFactory, Func<TUnitOfWork, IReadOnlyRepository<TEntity>> getRepositoryFunc, Func<IRepositoryQuery<TEntity>, IQueryable<TProjection>> projection, UnitOfWorkPolicy unitOfWorkPolicy)
        {
            UnitOfWorkFactory = unitOfWorkFactory;
            this.getRepositoryFunc = getRepositoryFunc;
            this.projection = projection;
        }

        protected IUnitOfWorkFactory<TUnitOfWork> UnitOfWorkFactory { get; private set; }

        /// <summary>The repository of the unit of work the list was last loaded from.</summary>
        protected IReadOnlyRepository<TEntity> ReadOnlyRepository { get; private set; }

        /// <summary>The tab id of the list screen: the entity name followed by CollectionView.</summary>
        protected string ViewName { get { return typeof(TEntity).Name + "CollectionView"; } }

        /// <summary>The loaded rows; read first, it loads them.</summary>
        public ObservableCollection<TProjection> Entities
        {
            get
            {
                if (entities == null && !loading)
                    LoadEntities(false);
                return entities;
            }
            set
            {
                entities = value;
                RaisePropertyChanged(nameof(Entities));
            }
        }

        /// <summary>Raises PropertyChanged for the property the lambda names (x => x.Property).</summary>
        protected void RaisePropertyChanged(Func<dynamic, object> property)
        {
            RaisePropertyChanged(DynamicMemberName.Of(property));
        }

        /// <summary>The same, for a lambda whose parameter type is written out ((MyViewModel x) => x.Property).</summary>
        protected void RaisePropertyChanged<TViewModel, TProperty>(Expression<Func<TViewModel, TProperty>> property)
        {
            RaisePropertyChanged(DynamicMemberName.Of(property));
        }

        /// <summary>The rows as loaded so far, without loading them (null before the first load).</summary>
        protected ObservableCollection<TProjection> LoadedEntities { get { return entities; } }

        /// <summary>Only the entities the expression accepts are loaded; changing it reloads the list.</summary>
        public Expression<Func<TEntity, bool>> FilterExpression
        {
            get { return filterExpression; }
            set
            {
                if (filterExpression == value)
                    return;
                filterExpression = value;
                RaisePropertyChanged(nameof(FilterExpression));
                OnFilterExpressionChanged();
            }
        }

        protected virtual void OnFilterExpressionChanged()
        {
            if (entities != null)
                LoadEntities(true);
        }

        /// <summary>Called by the view when it is loaded: makes sure the list is there.</summary>
        public virtual void OnLoaded()
        {
            if (entities == null)
                LoadEntities(false);
        }

        protected TUnitOfWork CreateUnitOfWork()
        {
            return UnitOfWorkFactory.CreateUnitOfWork();
        }

        /// <summary>
        /// Reads the list from a new unit of work; with forceLoad false an already loaded list is kept.
        /// </summary>
        protected void LoadEntities(bool forceLoad)
        {
            if (!forceLoad && entities != null)
                return;
            if (IsInDesignMode)
            {
                entities = new ObservableCollection<TProjection>();
                return;
            }
            loading = true;
            try
            {
                var selectedEntityCallback = GetSelectedEntityCallback();
                var unitOfWork = CreateUnitOfWork();
                var repository = getRepositoryFunc(unitOfWork);
                ReadOnlyRepository = repository;
                var loaded = GetQuery(repository).ToList();
                OnEntitiesLoaded(unitOfWork, loaded);
                Entities = new ObservableCollection<TProjection>(loaded);
                OnEntitiesAssigned(() => selectedEntityCallback(entities));
            }
            finally
            {
                loading = false;
            }
        }

        private IQueryable<TProjection> GetQuery(IReadOnlyRepository<TEntity> repository)
        {
            IRepositoryQuery<TEntity> query = repository;
            if (FilterExpression != null)
                query = new RepositoryQuery<TEntity>(repository.Where(FilterExpression));
            if (projection != null)
                return projection(query);
            return (IQueryable<TProjection>)query;
        }

        /// <summary>Which row to select once the list is loaded again (the collection view models keep the selected one).</summary>
        protected virtual Func<IEnumerable<TProjection>, TProjection> GetSelectedEntityCallback()
        {
            return list => null;
        }

        protected virtual void OnEntitiesLoaded(TUnitOfWork unitOfWork, IEnumerable<TProjection> entities)
        {
        }

        protected virtual void OnEntitiesAssigned(Func<TProjection> getSelectedEntityCallback)
        {
        }

        ObservableCollection<TProjection> IEntitiesViewModel<TProjection>.Entities { get { return Entities; } }

        /// <summary>Closes the document that shows this view model.</summary>
        public void Close()
        {
            if (DocumentOwner != null)
                DocumentOwner.Close(this, false);
        }

        #region IDocumentContent
        public IDocumentOwner DocumentOwner { get; set; }
        object IDocumentContent.Title { get { return ViewName; } }

        void IDocumentContent.OnClose(CancelEventArgs e)
        {
        }

        void IDocumentContent.OnDestroy()
        {
        }
        #endregion
    }

    /// <summary>
    /// The list of a look-up editor of a single-object view model: the entities of another set,
    /// through an optional projection.
    /// </summary>
    public class LookUpEntitiesViewModel<TEntity, TProjection, TPrimaryKey, TUnitOfWork> : EntitiesViewModelBase<TEntity, TProjection, TUnitOfWork>
        where TEntity : class
        where TProjection : class
        where TUnitOfWork : IUnitOfWork
    {
        public LookUpEntitiesViewModel(IUnitOfWorkFactory<TUnitOfWork> unitOfWorkFactory, Func<TUnitOfWork, IRepository<TEntity, TPrimaryKey>> getRepositoryFunc, Func<IRepositoryQuery<TEntity>, IQueryable<TProjection>> projection)
            : base(unitOfWorkFactory, getRepositoryFunc, projection, UnitOfWorkPolicy.Individual)
        {
        }
    }
}
