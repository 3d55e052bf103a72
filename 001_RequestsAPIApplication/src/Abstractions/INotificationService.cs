/*
 * Contract for queuing a notification for a user about an entity at a given time, and for listing
 * a user's entity ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Requests.API.Application.Abstractions
{
    public interface INotificationService
    {
        Task SetQueuedNotificationAsync(Guid userId, Guid entityId, DateTime notificationDateTime);
        Task<List<Guid>> GetEntityIdsByUserAndModule(Guid userId);
    }
}
