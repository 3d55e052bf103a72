/*
 * Feeds a category chart with per-category request totals keyed by id and name, plus overall
 * counts of open, closed and assigned requests.
 */
using System.Collections.Generic;

namespace Requests.API.Application.Models.Reports
{
    public class CategorySummaryChartModel
    {
        public List<CategorySummaryChartDetailsModel> ChartDetails { get; set; }

        public int TotalOpenRequest { get; set; }
        
        public int TotalClosedRequest { get; set; }

        public int TotalRequestAssigned { get; set; }
    }
    public class CategorySummaryChartDetailsModel
    {
        public string CategoryName { get; set; }
        public System.Guid CategoryId { get; set; }
        public int TotalRequest { get; set; }
    }
}
