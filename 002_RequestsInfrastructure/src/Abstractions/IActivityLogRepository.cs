using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.Abstractions
{
    /// <summary>
    /// Activity entries of requests; added entries are saved through the unit of work.
    /// </summary>
    public interface IActivityLogRepository
    {
        IUnitOfWork UnitOfWork { get; }

        Task AddActivityLogAsync(ActivityLog activity);

        Task<List<ActivityLog>> GetActivityByRequestId(Guid requestId, List<ActivitiesAsEnum> actions);
    }
}
