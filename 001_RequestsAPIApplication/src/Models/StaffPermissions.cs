/*
 * The values 54 to 57 do not follow declaration order: RequestsResponder is 54 although it is
 * listed after RequestsRead at 55.
 */
namespace Requests.API.Application.Models
{
    public enum StaffPermissions
    {
        RequestsRead = 55,
        RequestsResponder = 54,
        RequestsFull = 56,
        RequestsConfidential = 57
    }
}
