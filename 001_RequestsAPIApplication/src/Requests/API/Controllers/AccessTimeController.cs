/*
 * Serves per-location access time settings over HTTP: staff can list, save, create and delete
 * them, and an inmate can read today's access time for their own location. Each action reads the
 * caller's user id from the claims, logs the request and hands the work to IAccessTimeService. The
 * save, create and delete actions first check the target locationId against the staff member's
 * location ids and return 403 before the service is called. A false result from the service
 * becomes a 400 with a localized message. Only the exception types caught in an action are turned
 * into status codes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Extensions;
using Requests.API.Application.Models;
using Requests.API.Application.Exceptions;

namespace Requests.API.Controllers
{
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class AccessTimeController : ControllerBase
    {
        private readonly IAccessTimeService _accessTimeService;
        private readonly ILogger<AccessTimeController> _logger;
        /// <summary>
        /// Localized string table, loaded once in the constructor and shared by every action of
        /// this instance to build 400 messages.
        /// </summary>
        private readonly JObject resource;

        public AccessTimeController(IAccessTimeService accessTimeService, 
                                    ILogger<AccessTimeController> logger,
                                    IStringResourceService stringResourceService)
        {
            _accessTimeService = accessTimeService;
            _logger = logger;
            resource = stringResourceService.GetResource();
        }

        /// <summary>
        /// This action gets the Access Time information for the requested locationId
        /// </summary>
        /// <param name="locationId"></param>
        /// <returns>
        /// 200 - success
        /// 401 - unauthorized
        /// 404 - access time information not found
        /// </returns>
        [HttpGet]
        [Authorize(Roles = "staff")]
        [ProducesResponseType(typeof(IEnumerable<AccessTimeLocationModel>), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [Route("list")]
        public async Task<ActionResult<IEnumerable<AccessTimeLocationModel>>> GetRequestAccessTime([FromQuery] Guid locationId)
        {
            var userId = User.GetUserId();
            // The controller does not compare locationId with these ids itself; it passes both to
            // the service.
            var locationIds = User.GetStaffLocationIds();
            _logger.LogInformation("---- User: {UserId} requested Request access time", userId);
            try
            {
                var response = await _accessTimeService.GetRequestAccessTime(locationId, locationIds);
                return Ok(response);
            }
            catch (Exception e)
            {
                // The exception propagates unchanged, so this action maps no failure to a status
                // code itself.
                throw e;
            }
        }

        /// <summary>
        /// This action gets all the Access Time for staff according to the locationIds
        /// in the claims for the staff
        /// </summary>
        /// <returns>
        /// 200 - success
        /// 401 - unauthorized
        /// 404 - locationIds not found for staff
        /// </returns>
        [HttpGet]
        [Authorize(Roles = "staff")]
        [ProducesResponseType(typeof(IEnumerable<AccessTimeLocationModel>), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [Route("list/all")]
        public async Task<ActionResult<IEnumerable<AccessTimeLocationModel>>> GetAllAccessTimeForStaff()
        {
            var userId = User.GetUserId();
            var locationIds = User.GetStaffLocationIds();
            _logger.LogInformation("---- User: {UserId} requested Request all access time", userId);
            try
            {
                // Covers every location id in the staff member's claims, not a single location
                // picked by the caller.
                var response = await _accessTimeService.GetAllAccessTimeForStaff(locationIds);
                return Ok(response);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// This action updates the request access time for a given location
        /// </summary>
        /// <param name="models"></param>
        /// <param name="locationId"></param>
        /// <returns>
        /// 200 - success
        /// 401 - unauthorized
        /// 404 - access time not found for the given location Id
        /// </returns>
        [HttpPut]
        [Authorize(Roles = "staff")]
        [ProducesResponseType(typeof(bool), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [Route("save")]
        public async Task<ActionResult> SaveRequestAccessTime(List<SaveAccessTimeModel> models, [FromQuery] Guid locationId)
        {
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested to update Request access time", userId);
            // The location check runs before the try block, so a staff member without this
            // location gets 403 and the service is never reached.
            if (!User.GetStaffLocationIds().Contains(locationId)) return Forbid();
            try
            {
                var response = await _accessTimeService.SaveRequestAccessTime(models, locationId);
                // The service reports a failed update with false rather than an exception, and
                // that becomes a 400.
                if (!response)
                {
                    return BadRequest(resource.GetLocalizedString("Cannot update model"));
                }

                return Ok(response);
            }
            catch (NotFoundException e)
            {
                return NotFound(e.Message);
            }
        }

        /// <summary>
        /// This action creates the request access time for a given location
        /// </summary>
        /// <param name="models"></param>
        /// <param name="locationId"></param>
        /// <returns>
        /// 200 - success
        /// 401 - unauthorized
        /// 409 - Conflict, the information exists in the database already
        /// </returns>
        [HttpPost]
        [Authorize(Roles = "staff")]
        [ProducesResponseType(typeof(bool), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.Conflict)]
        [Route("create")]
        public async Task<ActionResult> CreateRequestAccessTime(List<SaveAccessTimeModel> models, [FromQuery] Guid locationId)
        {
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested to create Request access time", userId);
            // Same location check as for save: a location outside the caller's claims returns 403
            // before anything is created.
            if (!User.GetStaffLocationIds().Contains(locationId)) return Forbid();
            try
            {
                var response = await _accessTimeService.CreateRequestAccessTime(models, locationId);
                if (!response)
                {
                    return BadRequest(resource.GetLocalizedString("Cannot create model"));
                }

                return Ok(response);
            }
            catch (ConflictException e)
            {
                return Conflict(e.Message);
            }
        }

        /// <summary>
        /// This action deletes the request access time for a given location
        /// </summary>
        /// <param name="locationId"></param>
        /// <returns>
        /// 200 - success
        /// 401 - unauthorized
        /// </returns>
        [HttpDelete]
        [Authorize(Roles = "staff")]
        [ProducesResponseType(typeof(bool), (int)HttpStatusCode.OK)]
        [Route("delete/{locationId}")]
        public async Task<ActionResult> DeleteRequestAccessTime([FromRoute] Guid locationId)
        {
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} Requested to delete Request access time", userId);
            if (!User.GetStaffLocationIds().Contains(locationId)) return Forbid();
            try
            {
                var response = await _accessTimeService.DeleteRequestAccessTime(locationId);
                if (!response)
                {
                    return BadRequest(resource.GetLocalizedString("Cannot create model"));
                }

                return Ok(response);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// This action gets the models necessary to display access time for
        /// the inmate on the dashboard
        /// </summary>
        [HttpGet("accesstimetoday")]
        [Authorize(Roles = "inmate")]
        [ProducesResponseType(typeof(AccessTimeModel), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        public async Task<ActionResult<AccessTimeModel>> GetRequestAccessTimeForToday()
        {
            var userId = User.GetUserId();
            // An inmate has a single location claim, so no list check is done; the location always
            // comes from the token, never from the request.
            var locationId = User.GetLocationId();

            _logger.LogInformation("---- User: {UserId} requested Request access time", userId);
            try
            {
                var response = await _accessTimeService.GetRequestAccessTimeForToday(locationId);
                return Ok(response);
            }
            catch (Exception e)
            {
                // Exceptions propagate unchanged, as in the staff read actions.
                throw e;
            }
        }
    }
}
