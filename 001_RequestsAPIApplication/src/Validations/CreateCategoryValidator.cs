/*
 * Validates a category input, including each of its additional fields through
 * CreateAdditionalFieldModelValidator; a null field list is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Requests.API.Application.Extensions;
using Requests.API.Application.Models;

namespace Requests.API.Application.Validations
{
    public class CreateCategoryValidator: AbstractValidator<CategoryInputModel>
    {
        public CreateCategoryValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty();

            RuleFor(x => x.AdditionalFields)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .Must(HaveValidAdditionalFields());

            // Frequency and Quota must be supplied together, so either one present without the
            // other fails.
            RuleFor(x => x.Frequency)
                .NotNull()
                .When(x => x.Quota.HasValue);

            RuleFor(x => x.Quota)
                .NotNull()
                .When(x => x.Frequency.HasValue);

            // A quota of 0 is allowed; only negative values fail.
            RuleFor(x => x.Quota)
                .Must(x => x.Value >= 0)
                .When(x => x.Quota.HasValue);

            // A deadline must be above 0 and below 1000, so 1000 fails; a missing deadline is not
            // checked.
            RuleFor(x => x.ProcessingDeadline)
                .Must(x => x.Value > 0 && x.Value < 1000)
                .When(x => x.ProcessingDeadline.HasValue);
           
        }
        private Func<IEnumerable<AdditionalFieldModel>, bool> HaveValidAdditionalFields()
        {
            var validator = new CreateAdditionalFieldModelValidator();
            return f => f == null || f.All(x => validator.Validate(x).IsValid);
        }
    }

}
