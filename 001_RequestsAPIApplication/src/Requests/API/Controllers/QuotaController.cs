/*
 * Lets staff read, set and remove per-user request quotas. The listing action clamps paging input
 * before passing the caller's id, search, sort column and direction to IQuotaService. That service
 * decides which supervised users are returned. The update and delete actions pass the staff id
 * along with the target and turn a false result into a 400 with a localized message. The
 * exceptions the service throws become 400 for update and 404 for delete.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Exceptions;
using Requests.API.Application.Extensions;
using Requests.API.Application.Models;
using Requests.API.Application.Models.Enums;
using Requests.Infrastructure.Models.Enums;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Requests.API.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    public class QuotaController : ControllerBase
    {
        private readonly IQuotaService _quotaService;
        private readonly ILogger<QuotaController> _logger;
        /// <summary>
        /// Localized strings, loaded once in the constructor for the 400 messages of both write
        /// actions.
        /// </summary>
        private readonly JObject resource;

        public QuotaController(IQuotaService quotaService, 
            ILogger<QuotaController> logger,
            IStringResourceService stringResourceService)
        {
            _logger = logger;
            _quotaService = quotaService;
            resource = stringResourceService.GetResource();
        }

        /// <summary>This action can be used to Fetch the paginated list for supervise user quota in the environment</summary>
        /// <returns> A paginated list of SuperviseUserQuota model</returns>
        /// <response code="200">Paged information for the supervised User quota in the environment</response>
        /// <response code="401">User is not authorized</response>
        [HttpGet]
        [Authorize(Roles = "staff")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [Route("users")]
        public async Task<ActionResult<PagingModel<UserRequestQuotaModel>>> GetSupervisedUsersQuota(
            [FromQuery] int page = 1,
            [FromQuery] int items = 10,
            [FromQuery] string search = "",
            [FromQuery] UserQuotaColumns sort = UserQuotaColumns.GivenNames,
            [FromQuery] SortDirection direction = SortDirection.Ascending)
        {
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested list of all Supervise Users Quota: --- page: {page} --- search term: {search}", userId, page, search);
            // A page below 1 becomes the first page; for example, page=0 or page=-3 is treated as
            // page=1.
            if (page < 1)
            {
                page = 1;
            }

            // Only negative sizes fall back to 10; items=0 is passed to the service unchanged.
            if (items < 0)
            {
                items = 10;
            }

            // The staff id goes first so the service can limit the list to users supervised by the
            // caller.
            PagingModel<UserRequestQuotaModel> response = await _quotaService.GetSupervisedUsersWithQuota(userId, page, items, search, sort, direction);
            return Ok(response);
        }

        /// <summary>This action can be used to Create or update request quota for a user </summary>
        /// <response code="200">Quota created or updated for the user</response>
        [HttpPost]
        [Authorize(Roles = "staff")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [Route("update")]
        public async Task<ActionResult> CreateOrUpdateUserQuota(UpdateRequestQuotaModel model)
        {
            var userId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested to update request quota for : {id}", userId, model.UserId);
            try
            {
                // The acting staff id is passed alongside the model, separate from model.UserId,
                // which names the user whose quota changes.
                bool response = await _quotaService.CreateOrUpdateUserQuota(model, userId);
                if (!response)
                {
                    return BadRequest(resource.GetLocalizedString("Cannot update model"));
                }

                return Ok(response);
            }
            catch (BadRequestException e)
            {
                return BadRequest(e.Message);
            }
        }

        /// <summary>This action can be used to delete request quota for a user </summary>
        /// <response code="200">Successfully deleted Quota for a user</response>
        [HttpPost]
        [Authorize(Roles = "staff")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [Route("delete")]
        public async Task<ActionResult> DeleteUserQuota(Guid userId)
        {
            var staffId = User.GetUserId();
            _logger.LogInformation("----- User: {UserId} requested to delete request quota for : {id}", staffId, userId);
            try
            {
                // The order is target user first and acting staff member second, the reverse of
                // the names used in the log line above.
                bool response = await _quotaService.DeleteUserQuota(userId, staffId);
                if (!response)
                {
                    return BadRequest(resource.GetLocalizedString("Cannot delete request quota"));
                }

                return Ok(response);
            }
            catch (NotFoundException e)
            {
                return NotFound(e.Message);
            }
        }
    }
}
