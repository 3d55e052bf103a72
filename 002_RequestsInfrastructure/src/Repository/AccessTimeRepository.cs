/*
 * Exposes access times and their per-location links as EF Core queries, and stages inserts,
 * updates and deletes of those links on the injected RequestsContext, which UnitOfWork also
 * returns. Nothing is written to the database until the caller saves through that unit of work.
 */
using Microsoft.EntityFrameworkCore;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Requests.Infrastructure.Repository
{
    public class AccessTimeRepository : IAccessTimeRepository
    {
        private readonly RequestsContext _context;

        public IUnitOfWork UnitOfWork => _context;

        public AccessTimeRepository(RequestsContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public IQueryable<AccessTime> GetRequestAccessTime()
        {
            // The query is no-tracking, so changes made to the returned access times are never
            // saved by the context.
            return _context.AccessTimes.AsNoTracking();
        }

        public IQueryable<AccessTimeLocation> GetRequestAccessTimeLocation(Guid locationId)
        {
            // Eager-loads each link's AccessTime, and the results stay tracked, so edits to them
            // can be committed through UnitOfWork.
            return _context.AccessTimeLocations.Include(x => x.AccessTime).Where(x => x.LocationId == locationId);
        }

        public IQueryable<AccessTimeLocation> GetRequestAccessTimeLocation(List<Guid> locationIds)
        {
            // An empty list matches no rows.
            return _context.AccessTimeLocations.Include(x => x.AccessTime).Where(x => locationIds.Contains(x.LocationId));
        }

        public void SaveRequestAccessTimeLocation(AccessTimeLocation entity)
        {
            // This only marks the entity as modified on the context; the update is written on the
            // next unit-of-work save.
            _context.Update(entity);
        }

        public void AddRequestAccessTimeLocation(AccessTimeLocation entity)
        {
            _context.Add(entity);
        }

        public void AddRequestAccessTimeLocation(List<AccessTimeLocation> entities)
        {
            _context.AddRange(entities);
        }

        public void DeleteRequestAccessTimeLocation(List<AccessTimeLocation> entities)
        {
            _context.RemoveRange(entities);
        }
    }
}
