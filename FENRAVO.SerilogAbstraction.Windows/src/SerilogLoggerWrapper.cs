/*
 * Adapts a Serilog logger to the program's ILogger interface by passing each call straight to the
 * wrapped instance. Level checks first convert the program's level enum with ToSerilogLevel.
 * Logging calls pass the template, the optional exception and the property values through
 * unchanged. Each ForContext overload wraps the enriched logger that Serilog returns in a new
 * wrapper, so callers stay on the abstraction and the current wrapper keeps its own context.
 */
using System;

using Serilog;

namespace FENRAVO.SerilogAbstraction.Windows
{
    internal class SerilogLoggerWrapper : ILogger
    {
        /// <summary>
        /// No null check is made, so a null inner logger fails with NullReferenceException on the
        /// first call, not at construction.
        /// </summary>
        private readonly Serilog.ILogger mInnerLogger;

        public SerilogLoggerWrapper(Serilog.ILogger innerLogger)
        {
            mInnerLogger = innerLogger;
        }
        public bool IsEnabled(LogEventLevel level)
        {
            // Only as accurate as the numeric cast; a level with no matching Serilog value would
            // be checked under a different or undefined level.
            return mInnerLogger.IsEnabled(level.ToSerilogLevel());
        }
        /// <summary>
        /// The params array is passed on as the array itself, so Serilog receives the same values
        /// in the same positions as the template holes.
        /// </summary>
        public void Verbose(string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Verbose(messageTemplate, propertyValues);
        }

        public void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Verbose(exception, messageTemplate, propertyValues);
        }

        public void Debug(string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Debug(messageTemplate, propertyValues);
        }

        public void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Debug(exception, messageTemplate, propertyValues);
        }

        public void Information(string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Information(messageTemplate, propertyValues);
        }

        public void Information(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Information(exception, messageTemplate, propertyValues);
        }

        public void Warning(string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Warning(messageTemplate, propertyValues);
        }

        public void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Warning(exception, messageTemplate, propertyValues);
        }

        public void Error(string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Error(messageTemplate, propertyValues);
        }

        public void Error(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Error(exception, messageTemplate, propertyValues);
        }

        public void Fatal(string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Fatal(messageTemplate, propertyValues);
        }

        public void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            mInnerLogger.Fatal(exception, messageTemplate, propertyValues);
        }

        public ILogger ForContext(string propertyName, object value, bool destructureObjects = false)
        {
            // Serilog adds the property to the new logger's events only; destructureObjects is
            // passed on so Serilog can capture value's structure instead of a scalar.
            return new SerilogLoggerWrapper(mInnerLogger.ForContext(propertyName, value, destructureObjects));
        }

        public ILogger ForContext<TSource>()
        {
            // Serilog tags events from the returned logger with the source type's name.
            return new SerilogLoggerWrapper(mInnerLogger.ForContext<TSource>());
        }

        public ILogger ForContext(Type source)
        {
            return new SerilogLoggerWrapper(mInnerLogger.ForContext(source));
        }
    }
}
