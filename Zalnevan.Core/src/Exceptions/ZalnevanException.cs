/*
 * Base exception whose Message and InternalException are get-only overrides set by the
 * constructor; the inner exception is never passed to the base Exception, so InnerException stays
 * null and GetBaseException stops at this object.
 */
using System;

namespace Zalnevan.Core.Exceptions
{
    /*
     * Clase base de la que heredaran todas nuestra excepciones 
     * https://docs.microsoft.com/en-us/dotnet/standard/exceptions/creating-custom-exceptions
     */
    public class ZalnevanException: Exception
    {
        public override string Message { get; }
        public virtual Exception InternalException { get; }

        public ZalnevanException()
        {
        }

        public ZalnevanException(string message, Exception innerException = null)
        {
            Message = message;
            if (innerException != null)
            {
                InternalException = innerException;
            }
        }
    }


}
