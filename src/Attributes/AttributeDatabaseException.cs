using System;

namespace Carbon.Attributes
{
    /// <summary>
    /// A failed database or asset operation. The failed result's error message becomes the inner
    /// exception.
    /// </summary>
    public class AttributeDatabaseException : Exception
    {
        public AttributeDatabaseException(string message, string innerException)
            : base(message, new Exception(innerException))
        {
        }
    }
}
