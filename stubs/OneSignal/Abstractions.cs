// Stand-in for Com.OneSignal.Abstractions: the notification, in-app message and option types the
// app's NotificationService reads, and the interface of the OneSignal client.
using System.Collections.Generic;

namespace Com.OneSignal.Abstractions
{
    public enum LOG_LEVEL
    {
        NONE,
        VERBOSE
    }

    public enum OSInFocusDisplayOption
    {
        None
    }

    public class OSNotificationPayload
    {
        public string title;
        public string body;
        public Dictionary<string, object> additionalData;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
    }

    public class OSInAppMessageAction
    {
        public string clickName;
    }

    public delegate void NotificationReceived(OSNotification notification);

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public delegate void InAppMessageClicked(OSInAppMessageAction action);

    public delegate void TagsReceived(Dictionary<string, object> tags);

    public interface IOneSignal
    {
        void SetRequiresUserPrivacyConsent(bool required);
        void SetLogLevel(LOG_LEVEL logLevel, LOG_LEVEL visualLevel);
        void SetLocationShared(bool shared);
        OneSignalBuilder StartInit(string appId);
        void GetTags(TagsReceived tagsReceived);
        void RegisterForPushNotifications();
        void PromptLocation();
        void SendTag(string key, string value);
        void SendTags(Dictionary<string, string> tags);
        void DeleteTag(string key);
        void DeleteTags(List<string> keys);
        void AddTrigger(string key, object value);
        void AddTriggers(Dictionary<string, object> triggers);
        void RemoveTriggerForKey(string key);
        void RemoveTriggersForKeys(List<string> keys);
        void ClearAndroidOneSignalNotifications();
    }

    public class OneSignalBuilder
    {
        internal NotificationReceived Received;
        internal NotificationOpened Opened;
        internal InAppMessageClicked InAppMessageClicked;

        /// <summary>
        /// The settings are dropped here, while the library passes them on to its initialization.
        /// </summary>
        public OneSignalBuilder Settings(Dictionary<string, bool> settings) => this;

        public OneSignalBuilder HandleNotificationReceived(NotificationReceived handler) { Received = handler; return this; }

        public OneSignalBuilder HandleNotificationOpened(NotificationOpened handler) { Opened = handler; return this; }

        public OneSignalBuilder HandleInAppMessageClicked(InAppMessageClicked handler) { InAppMessageClicked = handler; return this; }

        /// <summary>
        /// The option is dropped here, while the library uses it to choose how a notification shows
        /// while the app is in the foreground.
        /// </summary>
        public OneSignalBuilder InFocusDisplaying(OSInFocusDisplayOption option) => this;

        public void EndInit() => Com.OneSignal.OneSignal.Init(this);
    }
}
