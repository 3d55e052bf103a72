/*
 * Validates a single field option: OptionText is required, and when HasLogicBranch is set,
 * LogicBranchField must be present and pass CreateLogicBranchModelValidator.
 */
using System;
using FluentValidation;
using Requests.API.Application.Models;

namespace Requests.API.Application.Validations
{

    public class CreateAdditionalFieldOptionModelValidator : AbstractValidator<AdditionalFieldOptionModel>
    {
        public CreateAdditionalFieldOptionModelValidator()
        {
            RuleFor(x => x.OptionText)
                .NotNull();

            When(x => x.HasLogicBranch, () =>
            {
                RuleFor(x => x.LogicBranchField)
                    .Cascade(CascadeMode.StopOnFirstFailure)
                    .NotNull()
                    .Must(HaveValidLogicBranch());

            });
        }
        /// <summary>
        /// A null branch field never reaches this check, because the cascade stops once NotNull
        /// fails.
        /// </summary>
        private Func<AdditionalFieldModel, bool> HaveValidLogicBranch()
        {
            var validator = new CreateLogicBranchModelValidator();
            return a => validator.Validate(a).IsValid;
        }
    }
}
