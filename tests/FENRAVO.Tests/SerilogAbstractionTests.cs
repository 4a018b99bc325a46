/*
 * Checks the SerilogAbstraction layer over Serilog. Each level method maps to the matching Serilog
 * level, and ForContext scopes a property to a derived logger. Named loggers are looked up
 * strictly, and the static Logger forwards only once a provider is installed. CreateProvider wires
 * a Serilog logger at a given minimum level to an in-memory ListSink, so that every emitted event
 * can be inspected.
 */
using System.Collections.Generic;
using System.Linq;
using FENRAVO.SerilogAbstraction;
using FENRAVO.SerilogAbstraction.Windows;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;
using LogEventLevel = FENRAVO.SerilogAbstraction.LogEventLevel;
using Logger = FENRAVO.SerilogAbstraction.Logger;

namespace FENRAVO.Tests
{
    public class SerilogAbstractionTests
    {
        private class ListSink : ILogEventSink
        {
            /// <summary>
            /// Events are kept in emission order, so tests can index them.
            /// </summary>
            public readonly List<LogEvent> Events = new List<LogEvent>();
            public void Emit(LogEvent logEvent) => Events.Add(logEvent);
        }

        /// <summary>
        /// Returns a provider whose default logger wraps the Serilog logger, together with the sink
        /// that receives whatever passes the minimum level.
        /// </summary>
        private static (SerilogLoggerProvider, ListSink) CreateProvider(Serilog.Events.LogEventLevel minimum)
        {
            var sink = new ListSink();
            var serilog = new LoggerConfiguration().MinimumLevel.Is(minimum).WriteTo.Sink(sink).CreateLogger();
            return (new SerilogLoggerProvider().WithDefaultLogger(serilog), sink);
        }

        [Fact]
        public void EachLevelReachesSerilogWithItsOwnLevel()
        {
            var (provider, sink) = CreateProvider(Serilog.Events.LogEventLevel.Verbose);
            var logger = provider.DefaultLogger;
            logger.Verbose("v {N}", 0);
            logger.Debug("d");
            logger.Information("i");
            logger.Warning("w");
            logger.Error(new System.Exception("boom"), "e");
            logger.Fatal("f");

            Assert.Equal(new[] { "Verbose", "Debug", "Information", "Warning", "Error", "Fatal" },
                sink.Events.Select(e => e.Level.ToString()));
            // Index 4 is the Error call, whose exception is carried through to the event.
            Assert.Equal("boom", sink.Events[4].Exception.Message);

            var (warningProvider, _) = CreateProvider(Serilog.Events.LogEventLevel.Warning);
            // IsEnabled follows the Serilog minimum level: levels below Warning are off, and
            // Warning and above are on.
            Assert.False(warningProvider.DefaultLogger.IsEnabled(LogEventLevel.Information));
            Assert.True(warningProvider.DefaultLogger.IsEnabled(LogEventLevel.Warning));
            Assert.True(warningProvider.DefaultLogger.IsEnabled(LogEventLevel.Fatal));
        }

        [Fact]
        public void ForContextAddsThePropertyToTheDerivedLoggerOnly()
        {
            var (provider, sink) = CreateProvider(Serilog.Events.LogEventLevel.Verbose);
            provider.DefaultLogger.ForContext("Module", "ocr").Information("with");
            provider.DefaultLogger.Information("without");

            // Serilog renders a scalar string property with quotes, hence the escaped quotes.
            Assert.Equal("\"ocr\"", sink.Events[0].Properties["Module"].ToString());
            Assert.False(sink.Events[1].Properties.ContainsKey("Module"));
        }

        [Fact]
        public void ConfiguredLoggersAreFoundByNameOnly()
        {
            var sink = new ListSink();
            var serilog = new LoggerConfiguration().WriteTo.Sink(sink).CreateLogger();
            var provider = new SerilogLoggerProvider().WithConfiguredLogger("history", serilog);

            provider.GetLogger("history").Information("stored");
            Assert.Single(sink.Events);
            // An unknown name throws instead of falling back to the default logger, and
            // registering the same name twice throws ArgumentException.
            Assert.Throws<KeyNotFoundException>(() => provider.GetLogger("other"));
            Assert.Throws<System.ArgumentException>(() => provider.WithConfiguredLogger("history", serilog));
        }

        [Fact]
        public void StaticLoggerForwardsOnceAProviderIsInstalled()
        {
            var (provider, sink) = CreateProvider(Serilog.Events.LogEventLevel.Verbose);
            // With no provider installed, the next call reaches no sink: the sink ends up with
            // only the two events logged after Install(provider).
            Logger.Install(null);
            Logger.Warning("before");
            Logger.Install(provider);
            try
            {
                Logger.Warning("after {Value}", 42);
                Logger.Error(new System.InvalidOperationException(), "failed");
            }
            finally
            {
                // Uninstalled in finally, so the static logger never keeps this sink for other
                // tests.
                Logger.Install(null);
            }

            Assert.Equal(2, sink.Events.Count);
            // The message template is rendered with the argument in place.
            Assert.Equal("after 42", sink.Events[0].RenderMessage());
            Assert.Equal(Serilog.Events.LogEventLevel.Error, sink.Events[1].Level);
        }
    }
}
