using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DevExpress.Mvvm.DataModel
{
    /// <summary>
    /// A query (for instance a repository with a filter applied) handed on as an IRepositoryQuery;
    /// it runs on the provider of the query it wraps.
    /// </summary>
    public class RepositoryQuery<TEntity> : IRepositoryQuery<TEntity> where TEntity : class
    {
        private readonly IQueryable<TEntity> queryable;

        public RepositoryQuery(IQueryable<TEntity> queryable)
        {
            this.queryable = queryable;
        }

        Type IQueryable.ElementType { get { return queryable.ElementType; } }
        Expression IQueryable.Expression { get { return queryable.Expression; } }
        IQueryProvider IQueryable.Provider { get { return queryable.Provider; } }
        IEnumerator<TEntity> IEnumerable<TEntity>.GetEnumerator() { return queryable.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return queryable.GetEnumerator(); }
    }
}
