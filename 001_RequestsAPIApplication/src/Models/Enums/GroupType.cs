/*
 * Admin is 0 and None is 4, so default(GroupType) is Admin, not None.
 */
namespace Requests.API.Application.Models.Enums
{
    public enum GroupType
    {
        Admin,
        Inmate,
        Staff,
        External,
        None
    }
}
