/*
 * Lists modules with explicit numeric ids and with display names read through the Display
 * attribute. The ids do not follow declaration order: Finances is 23 but follows FAQs at 32, and
 * Calendar, Device, Syscon, Caseload and SelfReporting come after Reporting at 177. Code must
 * therefore rely on the values, not on positions.
 */
using System.ComponentModel.DataAnnotations;

namespace Requests.API.Application.Models.Enums
{
    public enum Modules
    {
        [Display(Name = "Jobs")]
        Jobs = 16,
        [Display(Name = "FAQs")]
        FAQs = 32,
        [Display(Name = "Finances")]
        Finances = 23,
        [Display(Name = "News")]
        News = 36,
        [Display(Name = "Surveys")]
        Surveys = 48,
        [Display(Name = "Requests")]
        Requests = 53,
        [Display(Name = "Complaints")]
        Complaints = 69,
        /// <summary>
        /// The display name differs from the member name, so a lookup by display text and a lookup
        /// by enum name give different strings.
        /// </summary>
        [Display(Name = "Buy-ups")]
        Tuckshop = 65,
        [Display(Name = "Sports")]
        Sports= 80,
        [Display(Name = "Meals")]
        Meals = 96,
        [Display(Name = "Messaging")]
        Messaging = 112,
        [Display(Name = "Visits")]
        Visits = 118,
        [Display(Name = "Video")]
        Video = 120,
        [Display(Name = "Voice")]
        Voice = 121,
        [Display(Name = "Chat")]
        Chat = 128,
        [Display(Name = "Media")]
        Media = 130,
        /// <summary>
        /// Shown as "Websites" although the member is RIA.
        /// </summary>
        [Display(Name = "Websites")]
        RIA = 131,
        [Display(Name = "Phone")]
        Phone = 150,
        [Display(Name = "Text Messages")]
        TextMessages = 152,
        [Display(Name = "BT Pin Services")]
        PinServices = 154,
        [Display(Name = "User Management")]
        UserManagement = 160,
        [Display(Name = "Reporting")]
        Reporting = 177,
        [Display(Name = "Calendar")]
        Calendar = 81,
        [Display(Name = "Device Management")]
        Device = 82,
        [Display(Name = "Syscon")]
        Syscon = 153,
        [Display(Name = "Caseload")]
        Caseload = 151,
        [Display(Name = "Self-Reporting")]
        SelfReporting = 155,
        [Display(Name = "CheckIn")]
        CheckIn = 169,

    }
}
