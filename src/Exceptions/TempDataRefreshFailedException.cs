/*
 * Exception type whose constructor hands the message and the cause to the base Exception
 * constructor.
 */
namespace EvraVia.Exceptions
{
    using System;

    public class TempDataRefreshFailedException : Exception
    {
        public TempDataRefreshFailedException(string message, Exception e)
            : base(message, e)
        {
        }
    }
}
