namespace Requests.API.Application.Abstractions
{
    /// <summary>
    /// The identity service's unique-reference formatting; no member of it is read here yet.
    /// </summary>
    public class UniqueReferenceFormattingModel
    {
    }
}
