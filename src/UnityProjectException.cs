using System;

namespace Carbon.Core.Pipeline
{
    /// <summary>
    /// A Unity project that does not hold what was asked of it.
    /// </summary>
    public class UnityProjectException : Exception
    {
        public UnityProjectException(string message) : base(message)
        {
        }

        public UnityProjectException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
