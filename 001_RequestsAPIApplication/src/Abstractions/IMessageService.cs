/*
 * Contract for sending system messages for a trigger. They go either to listed recipients or
 * anonymously in bulk, from a dictionary of int keys to recipient id lists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Requests.API.Application.Models;

namespace Requests.API.Application.Abstractions
{
    public interface IMessageService
    {
        Task SendSystemMessage(Trigger trigger, List<Guid> recipientIds, SystemMessageInformation data, bool inmateRemovedAction = false);
        Task RequestsSendAnonymousBulkSystemMessage(Dictionary<int, List<Guid>> requests, Trigger trigger);
    }
}
