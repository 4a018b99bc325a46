/*
 * Lists run outcomes with fixed numeric values: success, error, or user cancellation.
 */
namespace FENRAVO.Common.Apps
{
    public enum RunResult
    {
        Ok = 0,
        Error = 1,
        CancelByUser = 2,
    }
}
