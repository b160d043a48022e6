// Stand-in for Com.OneSignal's client: nothing reaches a push service. Tags and triggers are kept
// in memory, GetTags answers with the tags, and each change of the tags is written to the console.
// The host hands it the notifications a phone would get (Receive, Open, ClickInAppMessage), which
// go to the handlers the app gave to StartInit.
using System;
using System.Collections.Generic;
using System.Linq;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
    public class OneSignal : IOneSignal
    {
        static readonly OneSignal current = new OneSignal();
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        readonly Dictionary<string, object> triggers = new Dictionary<string, object>();
        OneSignalBuilder handlers;

        public static IOneSignal Current => current;

        internal static void Init(OneSignalBuilder builder) => current.handlers = builder;

        // What the phone does when a push arrives, when the user taps it, and when the user taps
        // a button of an in-app message.
        public static void Receive(OSNotification notification) => current.handlers?.Received?.Invoke(notification);

        public static void Open(OSNotificationOpenedResult result) => current.handlers?.Opened?.Invoke(result);

        public static void ClickInAppMessage(OSInAppMessageAction action) => current.handlers?.InAppMessageClicked?.Invoke(action);

        public void SetRequiresUserPrivacyConsent(bool required) { }

        public void SetLogLevel(LOG_LEVEL logLevel, LOG_LEVEL visualLevel) { }

        public void SetLocationShared(bool shared) { }

        public OneSignalBuilder StartInit(string appId) => new OneSignalBuilder();

        public void GetTags(TagsReceived tagsReceived)
        {
            Dictionary<string, object> copy;
            lock (tags) copy = tags.ToDictionary(t => t.Key, t => (object)t.Value);
            tagsReceived(copy);
        }

        public void RegisterForPushNotifications() { }

        public void PromptLocation() { }

        public void SendTag(string key, string value) { lock (tags) { tags[key] = value; Written(); } }

        public void SendTags(Dictionary<string, string> values) { lock (tags) { foreach (var t in values) tags[t.Key] = t.Value; Written(); } }

        public void DeleteTag(string key) { lock (tags) { tags.Remove(key); Written(); } }

        public void DeleteTags(List<string> keys) { lock (tags) { keys.ForEach(k => tags.Remove(k)); Written(); } }

        void Written() => Console.WriteLine($"[OneSignal] tags: {string.Join(", ", tags.OrderBy(t => t.Key).Select(t => $"{t.Key}={t.Value}"))}");

        public void AddTrigger(string key, object value) { lock (triggers) triggers[key] = value; }

        public void AddTriggers(Dictionary<string, object> values) { lock (triggers) foreach (var t in values) triggers[t.Key] = t.Value; }

        public void RemoveTriggerForKey(string key) { lock (triggers) triggers.Remove(key); }

        public void RemoveTriggersForKeys(List<string> keys) { lock (triggers) keys.ForEach(k => triggers.Remove(k)); }

        public void ClearAndroidOneSignalNotifications() { }
    }
}
