/*
 * Holds one default logger and a set of named loggers, each wrapping a Serilog logger, behind one
 * reader-writer lock so registration and lookup can happen on different threads. The builder
 * methods take the write lock and return the provider itself, so calls can be chained during
 * setup. The property and the lookup take the read lock, so many readers can proceed at once.
 */
using System.Collections.Generic;
using System.Threading;

namespace FENRAVO.SerilogAbstraction.Windows
{
    public class SerilogLoggerProvider : ILoggerProvider
    {
        /// <summary>
        /// Guards both the default logger and the dictionary; every access to either goes through
        /// it.
        /// </summary>
        private readonly ReaderWriterLockSlim _rwlLock = new ReaderWriterLockSlim();
        private ILogger _defaultLogger;
        private readonly Dictionary<string, ILogger> _configuredLoggers = new Dictionary<string, ILogger>();

        public SerilogLoggerProvider WithDefaultLogger(Serilog.ILogger defaultLogger)
        {
            _rwlLock.EnterWriteLock();
            try
            {
                // A later call replaces the earlier default rather than adding to it.
                _defaultLogger = new SerilogLoggerWrapper(defaultLogger);
                return this;
            }
            finally
            {
                _rwlLock.ExitWriteLock();
            }
        }

        public SerilogLoggerProvider WithConfiguredLogger(string configuration, Serilog.ILogger logger)
        {
            _rwlLock.EnterWriteLock();
            try
            {
                // Add throws on a name that is already registered or on a null name; the finally
                // block still releases the lock.
                _configuredLoggers.Add(configuration, new SerilogLoggerWrapper(logger));
                return this;
            }
            finally
            {
                _rwlLock.ExitWriteLock();
            }
        }
        public ILogger DefaultLogger
        {
            get
            {
                _rwlLock.EnterReadLock();
                // Returns null until WithDefaultLogger has been called.
                try { return _defaultLogger; }
                finally {  _rwlLock.ExitReadLock(); }
            }
        }

        public ILogger GetLogger(string configurationName)
        {
            _rwlLock.EnterReadLock();
            try
            {
                // The indexer throws KeyNotFoundException for a name that was never registered,
                // rather than falling back to the default logger.
                return _configuredLoggers[configurationName];
            }
            finally
            {
                _rwlLock.ExitReadLock();
            }
        }
    }
}
