/*
 * Helpers that create and start DispatcherTimers, so callbacks run on the dispatcher of the
 * calling thread, for one-shot, repeating, counted and delay-then-repeat schedules. Each helper
 * returns the running timer so the caller can stop it, and the int overloads take whole seconds.
 * The default priority is ApplicationIdle, so ticks wait until the dispatcher has no
 * higher-priority work.
 */
using System;
using System.Windows.Threading;

namespace FENRAVO.WpfApp.Common
{
    public static class WPFTimer
    {
        // Call action on ui thread once after 'after' seconds
        public static DispatcherTimer DoOnce(int after, Action action)
        {
            // For example, after = 5 becomes a 5-second interval.
            return DoOnce(TimeSpan.FromSeconds(after), action);
        }

        public static DispatcherTimer DoOnce(TimeSpan after, Action action, DispatcherPriority priority = DispatcherPriority.ApplicationIdle)
         {
            var timer = new DispatcherTimer(priority);
            // The handler captures timer, which lets it stop the same instance it is attached to.
            timer.Tick += delegate
            {
                action.Invoke();
                timer.Stop();
            };
            timer.Interval = after;
            timer.Start();
            return timer;
        }

        public static DispatcherTimer DoEach(int each, Action action)
        {
            return DoEach(TimeSpan.FromSeconds(each), action);
        }

        // Call action on ui thread on each 'each' time interval
        public static DispatcherTimer DoEach(System.TimeSpan each, Action action)
        {
            var timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
            timer.Tick += delegate
            {
                action.Invoke();
            };
            // Ticks continue until the caller stops the returned timer.
            timer.Interval = each;
            timer.Start();
            return timer;
        }

        // Call action on ui thread 'count' times starting after 'after' each 'after' interval.
        public static DispatcherTimer Do(System.TimeSpan after, Action action, int count, DispatcherPriority priority = DispatcherPriority.ApplicationIdle)
        {
            var timer = new DispatcherTimer(priority);
            timer.Tick += delegate
            {
                action.Invoke();
                // count is the captured parameter, decremented on each tick: with count 3, the
                // action runs three times and then the timer stops; with 0 or less, the decrement
                // never reaches 0, so the timer never stops.
                count--;
                if (count == 0) {
                    timer.Stop();
                }
            };
            timer.Interval = after;
            timer.Start();
            return timer;
        }

        // Call action on UI thread once between span time T1 and then each T2
        public static DispatcherTimer Do(System.TimeSpan after, System.TimeSpan each, Action action, DispatcherPriority priority = DispatcherPriority.ApplicationIdle)
        {
            var timer = new DispatcherTimer(priority);
            // first_time is false until the first tick, which switches Interval from after to
            // each; with after 1 s and each 5 s, the action runs at about 1, 6 and 11 s.
            var first_time = false;
            timer.Tick += delegate
            {
                if (!first_time)
                {
                    timer.Interval = each;
                    first_time = true;
                }
                action.Invoke();
            };
            timer.Interval = after;
            timer.Start();
            return timer;
        }
    }
}
