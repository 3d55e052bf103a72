/*
 * FriendlyId is 0 and CategoryName is 1, so default(CategoryColumns) is FriendlyId.
 */
namespace Requests.API.Application.Models
{
    public enum CategoryColumns
    {
        FriendlyId,
        CategoryName
    }
}
