namespace FENRAVO.SerilogAbstraction
{
    /// <summary>
    /// Same values as Serilog.Events.LogEventLevel, which LogEventLevelExtensions casts to.
    /// </summary>
    public enum LogEventLevel
    {
        Verbose = 0,
        Debug = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5
    }
}
