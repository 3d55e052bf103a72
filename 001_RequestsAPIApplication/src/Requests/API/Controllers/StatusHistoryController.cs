/*
 * Exposes staff-only endpoints for reading and changing the status history of a request, and hands
 * all of the work to IRequestService. The listing endpoint normalizes its paging input before
 * asking the service for a page. The change endpoint records the calling user as the requestor and
 * maps a missing request to 404. The string resource loaded once in the constructor supplies the
 * localized error text.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Extensions;
using Requests.API.Application.Models;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class StatusHistoryController : ControllerBase
    {
        /// <summary>
        /// Localized strings, loaded once per controller instance and read through
        /// GetLocalizedString for error messages.
        /// </summary>
        private readonly JObject resource;
        
        private IRequestService _requestService { get; set; }
        private ILogger<StatusHistoryController> _logger { get; set; }

        public StatusHistoryController(IRequestService requestService, ILogger<StatusHistoryController> logger, IStringResourceService stringResourceService)
        {
            _requestService = requestService;
            _logger = logger;
            resource = stringResourceService.GetResource();
        }
        
        /// <summary>
        /// Gets the paged status history of a single request.
        /// </summary>
        /// <param name="id">The unique identifier.</param>
        /// <param name="page">1 Based page number</param>
        /// <param name="items">Total number of items to return for current page</param>
        /// <param name="sort">The field to sort by.</param>
        /// <param name="direction">Ascending or descending</param>
        [HttpGet("{id}/list")]
        [ProducesResponseType(200, Type = typeof(PagingModel<StatusChangeModel>))]
        [ProducesResponseType(404)]
        [Authorize(Roles = "staff")]
        public async Task<ActionResult<StatusHistoryPagingModel>> GetStatusHistory([FromRoute] Guid id, [FromQuery] int page = 1,
            [FromQuery] int items = 10, [FromQuery] string search = "", [FromQuery] StatusChangeColumns sort = StatusChangeColumns.Date,
            [FromQuery] SortDirection direction = SortDirection.Ascending)
        {
            var userId = User.GetUserId();

            // Paging values are clamped rather than rejected: a page below 1 becomes 1, and a
            // negative item count becomes 10. So page=-3&items=-5 queries page 1 with 10 items,
            // while an item count of 0 is passed on unchanged.
            if (page < 1)
                page = 1;

            if (items < 0)
                items = 10;

            // Search, sort and direction are passed on as given; the defaults are date ascending
            // with an empty search.
            var statusHistory = await _requestService.GetStatusChanges(id, page, items, search, sort, direction);
           
            return Ok(statusHistory);
        }
        
        /// <summary>
        /// Changes the status of an existing request and returns the new request id if succeeded
        /// </summary>
        [HttpPost("{id}/create")]
        [ProducesResponseType(200, Type = typeof(StatusChangeModel))]
        [ProducesResponseType(400, Type = typeof(string))]
        [Authorize(Roles = "staff")]
        public async Task<ActionResult> ChangeStatus([FromRoute] Guid id, [FromBody] StatusChangeModel statusChange)
        {
            try
            {
                var requestor = User.GetUserId();
                _logger.LogInformation("----- User: {UserId} requested creation of a request", requestor);

                // A result with no value means the service did not apply the change, which is
                // reported as 400 with a localized message.
                var result = await _requestService.CreateStatusChange(id, statusChange, requestor);

                if (result.HasValue)
                {
                    return Ok(result);
                }

                return BadRequest(resource.GetLocalizedString("Model is not valid"));
            }
            catch (Application.Exceptions.NotFoundException)
            {
                // A NotFoundException from the service, such as for an unknown request id, becomes
                // an empty 404.
                return NotFound();
            }
        }

    }
}
