/*
 * Rejects a response whose body is null, empty or only whitespace.
 */
using FluentValidation;
using Requests.API.Application.Models;

namespace Requests.API.Application.Validations
{
    public class CreateResponseValidator :  AbstractValidator<CreateResponseModel>
    {
        public CreateResponseValidator()
        {
            RuleFor(x => x.ResponseBody).NotEmpty();
        }
    }
}
