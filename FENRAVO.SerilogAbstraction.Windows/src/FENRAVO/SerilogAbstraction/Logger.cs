/*
 * Forwards static log calls, with or without an exception, to the default logger of whichever
 * provider is installed at the time of the call.
 */
using System;

namespace FENRAVO.SerilogAbstraction
{
    /// <summary>
    /// Static entry point of the suite's logging: every call goes to the DefaultLogger of the
    /// installed provider, and does nothing before a provider is installed.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Volatile, so a provider installed on one thread is seen by logging threads without a
        /// lock; it stays null until Install.
        /// </summary>
        private static volatile ILoggerProvider sProvider;

        /// <summary>
        /// Replaces any earlier provider; passing null turns logging off again.
        /// </summary>
        public static void Install(ILoggerProvider provider)
        {
            sProvider = provider;
        }

        /// <summary>
        /// Read again on each call, so a new Install takes effect at once. It is null when there is
        /// no provider or the provider has no default logger.
        /// </summary>
        private static ILogger DefaultLogger => sProvider?.DefaultLogger;

        public static void Debug(string messageTemplate, params object[] propertyValues)
        {
            // The ?. skips the call when there is no logger, but the caller has already built the
            // params array.
            DefaultLogger?.Debug(messageTemplate, propertyValues);
        }

        /// <summary>
        /// The exception and the template are handed on unchanged; each overload maps to the logger
        /// method of the same name and level.
        /// </summary>
        public static void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            DefaultLogger?.Debug(exception, messageTemplate, propertyValues);
        }

        public static void Information(string messageTemplate, params object[] propertyValues)
        {
            DefaultLogger?.Information(messageTemplate, propertyValues);
        }

        public static void Information(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            DefaultLogger?.Information(exception, messageTemplate, propertyValues);
        }

        public static void Warning(string messageTemplate, params object[] propertyValues)
        {
            DefaultLogger?.Warning(messageTemplate, propertyValues);
        }

        public static void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            DefaultLogger?.Warning(exception, messageTemplate, propertyValues);
        }

        public static void Error(string messageTemplate, params object[] propertyValues)
        {
            DefaultLogger?.Error(messageTemplate, propertyValues);
        }

        public static void Error(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            DefaultLogger?.Error(exception, messageTemplate, propertyValues);
        }
    }
}
