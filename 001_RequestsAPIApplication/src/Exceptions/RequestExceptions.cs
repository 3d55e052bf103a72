using System;

namespace Requests.API.Application.Exceptions
{
    /// <summary>
    /// The controllers turn these into 404, 400 and 409 responses carrying the message.
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message) { }
    }

    public class BadRequestException : Exception
    {
        public BadRequestException(string message) : base(message) { }
    }

    public class ConflictException : Exception
    {
        public ConflictException(string message) : base(message) { }
    }
}
