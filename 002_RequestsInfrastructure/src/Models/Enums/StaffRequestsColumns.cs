/*
 * Columns a staff request listing can sort by; GetRequestQueryModels defaults to SubmissionDate
 * (3).
 */
namespace Requests.Infrastructure.Models.Enums
{
    public enum StaffRequestsColumns
    {
        FriendlyId = 0,
        Status = 1,
        Inmate = 2,
        SubmissionDate = 3,
        Category = 4,
        Subcategory = 5,
        AssignedTo = 6,
        DateCancelled = 7
    }
}
