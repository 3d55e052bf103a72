/*
 * GivenNames is 0 and the default value, which matches the default sort in GetSupervisedUsers.
 */
namespace Requests.API.Application.Models.Enums
{
    public enum UserQuotaColumns
    {
        GivenNames,
        Surname,
        Location,
        UserId
    }
}
