/*
 * Read model pairing a status id and name with a creation timestamp.
 */
using System;
namespace Requests.Infrastructure.Models
{
    public class RequestStatusQueryModel
    {
        public Guid StatusId { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
