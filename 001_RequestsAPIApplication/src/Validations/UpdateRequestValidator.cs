/*
 * Requires an update request to carry a status and a category; NotEmpty also rejects each
 * property's default value.
 */
using FluentValidation;
using Requests.API.Application.Models.Commands;


namespace Requests.API.Application.Validations
{
    public class UpdateRequestValidator : AbstractValidator<UpdateRequestModel>
    {

        public UpdateRequestValidator ()
        {
            RuleFor(x => x.Status).NotEmpty();
            RuleFor(x => x.CategoryId).NotEmpty();
        }

    }
}
