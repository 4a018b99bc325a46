/*
 * Supplies a default logger and loggers looked up by configuration name.
 */
namespace FENRAVO.SerilogAbstraction
{
    public interface ILoggerProvider
    {
        ILogger DefaultLogger { get; }

        ILogger GetLogger(string configurationName);
    }
}
