/*
 * Gives staff two reporting endpoints that pass a posted configuration model to IReportingService
 * and return its result. The report action adds the caller's locale and language and sets the
 * model's confidential flag from the caller's staff permissions. The chart action forwards the
 * model as posted. No exceptions are caught in either action.
 */
using Requests.API.Application.Abstractions;
using Requests.API.Application.Extensions;
using Requests.API.Application.Models.Reports;
using Requests.API.Application.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System;

namespace Requests.API.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    public class ReportingController : ControllerBase
    {
        /// <summary>
        /// Private auto-properties set once in the constructor and used like readonly fields.
        /// </summary>
        private IReportingService _reportingService { get; set; }
        private ILogger<ReportingController> _logger { get; set; }

        public ReportingController(IReportingService reportingService, ILogger<ReportingController> logger)
        {
            _reportingService = reportingService;
            _logger = logger;
        }

        /// <summary>This action is used to get a report </summary>
        /// <response code="200">Get a report</response>
        [Authorize(Roles = "staff")]
        [HttpPost]
        [ProducesResponseType(200)]
        [Route("report")]
        public async Task<ActionResult> Report(ConfigurationReportModel model)
        {
            var userId = User.GetUserId();
            // Locale and language come from the token, not the request body, and are passed to the
            // service with the model.
            var locale = User.GetLocale();
            var language = User.GetLanguage();

            // This overwrites any IncludeConfidentialItems value sent in the body, so only staff
            // holding the RequestsConfidential permission get confidential items in the report.
            model.IncludeConfidentialItems = User.HasStaffPermission(StaffPermissions.RequestsConfidential);

            _logger.LogInformation("---- User: {UserId} requested exporting the request information.", userId);
            // The service returns the report as CSV content, which is sent back in a 200 response.
            var response = await _reportingService.GetRequestReportCsvAsync(model, locale, language);

            return Ok(response);
        }

        /// <summary>This action is used to get the category summary chart data </summary>
        /// <response code="200">Get the category summary chart data</response>
        [Authorize(Roles = "staff")]
        [HttpPost]
        [ProducesResponseType(200)]
        [Route("chart/summary")]
        public async Task<ActionResult> GetCategorySummaryChart(ConfigurationChartModel model)
        {
            var userId = User.GetUserId();
            _logger.LogInformation("---- User: {UserId} requested the category summary chart data.", userId);
            // Unlike the report, the chart model is passed on as posted, with no locale, language
            // or confidential flag set by the controller.
            var response = await _reportingService.GetCategorySummaryChart(model);
            return Ok(response);
        }
    }
}
