/*
 * Plain Exception subclass whose constructors forward to the base unchanged, so callers can catch
 * it separately by type.
 */
using System;

namespace Business.Exceptions
{
    public class UserFriendlyException : Exception
    {
        public UserFriendlyException() : base()
        {
        }

        public UserFriendlyException(string message) : base(message)
        {
        }

        public UserFriendlyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
