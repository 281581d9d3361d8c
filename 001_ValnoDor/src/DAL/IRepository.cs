/*
 * Generic data-access contract. It offers get by int id for EntityBase types, filtered queries
 * with eager loading named by a string or by expressions, ordered paged queries, inserts, updates
 * and deletes. Filters, orderings and includes are expression trees rather than delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ValnoDor.Models.Entities;

namespace ValnoDor.DAL
{
    public interface IRepository
    {
        TEntity Get<TEntity>(int id) where TEntity : EntityBase;
        IEnumerable<TEntity> Get<TEntity>(Expression<Func<TEntity, bool>> filter = null, string includeProperties = "") where TEntity : class;

        IEnumerable<TEntity> Get<TEntity>(Expression<Func<TEntity, bool>> filter = null,
            params Expression<Func<TEntity, object>>[] includeProperties) where TEntity : class;

        /// <summary>
        /// Paged form: by default it skips 0 rows, takes 20 and sorts ascending unless desc is set;
        /// the third page of 20 is skip 40, take 20.
        /// </summary>
        IEnumerable<TEntity> Get<TEntity, TKey>(Expression<Func<TEntity, bool>> filter = null,
            Expression<Func<TEntity, TKey>> orderBy = null,
            bool desc = false, int take = 20, int skip = 0,
            string includeProperties = "") where TEntity : class;

        /// <summary>
        /// Same paging, but with includes given as expressions; because params must come last, it
        /// cannot also take the string form.
        /// </summary>
        IEnumerable<TEntity> Get<TEntity, TKey>(Expression<Func<TEntity, bool>> filter = null,
            Expression<Func<TEntity, TKey>> orderBy = null,
            bool desc = false, int take = 20, int skip = 0,
            params Expression<Func<TEntity, object>>[] includeProperties) where TEntity : class;
        TEntity Insert<TEntity>(TEntity entity) where TEntity : class;
        void Insert<TEntity>(IEnumerable<TEntity> entities) where TEntity : class;
        /// <summary>
        /// Update by entity requires EntityBase, whereas the dto overload finds its target by a
        /// filter and accepts any class.
        /// </summary>
        void Update<TEntity>(TEntity entityToUpdate) where TEntity : EntityBase;

        void Update<TEntity>(object dto, Expression<Func<TEntity, bool>> currentEntityFilter) where TEntity : class;

        /// <summary>
        /// Delete by int id accepts any class, unlike Get by id, which requires EntityBase.
        /// </summary>
        void Delete<TEntity>(int id) where TEntity : class;
        void Delete<TEntity>(TEntity entityToDelete) where TEntity : class;
    }
}
