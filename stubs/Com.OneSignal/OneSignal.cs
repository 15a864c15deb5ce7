// Stand-in for the OneSignal SDK (Com.OneSignal), which the NuGet registry here does not serve. There is
// no push server here: the stand-in keeps the handlers that EndInit sets up, and the stand-in phone hands
// it a notification to deliver as received while the app is open, or as opened by the user.
using System;
using System.Collections.Generic;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        private Action<OSNotification> received, pendingReceived;
        private Action<OSNotificationOpenedResult> opened, pendingOpened;

        public OneSignal StartInit(string appId)
        {
            pendingReceived = null;
            pendingOpened = null;
            return this;
        }

        public OneSignal HandleNotificationReceived(Action<OSNotification> handler)
        {
            pendingReceived = handler;
            return this;
        }

        public OneSignal HandleNotificationOpened(Action<OSNotificationOpenedResult> handler)
        {
            pendingOpened = handler;
            return this;
        }

        public OneSignal InFocusDisplaying(OSInFocusDisplayOption option)
        {
            return this;
        }

        public void EndInit()
        {
            received = pendingReceived;
            opened = pendingOpened;
        }

        /// <summary>
        /// Delivers a notification that arrives while the app is open.
        /// </summary>
        public void NotificationReceived(OSNotification notification)
        {
            received?.Invoke(notification);
        }

        /// <summary>
        /// Delivers a notification that the user tapped.
        /// </summary>
        public void NotificationOpened(OSNotification notification)
        {
            opened?.Invoke(new OSNotificationOpenedResult { notification = notification });
        }
    }
}

namespace Com.OneSignal.Abstractions
{
    public enum OSInFocusDisplayOption
    {
        None
    }

    public class OSNotification
    {
        public OSNotificationPayload payload = new OSNotificationPayload();
    }

    public class OSNotificationPayload
    {
        public string title, body, launchURL;
        public Dictionary<string, object> additionalData;
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
    }
}
