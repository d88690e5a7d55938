using System;

namespace Telvatra.Exceptions
{
    /// <summary>
    /// Thrown when data read from a file or a stream is malformed.
    /// </summary>
    public class InvalidDataException : Exception
    {
        public InvalidDataException(string message) : base(message)
        {
        }
    }
}
