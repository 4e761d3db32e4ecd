/*
 * Exception that wraps a causing exception as its inner exception, with a message.
 */
namespace EvraVia.Exceptions
{
    using System;

    public class PegelRefreshException : Exception
    {
        public PegelRefreshException(string message, Exception e)
            : base(message, e)
        {
        }
    }
}
