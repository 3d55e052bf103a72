/*
 * Defines CSV rows of request counts. The CsvHelper Name attributes on RequestTotalRowModel set
 * the header text for each column, for example LocationName is written as Location.
 * RequestItemRowModel adds the location, user, category and subcategory ids behind those names.
 */
using CsvHelper.Configuration.Attributes;
using System;

namespace Requests.API.Application.Models.Reports
{
    public class RequestItemRowModel : RequestTotalRowModel
    {
        public Guid LocationId { get; set; }
        public Guid UserId { get; set; }
        public Guid CategoryId { get; set; }
        public Guid SubCategoryId { get; set; }
    }

    public class RequestTotalRowModel
    {
        [Name("Location")]
        public string LocationName { get; set; }

        [Name("Inmate")]
        public string UserName { get; set; }

        [Name("Category")]
        public string Category { get; set; }

        [Name("Subcategory")]
        public string SubCategory { get; set; }

        [Name("Count of Requests")]
        public int Total { get; set; }
    }
}
