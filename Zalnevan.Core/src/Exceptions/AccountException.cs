/*
 * Exception type that stores its message and optional inner exception in its own overriding
 * properties, not in the base Exception; the parameterless constructor leaves Message null.
 */
using System;

namespace Zalnevan.Core.Exceptions
{
    /*
     * Excepciones para las cuentas 
     */

    public class AccountException : ZalnevanException
    {
        public override string Message { get; }
        public override Exception InternalException { get; }


        public AccountException()
        {
        }

        public AccountException(string message, Exception innerException = null)
        {
            Message = message;
            if (innerException != null)
            {
                InternalException = innerException;
            }
        }
    }
}
