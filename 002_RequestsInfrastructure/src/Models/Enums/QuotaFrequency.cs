/*
 * Period a quota is counted over: day (0), week (1) or month (2).
 */
namespace Requests.Infrastructure.Models.Enums
{
    public enum QuotaFrequency
    {
        Day = 0,
        Week = 1,
        Month = 2
    }
}
