/*
 * Summarises requests by category as counts opened, closed and still open on the export date,
 * together with a subcategory name. The item subclass adds the category and subcategory ids behind
 * those names.
 */
using System;

namespace Requests.API.Application.Models.Reports
{
    public class RequestSummaryItemRowModel : RequestSummaryRowModel
    {
        public Guid CategoryId { get; set; }
        public Guid SubCategoryId { get; set; }
    }

    public class RequestSummaryRowModel
    {
        public string CategoryName { get; set; }
        public int RequestOpened { get; set; }
        public int RequestClosed { get; set; }
        public int OpenRequestsOnExportDate { get; set; }

        #region follow Bulk Updated spec

        public string SubCategoryName { get; set; }
        #endregion
    }
}
