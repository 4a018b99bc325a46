using System;

namespace FENRAVO.TranslationAPI
{
    /// <summary>
    /// An error answered by the server, or refused before calling it.
    /// </summary>
    public class APIException : Exception
    {
        public APIException(string message) : base(message)
        {
        }
    }
}
