/*
 * Converts the program's log levels to Serilog's by a direct numeric cast.
 */
namespace FENRAVO.SerilogAbstraction.Windows
{
    internal static class LogEventLevelExtensions
    {
        /// <summary>
        /// The cast keeps the underlying value, so each level must share its number with Serilog's
        /// matching level.
        /// </summary>
        public static Serilog.Events.LogEventLevel ToSerilogLevel(this LogEventLevel level)
        {
            return (Serilog.Events.LogEventLevel)level;
        }
    }
}
