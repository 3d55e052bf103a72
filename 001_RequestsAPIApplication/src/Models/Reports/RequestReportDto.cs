/*
 * Carries a report file name with two summary row lists, one by category and one by subcategory.
 */
using System.Collections.Generic;

namespace Requests.API.Application.Models.Reports
{
    public class RequestReportDto
    {
        public List<RequestSummaryRowModel> RequestsCategory { get; set; }
        public List<RequestSummaryRowModel> RequestsSubCategory { get; set; }
        public string FileName { get; set; }
    }
}
