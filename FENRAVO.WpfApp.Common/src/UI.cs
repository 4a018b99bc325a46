using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace FENRAVO.WpfApp.Common
{
    /// <summary>
    /// CaptureSynchronizationContext must run on the UI thread first. Until then IsCurrentContext,
    /// Post and Send throw.
    /// </summary>
    public static class UI
    {
        public static SynchronizationContext SynchronizationContext { get; private set; }

        // ReSharper disable once MemberCanBePrivate.Global 	
        public static void CaptureSynchronizationContext()
        {
            SynchronizationContext = SynchronizationContext.Current;
        }

        public static bool IsCurrentContext
        {
            get
            {
                if (SynchronizationContext == null)
                    throw new InvalidOperationException("UI.CaptureSynchronizationContext must be called from UI thread before any Post/Send.");

                // Reference comparison: true only on the thread whose current context is the
                // captured one.
                return SynchronizationContext.Current == SynchronizationContext;
            }
        }
    
        // Posts an asynchronous message to a UI thread. 
        // Once message is processed the callback will be called.
        public static void Post(SendOrPostCallback callback, object state = null)
        {
            if (SynchronizationContext == null)
                throw new InvalidOperationException("UI.CaptureSynchronizationContext must be called from UI thread before any Post/Send.");

            SynchronizationContext.Post(callback, state);
        }

        // Sends a synchronous message to a UI thread when called from the UI thread.
        // If the message is sent from a different thread than UI, it is posted asynchronously.
        public static void Send(SendOrPostCallback callback, object state = null)
        {
            if (SynchronizationContext == null)
                throw new InvalidOperationException("UI.CaptureSynchronizationContext must be called from UI thread before any Post/Send.");

            // From another thread the callback is queued, so it may not have run yet when Send
            // returns.
            if (IsCurrentContext)
                SynchronizationContext.Send(callback, state);
            else 
                SynchronizationContext.Post(callback, state);
        }

        // force refresh on the screen
        public static void DoEvents(this Application application)
        {
            // Invoking an empty delegate at Background priority returns only after higher-priority
            // work such as layout and rendering is done. It uses the calling thread's dispatcher.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new VoidHandler(delegate { }));
        }

        private delegate void VoidHandler();
    }
}
