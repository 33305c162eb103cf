/*
 * Keeps one repository per entity type in memory, created on the first GetRepository call for that
 * type and handed back on every later call, so all callers asking for the same type share one
 * list. Each repository compiles its primary-key expression once and uses the compiled delegate
 * for Find, GetPrimaryKey and HasPrimaryKey. Queries run on the list through LINQ to Objects.
 * SaveChanges does nothing and HasChanges always reports false, so nothing is ever pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DevExpress.Mvvm.DataModel.DesignTime
{
    /// <summary>
    /// A unit of work held in memory, for the designer: each repository is a list of the entities
    /// added to it; nothing is read from or written to a database.
    /// </summary>
    public class DesignTimeUnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// Keyed by the entity type alone, so the key expression given on the first call for a type
        /// is the one its repository keeps, and expressions passed on later calls are ignored.
        /// </summary>
        private readonly Dictionary<Type, object> repositories = new Dictionary<Type, object>();

        void IUnitOfWork.SaveChanges() { }

        bool IUnitOfWork.HasChanges() { return false; }

        protected IRepository<TEntity, TPrimaryKey> GetRepository<TEntity, TPrimaryKey>(Expression<Func<TEntity, TPrimaryKey>> getPrimaryKeyExpression)
            where TEntity : class
        {
            object repository;
            if (!repositories.TryGetValue(typeof(TEntity), out repository))
            {
                // On a miss the repository is created with this unit of work as its owner and
                // stored, so the next request for the type returns this same instance.
                repository = new DesignTimeRepository<TEntity, TPrimaryKey>(this, getPrimaryKeyExpression);
                repositories[typeof(TEntity)] = repository;
            }
            return (IRepository<TEntity, TPrimaryKey>)repository;
        }
    }

    /// <summary>An in-memory repository: a list queried through LINQ to Objects.</summary>
    public class DesignTimeRepository<TEntity, TPrimaryKey> : IRepository<TEntity, TPrimaryKey> where TEntity : class
    {
        private readonly List<TEntity> entities = new List<TEntity>();
        private readonly Func<TEntity, TPrimaryKey> getPrimaryKey;

        public DesignTimeRepository(IUnitOfWork unitOfWork, Expression<Func<TEntity, TPrimaryKey>> getPrimaryKeyExpression)
        {
            UnitOfWork = unitOfWork;
            GetPrimaryKeyExpression = getPrimaryKeyExpression;
            // Compiled once here so lookups do not recompile the expression for every entity; the
            // expression itself is kept because SetPrimaryKey reads its body.
            getPrimaryKey = getPrimaryKeyExpression.Compile();
        }

        public IUnitOfWork UnitOfWork { get; private set; }
        public Expression<Func<TEntity, TPrimaryKey>> GetPrimaryKeyExpression { get; private set; }

        /// <summary>
        /// A new IQueryable over the live list on each access, so a query also sees entities added
        /// after an earlier query was built.
        /// </summary>
        private IQueryable<TEntity> Queryable { get { return entities.AsQueryable(); } }
        Type IQueryable.ElementType { get { return Queryable.ElementType; } }
        Expression IQueryable.Expression { get { return Queryable.Expression; } }
        IQueryProvider IQueryable.Provider { get { return Queryable.Provider; } }
        IEnumerator<TEntity> IEnumerable<TEntity>.GetEnumerator() { return entities.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return entities.GetEnumerator(); }

        public TEntity Find(TPrimaryKey primaryKey)
        {
            // A linear scan using the default equality comparer on the key; it returns null when
            // nothing matches and the first one added when several share a key.
            return entities.FirstOrDefault(e => EqualityComparer<TPrimaryKey>.Default.Equals(getPrimaryKey(e), primaryKey));
        }

        public void Add(TEntity entity) { entities.Add(entity); }
        public void Remove(TEntity entity) { entities.Remove(entity); }

        public TEntity Create(bool add = true)
        {
            // Activator throws if TEntity has no public parameterless constructor.
            var entity = Activator.CreateInstance<TEntity>();
            if (add)
                entities.Add(entity);
            return entity;
        }

        /// <summary>
        /// There is no store to reload from, so the same instance comes back unchanged.
        /// </summary>
        public TEntity Reload(TEntity entity) { return entity; }
        public TPrimaryKey GetPrimaryKey(TEntity entity) { return getPrimaryKey(entity); }

        public void SetPrimaryKey(TEntity entity, TPrimaryKey primaryKey)
        {
            // Only a body of the form e => e.Property can be written: a field, a conversion or any
            // other body leaves the entity unchanged and raises no error.
            var member = GetPrimaryKeyExpression.Body as MemberExpression;
            var property = member != null ? member.Member as System.Reflection.PropertyInfo : null;
            if (property != null)
                property.SetValue(entity, primaryKey);
        }

        public bool HasPrimaryKey(TEntity entity)
        {
            // An entity has no key while its key equals the type default, for example 0 for an int
            // key or null for a string key.
            return !EqualityComparer<TPrimaryKey>.Default.Equals(GetPrimaryKey(entity), default(TPrimaryKey));
        }
    }
}
