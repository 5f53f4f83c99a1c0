/*
 * Exception that always wraps an underlying error with a message; its constructor rejects a null
 * inner exception with ArgumentNullException.
 */
using System;

namespace OpenCLNET
{
    public class OpenCLCompilationException : Exception
    {
        public OpenCLCompilationException(string message, Exception innerException) : base(message, innerException)
        {
            if (innerException == null)
            {
                throw new ArgumentNullException(nameof(innerException));
            }
        }
    }
}
