/*
 * Inmate is 1 and Staff is 2, so default(UserType) is 0 and matches no member.
 */
namespace Requests.API.Application.Abstractions
{
    public enum UserType
    {
        Inmate = 1,
        Staff = 2
    }
}
