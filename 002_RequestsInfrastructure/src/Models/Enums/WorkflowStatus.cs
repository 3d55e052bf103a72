/*
 * Workflow outcome: none (0), approved (1) or rejected (2), so None is the zero default.
 */
namespace Requests.Infrastructure.Models.Enums
{
    public enum WorkflowStatus
    {
        None = 0,
        Approved = 1,
        Rejected = 2
    }
}
