/*
 * Gives inmates one endpoint that returns the file mime types supported by the service as a list
 * of strings. The work is delegated to IFileService. A NotFoundException from the service becomes
 * a 404 with its message, and any other exception propagates.
 */
using Requests.API.Application.Abstractions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Requests.API.Application.Exceptions;
using Requests.API.Application.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Requests.API.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    public class FileController : ControllerBase
    {
        private readonly IFileService _fileService;
        private readonly ILogger<FileController> _logger;

        public FileController(IFileService fileService,
                              ILogger<FileController> logger)
        {
            _logger = logger;
            _fileService = fileService;
        }

        /// <summary>
        /// This action can be used to get the mime types supported for the database.
        /// </summary>
        /// <response code="200">List of file mime types</response>
        [HttpGet]
        [Authorize(Roles = "inmate")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [Route("supported")]
        public async Task<ActionResult<List<string>>> GetSupportedFileTypes()
        {
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} request get supported file types", userId);
            try
            {
                // The user id read above is only logged; the service call takes no caller-specific
                // input, so every inmate gets the same list.
                var response = await _fileService.GetSupportedFileTypes();

                return Ok(response);
            }
            catch (NotFoundException e)
            {
                return NotFound(e.Message);
            }
        }
    }
}
