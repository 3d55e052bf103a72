/*
 * Members have implicit values from Assign at 0 to CloseByLocationUpdated at 13, so inserting a
 * member shifts every later value.
 */
namespace Requests.API.Application.Models
{
    public enum ActionType
    {
        Assign,
        UnAssign,
        EditCategory,
        EditSubCategory,
        Approve,
        Reject,
        StaffNote,
		UnassignToGroup,
        StatusChange,
        AssignToGroup,
        ResponseWithAssign,
        ResponseWithUnAssign,
        CloseWithoutResponse,
        CloseByLocationUpdated
    }
}
