/*
 * Contract for the location hierarchy service. ReportingService uses GetChildrenIds to widen the
 * chosen locations to their descendants. It zips GetLocationStrings' result with the ids it passed
 * in, so it relies on one string per id, in the same order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Requests.API.Application.Models;

namespace Requests.API.Application.Abstractions
{
    public interface ILocationsService
    {
        Task<List<Guid>> GetChildrenIds(List<Guid> ids);
        Task<LocationModel> GetTopLocation();
        Task<List<string>> GetLocationStrings(List<Guid> locationIds);
        Task<List<LocationLevelModel>> GetParentTreeLocation(List<Guid> locationIds);
        Task<Guid> GetNearestLocationMatchLocationPrison(Guid locationId);
    }
}
