/*
 * Active is 0, so default(SubcategoryStatus) is Active, which matches the default in
 * GetSubCategories.
 */
namespace Requests.API.Application.Models.Enums
{
    public enum SubcategoryStatus
    {
        Active,
        Expired
    }
}
