/*
 * Logging contract with six levels, Verbose through Fatal, each with an overload taking an
 * exception first. A message template is followed by the values for its placeholders, in order.
 * Each ForContext overload returns another ILogger.
 */
using System;

namespace FENRAVO.SerilogAbstraction
{
    public interface ILogger
    {
        /// <summary>
        /// Lets a caller check a level before computing costly property values.
        /// </summary>
        bool IsEnabled(LogEventLevel level);

        void Verbose(string messageTemplate, params object[] propertyValues);
        void Verbose(Exception exception, string messageTemplate, params object[] propertyValues);
        void Debug(string messageTemplate, params object[] propertyValues);
        void Debug(Exception exception, string messageTemplate, params object[] propertyValues);
        void Information(string messageTemplate, params object[] propertyValues);
        void Information(Exception exception, string messageTemplate, params object[] propertyValues);
        void Warning(string messageTemplate, params object[] propertyValues);
        void Warning(Exception exception, string messageTemplate, params object[] propertyValues);
        void Error(string messageTemplate, params object[] propertyValues);
        void Error(Exception exception, string messageTemplate, params object[] propertyValues);
        void Fatal(string messageTemplate, params object[] propertyValues);
        void Fatal(Exception exception, string messageTemplate, params object[] propertyValues);

        /// <summary>
        /// destructureObjects is optional and false unless given.
        /// </summary>
        ILogger ForContext(string propertyName, object value, bool destructureObjects = false);
        ILogger ForContext<TSource>();
        ILogger ForContext(Type source);
    }
}
