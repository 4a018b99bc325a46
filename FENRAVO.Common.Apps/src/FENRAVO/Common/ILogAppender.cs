/*
 * Log output contract: Start, Append text, Stop, and LogFileName.
 */
namespace FENRAVO.Common
{
    public interface ILogAppender
    {
        string LogFileName { get; }

        void Start(string logFileName = null);

        void Append(string text);

        void Stop();
    }
}
