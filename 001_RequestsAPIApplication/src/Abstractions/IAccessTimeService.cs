/*
 * Contract for reading, creating, updating and deleting the weekly request-submission windows of
 * locations. Reads are limited to the caller's staff locations, and one more call gives a single
 * location's window for today.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Requests.API.Application.Models;

namespace Requests.API.Application.Abstractions
{
    public interface IAccessTimeService
    {
        Task<IEnumerable<AccessTimeLocationModel>> GetRequestAccessTime(Guid locationId, List<Guid> staffLocationIds);
        Task<IEnumerable<AccessTimeLocationModel>> GetAllAccessTimeForStaff(List<Guid> staffLocationIds);
        Task<bool> SaveRequestAccessTime(List<SaveAccessTimeModel> models, Guid locationId);
        Task<bool> CreateRequestAccessTime(List<SaveAccessTimeModel> models, Guid locationId);
        Task<bool> DeleteRequestAccessTime(Guid locationId);
        /// <summary>
        /// Null when the location has no window for the current weekday, as AccessTimeService
        /// implements it.
        /// </summary>
        Task<AccessTimeModel> GetRequestAccessTimeForToday(Guid locationId);
    }
}
