/*
 * Describes an initialization outcome as a connected flag, display text and an optional exception.
 * Because the constructor is private, instances come only from the factory methods or the shared
 * Ok value.
 */
using System;
using FENRAVO.Common.Apps.Properties;

namespace FENRAVO.Common.Apps
{
    public class Status
    {
        public static Status FromException(Exception exception)
        {
            // Text joins the localized error caption, a line break and the message from
            // GetInnerMostSignificantMessage.
            return new Status
            {
                Connected = false,
                Exception = exception,
                Text = $"{Resources.DesktopBehavior_InitializeAsync_Error}:\r\n{exception.GetInnerMostSignificantMessage()}",
            };
        }

        public static Status FromErrorMessage(string errorMessage)
        {
            return new Status
            {
                Connected = false,
                Text = $"{Resources.DesktopBehavior_InitializeAsync_Error} {errorMessage}",
            };
        }

        private Status() { }

        /// <summary>
        /// Shared connected status carrying the localized initialized text.
        /// </summary>
        public static Status Ok = new Status
        {
            Connected = true,
            Text = Resources.DesktopBehavior_InitializeAsync_Initialized
        };

        public string Text { get; private set; }
        public bool Connected { get; private set; }
        public Exception Exception { get; private set; }
    }
}
