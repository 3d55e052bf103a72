/*
 * Marks an assignment target as a distribution group (0) or a user (1).
 */
namespace Requests.Infrastructure.Entities
{
    public enum AssignTypeEnum
    {
        DistributionGroup = 0,
        User = 1,
    }
}
