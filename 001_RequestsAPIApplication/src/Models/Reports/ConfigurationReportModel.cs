/*
 * Holds report filter parameters: a date range, location, user and category id lists, and flags
 * for selecting all users or all categories. ConfigurationReportModel adds an export date, an
 * integer report type and a flag for including confidential items. ConfigurationChartModel keeps
 * only the shared filter fields.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models.Reports
{
    public class ConfigurationReportModel
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime ExportDate { get; set; }
        public IEnumerable<Guid> LocationIds { get; set; }
        public IEnumerable<Guid> UserIds { get; set; }
        public IEnumerable<Guid> Categories { get; set; }
        /// <summary>
        /// The select-all flags are separate fields from the id lists, and nothing here ties one to
        /// the other, so the two must be read together.
        /// </summary>
        public bool IsSelectedAllUsers { get; set; }
        public bool IsSelectedAllCategories { get; set; }
        public int ReportType { get; set; }
        public bool IncludeConfidentialItems { get; set; }
    }

    public class ConfigurationChartModel
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public IEnumerable<Guid> LocationIds { get; set; }
        public IEnumerable<Guid> UserIds { get; set; }
        public IEnumerable<Guid> Categories { get; set; }
        public bool IsSelectedAllUsers { get; set; }
        public bool IsSelectedAllCategories { get; set; }
    }
}
