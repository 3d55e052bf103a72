/*
 * Reads and writes locations' weekly submission windows through IAccessTimeRepository. Entities
 * are mapped to models with ToModel and grouped per location for listing. Each write queues its
 * changes on the repository and commits them in one SaveEntitiesAsync call, whose bool is
 * returned. Create refuses a location that already has rows (ConflictException) and Save needs
 * existing rows (NotFoundException), both with messages from the default string resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Exceptions;
using Requests.API.Application.Extensions;
using Requests.API.Application.Mappings;
using Requests.API.Application.Models;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;

namespace Requests.API.Application.Services
{
    /// <summary>
    /// The weekly submission windows of locations, one row per weekday (AccessTimeId is the DayOfWeek).
    /// </summary>
    public class AccessTimeService : IAccessTimeService
    {
        private readonly IAccessTimeRepository _accessTimeRepository;
        private readonly IStringResourceService _stringResourceService;

        public AccessTimeService(IAccessTimeRepository accessTimeRepository, IStringResourceService stringResourceService)
        {
            _accessTimeRepository = accessTimeRepository;
            _stringResourceService = stringResourceService;
        }

        /// <summary>
        /// The staff filter is part of the query, so a locationId outside staffLocationIds yields
        /// an empty list rather than an error.
        /// </summary>
        public async Task<IEnumerable<AccessTimeLocationModel>> GetRequestAccessTime(Guid locationId, List<Guid> staffLocationIds) =>
            ToLocationModels(await _accessTimeRepository.GetRequestAccessTimeLocation(locationId).Where(x => staffLocationIds.Contains(x.LocationId)).ToListAsync());

        /// <summary>
        /// One entry per staff location that has windows; locations with no rows do not appear at
        /// all.
        /// </summary>
        public async Task<IEnumerable<AccessTimeLocationModel>> GetAllAccessTimeForStaff(List<Guid> staffLocationIds) =>
            ToLocationModels(await _accessTimeRepository.GetRequestAccessTimeLocation(staffLocationIds).ToListAsync());

        public async Task<bool> SaveRequestAccessTime(List<SaveAccessTimeModel> models, Guid locationId)
        {
            var accessTimes = await _accessTimeRepository.GetRequestAccessTimeLocation(locationId).ToListAsync();
            if (!accessTimes.Any())
            {
                throw new NotFoundException(_stringResourceService.GetResource().GetLocalizedString("No access time for location"));
            }

            // Only rows whose AccessTimeId appears in models are changed. Days missing from models
            // keep their values, models for days with no row are ignored, and with duplicate
            // AccessTimeIds the first model wins.
            foreach (var accessTime in accessTimes)
            {
                var model = models.FirstOrDefault(m => m.AccessTimeId == accessTime.AccessTimeId);
                if (model != null)
                {
                    accessTime.OpenSubmissionTime = model.OpenSubmissionTime;
                    accessTime.CloseSubmissionTime = model.CloseSubmissionTime;
                    accessTime.IsClosedAllDay = model.IsClosedAllDay;
                    _accessTimeRepository.SaveRequestAccessTimeLocation(accessTime);
                }
            }

            // All the day updates are committed together in one save.
            return await _accessTimeRepository.UnitOfWork.SaveEntitiesAsync();
        }

        public async Task<bool> CreateRequestAccessTime(List<SaveAccessTimeModel> models, Guid locationId)
        {
            // Any existing row blocks the whole create, so a location's week is written once and
            // then changed through SaveRequestAccessTime.
            if (await _accessTimeRepository.GetRequestAccessTimeLocation(locationId).AnyAsync())
            {
                throw new ConflictException(_stringResourceService.GetResource().GetLocalizedString("Access time already exists for location"));
            }

            // One new row per model as given, each with a fresh Guid; for example, seven models
            // for days 0 to 6 give seven rows for the location.
            _accessTimeRepository.AddRequestAccessTimeLocation(models.Select(m => new AccessTimeLocation
            {
                Id = Guid.NewGuid(),
                AccessTimeId = m.AccessTimeId,
                LocationId = locationId,
                OpenSubmissionTime = m.OpenSubmissionTime,
                CloseSubmissionTime = m.CloseSubmissionTime,
                IsClosedAllDay = m.IsClosedAllDay
            }).ToList());
            return await _accessTimeRepository.UnitOfWork.SaveEntitiesAsync();
        }

        public async Task<bool> DeleteRequestAccessTime(Guid locationId)
        {
            // Loads, then removes, every row of the location. With no rows the delete receives an
            // empty list and the save still runs.
            _accessTimeRepository.DeleteRequestAccessTimeLocation(await _accessTimeRepository.GetRequestAccessTimeLocation(locationId).ToListAsync());
            return await _accessTimeRepository.UnitOfWork.SaveEntitiesAsync();
        }

        public async Task<AccessTimeModel> GetRequestAccessTimeForToday(Guid locationId)
        {
            // DayOfWeek runs from Sunday = 0 to Saturday = 6, the same numbering as AccessTimeId;
            // a Wednesday gives 3. DateTime.Now is server local time, so "today" changes at the
            // server's midnight.
            var today = (int)DateTime.Now.DayOfWeek;
            var accessTime = await _accessTimeRepository.GetRequestAccessTimeLocation(locationId).FirstOrDefaultAsync(x => x.AccessTimeId == today);
            // Null when the location has no row for today's weekday.
            return accessTime?.ToModel();
        }

        /// <summary>
        /// Groups rows by location and orders each group by AccessTimeId, so Sunday comes first.
        /// The groups themselves keep the order in which each location first appears in the input.
        /// </summary>
        private static IEnumerable<AccessTimeLocationModel> ToLocationModels(IEnumerable<AccessTimeLocation> accessTimes) =>
            accessTimes.GroupBy(x => x.LocationId).Select(g => new AccessTimeLocationModel
            {
                LocationId = g.Key,
                AccessTimes = g.OrderBy(x => x.AccessTimeId).ToModel().ToList()
            }).ToList();
    }
}
