/*
 * Runs an action once after a delay that can be restarted. Register starts or restarts the
 * countdown, Postpone restarts it only if a timer exists, and Cancel discards the timer. The timer
 * from WPFTimer.DoOnce stops itself after firing, so a later Register reuses it.
 */
using System;
using System.Windows.Threading;

namespace FENRAVO.WpfApp.Common
{
    public class WPFDifferedAction
    {
        private DispatcherTimer mDispatcherTimer;
        private readonly Action mAction;
        private readonly TimeSpan mAfter;

        public WPFDifferedAction(Action doAction, TimeSpan after)
        {
           mAction = doAction;
           mAfter = after;
        }

        public void Register()
        {
            if (mDispatcherTimer == null)
                mDispatcherTimer = WPFTimer.DoOnce(mAfter, mAction);
            else mDispatcherTimer.Stop();
            mDispatcherTimer.Start();
        }

        public void Postpone()
        {
            // The timer is kept after it fires, so calling Postpone after the action has run
            // schedules it once more.
            if (mDispatcherTimer != null)
            {
                mDispatcherTimer.Stop();
                mDispatcherTimer.Start();
            }
        }

        public void Cancel()
        {
            if (mDispatcherTimer != null)
            {
                mDispatcherTimer.Stop();
                mDispatcherTimer = null;
            }
        }
    }
}
