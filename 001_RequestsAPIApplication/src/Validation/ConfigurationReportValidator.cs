/*
 * Validates a configuration report request with FluentValidation: both dates are required and
 * cannot be in the future, the start cannot follow the end, and both collections must be present,
 * though empty ones pass.
 */
using FluentValidation;
using Requests.API.Application.Models;
using Requests.API.Application.Models.Reports;
using System;

namespace Requests.API.Application.Validation
{
    public class ConfigurationReportValidator : AbstractValidator<ConfigurationReportModel>
    {

        public ConfigurationReportValidator ()
        {
            // Tomorrow's midnight as an exclusive bound admits any time today, with the clock read
            // when the constructor runs.
            RuleFor(x => x.EndDate).NotNull().LessThan(DateTime.Now.AddDays(1).Date);
            RuleFor(x => x.StartDate).NotNull().LessThanOrEqualTo(x => x.EndDate).LessThanOrEqualTo(DateTime.Now.Date);
            RuleFor(x => x.LocationIds).NotNull();
            RuleFor(x => x.Categories).NotNull();
        }

    }
}
