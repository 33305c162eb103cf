/*
 * Defines a typed view model for entity collections whose constructor passes the unit-of-work
 * factory, repository selector, projection and unit-of-work policy straight to the DevExpress
 * EntitiesViewModelBase.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using System;
using System.Linq;

namespace Galvalia.Common
{
    public abstract class EntitiesViewModel<TEntity, TProjection, TUnitOfWork> : EntitiesViewModelBase<TEntity, TProjection, TUnitOfWork>
        where TEntity : class
        where TProjection : class
        where TUnitOfWork : IUnitOfWork {
        /// <summary>
        /// The projection function turns the repository query into an IQueryable of TProjection, so
        /// a derived view model can expose a shaped or filtered view rather than raw entities.
        /// </summary>
        protected EntitiesViewModel(IUnitOfWorkFactory<TUnitOfWork> unitOfWorkFactory,
            Func<TUnitOfWork, IReadOnlyRepository<TEntity>> getRepositoryFunc,
            Func<IRepositoryQuery<TEntity>, IQueryable<TProjection>> projection, UnitOfWorkPolicy unitOfWorkPolicy)
            : base(unitOfWorkFactory, getRepositoryFunc, projection, unitOfWorkPolicy) { }
    }
}
