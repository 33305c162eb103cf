using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Xpf.Native.OrmMeta.EF7;
using Microsoft.EntityFrameworkCore;

namespace DevExpress.Mvvm.DataModel.EFCore
{
    /// <summary>
    /// A unit of work over one EF Core context, created on first use from the factory. Each entity set
    /// is reached through one repository (made once per entity type); SaveChanges saves the changes
    /// of all of them and turns EF Core's update errors into <see cref="DbException"/>.
    /// </summary>
    public abstract class DbUnitOfWork<TContext> : IUnitOfWork, IDisposable where TContext : DbContext
    {
        private readonly Lazy<TContext> context;
        private readonly Dictionary<Type, object> repositories = new Dictionary<Type, object>();

        protected DbUnitOfWork(Func<TContext> contextFactory)
        {
            context = new Lazy<TContext>(contextFactory);
        }

        public TContext Context { get { return context.Value; } }

        void IUnitOfWork.SaveChanges()
        {
            try
            {
                Context.SaveChanges();
            }
            catch (DbUpdateException e)
            {
                throw DbExceptionsConverter.Convert(e);
            }
            catch (ValidationException e)
            {
                throw DbExceptionsConverter.Convert(e);
            }
        }

        bool IUnitOfWork.HasChanges()
        {
            return Context.ChangeTracker.HasChanges();
        }

        protected IRepository<TEntity, TPrimaryKey> GetRepository<TEntity, TPrimaryKey>(Func<TContext, DbSet<TEntity>> dbSetAccessor, Expression<Func<TEntity, TPrimaryKey>> getPrimaryKeyExpression)
            where TEntity : class
        {
            object repository;
            if (!repositories.TryGetValue(typeof(TEntity), out repository))
            {
                repository = new DbRepository<TEntity, TPrimaryKey, TContext>(this, dbSetAccessor, getPrimaryKeyExpression);
                repositories[typeof(TEntity)] = repository;
            }
            return (IRepository<TEntity, TPrimaryKey>)repository;
        }

        public void Dispose()
        {
            if (context.IsValueCreated)
                context.Value.Dispose();
        }
    }

    /// <summary>
    /// A query over the context's set; Provider and Expression are EF Core's own, so every LINQ
    /// operator and EF Core extension runs as an EF Core query.
    /// </summary>
    public class DbRepositoryQuery<TEntity> : IRepositoryQuery<TEntity> where TEntity : class
    {
        private readonly Lazy<IQueryable<TEntity>> queryable;

        public DbRepositoryQuery(Func<IQueryable<TEntity>> getQueryable)
        {
            queryable = new Lazy<IQueryable<TEntity>>(getQueryable);
        }

        protected IQueryable<TEntity> Queryable { get { return queryable.Value; } }

        Type IQueryable.ElementType { get { return Queryable.ElementType; } }
        Expression IQueryable.Expression { get { return Queryable.Expression; } }
        IQueryProvider IQueryable.Provider { get { return Queryable.Provider; } }
        IEnumerator<TEntity> IEnumerable<TEntity>.GetEnumerator() { return Queryable.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return Queryable.GetEnumerator(); }
    }

    /// <summary>
    /// A repository over one DbSet of the unit of work's context.
    /// </summary>
    public class DbRepository<TEntity, TPrimaryKey, TContext> : DbRepositoryQuery<TEntity>, IRepository<TEntity, TPrimaryKey>
        where TEntity : class
        where TContext : DbContext
    {
        private readonly DbUnitOfWork<TContext> unitOfWork;
        private readonly Func<TContext, DbSet<TEntity>> dbSetAccessor;
        private readonly Expression<Func<TEntity, TPrimaryKey>> getPrimaryKeyExpression;
        private readonly Func<TEntity, TPrimaryKey> getPrimaryKey;

        public DbRepository(DbUnitOfWork<TContext> unitOfWork, Func<TContext, DbSet<TEntity>> dbSetAccessor, Expression<Func<TEntity, TPrimaryKey>> getPrimaryKeyExpression)
            : base(() => dbSetAccessor(unitOfWork.Context))
        {
            this.unitOfWork = unitOfWork;
            this.dbSetAccessor = dbSetAccessor;
            this.getPrimaryKeyExpression = getPrimaryKeyExpression;
            getPrimaryKey = getPrimaryKeyExpression.Compile();
        }

        protected TContext Context { get { return unitOfWork.Context; } }
        protected DbSet<TEntity> DbSet { get { return dbSetAccessor(Context); } }

        public IUnitOfWork UnitOfWork { get { return unitOfWork; } }
        public Expression<Func<TEntity, TPrimaryKey>> GetPrimaryKeyExpression { get { return getPrimaryKeyExpression; } }

        /// <summary>
        /// Looks among the tracked entities first (so a just-added or changed entity is found as it
        /// stands), then asks the store by the key expression (so keyless views work too).
        /// </summary>
        public TEntity Find(TPrimaryKey primaryKey)
        {
            var comparer = EqualityComparer<TPrimaryKey>.Default;
            var tracked = Context.ChangeTracker.Entries<TEntity>()
                .Where(e => e.State != EntityState.Deleted && e.State != EntityState.Detached)
                .Select(e => e.Entity)
                .FirstOrDefault(e => comparer.Equals(getPrimaryKey(e), primaryKey));
            if (tracked != null)
                return tracked;
            return DbSet.Where(KeyEquals(primaryKey)).FirstOrDefault();
        }

        public void Add(TEntity entity)
        {
            DbSet.Add(entity);
        }

        public void Remove(TEntity entity)
        {
            DbSet.Remove(entity);
        }

        public TEntity Create(bool add = true)
        {
            var entity = Activator.CreateInstance<TEntity>();
            if (add)
                DbSet.Add(entity);
            return entity;
        }

        /// <summary>
        /// A tracked entity is read again from the store (its own instance is kept, with the stored
        /// values); a detached one is found by its key. Null when the row no longer exists.
        /// </summary>
        public TEntity Reload(TEntity entity)
        {
            if (entity == null)
                return null;
            var entry = Context.Entry(entity);
            if (entry.State == EntityState.Added)
                return entity;
            if (entry.State == EntityState.Detached)
                return Find(GetPrimaryKey(entity));
            entry.Reload();
            return entry.State == EntityState.Detached ? null : entity;
        }

        public TPrimaryKey GetPrimaryKey(TEntity entity)
        {
            return getPrimaryKey(entity);
        }

        public void SetPrimaryKey(TEntity entity, TPrimaryKey primaryKey)
        {
            var member = getPrimaryKeyExpression.Body as MemberExpression;
            if (member == null && getPrimaryKeyExpression.Body is UnaryExpression unary)
                member = unary.Operand as MemberExpression;
            var property = member != null ? member.Member as System.Reflection.PropertyInfo : null;
            if (property == null)
                throw new NotSupportedException("The key of " + typeof(TEntity).Name + " is not a property.");
            property.SetValue(entity, primaryKey);
        }

        public bool HasPrimaryKey(TEntity entity)
        {
            return !EqualityComparer<TPrimaryKey>.Default.Equals(GetPrimaryKey(entity), default(TPrimaryKey));
        }

        private Expression<Func<TEntity, bool>> KeyEquals(TPrimaryKey primaryKey)
        {
            Expression<Func<TPrimaryKey>> keyValue = () => primaryKey;
            var body = Expression.Equal(getPrimaryKeyExpression.Body, keyValue.Body);
            return Expression.Lambda<Func<TEntity, bool>>(body, getPrimaryKeyExpression.Parameters);
        }
    }

    /// <summary>
    /// A unit of work factory that calls the given function for each new unit of work.
    /// </summary>
    public class DbUnitOfWorkFactory<TUnitOfWork> : IUnitOfWorkFactory<TUnitOfWork> where TUnitOfWork : IUnitOfWork
    {
        private readonly Func<TUnitOfWork> createUnitOfWork;

        public DbUnitOfWorkFactory(Func<TUnitOfWork> createUnitOfWork)
        {
            this.createUnitOfWork = createUnitOfWork;
        }

        public TUnitOfWork CreateUnitOfWork()
        {
            return createUnitOfWork();
        }
    }

    /// <summary>
    /// Turns EF Core's update and validation errors into the message the view models show: the store's
    /// own message (e.g. the PostgreSQL constraint that failed) and the records concerned.
    /// </summary>
    public static class DbExceptionsConverter
    {
        public static DbException Convert(DbUpdateException exception)
        {
            var lines = new List<string>();
            var root = exception.GetBaseException();
            lines.Add(root != null && root != exception ? root.Message : exception.Message);
            try
            {
                var entries = DbUpdateExceptionRuntimeWrapper.Wrap(exception).Entries;
                foreach (var entry in entries)
                {
                    var entityType = entry.Metadata;
                    lines.Add(string.Format("{0} ({1})", entityType != null ? entityType.ClrType.Name : entry.Entity.GetType().Name, entry.State));
                }
            }
            catch (Exception)
            {
                // The entries are extra detail only; the store's message is enough without them.
            }
            var caption = exception is DbUpdateConcurrencyException ? "Erreur de mise à jour (accès concurrent)" : "Erreur de mise à jour";
            return new DbException(string.Join(Environment.NewLine, lines), caption, exception);
        }

        public static DbException Convert(ValidationException exception)
        {
            return new DbException(exception.Message, "Erreur de validation", exception);
        }
    }
}
