using System;
using System.Linq;
using System.Linq.Expressions;

namespace DevExpress.Mvvm.DataModel
{
    /// <summary>
    /// A query over one entity set of a unit of work. It is an ordinary IQueryable, so LINQ and the
    /// EF Core query extensions (Include, AsNoTracking, ...) apply to it directly.
    /// </summary>
    public interface IRepositoryQuery<TEntity> : IQueryable<TEntity> where TEntity : class
    {
    }

    /// <summary>
    /// A repository that only reads: a query over its entity set plus the unit of work it belongs to.
    /// </summary>
    public interface IReadOnlyRepository<TEntity> : IRepositoryQuery<TEntity> where TEntity : class
    {
        IUnitOfWork UnitOfWork { get; }
    }

    /// <summary>
    /// A repository over one entity set: find by key, add, remove, create, reload, and the entity's
    /// key read through the key expression the unit of work gives for the set.
    /// </summary>
    public interface IRepository<TEntity, TPrimaryKey> : IReadOnlyRepository<TEntity> where TEntity : class
    {
        /// <summary>The entity with this key, or null when there is none.</summary>
        TEntity Find(TPrimaryKey primaryKey);
        void Add(TEntity entity);
        void Remove(TEntity entity);
        /// <summary>A new entity, added to the set when add is true.</summary>
        TEntity Create(bool add = true);
        /// <summary>Reads the entity again from the store; null when it no longer exists there.</summary>
        TEntity Reload(TEntity entity);
        Expression<Func<TEntity, TPrimaryKey>> GetPrimaryKeyExpression { get; }
        TPrimaryKey GetPrimaryKey(TEntity entity);
        void SetPrimaryKey(TEntity entity, TPrimaryKey primaryKey);
        /// <summary>True when the entity's key holds a value other than the key type's default.</summary>
        bool HasPrimaryKey(TEntity entity);
    }

    /// <summary>
    /// The changes made through the repositories of one unit of work are saved together.
    /// </summary>
    public interface IUnitOfWork
    {
        /// <summary>Saves all changes; a store error is thrown as <see cref="DbException"/>.</summary>
        void SaveChanges();
        bool HasChanges();
    }

    public interface IUnitOfWorkFactory<TUnitOfWork> where TUnitOfWork : IUnitOfWork
    {
        TUnitOfWork CreateUnitOfWork();
    }

    /// <summary>
    /// A store error met while saving, with the message a view model shows to the user
    /// (Message) and a caption for the message box.
    /// </summary>
    public class DbException : Exception
    {
        public DbException(string errorMessage, string errorCaption, Exception innerException)
            : base(errorMessage, innerException)
        {
            ErrorCaption = errorCaption;
        }

        public string ErrorMessage { get { return Message; } }
        public string ErrorCaption { get; private set; }
    }
}
