/*
 * Validates an option inside a logic branch, requiring only that OptionText is non-null.
 */
using FluentValidation;
using Requests.API.Application.Models;

namespace Requests.API.Application.Validations
{
    public class CreateLogicBranchOptionModelValidator : AbstractValidator<AdditionalFieldOptionModel>
    {
        public CreateLogicBranchOptionModelValidator()
        {
            RuleFor(x => x.OptionText)
                .NotNull();
            
        }

    }

}
