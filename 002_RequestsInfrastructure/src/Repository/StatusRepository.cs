/*
 * Read-only access to Status rows on RequestsContext, with no methods that add, change or remove
 * one. Callers get the first open status, a single status by id, or the full list as an untracked
 * query.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.Repository
{
    public class StatusRepository : IStatusRepository
    {
        private readonly RequestsContext _context;

        public IUnitOfWork UnitOfWork => _context;

        public StatusRepository(RequestsContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// With no OrderBy, which open status is returned is not fixed when several exist. The
        /// result is null if none is open.
        /// </summary>
        public async Task<Status> GetOpenStatus()
        {
            return await _context.Statuses
                .FirstOrDefaultAsync(x => !x.IsClosed);
        }

        public IQueryable<Status> GetStatuses()
        {
            return _context.Statuses.AsNoTracking();
        }

        /// <summary>
        /// Synchronous and tracked, unlike the other reads. Returns null when the id matches
        /// nothing.
        /// </summary>
        public Status Get(Guid statusId)
        {
            return _context.Statuses.FirstOrDefault(x => x.StatusId == statusId);
        }

        /// <summary>
        /// Builds a new object holding the values recorded when the entity was loaded.
        /// </summary>
        public T OriginalValues<T>(T t) where T : class
        {
            return _context.Entry(t).OriginalValues.ToObject() as T;
        }

        public T CurrentValues<T>(T t) where T : class
        {
            return _context.Entry(t).CurrentValues.ToObject() as T;
        }
    }
}
