/*
 * Validates an additional field definition: a non-empty name of up to 1000 characters, a field
 * type, and a non-empty option list for single-select and multi-select types. Each option is then
 * checked with CreateAdditionalFieldOptionModelValidator, which can in turn validate a
 * logic-branch field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Requests.API.Application.Models;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Application.Validations
{

    public class CreateAdditionalFieldModelValidator : AbstractValidator<AdditionalFieldModel>
    {
        public CreateAdditionalFieldModelValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .MaximumLength(1000);

            RuleFor(x => x.FieldType)
                .NotNull();

            // Select fields must have at least one option; the cascade stops before checking
            // options when that fails.
            RuleFor(x => x.AdditionalFieldOptionModels)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty().When(f => f.FieldType == (int)FieldType.SingleSelect || f.FieldType == (int)FieldType.MultiSelect)
                .Must(HaveValidAdditionalFieldOptions());
        }
        /// <summary>
        /// Builds one option validator and reuses it for every item. A null list passes, and so
        /// does an empty list when the field is not a select type.
        /// </summary>
        private Func<IEnumerable<AdditionalFieldOptionModel>, bool> HaveValidAdditionalFieldOptions()
        {
            var validator = new CreateAdditionalFieldOptionModelValidator();
            return f => f == null || f.All(x => validator.Validate(x).IsValid);
        }
    }
}
