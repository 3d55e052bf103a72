/*
 * Values run from 1 to 6, so default(Trigger) is 0 and matches no member.
 */
namespace Requests.API.Application.Abstractions
{
    public enum Trigger
    {
        Response = 1,
        Create = 2,
        InProgress = 3,
        DeadlineMet = 4,
        Approved = 5,
        Rejected = 6,
    }
}
