/*
 * Names the kinds of activity, such as assigning, editing categories, responding, closing,
 * approving and rejecting, each fixed to an integer from 0 to 11.
 */
namespace Requests.Infrastructure.Entities
{
    public enum ActivitiesAsEnum
    {
        Assign = 0,
        UnAssign = 1,
        EditCategory = 2,
        EditSubCategory = 3,
        ResponseWithAssign = 4,
        ResponseWithUnAssign = 5,
        CloseWithoutResponse = 6,
        Approve = 7,
        Reject = 8,
        AssignToGroup = 9,
        UnassignToGroup = 10,
        CloseByLocationUpdated = 11,
    }
}
