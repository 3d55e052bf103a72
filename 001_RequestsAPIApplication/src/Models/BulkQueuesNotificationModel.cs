/*
 * Carries one bulk notification for a user and a module name, with a list of entity ids that each
 * have their own timestamp.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models
{
    public class BulkQueuesNotificationModel
    {
        public Guid UserId { get; set; }
        public string Module { get; set; }
        public List<BulkQueuesNotificationAssociatedEntity> AssociatedEntity { get; set; }
    }

    public class BulkQueuesNotificationAssociatedEntity
    {
        public Guid EntityId { get; set; }

        public DateTime SetDateTime { get; set; }
    }
}
