/*
 * Pointer positions from OnMouseMove go into a short newest-first list, and a one-shot timer,
 * pushed back on every move, calls OnRest once the pointer is still. OnRest snapshots and empties
 * that list under the same lock, then raises MouseStopped outside it. The list is the only state
 * shared between the move thread and the timer's pool thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using FENRAVO.Common.Hooks.Events;

namespace FENRAVO.Common.Hooks.Modules.Mouse.Stop
{
    /// <summary>
    /// Raises MouseStopped (on a pool thread) once the pointer has rested RestDelayInMilliseconds
    /// after moving; every move restarts the wait.
    /// </summary>
    public class MouseStopModule
    {
        public const int RestDelayInMilliseconds = 400;
        private const int LastPositionsCount = 20;

        private readonly List<Point> mLastPositions = new List<Point>();
        private readonly Timer mTimer;

        public MouseStopModule()
        {
            mTimer = new Timer(OnRest, null, Timeout.Infinite, Timeout.Infinite);
        }

        public event EventHandler<MouseStopEventArgs> MouseStopped;

        public void OnMouseMove(Point position)
        {
            lock (mLastPositions)
            {
                mLastPositions.Insert(0, position);
                // Caps the list at 20: the 21st move makes the count 21, and RemoveAt(20) drops
                // the oldest.
                if (mLastPositions.Count > LastPositionsCount)
                {
                    mLastPositions.RemoveAt(LastPositionsCount);
                }
                // A period of Infinite makes the timer fire once per rest, and each move resets
                // its 400 ms countdown.
                mTimer.Change(RestDelayInMilliseconds, Timeout.Infinite);
            }
        }

        private void OnRest(object state)
        {
            MouseStopEventArgs args;
            lock (mLastPositions)
            {
                // Empty when these positions were already raised by an earlier firing.
                if (mLastPositions.Count == 0)
                {
                    return;
                }
                args = new MouseStopEventArgs(mLastPositions[0], mLastPositions.ToArray());
                // Emptying the list makes any later firing without new moves return early.
                mLastPositions.Clear();
            }
            // Raised outside the lock, so a slow handler does not block OnMouseMove.
            MouseStopped?.Invoke(this, args);
        }
    }
}
