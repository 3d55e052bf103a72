/*
 * Defines the base page shape: results, counts, page size, current page and search text. Results
 * starts as an empty list and CurrentPage starts at 1. The two-parameter form adds a sort key E,
 * restricted to value types that implement IConvertible, such as enums, and a SortDirection.
 */
using System;
using System.Collections.Generic;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Application.Models
{
    public class PagingModel<T> where T : class
    {
        public List<T> Results { get; set; } = new List<T>();
        public int ResultCount { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
        public int TotalPages { get; set; }
        public int CurrentPage { get; set; } = 1;
        public string Search { get; set; }
    }

    public class PagingModel<T, E> : PagingModel<T> where T : class where E : struct, IConvertible
    {
        public E Sort { get; set; }
        public SortDirection Direction { get; set; }
    }
}
