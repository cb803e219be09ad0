/*
 * Same shape as AccountException: the message and optional inner exception live in its own
 * overriding properties, and ErrorManager appends the inner message when building user text.
 */
using System;

namespace Zalnevan.Core.Exceptions
{
    public class ObserverException : ZalnevanException
    {
        public override string Message { get; }
        public override Exception InternalException { get; }

        public ObserverException()
        {
        }

        public ObserverException(string message, Exception innerException = null)
        {
            Message = message;
            if (innerException != null)
            {
                InternalException = innerException;
            }
        }
    }
}
