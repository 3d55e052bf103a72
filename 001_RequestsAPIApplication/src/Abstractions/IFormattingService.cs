/*
 * Contract for fetching the unique-reference formatting, with one call for external users and one
 * for inmates.
 */
using System.Threading.Tasks;

namespace Requests.API.Application.Abstractions
{
    public interface IFormattingService
    {
        Task<UniqueReferenceFormattingModel> GetExternalUniqueReferenceFormatting();
        Task<UniqueReferenceFormattingModel> GetInmateUniqueReferenceFormatting();
    }
}
