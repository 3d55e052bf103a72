/*
 * Declares one asynchronous operation that dequeues system messages and returns no result.
 */
using System.Threading.Tasks;

namespace Requests.API.Application.Abstractions
{
    public interface ISystemMessageNotificationService
    {
        Task DequeueSystemMessages();
    }
}
