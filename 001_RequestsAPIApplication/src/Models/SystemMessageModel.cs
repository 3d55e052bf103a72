/*
 * SystemMessageModel is one message body for a module with a recipient list, its parameters as a
 * single string, and an InmateRemovedAction flag that defaults to false. SystemMessageInformation
 * carries a display name, category name, string friendly id and request id.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models
{
    public class SystemMessageModel
    {
        public string Body { get; set; }
        public Guid ModuleId { get; set; }
        public List<Guid> RecipientIds { get; set; }
        public string Parameters { get; set; }
        public bool InmateRemovedAction { get; set; } = false;
    }

    public class SystemMessageInformation
    {
        public string DisplayName { get; set; }
        public string CategoryName { get; set; }
        public string FriendlyId { get; set; }
        public Guid RequestId { get; set; }
    }
}
