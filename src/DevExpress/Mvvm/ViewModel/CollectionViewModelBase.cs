using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using DevExpress.Mvvm.DataModel;

namespace DevExpress.Mvvm.ViewModel
{
    /// <summary>
    /// A list screen that only reads: the loaded rows, the selected row, and Refresh.
    /// </summary>
    public abstract class ReadOnlyCollectionViewModelBase<TEntity, TProjection, TUnitOfWork> : EntitiesViewModelBase<TEntity, TProjection, TUnitOfWork>
        where TEntity : class
        where TProjection : class
        where TUnitOfWork : IUnitOfWork
    {
        private TProjection selectedEntity;

        protected ReadOnlyCollectionViewModelBase(IUnitOfWorkFactory<TUnitOfWork> unitOfWorkFactory, Func<TUnitOfWork, IReadOnlyRepository<TEntity>> getRepositoryFunc, Func<IRepositoryQuery<TEntity>, IQueryable<TProjection>> projection, UnitOfWorkPolicy unitOfWorkPolicy)
            : base(unitOfWorkFactory, getRepositoryFunc, projection, unitOfWorkPolicy)
        {
        }

        public TProjection SelectedEntity
        {
            get { return selectedEntity; }
            set
            {
                if (ReferenceEquals(selectedEntity, value))
                    return;
                selectedEntity = value;
                RaisePropertyChanged(nameof(SelectedEntity));
                OnSelectedEntityChanged();
            }
        }

        protected virtual void OnSelectedEntityChanged()
        {
        }

        /// <summary>Reads the list again; the selected row stays selected when it is still there.</summary>
        public virtual void Refresh()
        {
            LoadEntities(true);
        }

        protected override void OnEntitiesAssigned(Func<TProjection> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            SelectedEntity = getSelectedEntityCallback != null ? getSelectedEntityCallback() : null;
        }
    }

    /// <summary>
    /// A list screen over one entity set: loads its projection, refreshes, creates, edits and deletes
    /// entities (the detail document is opened through IDocumentManagerService), and follows the
    /// EntityMessage sent when an entity is saved or deleted elsewhere.
    /// </summary>
    public abstract class CollectionViewModelBase<TEntity, TProjection, TPrimaryKey, TUnitOfWork> : ReadOnlyCollectionViewModelBase<TEntity, TProjection, TUnitOfWork>
        where TEntity : class
        where TProjection : class
        where TUnitOfWork : IUnitOfWork
    {
        private readonly Func<TUnitOfWork, IRepository<TEntity, TPrimaryKey>> getRepositoryFunc;
        private readonly Action<TEntity> newEntityInitializer;
        private readonly Func<bool> canCreateNewEntity;
        private IRepository<TEntity, TPrimaryKey> repository;

        protected CollectionViewModelBase(IUnitOfWorkFactory<TUnitOfWork> unitOfWorkFactory, Func<TUnitOfWork, IRepository<TEntity, TPrimaryKey>> getRepositoryFunc, Func<IRepositoryQuery<TEntity>, IQueryable<TProjection>> projection, Action<TEntity> newEntityInitializer, Func<bool> canCreateNewEntity, bool ignoreSelectEntityMessage, UnitOfWorkPolicy unitOfWorkPolicy)
            : base(unitOfWorkFactory, getRepositoryFunc, projection, unitOfWorkPolicy)
        {
            this.getRepositoryFunc = getRepositoryFunc;
            this.newEntityInitializer = newEntityInitializer;
            this.canCreateNewEntity = canCreateNewEntity;
            if (!IsInDesignMode)
                Messenger.Default.Register<EntityMessage<TEntity, TPrimaryKey>>(this, OnEntityMessage);
        }

        protected IDocumentManagerService DocumentManagerService { get { return this.GetService<IDocumentManagerService>(); } }
        protected IMessageBoxService MessageBoxService { get { return this.GetService<IMessageBoxService>(); } }

        /// <summary>The repository the list was loaded from (a new one before the first load).</summary>
        protected IRepository<TEntity, TPrimaryKey> Repository
        {
            get
            {
                var loaded = ReadOnlyRepository as IRepository<TEntity, TPrimaryKey>;
                if (loaded != null)
                    return loaded;
                return repository ?? (repository = CreateRepository());
            }
        }

        protected IRepository<TEntity, TPrimaryKey> CreateRepository()
        {
            return getRepositoryFunc(CreateUnitOfWork());
        }

        public virtual bool CanNew()
        {
            return canCreateNewEntity == null || canCreateNewEntity();
        }

        /// <summary>Opens the detail document of a new entity.</summary>
        public virtual void New()
        {
            DocumentManagerService.ShowNewEntityDocument(this, newEntityInitializer);
        }

        /// <summary>Opens the detail document of the row's entity.</summary>
        public virtual void Edit(TProjection projectionEntity)
        {
            if (projectionEntity == null)
                return;
            DocumentManagerService.ShowExistingEntityDocument<TEntity, TPrimaryKey>(this, GetProjectionPrimaryKey(projectionEntity));
        }

        /// <summary>
        /// Asks for confirmation, then deletes the row's entity in a new unit of work; a store error is
        /// shown in a message box.
        /// </summary>
        public virtual void Delete(TProjection projectionEntity)
        {
            if (projectionEntity == null)
                return;
            if (ViewModelMessages.Show(MessageBoxService, "Voulez-vous vraiment supprimer cet enregistrement ?", "Confirmation", MessageButton.YesNo, MessageIcon.Question) != MessageResult.Yes)
                return;
            try
            {
                var primaryKey = GetProjectionPrimaryKey(projectionEntity);
                var unitOfWork = CreateUnitOfWork();
                var deleteRepository = getRepositoryFunc(unitOfWork);
                var entity = deleteRepository.Find(primaryKey);
                if (entity != null)
                {
                    OnBeforeEntityDeleted(primaryKey, entity);
                    deleteRepository.Remove(entity);
                    unitOfWork.SaveChanges();
                    OnEntityDeleted(primaryKey, entity);
                }
            }
            catch (DbException e)
            {
                ViewModelMessages.Show(MessageBoxService, e.ErrorMessage, e.ErrorCaption, MessageButton.OK, MessageIcon.Error);
            }
        }

        protected virtual void OnBeforeEntityDeleted(TPrimaryKey primaryKey, TEntity entity)
        {
        }

        /// <summary>Tells every list of this entity (this one included) that it was deleted.</summary>
        protected virtual void OnEntityDeleted(TPrimaryKey primaryKey, TEntity entity)
        {
            Messenger.Default.Send(new EntityMessage<TEntity, TPrimaryKey>(primaryKey, EntityMessageType.Deleted, this));
        }

        /// <summary>Tells every list of this entity (this one included) that it was saved.</summary>
        protected virtual void OnEntitySaved(TPrimaryKey primaryKey, TEntity entity)
        {
            Messenger.Default.Send(new EntityMessage<TEntity, TPrimaryKey>(primaryKey, EntityMessageType.Changed, this));
        }

        /// <summary>Tells the view that the selected row changed in place.</summary>
        public virtual void UpdateSelectedEntity()
        {
            RaisePropertyChanged(nameof(SelectedEntity));
        }

        private void OnEntityMessage(EntityMessage<TEntity, TPrimaryKey> message)
        {
            var loaded = LoadedEntities;
            if (loaded == null)
                return;
            var comparer = EqualityComparer<TPrimaryKey>.Default;
            if (message.MessageType == EntityMessageType.Deleted)
            {
                foreach (var row in loaded.Where(p => comparer.Equals(GetProjectionPrimaryKey(p), message.PrimaryKey)).ToList())
                    loaded.Remove(row);
                return;
            }
            LoadEntities(true);
            if (message.MessageType == EntityMessageType.Added)
            {
                var added = Entities.FirstOrDefault(p => comparer.Equals(GetProjectionPrimaryKey(p), message.PrimaryKey));
                if (added != null)
                    SelectedEntity = added;
            }
        }

        protected override Func<IEnumerable<TProjection>, TProjection> GetSelectedEntityCallback()
        {
            var selected = SelectedEntity;
            if (selected == null)
                return list => null;
            var key = GetProjectionPrimaryKey(selected);
            var comparer = EqualityComparer<TPrimaryKey>.Default;
            return list => list == null ? null : list.FirstOrDefault(p => comparer.Equals(GetProjectionPrimaryKey(p), key));
        }

        /// <summary>
        /// The key of a row: read through the repository's key expression when the row is an entity,
        /// otherwise from the projection's property of the same name as the key.
        /// </summary>
        protected TPrimaryKey GetProjectionPrimaryKey(TProjection projectionEntity)
        {
            var entity = projectionEntity as TEntity;
            if (entity != null)
                return Repository.GetPrimaryKey(entity);
            var keyProperty = GetProjectionKeyProperty();
            return (TPrimaryKey)keyProperty.GetValue(projectionEntity);
        }

        private PropertyInfo projectionKeyProperty;

        private PropertyInfo GetProjectionKeyProperty()
        {
            if (projectionKeyProperty == null)
            {
                var body = Repository.GetPrimaryKeyExpression.Body;
                if (body is UnaryExpression unary)
                    body = unary.Operand;
                var name = ((MemberExpression)body).Member.Name;
                projectionKeyProperty = typeof(TProjection).GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (projectionKeyProperty == null)
                    throw new InvalidOperationException(typeof(TProjection).Name + " has no key property " + name + ".");
            }
            return projectionKeyProperty;
        }
    }
}
