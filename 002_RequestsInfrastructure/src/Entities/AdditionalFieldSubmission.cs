using System;

namespace Requests.Infrastructure.Entities
{
    /// <summary>
    /// The answer a request gives to one additional field.
    /// </summary>
    public class AdditionalFieldSubmission
    {
        public Guid RequestId { get; set; }
        public Guid AdditionalFieldId { get; set; }
        public AdditionalField AdditionalFields { get; set; }
        public string Answer { get; set; }
    }
}
