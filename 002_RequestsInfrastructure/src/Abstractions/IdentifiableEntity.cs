/*
 * Gives entities a settable Id whose type is chosen by T.
 */
namespace Requests.Infrastructure.Abstractions
{
    public abstract class IdentifiableEntity<T>
    {
        public T Id { get; set; }
    }
}
