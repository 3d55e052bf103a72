/*
 * Reads a single system message chosen by an integer trigger, asynchronously.
 */
using Requests.Infrastructure.Entities;
using System.Threading.Tasks;

namespace Requests.Infrastructure.Abstractions
{
    public interface ISystemMessageRepository
    {
        Task<SystemMessage> GetSystemMessage(int trigger);
    }
}
