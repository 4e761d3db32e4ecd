/*
 * Exception type whose only constructor stores a message and an inner exception.
 */
namespace EvraVia.Exceptions
{
    using System;

    public class ImageDownloadException : Exception
    {
        public ImageDownloadException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }
}
