/*
 * Input for changing a request's status, given as a string, and its category.
 */
using System;

namespace Requests.API.Application.Models.Commands
{
    public class UpdateRequestModel
    {
        public string Status { get; set; }
        public Guid CategoryId { get; set; }
    }
}
