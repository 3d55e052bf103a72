/*
 * Inmate is 0 here but 1 in UserType, so casting between the two shifts meaning; for example,
 * UserType.Staff (2) casts to External.
 */
namespace Requests.API.Application.Models.Enums
{
    public enum UserTypeEnum
    {
        Inmate,
        Staff,
        External
    }
}
