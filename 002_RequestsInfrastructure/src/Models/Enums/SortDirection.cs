/*
 * Sort order for listings; Ascending (0) is the default GetRequestQueryModels uses.
 */
namespace Requests.Infrastructure.Models.Enums
{
    public enum SortDirection
    {
        Ascending = 0,
        Descending = 1
    }
}
