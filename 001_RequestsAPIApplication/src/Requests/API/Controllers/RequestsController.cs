/*
 * ASP.NET Core Web API controller through which staff, inmate and integration callers list,
 * create, assign, cancel, close and delete requests, and manage categories, subcategories,
 * workflows, responses and default locations. Most actions follow one shape: read the caller's id,
 * location or staff permissions from the claims principal through extension methods, log, clamp
 * paging values, then hand everything to IRequestService, which does the actual work. Service
 * outcomes are turned into HTTP results here: a null or false result usually becomes 404 or a 400
 * carrying a localized message, and NotFoundException, ConflictException and BadRequestException
 * map to 404, 409 and 400 wherever an action catches them. Only CreateRequest also calls
 * ILocationsService, to pick a location for anonymous submissions. The localized string resource
 * is loaded once in the constructor and shared by every fallback error message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Exceptions;
using Requests.API.Application.Extensions;
using Requests.API.Application.Models;
using Requests.API.Application.Models.Commands;
using Requests.API.Application.Models.EntityLinkWithNewsModels;
using Requests.API.Application.Models.EntityLinkWithNewsModels.Requests;
using Requests.API.Application.Models.Enums;
using static Requests.API.Application.Models.RequestFilter;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Requests.API.Application.Authorization.Constants;

namespace Requests.API.Controllers
{
    /// <summary>
    /// Class-level [Authorize] means every action needs an authenticated caller; per-action
    /// Authorize(Roles = ...) attributes add a role requirement on top rather than replacing it.
    /// [ApiController] makes invalid models fail with 400 before an action body runs. It also binds
    /// complex parameters that have no binding attribute, such as AssignRequestModel, from the
    /// body, and simple ones, such as isAnonymous, from the query string. The [controller] token
    /// turns the route prefix into api/Requests.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class RequestsController : ControllerBase
    {
        /// <summary>
        /// Holds the business logic; nearly every action is a thin wrapper that forwards to one of
        /// its methods and translates the result or the exception.
        /// </summary>
        private readonly IRequestService _requestService;
        /// <summary>
        /// Used only in CreateRequest, while resolving which location an anonymous request is filed
        /// against.
        /// </summary>
        private readonly ILocationsService _locationsService;
        private readonly ILogger<RequestsController> _logger;
        /// <summary>
        /// Localized string table fetched once per controller instance; the fallback 400 messages
        /// get their text from it by passing the English phrase to GetLocalizedString.
        /// </summary>
        private readonly JObject resource;

        /// <summary>
        /// All four dependencies come from dependency injection; the string resource service is
        /// used only here, and its result is kept in resource.
        /// </summary>
        public RequestsController(IRequestService requestService, ILocationsService locationsService, ILogger<RequestsController> logger, IStringResourceService stringResourceService)
        {
            _requestService = requestService;
            _locationsService = locationsService;
            _logger = logger;
            // Because the lookup runs in the constructor, a failure here stops construction, so no
            // action of this controller can run without the resource.
            this.resource = stringResourceService.GetResource();
        }

        #region GET

        /// <summary>
        /// Get list of all SubCategories in given Category
        /// </summary>
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("category/{categoryId}/list")]
        #region sample response
        /// <remarks>
        /// Sample response:
        ///
        ///     {
        ///        "totalItems": 0,
        ///        "pageNumber": 0,
        ///        "totalResult": 0,
        ///        "items": [
        ///          {
        ///            "status": "string",
        ///            "subCategoryId": "string",
        ///            "subCategoryName": "string",
        ///            "responseCount": 0,
        ///            "updatedDate": "2018-11-23T10:36:47.698Z"
        ///          }
        ///        ]
        ///     }
        ///
        /// </remarks> 
        #endregion
        public async Task<ActionResult<CategoryPagingModel>> GetInCategory(
            [FromRoute] Guid categoryId,
            [FromQuery] int page = 1,
            [FromQuery] int items = 10,
            [FromQuery] string search = "",
            [FromQuery] SubcategoryStatus status = SubcategoryStatus.Active,
            [FromQuery] CategoryColumns sort = CategoryColumns.CategoryName,
            [FromQuery] SortDirection direction = SortDirection.Ascending)
        {
            // Paged, searchable, sortable listing of the subcategories under one category; when
            // the query omits them, status defaults to Active and sorting to category name
            // ascending. The log line records the raw page value, before it is clamped below.
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested list of all SubCatgories in category: {categoryId} --- page: {page} --- search term: {search}", userId, categoryId, page, search);

            // Paging values are repaired rather than rejected: page 0 or -3 becomes 1, and a
            // negative items count such as -5 becomes the default 10. An items value of 0 is not
            // negative, so it reaches the service unchanged.
            if (page < 1) page = 1;
            if (items < 0) items = 10;

            var subCategories = await _requestService.GetSubCategories(categoryId, page, items, search, status, sort, direction);
            // A null from the service is reported as 404 with no body; any non-null paging model,
            // even one with no items, is returned with 200.
            if (subCategories == null) return NotFound();
            return Ok(subCategories);
        }

        /// <summary>
        /// Get list of all SubCategories in given Category
        /// </summary>
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("subcategories/{categoryId}")]
        #region sample response
        /// <remarks>
        /// Sample response:
        ///
        ///     {
        ///        "totalItems": 0,
        ///        "pageNumber": 0,
        ///        "totalResult": 0,
        ///        "items": [
        ///          {
        ///            "status": "string",
        ///            "subCategoryId": "string",
        ///            "subCategoryName": "string",
        ///            "responseCount": 0,
        ///            "updatedDate": "2018-11-23T10:36:47.698Z"
        ///          }
        ///        ]
        ///     }
        ///
        /// </remarks> 
        #endregion
        public ActionResult<CategoryPagingModel> GetAllSubCategories([FromRoute] Guid categoryId)
        {
            // Synchronous variant that takes no paging, search or sort input and returns whatever
            // GetUnexpiredSubcategories yields for the category. Unlike GetInCategory, the result
            // goes to Ok without a null check.
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested list of all SubCatgories in category: {categoryId}", userId, categoryId);
            var subCategories = _requestService.GetUnexpiredSubcategories(categoryId);

            return Ok(subCategories);
        }

        /// <summary>
        /// Get list of all AdditionalFields in given Subcategory
        /// </summary>
        /// <param name="subcategoryId">The ID of the relevent subcategory</param>
        /// <returns>List of all addtional fields in a subcategory</returns>
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [Route("subcategory/{subcategoryId}/additionalfields")]
        #region sample response
        /// <remarks>
        /// Sample response:
        ///
        ///     {
        ///            "additionalFieldId": "string",
        ///            "subcategoryId": "string",
        ///            "fieldLabel": "string",
        ///            "fieldValue": "string"
        ///        ]
        ///     }
        ///
        /// </remarks> 
        #endregion
        public async Task<ActionResult<AdditionalFieldModel>> InmateGetAdditionalFieldsInSubcategory([FromRoute] Guid subcategoryId)
        {
            // There is no role attribute, so any authenticated caller may read a subcategory's
            // additional fields. Three service exception types are translated below; any other
            // exception propagates out of the action.
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested list of all AdditionalFields in subcategory: {subcategoryId}", userId, subcategoryId);

            try
            {
                var additionalFields = await _requestService.GetAdditionalFields(subcategoryId);
                return Ok(additionalFields);
            }
            catch (NotFoundException exception)
            {
                // Each catch returns the exception's own message as the response body, so the
                // client sees the service's wording for 404, 400 and 409 alike.
                return NotFound(exception.Message);
            }
            catch (BadRequestException exception)
            {
                return BadRequest(exception.Message);
            }
            catch (ConflictException exception)
            {
                return Conflict(exception.Message);
            }
        }

        /// <summary>
        /// Checks if user exceeds Quota for specified category
        /// </summary>
        [HttpGet]
        [Authorize(Roles = Role.inmate)]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("check/quota/exceed")]
        public async Task<ActionResult<bool>> CheckExceedQuota([FromQuery] Guid? categoryId)
        {
            // Limited to the inmate role. categoryId is nullable and forwarded as-is, so
            // CheckExceedQuota decides what an omitted category means. The boolean answer is
            // returned with 200, and a NotFoundException becomes 404 with its message.
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} request checking exceed quota", userId);

            try
            {
                var isExceed = await _requestService.CheckExceedQuota(categoryId, userId);
                return Ok(isExceed);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
        }

        /// <summary>
        /// Get list of all Requests
        /// </summary>
        [HttpPost]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [Route("list/staff")]
        #region sample response
        /// <remarks>
        /// Sample response:
        ///
        ///     {
        ///          "categoryId": "string",
        ///          "categoryName": "string",
        ///          "items": [
        ///            {
        ///              "requestStatus": "string",
        ///              "content": "string",
        ///              "createdDate": "string",
        ///              "requestId": "string",
        ///              "assignToId": "string",
        ///              "assignToName": "string",
        ///              "assignTypeName": "string",
        ///              "createdStaff": "string",
        ///              "requestNo": "string"
        ///            }
        ///          ],
        ///          "pageNumber": 0,
        ///          "totalItems": 0,
        ///          "totalResult": 0,
        ///          "isUserHasConfidentialPermission": true
        ///    }
        ///
        /// </remarks> 
        #endregion
        public async Task<ActionResult<CategorizedPagingModel>> GetRequestsStaff(
            [FromQuery] int page = 1,
            [FromQuery] int items = 10,
            [FromQuery] string search = "",
            [FromQuery] RequestFilter.ERequestFilter filter = RequestFilter.ERequestFilter.AllActive,
            [FromQuery] StaffRequestsColumns sort = StaffRequestsColumns.SubmissionDate,
            [FromQuery] SortDirection direction = SortDirection.Ascending,
            [FromQuery] bool hasProcessingDeadline = false,
            [FromBody] List<Guid> locationIds = null)
        {
            // POST is used for a read here so the location filter can travel as a JSON array in
            // the body, while paging, search, filter and sort stay in the query string. Both the
            // caller's own location ids from the token and the requested ones are passed to the
            // service, which decides how they combine.
            var userId = User.GetUserId();
            var locationIdsFromToken = User.GetStaffLocationIds();
            // The confidential-requests permission is read from the caller's claims and forwarded,
            // so the service can take it into account when building the listing.
            var hasRequestsConfidentialPermission = User.HasStaffPermission(StaffPermissions.RequestsConfidential);

            // A missing body binds to null; replacing it with an empty list keeps String.Join
            // below and the service call from receiving null.
            if (locationIds == null) locationIds = new List<Guid>();

            _logger.LogInformation("---- User: {UserId} requested list of all Requests: --- page: {page} --- search term: {search}", userId, page, search);

            // The joined ids are logged as the message text itself: two ids log as "a, b", and an
            // empty list logs an empty message.
            _logger.LogInformation(String.Join(", ", locationIds));

            // Clamping happens after the log calls above, so the logs show the page as requested,
            // for example 0, while the service sees 1.
            if (page < 1) page = 1;
            if (items < 0) items = 10;

            // Argument order matters here: token locations come before requested locations, the
            // confidential flag precedes the paging values, and the deadline flag goes last.
            var requests = await _requestService.GetRequestsStaff(
                locationIdsFromToken, locationIds, userId,
                hasRequestsConfidentialPermission,
                page, items, search, filter, sort, direction,
                 hasProcessingDeadline);
            return Ok(requests);
        }

        /// <summary>
        /// Inmate-side request listing, scoped by the caller's own user id and location claim.
        /// filter is nullable with no default, so an omitted filter reaches the service as null.
        /// Sorting defaults to submission date descending, and showClosedRequests defaults to
        /// false.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = Role.inmate)]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("list/inmate")]
        public async Task<ActionResult<InmateRequestsPagingModel>> GetRequestsInmate(
            [FromQuery] RequestFilter.ERequestFilter? filter,
            [FromQuery] string search = "",
            [FromQuery] int page = 1,
            [FromQuery] int items = 10,
            [FromQuery] InmateRequestsColumns sort = InmateRequestsColumns.SubmissionDate,
            [FromQuery] SortDirection direction = SortDirection.Descending,
            [FromQuery] bool showClosedRequests = false)
        {
            var userId = User.GetUserId();
            var locationId = User.GetLocationId();

            _logger.LogInformation("---- User: {UserId} requested list of all Requests: --- page: {page} --- search term: {search}", userId, page, search);

            // Same clamping as the other list actions: a page below 1 becomes 1, and a negative
            // items count becomes 10.
            if (page < 1) page = 1;
            if (items < 0) items = 10;

            var requests = await _requestService.GetRequestsInmate(userId, locationId, filter, search, page, items, sort, direction, showClosedRequests);
            return Ok(requests);
        }

        /// <summary>
        /// Get list of all Requests in given Category
        /// </summary>
        [HttpGet]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("{categoryId}/list")]
        #region sample response
        /// <remarks>
        /// Sample response:
        ///
        ///     {
        ///          "categoryId": "string",
        ///          "categoryName": "string",
        ///          "items": [
        ///            {
        ///              "requestStatus": "string",
        ///              "content": "string",
        ///              "createdDate": "string",
        ///              "requestId": "string",
        ///              "assignToId": "string",
        ///              "assignToName": "string",
        ///              "assignTypeName": "string",
        ///              "createdStaff": "string",
        ///              "requestNo": "string"
        ///            }
        ///          ],
        ///          "pageNumber": 0,
        ///          "totalItems": 0,
        ///          "totalResult": 0
        ///    }
        ///
        /// </remarks> 
        #endregion
        public async Task<ActionResult<CategorizedPagingModel>> GetRequestsInCategory(
            [FromRoute] Guid categoryId,
            [FromQuery] int page = 1,
            [FromQuery] int items = 10,
            [FromQuery] string search = "")
        {
            // Calls a different GetRequestsStaff overload from the one used by list/staff: only
            // the category, user and paging values are passed, with no location filter and no
            // confidential permission flag.
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested list of all Requests in Category: {categoryId} --- page: {page} --- search term: {search}", userId, categoryId, page, search);

            if (page < 1) page = 1;
            if (items < 0) items = 10;

            var requests = await _requestService.GetRequestsStaff(categoryId, userId, page, items, search);
            // A null result becomes 404 with no body; a non-null page is returned with 200 even
            // when it holds no items.
            if (requests == null) return NotFound();
            return Ok(requests);
        }

        /// <summary>
        /// Get list of all Categories
        /// </summary>
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("category/list")]
        #region sample response
        /// <remarks>
        /// Sample response:
        ///
        ///     {
        ///        "totalItems": 0,
        ///        "pageNumber": 0,
        ///        "totalResult": 0,
        ///        "items": [
        ///          {
        ///            "categoryId": "string",
        ///            "categoryName": "string",
        ///            "status": "string",
        ///            "created": "2018-11-23T10:36:47.693Z",
        ///            "createdUserStaff": "string",
        ///            "distributionGroupName": "string",
        ///            "subcategoriesCount": 0
        ///            "dueDateConfigType": 0
        ///            "dueDateNumberOfDay": 0
        ///            "dueDateCalendarDate": 0
        ///            "isUserHasConfidentialPermission": true
        ///          }
        ///        ]
        ///     }
        ///
        /// </remarks> 
        #endregion
        public async Task<ActionResult<CategoryPagingModel>> GetCategoryList(
            [FromQuery] int page = 1,
            [FromQuery] int items = 10,
            [FromQuery] string search = "",
            [FromQuery] ManageCategoriesColumns sort = ManageCategoriesColumns.CategoryName,
            [FromQuery] SortDirection direction = SortDirection.Ascending,
            [FromQuery] bool viewByInmate = false)
        {
            // There is no role attribute, so both staff and inmates reach this listing. The staff
            // permission flag and the viewByInmate query value are passed on unchanged together
            // with the caller id; sorting defaults to category name ascending.
            var userId = User.GetUserId();
            var hasRequestsConfidentialPermission = User.HasStaffPermission(StaffPermissions.RequestsConfidential);
            _logger.LogInformation("---- User: {UserId} requested list of all Categories: --- page: {page} --- search term: {search}", userId, page, search);

            if (page < 1) page = 1;
            if (items < 0) items = 10;

            var categories = await _requestService.GetCategories(hasRequestsConfidentialPermission, viewByInmate, userId, page, items, search, sort, direction);
            if (categories == null) return NotFound();
            return Ok(categories);
        }

        /// <summary>
        /// Inmate-only, unpaged category listing; the caller's id and location claim are forwarded
        /// so the service can scope the result. The staff confidential permission is read from the
        /// same claims principal and passed as well, and its value for an inmate depends on
        /// HasStaffPermission.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = Role.inmate)]
        [ProducesResponseType(200)]
        [Route("inmate/category/list")]
        #region sample response
        /// <remarks>
        /// Sample response:
        ///
        ///     {
        ///        "totalItems": 0,
        ///        "pageNumber": 0,
        ///        "totalResult": 0,
        ///        "items": [
        ///          {
        ///            "categoryId": "string",
        ///            "categoryName": "string",
        ///            "status": "string",
        ///            "created": "2018-11-23T10:36:47.693Z",
        ///            "createdUserStaff": "string",
        ///            "distributionGroupName": "string",
        ///            "subcategoriesCount": 0
        ///            "dueDateConfigType": 0
        ///            "dueDateNumberOfDay": 0
        ///            "dueDateCalendarDate": 0
        ///            "isUserHasConfidentialPermission": true
        ///          }
        ///        ]
        ///     }
        ///
        /// </remarks> 
        #endregion
        public async Task<ActionResult<InmateCategoryModel>> InmateGetCategoryList()
        {
            var userId = User.GetUserId();
            var locationId = User.GetLocationId();
            var hasRequestsConfidentialPermission = User.HasStaffPermission(StaffPermissions.RequestsConfidential);
            _logger.LogInformation("---- User: {UserId} requested list of all Categories.", userId);

            var categories = await _requestService.InmateGetCategories(hasRequestsConfidentialPermission, userId, locationId);
            return Ok(categories);
        }

        /// <summary>
        /// Get list of all Subcategories by Category Id (inmate side)
        /// </summary>
        /// <param name="categoryId">Id of Category</param>
        [HttpGet]
        [Authorize(Roles = Role.inmate)]
        [ProducesResponseType(200)]
        [Route("inmate/subcategory/{categoryId}")]
        #region sample response
        /// <remarks>
        /// Sample response:
        ///
        ///     {
        ///        "totalItems": 0,
        ///        "pageNumber": 0,
        ///        "totalResult": 0,
        ///        "items": [
        ///          {
        ///            "categoryId": "string",
        ///            "categoryName": "string",
        ///            "status": "string",
        ///            "created": "2018-11-23T10:36:47.693Z",
        ///            "createdUserStaff": "string",
        ///            "distributionGroupName": "string",
        ///            "subcategoriesCount": 0
        ///            "dueDateConfigType": 0
        ///            "dueDateNumberOfDay": 0
        ///            "dueDateCalendarDate": 0
        ///          }
        ///        ]
        ///     }
        ///
        /// </remarks> 
        #endregion
        public async Task<ActionResult<CategoryPagingModel>> InmateGetAllSubCategories(
            [FromRoute] Guid categoryId)
        {
            // Inmate-only list of the subcategories of one category, scoped by the caller's user
            // id and location claim. The result is returned with 200 without a null check, and
            // exceptions are not translated here.
            var userId = User.GetUserId();
            var locationId = User.GetLocationId();
            _logger.LogInformation("---- User: {UserId} requested list of all SubCatgories in category: {categoryId}", userId, categoryId);
            var subCategories = await _requestService.InmateGetAllSubcategories(userId, locationId, categoryId);
            return Ok(subCategories);
        }

        /// <summary>
        /// Get request details
        /// </summary>
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("details/{id}")]
        #region sample response
        /// <remarks>
        /// Sample response:
        ///
        ///        {
        ///        "selectedCategory": "e6be7ccf-0276-4362-bd12-1ed5a634e8db",
        ///        "selectedSubCategory": "24e8b115-6e54-423e-99ed-3c0db4ecf298",
        ///        "content": "Test Test Test Test Test",
        ///        "isAnonymous": false,
        ///        "isResponseConfidential": false,
        ///        "isUserHasConfidentialPermission": true,
        ///        "fields": [
        ///          {
        ///            "fieldLabel": "First field",
        ///            "fieldValue": "Test"
        ///          },
        ///          {
        ///            "fieldLabel": "Second field",
        ///            "fieldValue": "Value"
        ///          }
        ///        ]
        ///      }
        ///
        /// </remarks> 
        #endregion
        public async Task<ActionResult<RequestModel>> GetRequestDetails([FromRoute] Guid id)
        {
            // Everything, including the claim reads, sits inside the try, but only
            // NotFoundException is caught; other exceptions propagate.
            try
            {
                var userId = User.GetUserId();
                // The role is reduced to two values: a caller in the staff role is treated as
                // staff, and every other caller, including one holding neither role, is passed on
                // as an inmate.
                string currentUserRole = User.IsInRole(Role.staff) ? Role.staff : Role.inmate;
                // Staff location ids and the confidential permission are read for every caller and
                // passed with the role, leaving GetRequestById to decide what the caller may see.
                var locationIds = User.GetStaffLocationIds();
                var hasRequestsConfidentialPermission = User.HasStaffPermission(StaffPermissions.RequestsConfidential);
                _logger.LogInformation("---- User: {UserId} requested details of Request: {id}", userId, id);

                var request = await _requestService.GetRequestById(id, userId, locationIds,currentUserRole, hasRequestsConfidentialPermission);
                return Ok(request);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);

            }
        }
        #endregion GET

        #region POST

        /// <summary>
        /// Create a Request
        /// </summary>
        [HttpPost]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [Route("create")]
        #region sample request
        /// <remarks>
        /// Sample request:
        ///
        ///     {
        ///        "selectedCategory": "string",
        ///        "selectedSubCategory": "string",
        ///        "content": "string",
        ///        "attachment":  "string",
        ///        "isAnonymous": false,
        ///        "isResponseConfidential": false
        ///        "fields": [
        ///          {
        ///            "fieldLabel": "First field",
        ///            "fieldValue": "test"
        ///          },
        ///          {
        ///            "fieldLabel": "Second field",
        ///            "fieldValue": "Value"
        ///          }
        ///        ]
        ///      }
        ///
        /// </remarks> 
        #endregion
        public async Task<ActionResult> CreateRequest([FromBody] CreateRequestModel request)
        {
            _logger.LogInformation("See if the api has been called yet");
            // A null user id is how an anonymous submission reaches the service; the id is filled
            // in only on the non-anonymous branch below.
            Guid? userId = null;
            // The inmate's location claim is the starting point; for anonymous requests it is used
            // only to find a replacement location and is then overwritten.
            var inmateLocationId = User.GetLocationId();

            if (request.IsAnonymous)
            {
                // Anonymous requests are filed against a location that
                // GetNearestLocationMatchLocationPrison derives from the inmate's own. Guid.Empty
                // signals no match, and the location from GetTopLocation is used instead. These
                // lookups sit outside the try, so their exceptions are not translated into status
                // codes.
                var matchedLocationId = await _locationsService.GetNearestLocationMatchLocationPrison(inmateLocationId);
                if (matchedLocationId != Guid.Empty)
                {
                    inmateLocationId = matchedLocationId;
                }
                else
                {
                    var topLocation = await _locationsService.GetTopLocation();
                    inmateLocationId = topLocation.LocationId;
                }

                _logger.LogInformation("----- Anonymous request submitted");
            }
            else
            {
                // The non-anonymous branch records the caller's id and reads the location claim
                // again, so the service receives the inmate's own location.
                userId = User.GetUserId();
                inmateLocationId = User.GetLocationId();
                _logger.LogInformation("----- User: {UserId} requested creation of a request", userId);
            }
            try
            {
                // Any non-null id is returned with 200. A null id skips the return and falls
                // through to the generic localized 400 below, while conflicts and bad requests
                // raised by the service return their own messages.
                var returnId = await _requestService.CreateRequest(request, userId, inmateLocationId);
                if (returnId != null)
                {
                    return Ok(returnId);
                }
            }
            catch (ConflictException exception)
            {
                return Conflict(exception.Message);
            }
            catch (BadRequestException exception)
            {
                return BadRequest(exception.Message);
            }

            return BadRequest(resource.GetLocalizedString("Model is not valid"));
        }

        #endregion POST

        #region PUT

        /// <summary>
        /// Assigns request to Staff or District group
        /// </summary>
        /// <remarks>
        /// Sample request
        /// {
        ///    "assignType": "GROUP", - Acceptable values (UNCLEAR:0, GROUP:1, STAFF:2)
        ///    "assignToId":"d79f1d00-6071-4eeb-8ae3-87a985a3d856",
        ///    "note":"string"
        /// }
        /// </remarks>
        [HttpPut]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        [Route("{id}/assign")]
        public async Task<ActionResult> AssignRequest(Guid id, AssignRequestModel model)
        {
            // AssignRequestModel has no binding attribute, so [ApiController] binds it from the
            // request body. The log template names its last placeholder userId, but the value
            // placed there is model.AssignToId, because placeholders are filled by position.
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested to assign request: {id} to {type}: {userId}", userId, id, model.AssignType.ToString(), model.AssignToId);

            try
            {
                // AssignType, AssignToId and Note are unpacked from the model, while the acting
                // staff user's id comes from the token, never from the body.
                var result = await _requestService.AssignRequest(id, model.AssignType, model.AssignToId, userId, model.Note);
                // A true result becomes 200 with true as the body. false falls out of the try and
                // becomes the localized "Cannot update model" 400. NotFoundException and
                // ConflictException map to 404 and 409, and other exceptions propagate.
                if (result) return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
            catch (ConflictException exception)
            {
                return Conflict(exception.Message);
            }
            return BadRequest(resource.GetLocalizedString("Cannot update model"));
        }

        /// <summary>
        /// Update request anonymity
        /// </summary>
        [HttpPut]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [Route("{id}/anonymity")]
        public async Task<ActionResult> UpdateAnonymity(Guid id, bool isAnonymous)
        {
            // isAnonymous is a simple type with no attribute, so it binds from the query string,
            // as in PUT api/Requests/{id}/anonymity?isAnonymous=true. When it is omitted, the
            // service receives false.
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested to updated anonymity of Request: {id} to {anonymity}", userId, id, isAnonymous);

            try
            {
                var result = await _requestService.UpdateAnonymityAsync(id, isAnonymous, userId);
                // Only NotFoundException is translated; a false result gives the localized 400,
                // and any other exception propagates.
                if (result) return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
            return BadRequest(resource.GetLocalizedString("Cannot update model"));
        }
        #endregion PUT

        #region DELETE

        /// <summary>
        /// Delete request
        /// </summary>
        [HttpDelete]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(400)]
        [Route("delete/{id}")]
        public async Task<ActionResult> DeleteRequest(Guid id)
        {
            // Staff-only delete. A true result returns 200. false falls through to a 400 made of
            // the localized "Request with Id:", a space, the id, a space, the localized "can not
            // be deleted" and a trailing space, each fragment localized separately.
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested deletion of a request {id}", userId, id);

            try
            {

                var result = await _requestService.DeleteRequest(id, userId);
                if (result) return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
            return BadRequest($"{resource.GetLocalizedString("Request with Id:")} {id} { resource.GetLocalizedString("can not be deleted")} ");
        }

        /// <summary>
        /// Inmate cancel request
        /// </summary>
        [HttpGet]
        [Authorize(Roles = Role.inmate)]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(400)]
        [Route("cancel/{id}")]
        public async Task<ActionResult> CancelRequest(Guid id)
        {
            // Inmate-only cancellation; the caller's id goes to the service with the request id.
            // NotFoundException gives 404, ConflictException gives 409, and false gives a 400
            // built from localized fragments as in DeleteRequest.
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested cancellation of a request {id}", userId, id);

            try
            {
                var result = await _requestService.CancelRequest(id, userId);
                if (result) return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
            catch (ConflictException exception)
            {
                return Conflict(exception.Message);
            }
            return BadRequest($"{resource.GetLocalizedString("Request with Id:")} {id} { resource.GetLocalizedString("can not be cancelled")} ");
        }

        /// <summary>
        /// Delete Category
        /// </summary>
        /// <param name="id">categoryId</param>
        [HttpDelete]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(400)]
        [Route("category/delete/{id}")]
        public async Task<ActionResult> DeleteCategory(Guid id)
        {
            // Same result mapping as DeleteRequest plus 409 for ConflictException; the fallback
            // 400 uses the "Category with Id:" fragment.
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested deletion of a category {id}", userId, id);

            try
            {
                var result = await _requestService.DeleteCategory(id, userId);
                if (result) return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
            catch (ConflictException exception)
            {
                return Conflict(exception.Message);
            }

            return BadRequest($"{resource.GetLocalizedString("Category with Id:")} {id} { resource.GetLocalizedString("can not be deleted")} ");
        }

        #endregion DELETE

        #region EDIT

        /// <summary>
        /// Edit Category
        /// </summary>
        /// <param name="id">category Id</param>
        [HttpPut]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [Route("category/edit/{id}")]
        public async Task<ActionResult> EditCategory(Guid id, [FromBody] CategoryInputModel model)
        {
            // Staff-only category edit. Only NotFoundException is caught, and false from
            // EditCategory becomes the localized "Cannot update model" 400.
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested to edit category: {id}", userId, id);


            try
            {
                var result = await _requestService.EditCategory(id, model, userId);
                if (result) return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }

            return BadRequest(resource.GetLocalizedString("Cannot update model"));
        }

        /// <summary>
        /// Edit Subcategory
        /// </summary>
        /// <param name="id">subcategory Id</param>
        [HttpPut]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        [Route("subcategory/edit/{id}")]
        public async Task<ActionResult> EditSubcategory(Guid id, [FromBody] CategoryInputModel model)
        {
            // Unlike EditCategory, this passes the caller's staff location ids to the service and
            // judges success by a non-null result object, which becomes the 200 body.
            var userId = User.GetUserId();
            var locationIds = User.GetStaffLocationIds();
            _logger.LogInformation("----- User: {UserId} requested to edit Subcategory: {id}", userId, id);
            // Written at Debug level, so it appears only when that level is enabled for this
            // logger's category.
            _logger.LogDebug("DEBUG: Model: {model}", model);

            try
            {
                var result = await _requestService.EditSubcategory(id, model, userId, locationIds);
                
                if (result != null) return Ok(result);
            }
            catch (NotFoundException exception)
            {
                _logger.LogInformation("----- Edit Subcategory {id} failed on NotFoundException: {message}", id, exception.Message);
                return NotFound(exception.Message);
            }
            catch (ConflictException exception)
            {
                _logger.LogInformation("----- Edit Subcategory {id} failed on ConflictException: {message}", id, exception.Message);
                return Conflict(exception.Message);
            }

            // Reached only when EditSubcategory returns null without throwing; exceptions other
            // than the two caught types propagate and never reach this log line.
            _logger.LogInformation("----- Edit Subcategory {id} failed on uncaught Exception", id);
            return BadRequest(resource.GetLocalizedString("Cannot update model"));
        }

        /// <summary>
        /// Update workflows of specified subcategory
        /// </summary>
        /// <param name="id">subcategoryId</param>
        /// <remarks>
        /// Sample Request:
        /// [
        ///  {
        ///  "distributionGroupId": "guid",
        ///  "categoryId": "guid"
        /// },
        /// ]
        /// </remarks>
        [HttpPut]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [Route("subcategory/edit/workflow/{id}")]
        public async Task<ActionResult> EditSubcategoryWorkflows(Guid id, [FromBody] List<CategoryWorkflow> workflowModels)
        {
            // The route id is a subcategory id and goes in as the first argument of
            // EditCategoryWorkflows, followed by the acting user and the workflow list from the
            // body.
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested to edit workflow of Subcategory: {id}", userId, id);

            try
            {
                var result = await _requestService.EditCategoryWorkflows(id, userId, workflowModels);
                // true gives 200, false gives the localized 400, and NotFoundException gives 404
                // with its message.
                if (result) return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }

            return BadRequest(resource.GetLocalizedString("Cannot update model"));
        }

        /// <summary>
        /// Delete Subcategory Workflow
        /// </summary>
        /// <param name="id">subcategoryId</param>
        [HttpDelete]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [Route("subcategory/delete/workflow/{id}")]
        public async Task<ActionResult> DeleteWorkflows(Guid id)
        {
            // Returns 200 with whatever DeleteWorkflows reports, true or false, because this
            // action has no fallback 400; only NotFoundException changes the status.
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested to delete workflow of Subcategory: {id}", userId, id);

            try
            {
                var result = await _requestService.DeleteWorkflows(id, userId);
                return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
        }
        #endregion EDIT

        #region CreateCategory

        /// <summary>
        /// Create Category
        /// </summary>
        /// <param name="category">CategoryInputModel</param>
        /// <remarks>
        /// Example request:
        ///
        ///     {
        ///        "name": "string",
        ///        "staffUserId": "guid",
        ///        "isAvailableForInmate": false,
        ///        "numberOfActiveRequestsEachInmate": 0,
        ///        "agencyId": "string",
        ///        "locationId": "guid",
        ///        "isReceiverConfidential": false,
        ///        "workflowModels": [
        ///          {
        ///            "distributionGroupId": "guid",
        ///            "categoryId": "guid"
        ///          },
        ///          {
        ///
        ///            "distributionGroupId": "guid",
        ///            "categoryId": "guid"
        ///          }
        ///        ],
        ///        "dueDateConfigType": 0,
        ///        "dueDateNumberOfDays": 0,
        ///        "dueDateCalendarDay": 0,
        ///        "distributionGroupId": "guid"
        ///      }
        ///
        /// </remarks>
        [HttpPost]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [Route("category/create")]
        public async Task<ActionResult> CreateCategory([FromBody] CategoryInputModel category)
        {
            // The whole body, claim reads included, is inside the try. BadRequestException and
            // NotFoundException are translated and others propagate. The caller's staff location
            // ids go to the service along with the model.
            try
            {
                var userId = User.GetUserId();
                var locationIds = User.GetStaffLocationIds();
                _logger.LogInformation("---- User: {UserId} requested to create category of request with category name: {name}", userId,category.Name);
                var categoryId = await _requestService.CreateCategory(category, userId, locationIds);
                // A null category id yields the localized "Model is not valid" 400; any other id
                // is the 200 body.
                if (categoryId != null) return Ok(categoryId);
                return BadRequest(resource.GetLocalizedString("Model is not valid"));
            }
            catch (BadRequestException exception)
            {
                return BadRequest(exception.Message);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
        }

        #endregion CreateCategory

        #region Response

        /// <summary>
        /// Get response list based on request Id
        /// </summary>
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("response/{requestId}/list")]
        public async Task<ActionResult<PagingModel<ResponseModel>>> GetRequestResponse(
            [FromRoute] Guid requestId,
            [FromQuery] bool viewByInmate,
            [FromQuery] int page = 1,
            [FromQuery] int items = 10,
            [FromQuery] string search = "")
        {
            // Paged response list for one request, available to any authenticated caller, with the
            // same page and items clamping as the request listings.
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested list of all Responses in Request: {requestId} --- page: {page} --- search term: {search}", userId, requestId, page, search);

            if (page < 1) page = 1;
            if (items < 0) items = 10;
            // For callers in the inmate role, viewByInmate is forced to true whatever the query
            // said, so ?viewByInmate=false from an inmate is still treated as true. Other callers
            // keep the value they sent, which is false when omitted.
            if (User.IsInRole(Role.inmate)) viewByInmate = true;

            var responses = await _requestService.GetResponses(requestId, userId, viewByInmate, page, items, search);
            // Null from GetResponses becomes 404 with no body.
            if (responses == null) return NotFound();
            return Ok(responses);
        }

        /// <summary>
        /// Get response details
        /// </summary>
        /// <param name="id">Response Id</param>
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("response/details/{id}")]
        public async Task<ActionResult<RequestModel>> GetResponseById([FromRoute] Guid id, [FromQuery] bool viewByInmate)
        {
            // Applies the same viewByInmate override as GetRequestResponse, so inmates always get
            // the inmate view of a single response; a null result becomes 404.
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested details of Response: {id}", userId, id);
            if (User.IsInRole(Role.inmate)) viewByInmate = true;

            var response = await _requestService.GetResponseById(id, userId, viewByInmate);
            if (response == null) return NotFound();
            return Ok(response);
        }

        /// <summary>
        /// Create a response
        /// </summary>
        /// <param name="id">Request Id</param>
        /// <param name="model">CreateResponseModel</param>
        /// <remarks>
        /// Example request
        /// 
        ///  {
        ///   "status": "PENDING",
        ///   "responseText": "string",
        ///  }
        /// </remarks>
        [HttpPost]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [Route("{id}/response")]
        public async Task<ActionResult> CreateResponse(Guid id, [FromBody] CreateResponseModel model)
        {
            // Staff-only. The confidential permission travels with the model to the service. A
            // non-null response id gives 200, and null falls through to the localized "Model is
            // not valid" 400. NotFoundException and ConflictException map to 404 and 409.
            var userId = User.GetUserId();
            var hasRequestsConfidentialPermission = User.HasStaffPermission(StaffPermissions.RequestsConfidential);
            _logger.LogInformation("----- User: {UserId} requested creation of a response for request: {requestId}", userId, id);
            try
            {
                var responseId = await _requestService.CreateResponse(id, model, userId, hasRequestsConfidentialPermission);
                if (responseId != null) return Ok(responseId);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
            catch (ConflictException exception)
            {
                return Conflict(exception.Message);
            }
            return BadRequest(resource.GetLocalizedString("Model is not valid"));
        }

        #endregion Response

        #region Status

        /// <summary>
        /// Get list of all statuses
        /// </summary>
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("status/list")]
        public ActionResult<IEnumerable<StatusModel>> GetStatusList(bool isEdit = false)
        {
            // Synchronous. isEdit binds from the query string and defaults to false. Null from
            // GetStatuses gives 404, and any collection, including an empty one, gives 200.
            var userId = User.GetUserId();
            var statuses = _requestService.GetStatuses(userId, isEdit);
            if (statuses == null) return NotFound();
            return Ok(statuses);
        }
        #endregion Status

        #region Request & Workflow action
        /// <summary>
        /// Unassign a request
        /// </summary>
        [HttpGet]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [Route("{requestId}/unassign")]
        public async Task<ActionResult> UnassignRequest(Guid requestId)
        {
            // Staff-only unassign. true gives 200, false gives the localized "Cannot unassign
            // request" 400, and NotFoundException gives 404.
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested to unassign request: {requestId}", userId, requestId);

            try
            {
                var result = await _requestService.UnassignRequest(requestId, userId);
                if (result) return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }

            return BadRequest(resource.GetLocalizedString("Cannot unassign request"));
        }

        /// <summary>
        /// Update request confidential
        /// </summary>
        [HttpPut]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [Route("{requestId}/confidential")]
        public async Task<ActionResult> UpdateConfidential(Guid requestId, bool isConfidential)
        {
            // isConfidential binds from the query string, and when it is omitted the service
            // receives false. Results map as in the other PUT actions: true gives 200, false gives
            // the localized 400, NotFoundException gives 404 and ConflictException gives 409.
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested to updated confidential of request: {requestId} to {isConfidential}", userId, requestId, isConfidential);

            try
            {
                var result = await _requestService.UpdateConfidential(requestId, isConfidential, userId);
                if (result) return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
            catch (ConflictException exception)
            {
                return Conflict(exception.Message);
            }
            return BadRequest(resource.GetLocalizedString("Cannot update model"));
        }

        /// <summary>
        /// Get Timeline of requestId
        /// </summary>
        [HttpGet]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("timeline/{requestId}")]
        public async Task<ActionResult> GetRequestTimeline([FromRoute] Guid requestId, [FromQuery] int page, [FromQuery] int items)
        {
            // page and items have no defaults and are not clamped here, so an omitted value
            // reaches GetTimeline as 0 and a negative one arrives as given. The timeline is
            // returned with 200 whatever its contents; only NotFoundException is translated.
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested to get timeline of request: {requestId}", userId, requestId);

            try
            {
                var result = await _requestService.GetTimeline(userId, requestId, page, items);

                return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
        }

        /// <summary>
        /// Close collection of requests of an Inmate
        /// </summary>
        [HttpDelete]
        [Authorize]
        [ProducesResponseType(200)]
        [Route("{inmateId}/close")]
        public async Task<ActionResult> CloseInmateRequests([FromRoute]Guid inmateId)
        {
            // Open to integration clients and staff. The extra [Authorize] only repeats the
            // class-level requirement, and the role check happens inside the body, so an
            // integration client without the staff role can still pass.
            try
            {
                var isIntegration = User.CheckIntegrationClientId();
                // Forbid yields 403 for an authenticated caller who is neither an integration
                // client nor staff, and it runs before anything is logged or closed.
                if (!isIntegration && !User.IsInRole(Role.staff)) return Forbid();
                _logger.LogInformation(
                   (isIntegration ?
                   "--- IntegrationApi:" : "--- User:")
                   +
                   (isIntegration ? Guid.Empty : User.GetUserId()) + $"delete requests with Inmateid:{ inmateId}");
                // Integration callers are passed to CloseInmateRequests with Guid.Empty as the
                // acting user id, while staff pass their own id from the token.
                var result = await _requestService.CloseInmateRequests(isIntegration ? Guid.Empty : User.GetUserId(), inmateId);
                return Ok(result);
            }
            catch (Exception e)
            {
                // Every exception, including one thrown by the claim checks, becomes 400 with the
                // exception's message as the body.
                return BadRequest(e.Message);
            }
        }
        #endregion Request & Workflow action

        #region Category

        /// <summary>
        /// Any authenticated caller may fetch a category by id. NotFoundException from the service
        /// becomes 404 with its message, and other exceptions propagate.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [Route("category/{id}")]
        public async Task<ActionResult<CategoryModel>> GetCategoryById([FromRoute] Guid id)
        {
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested to get category with {id}", userId, id);

            try
            {
                CategoryModel category = await _requestService.GetCategoryById(id);
                return Ok(category);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
        }

        #endregion Category

        #region Subcategory

        /// <summary>
        /// Subcategory lookup open to any authenticated caller. NotFoundException maps to 404 and
        /// ConflictException to 409, each with the service's message.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(CategoryModel), 200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        [Route("subcategory/{id}")]
        public async Task<ActionResult<SubcategoryDetailsModel>> GetSubcategoryById([FromRoute] Guid id)
        {
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested to get category with {id}", userId, id);

            try
            {
                SubcategoryDetailsModel subcategory = await _requestService.GetSubcategoryById(id);
                return Ok(subcategory);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
            catch (ConflictException exception)
            {
                return Conflict(exception.Message);
            }
        }

        #endregion Subcategory

        #region Validate
        /// <summary>
        /// Returns the validation model that the service builds for a subcategory id; only
        /// NotFoundException is translated, to 404.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(SubcategoryValidateModel), 200)]
        [ProducesResponseType(404)]
        [Route("validate/{id}")]
        public async Task<ActionResult<SubcategoryValidateModel>> GetSubcategoryValidate([FromRoute] Guid id)
        {
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested to get subcategory validate with {id}", userId, id);

            try
            {
                SubcategoryValidateModel validation = await _requestService.GetSubcategoryValidate(id);
                return Ok(validation);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
        }

        #endregion

        #region Workflow


        /// <summary>
        /// Reject a workflow 
        /// </summary>
        /// <remarks>
        /// Sample request:
        ///
        ///     {
        ///        "responseText": "test",
        ///        "attachment": "test"
        ///      }
        ///
        /// </remarks>
        [HttpPut]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        [Route("workflow/reject/{workflowId}")]
        public async Task<ActionResult> RejectWorkflow(Guid workflowId, [FromBody] CreateResponseModel model)
        {
            // Staff-only. model.RequestId is read for the log line before the try. The workflow id
            // from the route, the acting user, the body and the confidential permission are then
            // handed to RejectWorkflowResponse.
            var userId = User.GetUserId();
            var hasRequestsConfidentialPermission = User.HasStaffPermission(StaffPermissions.RequestsConfidential);
            _logger.LogInformation("----- User: {UserId} requested to reject workflow {workflowId} of request: {requestId}", userId, workflowId, model.RequestId);

            try
            {
                var result = await _requestService.RejectWorkflowResponse(workflowId, userId, model, hasRequestsConfidentialPermission);
                // Whatever the service returns is sent with 200; failures surface only as the
                // three exception types below, mapped to 404, 409 and 400.
                return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
            catch (ConflictException exception)
            {
                return Conflict(exception.Message);
            }
            catch (BadRequestException exception)
            {
                return BadRequest(exception.Message);
            }
        }

        /// <summary>
        /// Approve workflow request
        /// </summary>
        /// <param name="model">StaffResponseWorkflowModel</param>
        /// <remarks>
        /// Sample request:
        ///
        ///     {
        ///        "workflowId": "string",
        ///        "response": "string",
        ///        "status": "string",
        ///        "confidential": true
        ///      }
        ///
        /// </remarks> 
        [HttpPost]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [Route("approve/workflow/{requestId}")]
        public async Task<ActionResult> StaffApproveWorkflowRequest([FromRoute] Guid requestId, [FromBody] StaffResponseWorkflowModel model)
        {
            // The request id comes from the route, while the workflow id travels inside the body
            // model, and the service receives both with the caller and the confidential
            // permission. true gives 200, and false falls through to the localized "Model is not
            // valid" 400.
            var userId = User.GetUserId();
            var hasRequestsConfidentialPermission = User.HasStaffPermission(StaffPermissions.RequestsConfidential);
            _logger.LogInformation("----- User: {UserId} requested to approve workflow of request: {requestId} with workflowId: {step}", userId, requestId, model.WorkflowId);

            try
            {
                var result = await _requestService.ApproveWorkflowRequest(requestId, userId, model, hasRequestsConfidentialPermission);
                if (result) return Ok(result);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
            catch (BadRequestException exception)
            {
                return BadRequest(exception.Message);
            }
            catch (ConflictException exception)
            {
                return Conflict(exception.Message);
            }
            return BadRequest(resource.GetLocalizedString("Model is not valid"));
        }
        #endregion Workflow

        /// <summary>
        /// Staff-only. The answer from IsDistributionGroupInWorkflow for the given group id is
        /// returned with 200 unchanged, and nothing is logged or translated.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [Route("category/{groupId}/isinworkflow")]
        public async Task<ActionResult> IsDistributionGroupInWorkflow([FromRoute] Guid groupId)
        {
            var isDistributionGroupInWorkflow = await _requestService.IsDistributionGroupInWorkflow(groupId);
            return Ok(isDistributionGroupInWorkflow);
        }

        /// <summary>
        /// Update the AgencyId and LocationId of inmate's requests
        /// after the inmate changes his/her assigned agency
        /// </summary>
        [HttpPost]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [Route("inmaterequest/update")]
        #region sample request
        /// <remarks>
        /// Sample request:
        ///
        ///     {
        ///        "inmateId": "string",
        ///        "locationId": "string",
        ///        "agencyId": "string",
        ///      }
        /// </remarks> 
        #endregion
        public async Task<ActionResult> HandleUpdateInmateRequestChangeLocation([FromBody] RequestLocationModel model)
        {
            // The acting staff user id and the body model, carrying the inmate, location and
            // agency ids, go to HandleUpdateInmateRequest, and its result is returned with 200.
            try
            {
                var userId = User.GetUserId();
                var result = await _requestService.HandleUpdateInmateRequest(userId, model);
                return Ok(result);
            }
            catch (BadRequestException exception)
            {
                // The specific BadRequestException catch must come before the general Exception
                // catch. Both produce 400 with the exception's message, so every failure here, not
                // only bad input, is reported as 400.
                return BadRequest(exception.Message);
            }
            catch (Exception exception)
            {
                return BadRequest(exception.Message);
            }
        }

        /// <summary>
        /// Update the requests assigned to the given staff
        /// </summary>
        [HttpGet]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [Route("assignto/{staffId}")]
        #region
        public async Task<ActionResult<List<Request>>> UpdateRequestsAssignToStaff([FromRoute] Guid staffId)
        {
            // Staff-only GET taking only a staff id from the route. The list of Request entities
            // from the service is serialized straight into the response, with no caller id,
            // logging or exception handling.
            var result = await _requestService.UpdateRequestsAssignToStaff(staffId);

            return Ok(result);
        }
        #endregion
        
        /// <param name="request">
        /// FilterType -> 0: All, 1: Staff, 2: InmateAssociations
        /// If FilterType = InmateAssociations then InmateName is required
        /// If SortType = Location, None is invalid
        /// </param>
        [HttpPost]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [Route("getentitieslinkwithnews")]
        public async Task<ActionResult<PagingModel<EntityLinkWithNewsModelDto>>> GetEntitiesLinkWithNews([FromBody] EntityLinkWithNewsRequestDto request)
        {
            // Staff-only POST whose body is the filter, sort and paging DTO. It goes to the
            // service untouched, with no caller id, logging or exception translation.
            var entityLink = await _requestService.GetEntitiesLinkWithNews(request);
            return Ok(entityLink);
        }
        
        /// <summary>
        /// Staff-only detail lookup by id. NotFoundException becomes 404 and ConflictException 409,
        /// each with the service's message.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = Role.staff)]
        [ProducesResponseType(200)]
        [Route("entitylinkwithnews/{id}")]
        public async Task<ActionResult<ArticleEntityDetailsDto>> GetArticleEntityWithNews([FromRoute] Guid id)
        {
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested to get sub category with {id}", userId, id);

            try
            {
                var articleEntity = await _requestService.GetArticleEntityDetailsById(id);
                return Ok(articleEntity);
            }
            catch (NotFoundException exception)
            {
                return NotFound(exception.Message);
            }
            catch (ConflictException exception)
            {
                return Conflict(exception.Message);
            }
        }
        
        /// <summary>
        /// Both [Authorize] attributes must be satisfied, so the plain one adds nothing beyond the
        /// inmate role requirement. The body lists subcategory ids, and the caller's id and
        /// location claim go with it to the service.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = Role.inmate)]
        [Route("entitieslinkwithnews")]
        [Authorize]
        [ProducesResponseType(200)]
        public async Task<ActionResult<List<ArticleEntityDetailsDto>>> GetEntitiesDetailsForInmate([FromBody] List<Guid> subCategoryIds)
        {
            try
            {
                var userId = User.GetUserId();
                var locationId = User.GetLocationId();
                // The string is interpolated rather than templated, so the user id becomes part of
                // the message text instead of a structured log property.
                _logger.LogInformation($"----- User: {userId} requested entities list link with news details");
                var entityLinksWithNews = await _requestService.GetEntitiesDetailsForInmate(subCategoryIds, userId, locationId);
                return Ok(entityLinksWithNews);
            }
            catch (Exception exception)
            {
                // Any exception, whether from the claim reads or the service, becomes 400 with its
                // message.
                return BadRequest(exception.Message);
            }
        }
        
        /// <summary>
        /// Staff-only. The acting staff id and the offboarded inmate's id are forwarded, and
        /// success returns an empty 200, because no value from the service call is used.
        /// </summary>
        [HttpDelete]
        [Authorize(Roles = Role.staff)]
        [Route("{inmateUserId}/offboarded/data")]
        [Authorize]
        [ProducesResponseType(200)]
        public async Task<ActionResult> DeleteDataOfOffboardedUser([FromRoute]Guid inmateUserId)
        {
            try
            {
                var userId = User.GetUserId();
                _logger.LogInformation($"----- User: {userId} requested to delete data of offboarded user: {inmateUserId}");
                await _requestService.DeleteDataOfOffboardedUser(userId, inmateUserId);
                return Ok();
            }
            catch (Exception exception)
            {
                // Any exception becomes 400 with its message as the body.
                return BadRequest(exception.Message);
            }
        }
        
        /// <summary>
        /// get default locations of Current Staff
        /// </summary>
        [HttpGet]
        [Authorize(Roles = Role.staff)]
        [Route("get-default-locations")]
        public async Task<ActionResult<List<Guid>>> GetDefaultLocations()
        {
            // Reads the default location ids stored for the calling staff user, and whatever list
            // the service returns is sent with 200.
            var userId = User.GetUserId();
            var defaultLocationIds = await _requestService.GetDefaultLocations(userId);
            return Ok(defaultLocationIds);
        }
        
        /// <summary>
        /// Set default locations of Current Staff
        /// </summary>
        [HttpPost]
        [Authorize(Roles = Role.staff)]
        [Route("set-default-locations")]
        public async Task<ActionResult<bool>> SetDefaultLocations([FromBody]List<Guid> locationIds)
        {
            // Stores the body's location ids as the caller's defaults. The list is forwarded as
            // received, and the service's boolean result is returned with 200 whether true or
            // false.
            var userId = User.GetUserId();
            var result = await _requestService.SetDefaultLocations(userId, locationIds);
            return Ok(result);
        }
    }
}
