/*
 * Lookups return IQueryable, so a caller can still filter, include or project before any query
 * runs. Both overloads select by location: one takes a single id and the other takes a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.Abstractions
{
    /// <summary>
    /// Each location's submission windows; changes are saved through the unit of work.
    /// </summary>
    public interface IAccessTimeRepository
    {
        IUnitOfWork UnitOfWork { get; }

        IQueryable<AccessTimeLocation> GetRequestAccessTimeLocation(Guid locationId);

        IQueryable<AccessTimeLocation> GetRequestAccessTimeLocation(List<Guid> locationIds);

        void SaveRequestAccessTimeLocation(AccessTimeLocation entity);

        void AddRequestAccessTimeLocation(List<AccessTimeLocation> entities);

        void DeleteRequestAccessTimeLocation(List<AccessTimeLocation> entities);
    }
}
