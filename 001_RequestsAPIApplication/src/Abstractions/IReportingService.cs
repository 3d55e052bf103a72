/*
 * Contract for the request report, returned as a CSV file shaped by a locale and language, and for
 * the category summary chart.
 */
using System.Threading.Tasks;
using Requests.API.Application.Models.Reports;

namespace Requests.API.Application.Abstractions
{
    public interface IReportingService
    {
        Task<CsvFile> GetRequestReportCsvAsync(ConfigurationReportModel model, string locale, string language);
        Task<CategorySummaryChartModel> GetCategorySummaryChart(ConfigurationChartModel model);
    }
}
