/*
 * Collects log text from any thread into a buffer and moves it into a TextBox, and optionally a
 * file, on the UI thread every 100 ms. Append only takes the lock and appends. Start clears the
 * box and starts the timer whose Tick drains the buffer; Stop halts that timer and flushes what
 * remains. Start must run on the box's thread, because a DispatcherTimer ticks on the dispatcher
 * of the thread that creates it.
 */
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Threading;
using FENRAVO.Common;

namespace FENRAVO.WpfApp.Common
{
    public class StringBuilderLogAppender : ILogAppender
    {
        private DispatcherTimer mDispatcherTimer;
        private readonly TextBox mLogBox;
        private readonly StringBuilder mWaitingLogEntries = new StringBuilder();
        private readonly object mLocker = new object();
        /// <summary>
        /// Characters appended since the last Start; comparing this with CaretIndex tells whether
        /// the caret sits at the end.
        /// </summary>
        private int mNumberOfChar;

        public StringBuilderLogAppender(TextBox logBox)
        {
            mLogBox = logBox;
        }

        public string LogFileName { get; private set; }

        public void Start(string logFileName=null)
        {
            lock (mLocker)
            {
                mLogBox.Clear();
                mNumberOfChar = 0;
                LogFileName = logFileName;
                // A timer left by an earlier Start is stopped before it is replaced.
                if (mDispatcherTimer != null)
                {
                    mDispatcherTimer.Stop();
                    mDispatcherTimer.Tick -= DequeueLogEntries;
                }
                mDispatcherTimer = new DispatcherTimer();
                mDispatcherTimer.Tick += DequeueLogEntries;
                // Text appended within one 100 ms interval is shown by a single AppendText.
                mDispatcherTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 100);
                mDispatcherTimer.Start();
            }
        }

        public void Stop()
        {
            lock (mLocker)
                if (mDispatcherTimer != null)
                {
                    mDispatcherTimer.Stop();
                    mDispatcherTimer.Tick -= DequeueLogEntries;
                    // Cleared before the final flush, so a second Stop finds no timer and does
                    // nothing.
                    mDispatcherTimer = null;
                    // Unload the buffer
                    DequeueLogEntries(this, System.EventArgs.Empty);
                }
        }



        private void DirectLog(string text)
        {
            // if the caret is at the end, we scroll automatically to the end
            bool isCaretAtEnd = mNumberOfChar == mLogBox.CaretIndex;

            mLogBox.AppendText(text);
            // Kept in step with AppendText, so the caret check needs no read of the whole Text.
            mNumberOfChar += text.Length;

            if (isCaretAtEnd)
            {
                mLogBox.ScrollToEnd();
                mLogBox.CaretIndex = mNumberOfChar;
            }

            // Write to a log file also
            if (!string.IsNullOrWhiteSpace(LogFileName))
            {
                // The file is opened and closed once for each flushed batch, not once for each
                // Append.
                using (StreamWriter tw = File.AppendText(LogFileName))
                {
                    tw.Write(text);
                    tw.Flush();
                }
            }
        }

        public void Append(string text)
        {
            lock (mLocker)
                mWaitingLogEntries.Append(text);
        }

        private void DequeueLogEntries(object sender, System.EventArgs e)
        {
            string text;
            lock (mLocker)
            {
                // The buffer is swapped under the lock and written outside it, so Append callers
                // never wait on TextBox or file work.
                text = mWaitingLogEntries.ToString();
                mWaitingLogEntries.Clear();
            }
            // Ticks where nothing was logged do nothing.
            if (!string.IsNullOrEmpty(text))
                DirectLog(text);
        }
    }
}
