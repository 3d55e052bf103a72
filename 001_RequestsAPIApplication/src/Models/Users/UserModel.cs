/*
 * Describes a user for display and lookup: id, display name, first and last names, location id and
 * text, a unique reference, UserType, language, an active flag and an optional external
 * deactivation time.
 */
using System;
using Requests.API.Application.Abstractions;

namespace Requests.API.Application.Models.Users
{
    public class UserModel
    {
        public Guid UserId { get; set; }
        public string DisplayName { get; set; }
        public Guid LocationId { get; set; }
        public string LocationString { get; set; }
        public string UniqueReference { get; set; }
        public UserType UserType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Language { get; set; }
        public bool IsActive { get; set; }
        public DateTime? ExternalDeactivatedDateTime { get; set; }
    }
}
