/*
 * Validates the field attached to an option's logic branch with the same name, type and option
 * rules as a top-level additional field. Its options use CreateLogicBranchOptionModelValidator,
 * which checks only OptionText. A branch option's own HasLogicBranch is therefore not followed,
 * and validation stops one level down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Requests.API.Application.Models;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Application.Validations
{

    public class CreateLogicBranchModelValidator : AbstractValidator<AdditionalFieldModel>
    {
        public CreateLogicBranchModelValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .MaximumLength(1000);

            RuleFor(x => x.FieldType)
                .NotNull();

            // Select fields need options here too; the cascade stops on the first failure.
            RuleFor(x => x.AdditionalFieldOptionModels)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty().When(f => f.FieldType == (int)FieldType.SingleSelect || f.FieldType == (int)FieldType.MultiSelect)
                .Must(HaveValidLogicBranchOptions());
        }
        /// <summary>
        /// Null option lists pass, as in the top-level field validator.
        /// </summary>
        private Func<IEnumerable<AdditionalFieldOptionModel>, bool> HaveValidLogicBranchOptions()
        {
            var validator = new CreateLogicBranchOptionModelValidator();
            return f => f == null || f.All(x => validator.Validate(x).IsValid);
        }
    }
}
