using System;

namespace FENRAVO.Common
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the innermost exception that has one, skipping AggregateException
        /// wrappers.
        /// </summary>
        public static string GetInnerMostSignificantMessage(this Exception exception)
        {
            string message = null;
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (!(e is AggregateException) && !string.IsNullOrWhiteSpace(e.Message))
                    message = e.Message;
            }
            return message;
        }
    }
}
