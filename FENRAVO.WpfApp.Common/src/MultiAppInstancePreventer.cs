/*
 * Keeps a second copy of the app from running by taking a named Mutex at startup. If the mutex
 * already existed, the process logs the fact, runs the optional callback and exits with code 0.
 */
using System;
using System.Threading;
using FENRAVO.Common.Apps;
using FENRAVO.SerilogAbstraction;

namespace FENRAVO.WpfApp.Common
{
    /// <summary>
    /// 限制app多开的类
    /// </summary>
    public static class MultiAppInstancePreventer
    {
        /// <summary>
        /// Holds the mutex so this process keeps ownership until Stop is called.
        /// </summary>
        private static Mutex sSingleInstanceMutex;

        /// <summary>
        /// 启动方法
        /// </summary>
        /// <param name="singleInstanceMutexName">独立的实例mutex名</param>
        /// <param name="beforeShutdownAction">关闭前的动作</param>
        public static void Start(string singleInstanceMutexName,Action beforeShutdownAction)
        {
            // create the Mutex
            sSingleInstanceMutex = new Mutex(true, singleInstanceMutexName, out bool createdNew);

            // if it's not created as new, it means that it's already existing: shut the app
            if (!createdNew)
            {
                // Logs the mutex name and application details.
                Logger.Information("\tSecond instance detected with singleInstanceMutexName:{singleInstanceMutexName}: App will shutdown {ProductName} - {AppName} ({AppVersion})",
                    singleInstanceMutexName,ApplicationInformations.ProductName, ApplicationInformations.AppName, ApplicationInformations.AppVersion);
                if(beforeShutdownAction!=null)
                {
                    try
                    {
                        // An exception from the callback is logged and swallowed, so the exit
                        // below still happens.
                        beforeShutdownAction();
                    }
                    catch(Exception beforeShutdownActionException)
                    {
                        Logger.Error(beforeShutdownActionException, "beforeShutdownAction raised exception");
                    }
                }
                // Ends the process at once, so code after Start never runs in a second instance.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// 停止方法
        /// </summary>
        public static void Stop()
        {
            // Start must have run first. Because a mutex is owned by the thread that acquired it,
            // this must run on the thread that called Start.
            sSingleInstanceMutex.ReleaseMutex();
        }
    }
}
