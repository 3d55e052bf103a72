/*
 * Reorders request, category and status-change lists by a column the user picked and a direction,
 * and returns the reordered sequence. The caller's compile-time types choose the overload: the
 * element type, the column enum, and whether the source is an IEnumerable or an IQueryable. Each
 * overload walks a chain of column-and-direction tests, and at most one branch applies an
 * ordering. No state is shared between the methods and no call order is needed. Orderings are
 * deferred, so nothing is compared until the caller enumerates the result. A column with no branch
 * hands the input back as it came.
 */
using Requests.Infrastructure.Models;
using Requests.Infrastructure.Models.Enums;
using System.Collections.Generic;
using System.Linq;

namespace Requests.API.Application.Extensions
{
    /// <summary>
    /// Holds no fields. Every method builds a new ordered sequence over the caller's items without
    /// changing them. A new sortable column needs a branch for both directions in the overload that
    /// matches its element type and column enum. A missing branch raises no error and just leaves
    /// the list in its incoming order. The IEnumerable overloads use LINQ to Objects, whose OrderBy
    /// and OrderByDescending are stable, so rows with equal keys keep their incoming order.
    /// </summary>
    public static class SortingExtensions
    {
        /// <summary>
        /// For the Subcategory column with hasProcessingDeadline set, the primary key is the number of
        /// whole days left before the deadline, and category name is only the tie-breaker. Example:
        /// created on the 10th with a 5-day deadline gives a due date of the 15th; on the 12th that
        /// is 3 days, and on the 17th it is -2. A null ProcessingDeadline counts as 0 days, so the
        /// due date is the creation date itself. Ascending order therefore puts the most overdue
        /// requests first. In both directions ties fall back to ascending category name. Because
        /// the time is dropped from both dates, requests due on the same calendar day get equal
        /// keys. Any combination of column and direction not listed leaves the input in its
        /// incoming order.
        /// </summary>
        public static IEnumerable<RequestQueryModel> Sort(this IEnumerable<RequestQueryModel> requests, Infrastructure.Models.Enums.StaffRequestsColumns sort, SortDirection direction, bool hasProcessingDeadline = true)
        {
            // Each branch assigns a new ordered sequence to the parameter, so the caller's
            // collection is not reordered in place. Inmate sorts by CreatedByName and
            // DateCancelled by ModifiedDate. In both Subcategory branches the bare else binds to
            // the inner if (hasProcessingDeadline), and the following else if then binds to the
            // outer test. Removing that inner else would attach the rest of the chain to the
            // deadline test and break every later column. The deadline key reads DateTime.Now when
            // the result is enumerated, not when Sort is called.
            if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Status)
                requests = requests.OrderBy(x => x.StatusName);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.FriendlyId)
                requests = requests.OrderBy(x => x.FriendlyId);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Inmate)
                requests = requests.OrderBy(x => x.CreatedByName);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.SubmissionDate)
                requests = requests.OrderBy(x => x.CreatedDate);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Category)
                requests = requests.OrderBy(x => x.ParentCategoryName);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Subcategory)
                if (hasProcessingDeadline)
                    requests = requests.OrderBy(x => x.CreatedDate.AddDays(x.ProcessingDeadline ?? 0).Date
                                                    .Subtract(System.DateTime.Now.Date).Days)
                                .ThenBy(x => x.CategoryName);
                else requests = requests.OrderBy(x => x.CategoryName);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.AssignedTo)
                requests = requests.OrderBy(x => x.AssignedToName);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.DateCancelled)
                requests = requests.OrderBy(x => x.ModifiedDate);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Status)
                requests = requests.OrderByDescending(x => x.StatusName);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.FriendlyId)
                requests = requests.OrderByDescending(x => x.FriendlyId);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Inmate)
                requests = requests.OrderByDescending(x => x.CreatedByName);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.SubmissionDate)
                requests = requests.OrderByDescending(x => x.CreatedDate);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Category)
                requests = requests.OrderByDescending(x => x.ParentCategoryName);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Subcategory)
                if (hasProcessingDeadline)
                    requests = requests.OrderByDescending(x => x.CreatedDate.AddDays(x.ProcessingDeadline ?? 0).Date
                                                    .Subtract(System.DateTime.Now.Date).Days)
                                .ThenBy(x => x.CategoryName);
                else requests = requests.OrderByDescending(x => x.CategoryName);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.AssignedTo)
                requests = requests.OrderByDescending(x => x.AssignedToName);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.DateCancelled)
                requests = requests.OrderByDescending(x => x.ModifiedDate);
            
                // Returns the ordered sequence. For an unmatched column and direction it returns
                // the same reference that was passed in. A direction that is neither Ascending nor
                // Descending also arrives here unchanged.
                return requests;
        }
        
        /// <summary>
        /// Builds the ordering into the query expression instead of sorting in memory. The lambdas
        /// are therefore translated by the query provider, and string order follows that provider's
        /// collation. Subject sorts by CategoryName. LastModified has no branch here, though the
        /// InmateRequestQueryModel overload handles it. Choosing it leaves the query without an
        /// ordering, so row order is up to the provider.
        /// </summary>
        public static IQueryable<RequestQueryModel> Sort(this IQueryable<RequestQueryModel> requests, Models.InmateRequestsColumns sort, SortDirection direction)
        {
            // Only four columns are handled in each direction. Ties on a key are settled by the
            // provider, because stable ordering is a LINQ to Objects guarantee and does not carry
            // over to a translated query.
            if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.Status)
                requests = requests.OrderBy(x => x.StatusName);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.SubmissionDate)
                requests = requests.OrderBy(x => x.CreatedDate);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.Subject)
                requests = requests.OrderBy(x => x.CategoryName);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.FriendlyId)
                requests = requests.OrderBy(x => x.FriendlyId);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.Status)
                requests = requests.OrderByDescending(x => x.StatusName);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.SubmissionDate)
                requests = requests.OrderByDescending(x => x.CreatedDate);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.Subject)
                requests = requests.OrderByDescending(x => x.CategoryName);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.FriendlyId)
                requests = requests.OrderByDescending(x => x.FriendlyId);

            // Returns the composed query without running it; the sort happens when the caller
            // enumerates or materialises it.
            return requests;
        }

        /// <summary>
        /// Covers the same four inmate columns as the queryable version, plus LastModified, which
        /// orders by ModifiedDate in both directions. Sorting runs in memory once the result is
        /// enumerated. Example: two requests both with StatusName Pending, sorted ascending by
        /// Status, stay in the order they arrived.
        /// </summary>
        public static IEnumerable<Infrastructure.Queries.InmateRequestQueryModel> Sort(this IEnumerable<Infrastructure.Queries.InmateRequestQueryModel> requests, Models.InmateRequestsColumns sort, SortDirection direction)
        {
            // The LastModified branches sit at the end of the chain. Each test pairs exactly one
            // column with one direction, so their position does not change which branch runs.
            if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.Status)
                requests = requests.OrderBy(x => x.StatusName);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.SubmissionDate)
                requests = requests.OrderBy(x => x.CreatedDate);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.Subject)
                requests = requests.OrderBy(x => x.CategoryName);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.FriendlyId)
                requests = requests.OrderBy(x => x.FriendlyId);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.Status)
                requests = requests.OrderByDescending(x => x.StatusName);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.SubmissionDate)
                requests = requests.OrderByDescending(x => x.CreatedDate);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.Subject)
                requests = requests.OrderByDescending(x => x.CategoryName);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.FriendlyId)
                requests = requests.OrderByDescending(x => x.FriendlyId);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.LastModified)
                requests = requests.OrderByDescending(x => x.ModifiedDate);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.LastModified)
                requests = requests.OrderBy(x => x.ModifiedDate);

            // Unmatched combinations come back as the input reference.
            return requests;
        }


        /// <summary>
        /// CreatedBy and AssignedTo are ordered by the stored values themselves, not by a display
        /// name. The Category column reads through Category.ParentCategory, so both must be
        /// populated on every request. Status and DateCancelled have no branch here, so choosing
        /// either returns the input in its incoming order.
        /// </summary>
        public static IEnumerable<Infrastructure.Entities.Request> Sort(this IEnumerable<Infrastructure.Entities.Request> requests, Infrastructure.Models.Enums.StaffRequestsColumns sort, SortDirection direction)
        {
            // Inmate and AssignedTo order by the CreatedBy and AssignedTo properties through their
            // type's default comparer. Enumeration fails if that type cannot be compared. The
            // Subcategory branches dereference only Category, not ParentCategory, so a request
            // without its Category loaded throws a NullReferenceException on enumeration.
            if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.FriendlyId)
                requests = requests.OrderBy(x => x.FriendlyId);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Inmate)
                requests = requests.OrderBy(x => x.CreatedBy);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.SubmissionDate)
                requests = requests.OrderBy(x => x.CreatedDate);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Category)
                requests = requests.OrderBy(x => x.Category.ParentCategory.Name);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Subcategory)
                requests = requests.OrderBy(x => x.Category.Name);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.AssignedTo)
                requests = requests.OrderBy(x => x.AssignedTo);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.FriendlyId)
                requests = requests.OrderByDescending(x => x.FriendlyId);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Inmate)
                requests = requests.OrderByDescending(x => x.CreatedBy);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.SubmissionDate)
                requests = requests.OrderByDescending(x => x.CreatedDate);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Category)
                requests = requests.OrderByDescending(x => x.Category.ParentCategory.Name);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Subcategory)
                requests = requests.OrderByDescending(x => x.Category.Name);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.AssignedTo)
                requests = requests.OrderByDescending(x => x.AssignedTo);

            // The result is lazy, so an exception from a missing navigation surfaces while the
            // caller enumerates, not inside Sort.
            return requests;
        }

        /// <summary>
        /// A null CreatedBy or AssignedTo sorts as an empty string. Such requests come first in
        /// ascending order and last in descending order. Status, Category and ParentCategory are
        /// compared as the model holds them. DateCancelled has no branch here, so choosing it
        /// returns the input unchanged.
        /// </summary>
        public static IEnumerable<Models.RequestModel> Sort(this IEnumerable<Models.RequestModel> requests, Infrastructure.Models.Enums.StaffRequestsColumns sort, SortDirection direction)
        {
            // Here the Category column maps to ParentCategory and Subcategory maps to Category,
            // the same split the other StaffRequestsColumns overloads use. A person whose
            // DisplayName is itself null gets the same fallback key as a null person, because the
            // ?. chain yields null in both cases.
            if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Status)
                requests = requests.OrderBy(x => x.Status);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.FriendlyId)
                requests = requests.OrderBy(x => x.FriendlyId);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Inmate)
                requests = requests.OrderBy(x => x.CreatedBy?.DisplayName ?? "");
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.SubmissionDate)
                requests = requests.OrderBy(x => x.CreatedDate);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Category)
                requests = requests.OrderBy(x => x.ParentCategory);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Subcategory)
                requests = requests.OrderBy(x => x.Category);
            else if (direction == SortDirection.Ascending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.AssignedTo)
                requests = requests.OrderBy(x => x.AssignedTo?.DisplayName ?? "");
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Status)
                requests = requests.OrderByDescending(x => x.Status);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.FriendlyId)
                requests = requests.OrderByDescending(x => x.FriendlyId);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Inmate)
                requests = requests.OrderByDescending(x => x.CreatedBy?.DisplayName ?? "");
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.SubmissionDate)
                requests = requests.OrderByDescending(x => x.CreatedDate);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Category)
                requests = requests.OrderByDescending(x => x.ParentCategory);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.Subcategory)
                requests = requests.OrderByDescending(x => x.Category);
            else if (direction == SortDirection.Descending && sort == Infrastructure.Models.Enums.StaffRequestsColumns.AssignedTo)
                requests = requests.OrderByDescending(x => x.AssignedTo?.DisplayName ?? "");

            // DateCancelled, or any unmatched pair, returns the input unchanged.
            return requests;
        }

        /// <summary>
        /// Orders categories for the management table. NoOfSubcategories counts Children for each
        /// category, so Children must not be null. LINQ to Objects computes that count once per
        /// element as its sort key. AnonymityEnabled compares booleans, where false comes before
        /// true, so ascending puts non-anonymous categories first. Example: categories with 3, 0
        /// and 1 children sort ascending as 0, 1, 3.
        /// </summary>
        public static IEnumerable<Infrastructure.Entities.Category> Sort(this IEnumerable<Infrastructure.Entities.Category> categories, Models.ManageCategoriesColumns sort, SortDirection direction)
        {
            // Each branch only reads the categories, so the entities themselves are not modified
            // by sorting.
            if (direction == SortDirection.Ascending && sort == Models.ManageCategoriesColumns.CategoryName)
                categories = categories.OrderBy(x => x.Name);
            else if (direction == SortDirection.Ascending && sort == Models.ManageCategoriesColumns.FriendlyId)
                categories = categories.OrderBy(x => x.FriendlyId);
            else if (direction == SortDirection.Ascending && sort == Models.ManageCategoriesColumns.NoOfSubcategories)
                categories = categories.OrderBy(x => x.Children.Count());
            else if (direction == SortDirection.Ascending && sort == Models.ManageCategoriesColumns.AnonymityEnabled)
                categories = categories.OrderBy(x => x.IsAnonymous);
            else if (direction == SortDirection.Ascending && sort == Models.ManageCategoriesColumns.CategoryQuota)
                categories = categories.OrderBy(x => x.Quota);
            else if (direction == SortDirection.Descending && sort == Models.ManageCategoriesColumns.CategoryName)
                categories = categories.OrderByDescending(x => x.Name);
            else if (direction == SortDirection.Descending && sort == Models.ManageCategoriesColumns.FriendlyId)
                categories = categories.OrderByDescending(x => x.FriendlyId);
            else if (direction == SortDirection.Descending && sort == Models.ManageCategoriesColumns.NoOfSubcategories)
                categories = categories.OrderByDescending(x => x.Children.Count());
            else if (direction == SortDirection.Descending && sort == Models.ManageCategoriesColumns.AnonymityEnabled)
                categories = categories.OrderByDescending(x => x.IsAnonymous);
            else if (direction == SortDirection.Descending && sort == Models.ManageCategoriesColumns.CategoryQuota)
                categories = categories.OrderByDescending(x => x.Quota);

            // An unmatched column, or a direction other than the two handled, returns the same
            // sequence.
            return categories;
        }

        /// <summary>
        /// In-memory twin of the IQueryable overload below, with only name and FriendlyId. Overload
        /// resolution picks the IQueryable version for any source typed as
        /// IQueryable&lt;Category&gt;. This one runs only when the compile-time type is
        /// IEnumerable, such as after AsEnumerable, and then sorts after the rows are loaded.
        /// </summary>
        public static IEnumerable<Infrastructure.Entities.Category> Sort(this IEnumerable<Infrastructure.Entities.Category> categories, Models.CategoryColumns sort, SortDirection direction)
        {
            // Name uses the default string comparer, which is culture-sensitive. Results can
            // therefore differ from the same sort done by a database through the IQueryable
            // overload.
            if (direction == SortDirection.Ascending && sort == Models.CategoryColumns.CategoryName)
                categories = categories.OrderBy(x => x.Name);
            else if (direction == SortDirection.Ascending && sort == Models.CategoryColumns.FriendlyId)
                categories = categories.OrderBy(x => x.FriendlyId);
            else if (direction == SortDirection.Descending && sort == Models.CategoryColumns.CategoryName)
                categories = categories.OrderByDescending(x => x.Name);
            else if (direction == SortDirection.Descending && sort == Models.CategoryColumns.FriendlyId)
                categories = categories.OrderByDescending(x => x.FriendlyId);

            // Returns the sorted sequence or the untouched input.
            return categories;
        }

        /// <summary>
        /// Same column mapping as the overload above. Here each OrderBy is composed into the query,
        /// so the provider sorts before rows are fetched, and Skip or Take applied after this call
        /// works on the sorted order.
        /// </summary>
        public static IQueryable<Infrastructure.Entities.Category> Sort(this IQueryable<Infrastructure.Entities.Category> categories, Models.CategoryColumns sort, SortDirection direction)
        {
            if (direction == SortDirection.Ascending && sort == Models.CategoryColumns.CategoryName)
                categories = categories.OrderBy(x => x.Name);
            else if (direction == SortDirection.Ascending && sort == Models.CategoryColumns.FriendlyId)
                categories = categories.OrderBy(x => x.FriendlyId);
            else if (direction == SortDirection.Descending && sort == Models.CategoryColumns.CategoryName)
                categories = categories.OrderByDescending(x => x.Name);
            else if (direction == SortDirection.Descending && sort == Models.CategoryColumns.FriendlyId)
                categories = categories.OrderByDescending(x => x.FriendlyId);

            // Returns the query, ordered or not, still unexecuted.
            return categories;
        }

        /// <summary>
        /// Orders a request's status changes. ChangedBy reads CreatedBy.DisplayName with no null
        /// check, so every entry must have CreatedBy set or enumeration throws a
        /// NullReferenceException. Unlike the RequestModel overload, there is no empty-string
        /// fallback. Under the default string comparer, a null StatusComment comes before any text
        /// ascending and after it descending.
        /// </summary>
        public static IEnumerable<Models.StatusChangeModel> Sort(this IEnumerable<Models.StatusChangeModel> statusChanges, Models.StatusChangeColumns sort, SortDirection direction)
        {
            // Status sorts by the StatusName text, so the order is alphabetical, not the sequence
            // in which statuses were applied.
            if (direction == SortDirection.Ascending && sort == Models.StatusChangeColumns.ChangedBy)
                statusChanges = statusChanges.OrderBy(x => x.CreatedBy.DisplayName);
            else if (direction == SortDirection.Ascending && sort == Models.StatusChangeColumns.Date)
                statusChanges = statusChanges.OrderBy(x => x.CreatedDate);
            else if (direction == SortDirection.Ascending && sort == Models.StatusChangeColumns.Notes)
                statusChanges = statusChanges.OrderBy(x => x.StatusComment);
            else if (direction == SortDirection.Ascending && sort == Models.StatusChangeColumns.Status)
                statusChanges = statusChanges.OrderBy(x => x.StatusName);
            else if (direction == SortDirection.Descending && sort == Models.StatusChangeColumns.ChangedBy)
                statusChanges = statusChanges.OrderByDescending(x => x.CreatedBy.DisplayName);
            else if (direction == SortDirection.Descending && sort == Models.StatusChangeColumns.Date)
                statusChanges = statusChanges.OrderByDescending(x => x.CreatedDate);
            else if (direction == SortDirection.Descending && sort == Models.StatusChangeColumns.Notes)
                statusChanges = statusChanges.OrderByDescending(x => x.StatusComment);
            else if (direction == SortDirection.Descending && sort == Models.StatusChangeColumns.Status)
                statusChanges = statusChanges.OrderByDescending(x => x.StatusName);

            // Unmatched combinations return the input reference.
            return statusChanges;
        }
        
        /// <summary>
        /// Sorts request entities for the inmate table. The Status key is derived by ordering
        /// StatusHistory newest first and taking the first entry's Status.Name. Example: entries
        /// Submitted at 09:00 and Closed at 14:00 give the key Closed. With an empty StatusHistory,
        /// FirstOrDefault returns null and the .Status access throws. Every request therefore needs
        /// at least one history entry with Status loaded.
        /// </summary>
        public static IEnumerable<Infrastructure.Entities.Request> Sort(this IEnumerable<Infrastructure.Entities.Request> requests, Models.InmateRequestsColumns sort, SortDirection direction)
        {
            // Each Status key sorts the whole history of its request, so the cost grows with
            // history length on top of the outer sort. If two entries share the newest
            // CreatedDate, the stable descending sort keeps the one listed first in StatusHistory.
            // Subject reads Category.Name, so Category must be loaded.
            if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.Status)
                requests = requests.OrderBy(x => x.StatusHistory.OrderByDescending(y => y.CreatedDate).FirstOrDefault().Status.Name);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.SubmissionDate)
                requests = requests.OrderBy(x => x.CreatedDate);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.Subject)
                requests = requests.OrderBy(x => x.Category.Name);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.FriendlyId)
                requests = requests.OrderBy(x => x.FriendlyId);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.Status)
                requests = requests.OrderByDescending(x => x.StatusHistory.OrderByDescending(y => y.CreatedDate).FirstOrDefault().Status.Name);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.SubmissionDate)
                requests = requests.OrderByDescending(x => x.CreatedDate);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.Subject)
                requests = requests.OrderByDescending(x => x.Category.Name);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.FriendlyId)
                requests = requests.OrderByDescending(x => x.FriendlyId);

            // Returns the ordered sequence or the untouched input.
            return requests;
        }
        
        /// <summary>
        /// RequestModel counterpart of the inmate overloads. Status and Subject compare the model's
        /// Status and Category values as they are held, using their type's default comparer. There
        /// is no LastModified branch, so that column returns the list unchanged here, while the
        /// InmateRequestQueryModel overload does sort it.
        /// </summary>
        public static IEnumerable<Models.RequestModel> Sort(this IEnumerable<Models.RequestModel> requests, Models.InmateRequestsColumns sort, SortDirection direction)
        {
            // SubmissionDate and FriendlyId use the same properties as the staff RequestModel
            // overload, so those two orders match between the staff and inmate tables.
            if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.Status)
                requests = requests.OrderBy(x => x.Status);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.SubmissionDate)
                requests = requests.OrderBy(x => x.CreatedDate);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.Subject)
                requests = requests.OrderBy(x => x.Category);
            else if (direction == SortDirection.Ascending && sort == Models.InmateRequestsColumns.FriendlyId)
                requests = requests.OrderBy(x => x.FriendlyId);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.Status)
                requests = requests.OrderByDescending(x => x.Status);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.SubmissionDate)
                requests = requests.OrderByDescending(x => x.CreatedDate);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.Subject)
                requests = requests.OrderByDescending(x => x.Category);
            else if (direction == SortDirection.Descending && sort == Models.InmateRequestsColumns.FriendlyId)
                requests = requests.OrderByDescending(x => x.FriendlyId);

            // Returns the ordered sequence or the untouched input.
            return requests;
        }
    }
}
