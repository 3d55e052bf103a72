/*
 * Values run implicitly from 0 to 4, and GetCategories defaults to CategoryName, which is 1.
 */
namespace Requests.API.Application.Models
{ 
    public enum ManageCategoriesColumns
    {
        FriendlyId,
        CategoryName,
        NoOfSubcategories,
        AnonymityEnabled,
        CategoryQuota
    }
}
