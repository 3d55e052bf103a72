/*
 * Describes one category for an inmate: its Guid and integer friendly id, its name and optional
 * parent, its anonymity and attachment flags, help text and an optional expiry date.
 */
using System;

namespace Requests.API.Application.Models
{
    public class InmateCategoryModel
    {
        public Guid CategoryId { get; set; }
        public int FriendlyId { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        public bool IsAnonymous { get; set; }
        public bool EnableAttachment { get; set; }
        public string HelpfulInformation { get; set; }
        public DateTime? ExpiryDate { get; set; }
    }
}
