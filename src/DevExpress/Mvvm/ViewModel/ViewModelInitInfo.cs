using System.Collections.ObjectModel;

namespace DevExpress.Mvvm.ViewModel
{
    /// <summary>
    /// How a view model gets its unit of work. The names are the ones the program's screens pass;
    /// every policy gives the view model its own unit of work from its factory (the screens pass
    /// UnitOfWorkFactory = null and open each document on its own context).
    /// </summary>
    public enum UnitOfWorkPolicy
    {
        Default = 0,
        Individual,
        Auto,
        CallingInstance,
        ConsumeExisting,
        Create,
        CreateNew,
        CreateOrJoin,
        CreateOwn,
        CreateStandaloneUow,
        DedicatedUnitOfWork,
        Developer,
        DoNotCreate,
        ExistingOrNew,
        Explicit,
        Inherit,
        Isolated,
        Never,
        NoFoundOrNotUnitOfWorkSource,
        None,
        One,
        Own,
        OwnScopedContext,
        PerChildViewModel,
        PrivateUnitOfWork,
        ReadWrite,
        RegisterAsCurrent,
        Reuse,
        ReuseCurrentOrCreateNew,
        ReuseExistingOrCreateNew,
        ReuseSingleUnitOfWork,
        TryUseOrCreate,
        Undefined,
        UseAncestorOrCreate,
        UseConfiguredUnitOfWorkFactory,
        UseCurrent,
        UseExisting,
        UseLinkedOrCreateNew,
        UseOwnUnitOfWork,
        UseParent,
        UseParentUnitOfWork,
        UseParentViewModelUnitOfWork,
        UseSharedUnitOfWork,
        UseSingleGlobalUnitOfWork,
        UseViewModelUow
    }

    /// <summary>
    /// The parameter a single-object view model is opened with: the key of the entity to load (none:
    /// a new entity), and optionally the unit of work factory to use.
    /// </summary>
    public class ViewModelInitInfo
    {
        public object PrimaryKey { get; set; }
        public UnitOfWorkPolicy UnitOfWorkPolicy { get; set; }
        /// <summary>An IUnitOfWorkFactory of the view model's unit of work type, or null for its own.</summary>
        public object UnitOfWorkFactory { get; set; }
        public bool IsSharedTreeRoot { get; set; }
    }

    /// <summary>A list of entities (or projections) a view binds to, e.g. a look-up editor's items.</summary>
    public interface IEntitiesViewModel<TEntity> where TEntity : class
    {
        ObservableCollection<TEntity> Entities { get; }
    }

    public enum EntityMessageType { Added, Deleted, Changed }

    /// <summary>
    /// Sent through Messenger.Default when an entity is saved or deleted, so that the lists showing it
    /// stay in step.
    /// </summary>
    public class EntityMessage<TEntity, TPrimaryKey>
    {
        public EntityMessage(TPrimaryKey primaryKey, EntityMessageType messageType, object sender = null)
        {
            PrimaryKey = primaryKey;
            MessageType = messageType;
            Sender = sender;
        }

        public TPrimaryKey PrimaryKey { get; private set; }
        public EntityMessageType MessageType { get; private set; }
        public object Sender { get; private set; }
    }

    /// <summary>
    /// Sent when all documents are about to close; a document with unsaved changes may set Cancel.
    /// </summary>
    public class CloseAllMessage
    {
        public bool Cancel { get; set; }
    }
}
