/*
 * Summary is 1 and Detail is 2, so default(ReportType), which is 0, matches neither.
 */
namespace Requests.API.Application.Models.Reports
{
    public enum ReportType
    {
        Summary = 1,
        Detail = 2
    }
}
