namespace Requests.Infrastructure.Entities.Auditing
{
    /// <summary>
    /// Assigned shares its value with ActivitiesAsEnum.Assign, which activity logs store.
    /// </summary>
    public enum Action
    {
        Assigned = 0
    }
}
