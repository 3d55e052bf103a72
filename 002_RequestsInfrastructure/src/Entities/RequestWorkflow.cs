using System;

namespace Requests.Infrastructure.Entities
{
    /// <summary>
    /// One approval step of a subcategory, handled by a distribution group.
    /// </summary>
    public class RequestWorkflow
    {
        public Guid Id { get; set; }
        public Guid CategoryId { get; set; }
        public Category Category { get; set; }
        public Guid GroupId { get; set; }
        public int Step { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid CreatedBy { get; set; }
        public bool IsDeleted { get; set; }
        public Guid? DeletedBy { get; set; }
        public DateTime? DeletedDateTime { get; set; }
    }
}
