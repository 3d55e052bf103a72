/*
 * Date is 0 and the default value, which matches the default sort in GetStatusChanges.
 */
namespace Requests.API.Application.Models
{
    public enum StatusChangeColumns
    {
        Date,
        Status,
        ChangedBy,
        Notes
    }
}
