/*
 * Flat read model for one request row, with its id, creation time as both a DateTime and a string,
 * category, current status, closed flag and last change time.
 */
using System;

namespace Requests.Infrastructure.Queries
{
    public class InmateRequestQueryModel
    {
        public Guid RequestId { get; set; }
        public int FriendlyId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedDateString { get; set; }
        public string CategoryName { get; set; }
        public Guid CurrentStatusId { get; set; }
        public string StatusName { get; set; }
        public bool IsClosed { get; set; }
        /// <summary>
        /// Nullable, so a row can carry no modification time.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
    }
}
