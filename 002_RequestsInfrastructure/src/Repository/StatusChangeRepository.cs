/*
 * Reads and stages changes to StatusChange entities on the shared RequestsContext. A single change
 * is fetched tracked by id. All changes for one request are returned as an untracked query that
 * loads each change's Status and Request. Create, Update and Delete only mark entities, so they
 * persist only when the context exposed as UnitOfWork saves.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.Repository
{
    public class StatusChangeRepository : IStatusChangeRepository
    {
        private readonly RequestsContext _context;

        public IUnitOfWork UnitOfWork => _context;

        public StatusChangeRepository(RequestsContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }
        
        /// <summary>
        /// No Include here, so this query does not load Status or Request. The result is null when
        /// no change has that id.
        /// </summary>
        public async Task<StatusChange> GetAsync(Guid Id)
        {
            return await
                _context.StatusChanges.FirstOrDefaultAsync(x => x.StatusChangeId == Id);
        }
        
        public IQueryable<StatusChange> GetStatusChanges(Guid requestId)
        {
            // Both Include calls load navigations for every matched row, and because the query is
            // untracked, edits to these objects are not saved.
            return _context.StatusChanges
                .Include(x => x.Status)
                .Where(x => x.RequestId == requestId)
                .Include(x => x.Request)
                .AsNoTracking();
        }
        
        public async Task<Guid> Create(StatusChange entity)
        {
            await _context.StatusChanges.AddAsync(entity);

            // The id is read after AddAsync, so it reflects the entity as tracked, not a stored
            // row.
            return entity.StatusChangeId;
        }

        public void Update(StatusChange entity)
        {
            _context.Update(entity);
        }

        public void Delete(StatusChange entity)
        {
            _context.Remove(entity);
        }

        public T OriginalValues<T>(T t) where T : class
        {
            // Compare with CurrentValues to see what changed since the entity was loaded or
            // attached.
            return _context.Entry(t).OriginalValues.ToObject() as T;
        }

        public T CurrentValues<T>(T t) where T : class
        {
            return _context.Entry(t).CurrentValues.ToObject() as T;
        }
    }
}
