/*
 * Wraps one CALDAVIKContext in generic read, insert, delete and update methods, and is exported
 * through MEF both as IRepository and as its own type. Reads go through AsNoTracking and return
 * materialized lists, so the returned entities are detached, and later edits to them are not saved
 * unless passed back to Update. Each write calls SaveChanges at once, so every insert, delete or
 * update is its own save. The context lives as long as the repository, so entities tracked by
 * earlier writes stay in it, which is why Update detaches the tracked copy first.
 */
using Caliburn.Micro;
using ValnoDor.Models.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace ValnoDor.DAL
{
    [Export(typeof(IRepository))]
    [Export(typeof(Repository))]
    public class Repository : IRepository
    {
        /// <summary>
        /// Created once in the constructor and shared by every method of this instance.
        /// </summary>
        internal CALDAVIKContext _context;

        [ImportingConstructor]
        public Repository()
        {
            _context = new CALDAVIKContext();
        }

        /// <summary>
        /// Looks the row up by EntityBase.Id and returns null when no row has that id.
        /// </summary>
        public virtual TEntity Get<TEntity>(int id) where TEntity : EntityBase
        {
            return _context.Set<TEntity>().AsNoTracking().FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// includeProperties is a comma-separated list of navigation paths: "A,B.C" gives two
        /// Include calls. Empty entries from stray commas are dropped, and the default empty string
        /// adds none.
        /// </summary>
        public virtual IEnumerable<TEntity> Get<TEntity>(
            Expression<Func<TEntity, bool>> filter = null, string includeProperties = "") where TEntity : class
        {
            IQueryable<TEntity> query = _context.Set<TEntity>().AsNoTracking();

            if (filter != null)
            {
                query = query.Where(filter);
            }
            
            foreach (var includeProperty in includeProperties.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries))
            {
                query = query.Include(includeProperty);
            }

            // ToList runs the query now, while the context is alive, and returns a fully loaded
            // list.
            return query.ToList();
        }

        /// <summary>
        /// Works like the string overload, but navigation paths are given as lambdas, so a
        /// misspelled property fails at compile time instead of at query time.
        /// </summary>
        public virtual IEnumerable<TEntity> Get<TEntity>(Expression<Func<TEntity, bool>> filter = null,
            params Expression<Func<TEntity, object>>[] includeProperties) where TEntity : class
        {
            IQueryable<TEntity> query = _context.Set<TEntity>().AsNoTracking();

            if (filter != null)
            {
                query = query.Where(filter);
            }

            foreach (var includeProperty in includeProperties)
            {
                query = query.Include(includeProperty);
            }

            return query.ToList();
        }

        /// <summary>
        /// Paged read that filters, adds includes, sorts by orderBy, skips skip rows and takes
        /// take. With take 20 and skip 40 it returns rows 41 to 60 of the sorted result. Without
        /// orderBy, skip and take are not applied and every matching row is returned.
        /// </summary>
        public IEnumerable<TEntity> Get<TEntity, TKey>(Expression<Func<TEntity, bool>> filter = null,
            Expression<Func<TEntity, TKey>> orderBy = null, bool desc = false, int take = 20, int skip = 0,
            string includeProperties = "") where TEntity : class
        {
            IQueryable<TEntity> query = _context.Set<TEntity>().AsNoTracking();

            if (filter != null)
            {
                query = query.Where(filter);
            }

            foreach (var includeProperty in includeProperties.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries))
            {
                query = query.Include(includeProperty);
            }

            if (orderBy != null)
                query = desc
                    ? query.OrderByDescending(orderBy).Skip(skip).Take(take)
                    : query.OrderBy(orderBy).Skip(skip).Take(take);

            return query.ToList();
        }

        /// <summary>
        /// Follows the same paging rules as the overload above, with lambda includes.
        /// </summary>
        public IEnumerable<TEntity> Get<TEntity, TKey>(Expression<Func<TEntity, bool>> filter = null,
            Expression<Func<TEntity, TKey>> orderBy = null, bool desc = false, int take = 20, int skip = 0,
            params Expression<Func<TEntity, object>>[] includeProperties) where TEntity : class
        {
            IQueryable<TEntity> query = _context.Set<TEntity>().AsNoTracking();

            if (filter != null)
            {
                query = query.Where(filter);
            }

            foreach (var includeProperty in includeProperties)
            {
                query = query.Include(includeProperty);
            }

            if (orderBy != null)
                query = desc
                    ? query.OrderByDescending(orderBy).Skip(skip).Take(take)
                    : query.OrderBy(orderBy).Skip(skip).Take(take);

            return query.ToList();
        }

        /// <summary>
        /// Adds and saves at once. The returned object is the same instance, with any
        /// store-generated key filled in by SaveChanges, and it stays tracked by the context.
        /// </summary>
        public virtual TEntity Insert<TEntity>(TEntity entity) where TEntity : class
        {
            _context.Set<TEntity>().Add(entity);
            _context.SaveChanges();
            return entity;
        }

        /// <summary>
        /// All entities are added before one SaveChanges call, so they are written together in one
        /// transaction.
        /// </summary>
        public virtual void Insert<TEntity>(IEnumerable<TEntity> entities) where TEntity : class
        {
            var entitySet = _context.Set<TEntity>();
            foreach (var entity in entities)
            {
                entitySet.Add(entity);
            }

            _context.SaveChanges();
        }

        public virtual void Delete<TEntity>(int id) where TEntity : class
        {
            // Find returns null for a missing id, which leaves nothing to delete.
            TEntity entityToDelete = _context.Set<TEntity>().Find(id);
            if (entityToDelete == null) return;
            Delete(entityToDelete);
            _context.SaveChanges();
        }

        public virtual void Delete<TEntity>(TEntity entityToDelete) where TEntity : class
        {
            // An object from an AsNoTracking read is detached, and Remove needs a tracked entity,
            // so it is attached first.
            if (_context.Entry(entityToDelete).State == EntityState.Detached)
            {
                _context.Set<TEntity>().Attach(entityToDelete);
            }

            _context.Set<TEntity>().Remove(entityToDelete);
            _context.SaveChanges();
        }

        /// <summary>
        /// Replaces the stored row with the given object as a whole, so every property is written
        /// and any the caller left at its default overwrites the stored value. Find returns the
        /// tracked copy with the same key or loads it. That copy is detached first, because the
        /// context cannot track two objects with one key and marking entityToUpdate Modified would
        /// otherwise fail.
        /// </summary>
        public virtual void Update<TEntity>(TEntity entityToUpdate) where TEntity : EntityBase
        {
            var old = _context.Set<TEntity>().Find(entityToUpdate.Id);
            _context.Entry(old).State = EntityState.Detached;
            _context.Entry(entityToUpdate).State = EntityState.Modified;
            _context.SaveChanges();
        }


        /// <summary>
        /// Changes the tracked row loaded by the filter, so properties that dto lacks keep their
        /// stored values, unlike Update(TEntity), which writes every column.
        /// </summary>
        public virtual void Update<TEntity>(object dto, Expression<Func<TEntity, bool>> currentEntityFilter) where TEntity : class
        {
            var old = _context.Set<TEntity>().FirstOrDefault(currentEntityFilter);
            // Copies only properties whose names match onto the tracked row. Does nothing if the
            // filter matches nothing.
            if (old == null) return;
            _context.Entry(old).CurrentValues.SetValues(dto);
            _context.SaveChanges();
        }
    }
}
