using System;

namespace Requests.Infrastructure.Entities
{
    /// <summary>
    /// Message text sent for a trigger; Trigger holds the API's Trigger value as an int.
    /// </summary>
    public class SystemMessage
    {
        public Guid Id { get; set; }
        public int Trigger { get; set; }
        public string Text { get; set; }
        public bool IsActive { get; set; }
    }
}
