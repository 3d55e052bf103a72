/*
 * None is 0 and the default value, while the inmate listing defaults to SubmissionDate, which is
 * 2.
 */
namespace Requests.API.Application.Models
{
    public enum InmateRequestsColumns
    {
        None,
        FriendlyId,
        SubmissionDate,
        Subject,
        Status,
        LastModified
    }
}
