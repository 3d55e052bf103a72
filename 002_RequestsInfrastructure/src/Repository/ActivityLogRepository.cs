/*
 * Stages activity log entries on the injected RequestsContext and reads them back, filtered by
 * request and action. Additions reach the database only when the caller saves through UnitOfWork.
 */
using Microsoft.EntityFrameworkCore;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Requests.Infrastructure.Repository
{
    public class ActivityLogRepository : IActivityLogRepository
    {
        private readonly RequestsContext _context;

        public IUnitOfWork UnitOfWork => _context;

        public ActivityLogRepository(RequestsContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task AddActivityLogAsync(ActivityLog activity)
        {
            // AddAsync only starts tracking the entry, so no insert happens here.
            await _context.ActivityLogs.AddAsync(activity);
        }

        public async Task AddActivitiesLogAsync(List<ActivityLog> activities)
        {
            await _context.ActivityLogs.AddRangeAsync(activities);
        }

        public async Task<List<ActivityLog>> GetActivityByRequestId(Guid requestId, ActivitiesAsEnum action)
        {
            // The returned entries are tracked by the context, because the query does not use
            // AsNoTracking.
            return await _context.ActivityLogs.Where(al => al.RequestId == requestId && al.Action == action).ToListAsync();
        }

        public async Task<List<ActivityLog>> GetActivityByRequestId(Guid requestId, List<ActivitiesAsEnum> actions)
        {
            // An entry matches when its Action is any of the given actions; an empty list returns
            // an empty result.
            return await _context.ActivityLogs.Where(al => al.RequestId == requestId && actions.Contains(al.Action)).ToListAsync();
        }
    }
}
