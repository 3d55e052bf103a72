/*
 * Processing deadline state: none (0), within the deadline (1) or outside it (2).
 */
namespace Requests.Infrastructure.Models.Enums
{
    public enum EProcessingDeadlineStatus
    {
        None = 0,
        InDeadline = 1,
        OutDeadline = 2
    }
}
