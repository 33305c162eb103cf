using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using System;
using System.Linq;

namespace Galvalia.Common
{
    /// <summary>
    /// List screen whose rows are the entities themselves (no separate projection type); the
    /// projection, when given, only filters or orders them.
    /// </summary>
    public class CollectionViewModel<TEntity, TPrimaryKey, TUnitOfWork> : CollectionViewModel<TEntity, TEntity, TPrimaryKey, TUnitOfWork>
        where TEntity : class
        where TUnitOfWork : IUnitOfWork
    {
        protected CollectionViewModel(IUnitOfWorkFactory<TUnitOfWork> unitOfWorkFactory, Func<TUnitOfWork, IRepository<TEntity, TPrimaryKey>> getRepositoryFunc, Func<IRepositoryQuery<TEntity>, IQueryable<TEntity>> projection = null, Action<TEntity> newEntityInitializer = null, Func<bool> canCreateNewEntity = null, bool ignoreSelectEntityMessage = false, UnitOfWorkPolicy unitOfWorkPolicy = UnitOfWorkPolicy.Individual)
            : base(unitOfWorkFactory, getRepositoryFunc, projection, newEntityInitializer, canCreateNewEntity, ignoreSelectEntityMessage, unitOfWorkPolicy)
        {
        }
    }
}
