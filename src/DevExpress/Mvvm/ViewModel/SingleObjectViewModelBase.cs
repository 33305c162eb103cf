using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Mvvm.DataModel;

namespace DevExpress.Mvvm.ViewModel
{
    /// <summary>
    /// The detail screen of one entity: loads it by key (or creates a new one), saves and deletes it
    /// through its own unit of work, closes its document, and sends EntityMessage on save and delete so
    /// that the lists showing the entity stay in step. It also serves the look-up lists of its editors.
    /// </summary>
    public abstract class SingleObjectViewModelBase<TEntity, TPrimaryKey, TUnitOfWork> : ViewModelBase, IDocumentContent
        where TEntity : class
        where TUnitOfWork : IUnitOfWork
    {
        private readonly Func<TUnitOfWork, IRepository<TEntity, TPrimaryKey>> getRepositoryFunc;
        private readonly Func<TEntity, object> getEntityDisplayNameFunc;
        private readonly Dictionary<string, object> lookUpViewModels = new Dictionary<string, object>();
        private TEntity entity;
        private TEntity newEntity;
        private Action<TEntity> newEntityInitializer;
        private object title;

        protected SingleObjectViewModelBase(IUnitOfWorkFactory<TUnitOfWork> unitOfWorkFactory, Func<TUnitOfWork, IRepository<TEntity, TPrimaryKey>> getRepositoryFunc, Func<TEntity, object> getEntityDisplayNameFunc)
        {
            UnitOfWorkFactory = unitOfWorkFactory;
            this.getRepositoryFunc = getRepositoryFunc;
            this.getEntityDisplayNameFunc = getEntityDisplayNameFunc;
            UnitOfWork = unitOfWorkFactory.CreateUnitOfWork();
            if (!IsInDesignMode)
                Messenger.Default.Register<CloseAllMessage>(this, OnClosing);
        }

        protected IUnitOfWorkFactory<TUnitOfWork> UnitOfWorkFactory { get; private set; }
        protected TUnitOfWork UnitOfWork { get; private set; }
        protected IRepository<TEntity, TPrimaryKey> Repository { get { return getRepositoryFunc(UnitOfWork); } }

        /// <summary>The key of the entity last loaded or saved (the default value for a new entity).</summary>
        protected TPrimaryKey PrimaryKey { get; private set; }

        /// <summary>The name of the entity type, e.g. "client".</summary>
        protected string EntityDisplayName { get { return typeof(TEntity).Name; } }

        public TEntity Entity
        {
            get { return entity; }
            protected set
            {
                if (ReferenceEquals(entity, value))
                    return;
                entity = value;
                RaisePropertyChanged(nameof(Entity));
                OnEntityChanged();
            }
        }

        public object Title
        {
            get { return title; }
            protected set
            {
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        protected virtual void OnEntityChanged()
        {
            Title = GetTitle();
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

        /// <summary>Brings the title and the Entity bindings up to date after the entity changed in place.</summary>
        protected void Update()
        {
            Title = GetTitle();
            RaisePropertyChanged(nameof(Entity));
        }

        /// <summary>The entity type's name, followed by the entity's display text once it has a key.</summary>
        protected virtual string GetTitle()
        {
            if (Entity == null || IsNew() || getEntityDisplayNameFunc == null)
                return EntityDisplayName;
            return string.Format("{0} - {1}", EntityDisplayName, getEntityDisplayNameFunc(Entity));
        }

        /// <summary>True while the entity is one created here and not saved yet.</summary>
        public bool IsNew()
        {
            return Entity != null && (ReferenceEquals(Entity, newEntity) || !Repository.HasPrimaryKey(Entity));
        }

        /// <summary>
        /// The parameter the view model is opened with: a ViewModelInitInfo (its PrimaryKey, or none for
        /// a new entity, and its unit of work factory), a key, an initializer of a new entity, or null
        /// (a new entity).
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            if (IsInDesignMode)
                return;
            var initInfo = parameter as ViewModelInitInfo;
            if (initInfo != null)
            {
                var factory = initInfo.UnitOfWorkFactory as IUnitOfWorkFactory<TUnitOfWork>;
                if (factory != null && !ReferenceEquals(factory, UnitOfWorkFactory))
                {
                    UnitOfWorkFactory = factory;
                    UnitOfWork = factory.CreateUnitOfWork();
                }
                var primaryKey = initInfo.PrimaryKey != null ? ConvertKey(initInfo.PrimaryKey) : default(TPrimaryKey);
                if (!EqualityComparer<TPrimaryKey>.Default.Equals(primaryKey, default(TPrimaryKey)))
                    LoadEntityByKey(primaryKey);
                else
                    CreateAndInitializeEntity(null);
            }
            else if (parameter is TPrimaryKey)
                LoadEntityByKey((TPrimaryKey)parameter);
            else if (parameter is Action<TEntity>)
                CreateAndInitializeEntity((Action<TEntity>)parameter);
            else if (parameter == null && Entity == null)
                CreateAndInitializeEntity(null);
        }

        private static TPrimaryKey ConvertKey(object key)
        {
            if (key is TPrimaryKey)
                return (TPrimaryKey)key;
            var keyType = Nullable.GetUnderlyingType(typeof(TPrimaryKey)) ?? typeof(TPrimaryKey);
            return (TPrimaryKey)Convert.ChangeType(key, keyType, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A new entity in a new unit of work (pending changes of the old one are dropped).</summary>
        protected void CreateAndInitializeEntity(Action<TEntity> initializer)
        {
            newEntityInitializer = initializer;
            UnitOfWork = UnitOfWorkFactory.CreateUnitOfWork();
            var created = Repository.Create();
            if (initializer != null)
                initializer(created);
            newEntity = created;
            PrimaryKey = default(TPrimaryKey);
            Entity = created;
        }

        /// <summary>Reads the entity from a new unit of work (pending changes of the old one are dropped).</summary>
        protected void LoadEntityByKey(TPrimaryKey primaryKey)
        {
            UnitOfWork = UnitOfWorkFactory.CreateUnitOfWork();
            newEntity = null;
            PrimaryKey = primaryKey;
            var loaded = Repository.Find(primaryKey);
            if (ReferenceEquals(loaded, entity))
                OnEntityChanged();
            else
                Entity = loaded;
        }

        /// <summary>Reads the entity again (a new one is created again) and refreshes the look-up lists.</summary>
        protected void Reload()
        {
            if (Entity == null || IsNew())
                CreateAndInitializeEntity(newEntityInitializer);
            else
                LoadEntityByKey(Repository.GetPrimaryKey(Entity));
            RefreshLookUpCollections(true);
        }

        public void Save()
        {
            SaveCore();
        }

        public void SaveAndClose()
        {
            if (SaveCore())
                Close();
        }

        public void SaveAndNew()
        {
            if (SaveCore())
                CreateAndInitializeEntity(newEntityInitializer);
        }

        /// <summary>
        /// Saves the unit of work and reads the entity back by its key (so OnEntityChanged sees the
        /// saved entity). A store error is shown in a message box and gives false; on success
        /// OnEntitySaved sends the EntityMessage.
        /// </summary>
        protected virtual bool SaveCore()
        {
            if (Entity == null)
                return false;
            var isNewEntity = IsNew();
            var primaryKey = default(TPrimaryKey);
            try
            {
                OnBeforeEntitySaved(isNewEntity ? default(TPrimaryKey) : Repository.GetPrimaryKey(Entity), Entity, isNewEntity);
                UnitOfWork.SaveChanges();
                primaryKey = Repository.GetPrimaryKey(Entity);
                PrimaryKey = primaryKey;
                newEntity = null;
                LoadEntityByKey(primaryKey);
            }
            catch (DbException e)
            {
                ViewModelMessages.Show(this.GetService<IMessageBoxService>(), e.ErrorMessage, e.ErrorCaption, MessageButton.OK, MessageIcon.Error);
                return false;
            }
            RaisePropertyChanged(nameof(Entity));
            OnEntitySaved(primaryKey, Entity, isNewEntity);
            return true;
        }

        protected virtual void OnBeforeEntitySaved(TPrimaryKey primaryKey, TEntity entity, bool isNewEntity)
        {
        }

        protected virtual void OnEntitySaved(TPrimaryKey primaryKey, TEntity entity, bool isNewEntity = false)
        {
            Title = GetTitle();
            Messenger.Default.Send(new EntityMessage<TEntity, TPrimaryKey>(primaryKey, isNewEntity ? EntityMessageType.Added : EntityMessageType.Changed, this));
        }

        /// <summary>Asks for confirmation, deletes the entity and closes the document.</summary>
        public void Delete()
        {
            if (Entity == null)
                return;
            if (ViewModelMessages.Show(this.GetService<IMessageBoxService>(), "Voulez-vous vraiment supprimer cet enregistrement ?", "Confirmation", MessageButton.YesNo, MessageIcon.Question) != MessageResult.Yes)
                return;
            try
            {
                var deleted = Entity;
                var isNewEntity = IsNew();
                var primaryKey = Repository.GetPrimaryKey(deleted);
                Repository.Remove(deleted);
                UnitOfWork.SaveChanges();
                newEntity = null;
                if (!isNewEntity)
                    OnEntityDeleted(primaryKey, deleted);
            }
            catch (DbException e)
            {
                ViewModelMessages.Show(this.GetService<IMessageBoxService>(), e.ErrorMessage, e.ErrorCaption, MessageButton.OK, MessageIcon.Error);
                return;
            }
            Close();
        }

        protected virtual void OnEntityDeleted(TPrimaryKey primaryKey, TEntity entity)
        {
            Messenger.Default.Send(new EntityMessage<TEntity, TPrimaryKey>(primaryKey, EntityMessageType.Deleted, this));
        }

        /// <summary>Closes the document that shows this view model.</summary>
        public void Close()
        {
            if (DocumentOwner != null)
                DocumentOwner.Close(this, false);
        }

        /// <summary>Asks whether to save pending changes before all documents close.</summary>
        protected virtual void OnClosing(CloseAllMessage message)
        {
            if (message.Cancel || Entity == null || !UnitOfWork.HasChanges())
                return;
            var result = ViewModelMessages.Show(this.GetService<IMessageBoxService>(), "Enregistrer les modifications ?", EntityDisplayName, MessageButton.YesNoCancel, MessageIcon.Question);
            if (result == MessageResult.Cancel)
                message.Cancel = true;
            else if (result == MessageResult.Yes && !SaveCore())
                message.Cancel = true;
        }

        protected virtual void OnDestroy()
        {
            Messenger.Default.Unregister(this);
            lookUpViewModels.Clear();
        }

        /// <summary>Drops the look-up lists so that they are read again on next use.</summary>
        protected virtual void RefreshLookUpCollections(bool raisePropertyChanged)
        {
            var names = lookUpViewModels.Keys.ToList();
            lookUpViewModels.Clear();
            if (raisePropertyChanged)
            {
                foreach (var name in names)
                    RaisePropertyChanged(name);
            }
        }

        /// <summary>Called by the view when it is loaded.</summary>
        public virtual void OnLoaded()
        {
        }

        #region Look-up lists
        /// <summary>The look-up list of a property, named by the property expression (made once, on first use).</summary>
        protected IEntitiesViewModel<TLookUpEntity> GetLookUpEntitiesViewModel<TViewModel, TLookUpEntity, TLookUpEntityKey>(Expression<Func<TViewModel, IEntitiesViewModel<TLookUpEntity>>> propertyExpression, Func<TUnitOfWork, IRepository<TLookUpEntity, TLookUpEntityKey>> getRepositoryFunc, Func<IRepositoryQuery<TLookUpEntity>, IQueryable<TLookUpEntity>> projection = null)
            where TLookUpEntity : class
        {
            return GetLookUpProjectionsViewModel<TViewModel, TLookUpEntity, TLookUpEntity, TLookUpEntityKey>(propertyExpression, getRepositoryFunc, projection);
        }

        /// <summary>
        /// The same, for a property lambda whose view model type is not written out
        /// (x => x.LookUpclients).
        /// </summary>
        protected IEntitiesViewModel<TLookUpEntity> GetLookUpEntitiesViewModel<TLookUpEntity, TLookUpEntityKey>(Func<dynamic, IEntitiesViewModel<TLookUpEntity>> property, Func<TUnitOfWork, IRepository<TLookUpEntity, TLookUpEntityKey>> getRepositoryFunc, Func<IRepositoryQuery<TLookUpEntity>, IQueryable<TLookUpEntity>> projection = null)
            where TLookUpEntity : class
        {
            return GetLookUpViewModel<TLookUpEntity, TLookUpEntity, TLookUpEntityKey>(DynamicMemberName.Of(property), getRepositoryFunc, projection);
        }

        protected IEntitiesViewModel<TLookUpProjection> GetLookUpProjectionsViewModel<TViewModel, TLookUpEntity, TLookUpProjection, TLookUpEntityKey>(Expression<Func<TViewModel, IEntitiesViewModel<TLookUpProjection>>> propertyExpression, Func<TUnitOfWork, IRepository<TLookUpEntity, TLookUpEntityKey>> getRepositoryFunc, Func<IRepositoryQuery<TLookUpEntity>, IQueryable<TLookUpProjection>> projection)
            where TLookUpEntity : class
            where TLookUpProjection : class
        {
            return GetLookUpViewModel<TLookUpEntity, TLookUpProjection, TLookUpEntityKey>(GetPropertyName(propertyExpression), getRepositoryFunc, projection);
        }

        protected IEntitiesViewModel<TLookUpProjection> GetLookUpProjectionsViewModel<TLookUpEntity, TLookUpProjection, TLookUpEntityKey>(Func<dynamic, IEntitiesViewModel<TLookUpProjection>> property, Func<TUnitOfWork, IRepository<TLookUpEntity, TLookUpEntityKey>> getRepositoryFunc, Func<IRepositoryQuery<TLookUpEntity>, IQueryable<TLookUpProjection>> projection)
            where TLookUpEntity : class
            where TLookUpProjection : class
        {
            return GetLookUpViewModel<TLookUpEntity, TLookUpProjection, TLookUpEntityKey>(DynamicMemberName.Of(property), getRepositoryFunc, projection);
        }

        private IEntitiesViewModel<TLookUpProjection> GetLookUpViewModel<TLookUpEntity, TLookUpProjection, TLookUpEntityKey>(string key, Func<TUnitOfWork, IRepository<TLookUpEntity, TLookUpEntityKey>> getRepositoryFunc, Func<IRepositoryQuery<TLookUpEntity>, IQueryable<TLookUpProjection>> projection)
            where TLookUpEntity : class
            where TLookUpProjection : class
        {
            object lookUp;
            if (!lookUpViewModels.TryGetValue(key, out lookUp))
            {
                lookUp = new LookUpEntitiesViewModel<TLookUpEntity, TLookUpProjection, TLookUpEntityKey, TUnitOfWork>(UnitOfWorkFactory, getRepositoryFunc, projection);
                lookUpViewModels[key] = lookUp;
            }
            return (IEntitiesViewModel<TLookUpProjection>)lookUp;
        }

        private static string GetPropertyName(LambdaExpression expression)
        {
            var body = expression.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            return ((MemberExpression)body).Member.Name;
        }
        #endregion

        #region IDocumentContent
        public IDocumentOwner DocumentOwner { get; set; }
        object IDocumentContent.Title { get { return Title; } }

        void IDocumentContent.OnClose(CancelEventArgs e)
        {
            var message = new CloseAllMessage();
            OnClosing(message);
            e.Cancel = message.Cancel;
        }

        void IDocumentContent.OnDestroy()
        {
            OnDestroy();
        }
        #endregion
    }
}
