/*
 * Typed accessors over the JWT claims. Startup turns off inbound claim mapping, so the raw claim
 * names such as sub, location_id and client_id are what arrive here. A missing or unparsable
 * single Guid claim comes back as Guid.Empty rather than throwing, while staff_location_ids values
 * are parsed strictly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Requests.API.Application.Models;

namespace Requests.API.Application.Extensions
{
    /// <summary>
    /// Reads the token's claims; the claim types are those the identity service issues.
    /// </summary>
    public static class ClaimsPrincipalExtensions
    {
        private const string IntegrationClientId = "integration";

        public static Guid GetUserId(this ClaimsPrincipal principal) => GetGuid(principal, "sub");

        public static Guid GetLocationId(this ClaimsPrincipal principal) => GetGuid(principal, "location_id");

        public static List<Guid> GetStaffLocationIds(this ClaimsPrincipal principal)
        {
            // Each staff_location_ids claim instance holds one id, and no such claim gives an
            // empty list. Guid.Parse throws FormatException on a bad value, unlike GetGuid.
            return principal.FindAll("staff_location_ids").Select(c => Guid.Parse(c.Value)).ToList();
        }

        public static bool HasStaffPermission(this ClaimsPrincipal principal, StaffPermissions permission)
        {
            // The claim value must equal the enum member's name exactly, as produced by
            // permission.ToString().
            return principal.HasClaim("staff_permissions", permission.ToString());
        }

        public static string GetLanguage(this ClaimsPrincipal principal) => principal.FindFirst("language")?.Value;

        public static string GetLocale(this ClaimsPrincipal principal) => principal.FindFirst("locale")?.Value;

        /// <summary>
        /// True when the token was issued to the integration client rather than to a user.
        /// </summary>
        public static bool CheckIntegrationClientId(this ClaimsPrincipal principal)
        {
            return principal.FindFirst("client_id")?.Value == IntegrationClientId;
        }

        private static Guid GetGuid(ClaimsPrincipal principal, string claimType)
        {
            // TryParse leaves id as Guid.Empty when the claim is absent or malformed, so callers
            // see Guid.Empty as "no id".
            Guid.TryParse(principal.FindFirst(claimType)?.Value, out var id);
            return id;
        }
    }
}
