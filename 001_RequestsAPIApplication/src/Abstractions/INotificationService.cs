using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Requests.API.Application.Models;

namespace Requests.API.Application.Abstractions
{
    public interface INotificationService
    {
        Task SetNotificationAsync(Guid userId);
        Task SetQueuedNotificationAsync(Guid userId, Guid entityId, DateTime notificationDateTime);
        Task SetBulkQueuesNotificationAsync(Guid userId, List<BulkQueuesNotificationAssociatedEntity> associatedEntities);
        Task<List<Guid>> GetEntityIdsByUserAndModule(Guid userId);
    }
}
