/*
 * Keeps the device's OneSignal tags and in-app triggers in line with the user's favourites and
 * stored virtual card session. It also turns incoming notifications and in-app message clicks into
 * MessagingCenter messages. The constructor runs Init, which configures OneSignal, registers the
 * handlers and asks for the current tags. The tag callback starts ProcessInitialTags without
 * awaiting it; that method deletes stale tags and sends missing ones. Every key is built as
 * "token_id" by one helper. Notification handlers store a NotificationContext in a static,
 * lock-guarded property before sending "OpenSynoRio", so subscribers read the context from that
 * property.
 */
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Models;
using RenraLin.Helpers;
using RenraLin.Services.Favourites.Abstractions;
using RenraLin.Services.Favourites.Model;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObraLor.Services
{
    /// <summary>
    /// Public add/remove methods wrap synchronous OneSignal calls in Task.Run so callers can await
    /// them, and all keyed calls share the "token_id" format used by the startup sync.
    /// </summary>
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Tag key prefixes. ProcessInitialTags matches them with StartsWith, so any tag beginning
        /// with "Fav", not only "Fav_", counts as a favourite tag when stale tags are cleaned up.
        /// </summary>
        private const string NOTIFICATION_FAV_SUBSCRIPTION_TOKEN = "Fav";
        /// <summary>
        /// Used as a bare key whose value is the card id, not as a "token_id" prefix.
        /// </summary>
        private const string NOTIFICATION_VIRTUALCARD_SUBSCRIPTION_TOKEN = "VirtualCard";
        private const string NOTIFICATION_VIRTUALCARDPOINTSPROVIDER_SUBSCRIPTION_TOKEN = "VCProvider";
        /// <summary>
        /// Keys read from a notification's additionalData in OpenSynoRio.
        /// </summary>
        private const string NOTIFICATION_SYNORIOID_TOKEN = "SynoRioId";
        private const string NOTIFICATION_ID_TOKEN = "Id";
        private const string NOTIFICATION_LATITUDE_TOKEN = "Latitude";
        private const string NOTIFICATION_LONGITUDE_TOKEN = "Longitude";
        private const string NOTIFICATION_WASTETYPEID_TOKEN = "WasteTypeId";
        private const string NOTIFICATION_URL_TOKEN = "Url";

        // IAM Tokens
        private const string IAM_OPENMAP_TOKEN = "OpenMap";

        private readonly ILoggingService _loggingService;
        private readonly IFavsService<SynoRioLocation> _favsSevice;

        /// <summary>
        /// Static, so every instance shares one last context and one lock.
        /// </summary>
        private static readonly object _lock = new object();
        private static NotificationContext _lastNotificationContext;

        /// <summary>
        /// Only favsService is null-checked. Because Init runs here, constructing the service
        /// configures OneSignal and starts the tag sync.
        /// </summary>
        public NotificationService(IFavsService<SynoRioLocation> favsService, ILoggingService loggingService)
        {
            if (favsService == null) throw new ArgumentNullException("favsService");

            this._favsSevice = favsService;
            this._loggingService = loggingService;

            Init();
        }

        /// <summary>
        /// Read by MessagingCenter subscribers after "OpenSynoRio", and by
        /// HandleNotificationReceived to decide whether to skip.
        /// </summary>
        public static NotificationContext LastNotificationContext
        {
            get
            {
                lock (_lock) { return _lastNotificationContext; }
            }

            set
            {
                lock (_lock) { _lastNotificationContext = value; }
            }
        }

        /// <summary>
        /// Auto-prompt is off, so the push permission prompt waits for
        /// RegisterForPushNotifications. InFocusDisplaying None means no system alert is shown
        /// while the app is in the foreground, but the received handler still runs. GetTags answers
        /// through a callback, not a return value.
        /// </summary>
        public void Init()
        {
            OneSignal.Current.SetRequiresUserPrivacyConsent(false);
            OneSignal.Current.SetLogLevel(LOG_LEVEL.VERBOSE, LOG_LEVEL.NONE);
            OneSignal.Current.SetLocationShared(true);

            OneSignal.Current.StartInit("ONESIGNAL_APP_ID")
              .Settings(new Dictionary<string, bool>() { { "kOSSettingsKeyAutoPrompt", false } })
              .HandleNotificationReceived(HandleNotificationReceived)
              .HandleNotificationOpened(HandleNotificationOpened)
              .HandleInAppMessageClicked(HandleInAppMessageClicked)
              .InFocusDisplaying(OSInFocusDisplayOption.None)
              .EndInit();

            OneSignal.Current.GetTags(TagsReceived);
        }

        public void RegisterForPushNotifications()
        {
            OneSignal.Current.RegisterForPushNotifications();
        }

        public void RegisterForLocation()
        {
            OneSignal.Current.PromptLocation();
        }

        /// <summary>
        /// The SDK callback is void and can't await, so the async sync is handed to
        /// SafeFireAndForget.
        /// </summary>
        private void TagsReceived(Dictionary<string, object> tags)
        {
            TaskHelper.SafeFireAndForget(ProcessInitialTags(tags));
        }

        private async Task ProcessInitialTags(Dictionary<string, object> tags)
        {
            // A null tag set is treated as empty, so every non-address favourite gets tagged.
            tags = tags ?? new Dictionary<string, object>();

            // Favourites are keyed exactly as their tags appear, e.g. id "42" becomes "Fav_42".
            // ToDictionary throws if two favourites share an id.
            var favs = (await _favsSevice.GetFavs()).ToDictionary(es => $"{NOTIFICATION_FAV_SUBSCRIPTION_TOKEN}_{es.Id}", es => es);

            // 1. Clean Favs
            List<string> removingKeys = tags.Keys.Where(t => t.StartsWith(NOTIFICATION_FAV_SUBSCRIPTION_TOKEN))
                .ToList().Where(f => !favs.ContainsKey(f)).ToList();

            // With tags Fav_1 and Fav_2 and only favourite 1 stored, Fav_2 is deleted.
            if (removingKeys.Any())
            {
                OneSignal.Current.DeleteTags(removingKeys);
            }

            // 2. Add Favs
            List<string> addingFavs = favs.Where(f => !tags.ContainsKey(f.Key) && !f.Value.Item.IsAddress).Select(f => f.Value.Id).ToList();

            // Favourites whose Item.IsAddress is true are never added here. Ones already tagged
            // are skipped, and each new tag gets the value "TRUE".
            if (addingFavs.Any())
            {
                await AddFavSubscriptions(addingFavs);
            }

            // 3. Virtual Card Process
            var virtualCardSession = await SecureStorageHelper.GetObject<VirtualCardSession>(nameof(VirtualCardSession));

            // remove inconsistencies
            if (virtualCardSession == null && tags.ContainsKey(NOTIFICATION_VIRTUALCARD_SUBSCRIPTION_TOKEN))
            {
                // No stored session but a card tag exists, so the tag is dropped.
                OneSignal.Current.DeleteTag(NOTIFICATION_VIRTUALCARD_SUBSCRIPTION_TOKEN);
            }
            else if (virtualCardSession != null && (!tags.ContainsKey(NOTIFICATION_VIRTUALCARD_SUBSCRIPTION_TOKEN) ||
                virtualCardSession.VirtualCard.Id != tags[NOTIFICATION_VIRTUALCARD_SUBSCRIPTION_TOKEN]?.ToString()))
            {
                // A session exists and its tag is missing or holds another id, so it is re-sent.
                // The tag value is compared as a string.
                await AddVirtualCardSubscription(virtualCardSession.VirtualCard.Id);
            }

            // Provider ids become tag keys, e.g. "P1" becomes "VCProvider_P1". With no session,
            // card or provider map, this is empty and every provider tag counts as stale.
            Dictionary<string, Points> pointsProviders = virtualCardSession?.VirtualCard?.PointsByProvider?
                .ToDictionary(es => GetTokenSubscriptionValue(NOTIFICATION_VIRTUALCARDPOINTSPROVIDER_SUBSCRIPTION_TOKEN, es.Key), es => es.Value) ?? new Dictionary<string, Points>();

            // 4. Virtual Card Points Providers Subscriptions
            List<string> removingVirtualCardPointsProviderKeys = tags.Keys.Where(t => t.StartsWith(NOTIFICATION_VIRTUALCARDPOINTSPROVIDER_SUBSCRIPTION_TOKEN))
                .ToList().Where(p => !pointsProviders.ContainsKey(p)).ToList();

            // Stale provider keys are removed both as tags and as in-app triggers, since providers
            // are registered as both.
            if (removingVirtualCardPointsProviderKeys.Any())
            {
                OneSignal.Current.DeleteTags(removingVirtualCardPointsProviderKeys);
                OneSignal.Current.RemoveTriggersForKeys(removingVirtualCardPointsProviderKeys);
            }

            // Sends the current providers' counts. This receives null when there is no session,
            // and then returns without doing anything.
            await RefreshVirtualCardPointsProviderSubscriptions(virtualCardSession?.VirtualCard?.PointsByProvider);
        }

        /// <summary>
        /// Shared by every keyed add and remove, so keys written at runtime match the ones the
        /// startup sync compares.
        /// </summary>
        private string GetTokenSubscriptionValue(string token, string id)
        {
            return $"{token}_{id}";
        }

        private Task AddTokenSubscription(string token, string id, string value)
        {
            return Task.Run(() =>
            {
                OneSignal.Current.SendTag(GetTokenSubscriptionValue(token, id), value);
            });
        }

        private Task AddTokenTrigger(string token, string id, object value)
        {
            return Task.Run(() =>
            {
                OneSignal.Current.AddTrigger(GetTokenSubscriptionValue(token, id), value);
            });
        }

        private Task AddTokenTriggers(string token, IDictionary<string, object> triggers)
        {
            return Task.Run(() =>
            {
                OneSignal.Current.AddTriggers(triggers?.ToDictionary(ks => GetTokenSubscriptionValue(token, ks.Key), es => es.Value));
            });
        }

        private Task RemoveTokenSubscription(string token, string id)
        {
            return Task.Run(() =>
            {
                OneSignal.Current.DeleteTag(GetTokenSubscriptionValue(token, id));
            });
        }

        private Task RemoveTokenTrigger(string token, string id)
        {
            return Task.Run(() =>
            {
                OneSignal.Current.RemoveTriggerForKey(GetTokenSubscriptionValue(token, id));
            });
        }

        /// <summary>
        /// A null map returns a completed task without calling OneSignal.
        /// </summary>
        private Task AddTokenSubscriptions(string token, IDictionary<string, string> tags)
        {
            if (tags == null)
            {
                return Task.CompletedTask;
            }

            return Task.Run(() =>
            {
                OneSignal.Current.SendTags(tags?.ToDictionary(ks => GetTokenSubscriptionValue(token, ks.Key), es => es.Value));
            });
        }

        /// <summary>
        /// A null list returns a completed task, so callers may pass null safely.
        /// </summary>
        private Task RemoveTokenSubscriptions(string token, IList<string> ids)
        {
            if (ids == null)
            {
                return Task.CompletedTask;
            }

            return Task.Run(() =>
            {
                OneSignal.Current.DeleteTags(ids.Select(id => GetTokenSubscriptionValue(token, id)).ToList());
            });
        }

        private Task RemoveTokenTriggers(string token, IList<string> ids)
        {
            if (ids == null)
            {
                return Task.CompletedTask;
            }

            return Task.Run(() =>
            {
                OneSignal.Current.RemoveTriggersForKeys(ids.Select(id => GetTokenSubscriptionValue(token, id)).ToList());
            });
        }

        public Task AddFavSubscription(string id)
        {
            // bool.TrueString upper-cased gives the tag value "TRUE", the same value the startup
            // sync sends.
            return AddTokenSubscription(NOTIFICATION_FAV_SUBSCRIPTION_TOKEN, id, bool.TrueString.ToUpper());
        }

        public Task AddFavSubscriptions(IList<string> ids)
        {
            // A null list gives a null map, which AddTokenSubscriptions turns into a no-op.
            // Duplicate ids make ToDictionary throw before any task starts.
            return AddTokenSubscriptions(NOTIFICATION_FAV_SUBSCRIPTION_TOKEN, ids?.ToDictionary(ks => ks, es => bool.TrueString.ToUpper()));
        }

        public Task RemoveFavSubscription(string id)
        {
            return RemoveTokenSubscription(NOTIFICATION_FAV_SUBSCRIPTION_TOKEN, id);
        }

        public Task RemoveFavSubscriptions(IList<string> ids)
        {
            return RemoveTokenSubscriptions(NOTIFICATION_FAV_SUBSCRIPTION_TOKEN, ids);
        }

        /// <summary>
        /// ProcessInitialTags later compares this value with the stored session's card id.
        /// </summary>
        public Task AddVirtualCardSubscription(string cardId)
        {
            return Task.Run(() =>
            {
                OneSignal.Current.SendTag(NOTIFICATION_VIRTUALCARD_SUBSCRIPTION_TOKEN, cardId);
            });
        }

        public Task RemoveVirtualCardSubscription()
        {
            return Task.Run(() =>
            {
                OneSignal.Current.DeleteTag(NOTIFICATION_VIRTUALCARD_SUBSCRIPTION_TOKEN);
            });
        }

        /// <summary>
        /// The tag gets the string "0" and the trigger the number 0, so a new provider starts at
        /// zero in both forms. The tag is sent first, then the trigger.
        /// </summary>
        public async Task AddVirtualCardPointsProviderSubscription(string providerId)
        {
            await AddTokenSubscription(NOTIFICATION_VIRTUALCARDPOINTSPROVIDER_SUBSCRIPTION_TOKEN, providerId, "0");
            await AddTokenTrigger(NOTIFICATION_VIRTUALCARDPOINTSPROVIDER_SUBSCRIPTION_TOKEN, providerId, 0);
        }

        public async Task RemoveVirtualCardPointsProviderSubscription(string providerId)
        {
            await RemoveTokenSubscription(NOTIFICATION_VIRTUALCARDPOINTSPROVIDER_SUBSCRIPTION_TOKEN, providerId);
            await RemoveTokenTrigger(NOTIFICATION_VIRTUALCARDPOINTSPROVIDER_SUBSCRIPTION_TOKEN, providerId);
        }

        public async Task RemoveVirtualCardPointsProviderSubscriptions(IList<string> ids)
        {
            await RemoveTokenSubscriptions(NOTIFICATION_VIRTUALCARDPOINTSPROVIDER_SUBSCRIPTION_TOKEN, ids);
            await RemoveTokenTriggers(NOTIFICATION_VIRTUALCARDPOINTSPROVIDER_SUBSCRIPTION_TOKEN, ids);
        }

        /// <summary>
        /// Each count is sent twice: as a string tag and as a numeric trigger. For example, {"P1":
        /// Count 150} gives tag VCProvider_P1="150" and trigger VCProvider_P1=150. Providers absent
        /// from the map are not removed here.
        /// </summary>
        public async Task RefreshVirtualCardPointsProviderSubscriptions(Dictionary<string, Points> pointsProviders)
        {
            if (pointsProviders == null)
            {
                return;
            }

            await AddTokenSubscriptions(NOTIFICATION_VIRTUALCARDPOINTSPROVIDER_SUBSCRIPTION_TOKEN, pointsProviders.ToDictionary(ks => ks.Key, es => es.Value.Count.ToString()));
            await AddTokenTriggers(NOTIFICATION_VIRTUALCARDPOINTSPROVIDER_SUBSCRIPTION_TOKEN, pointsProviders.ToDictionary(ks => ks.Key, es => (object)es.Value.Count));
        }

        /// <summary>
        /// Once the stored context is an opened one, later received notifications are ignored until
        /// LastNotificationContext is replaced by one whose IsOpened is not true, or by null. That
        /// keeps a tapped notification from being overwritten.
        /// </summary>
        private void HandleNotificationReceived(OSNotification notification)
        {
            if (LastNotificationContext?.IsOpened == true)
            {
                return;
            }

            var payload = notification.payload;

            var additionalData = payload.additionalData;
            var message = payload.body;

            OpenSynoRio(payload.title, message, false, additionalData);
        }

        /// <summary>
        /// Opened notifications are always processed and replace any stored context.
        /// </summary>
        private void HandleNotificationOpened(OSNotificationOpenedResult notificationOpenedResult)
        {
            var payload = notificationOpenedResult.notification.payload;

            var additionalData = payload.additionalData;
            var message = payload.body;

            OpenSynoRio(payload.title, message, true, additionalData);
        }

        /// <summary>
        /// The one out variable is reused by every lookup, and each TryGetValue overwrites it.
        /// Missing keys or a null additionalData leave a field null. Coordinates are set only when
        /// ConvertHelper parses them. WasteTypeId uses Convert.ToString, so a key holding null
        /// gives an empty string rather than null.
        /// </summary>
        private void OpenSynoRio(string title, string message, bool isOpened, Dictionary<string, object> additionalData)
        {
            object data = null;

            var notificationContext = new NotificationContext()
            {
                Id = additionalData?.TryGetValue(NOTIFICATION_ID_TOKEN, out data) == true ? data?.ToString() : null,
                SynoRioId = additionalData?.TryGetValue(NOTIFICATION_SYNORIOID_TOKEN, out data) == true ? data?.ToString() : null,
                Latitude = additionalData?.TryGetValue(NOTIFICATION_LATITUDE_TOKEN, out data) == true &&
                    ConvertHelper.ToCoordinateValue(data?.ToString(), out double latitude) ? latitude : (double?)null,
                Longitude = additionalData?.TryGetValue(NOTIFICATION_LONGITUDE_TOKEN, out data) == true &&
                    ConvertHelper.ToCoordinateValue(data?.ToString(), out double longitude) ? longitude : (double?)null,
                WasteTypeId = additionalData?.TryGetValue(NOTIFICATION_WASTETYPEID_TOKEN, out data) == true ? Convert.ToString(data) : null,
                Url = additionalData?.TryGetValue(NOTIFICATION_URL_TOKEN, out data) == true ? data?.ToString() : null,
                Title = title,
                Message = message,
                IsOpened = isOpened
            };

            // The context is stored before the message is sent, so subscribers to "OpenSynoRio"
            // read LastNotificationContext rather than a payload. Only the most recent
            // notification is kept.
            LastNotificationContext = notificationContext;

            // No payload is attached, so subscribers must read LastNotificationContext.
            MessagingCenter.Send<INotificationService>(this, "OpenSynoRio");
        }

        /// <summary>
        /// The click name is read as
        /// "OpenMap|wasteTypeId|latitude|longitude|distance|filter|customDataId". Blank or null
        /// click names are ignored entirely.
        /// </summary>
        private void HandleInAppMessageClicked(OSInAppMessageAction inAppMessageAction)
        {
            if (!string.IsNullOrWhiteSpace(inAppMessageAction?.clickName))
            {
                string[] actionParams = inAppMessageAction.clickName.Split('|');

                if (actionParams?.Any() != true)
                {
                    return;
                }

                // Fewer than seven fields, or another first token, sends nothing. For example,
                // "OpenMap|3|41.1|-8.6|2|all|x" gives waste type "3", latitude 41.1, longitude
                // -8.6, distance 2, filter "all" and custom data "x". A field that fails to parse
                // becomes null.
                if (actionParams[0] == IAM_OPENMAP_TOKEN && actionParams.Length >= 7)
                {
                    var notificationIAMContext = new NotificationIAMContext()
                    {
                        Type = NotificationIAMContextType.OpenMap,
                        Content = new OpenMapDto()
                        {
                            InitialWasteTypeId = actionParams[1],
                            InitialLatitude = ConvertHelper.ToCoordinateValue(actionParams[2], out double latitude) ? latitude : (double?)null,
                            InitialLongitude = ConvertHelper.ToCoordinateValue(actionParams[3], out double longitude) ? longitude : (double?)null,
                            DistanceFromCenter = ConvertHelper.ToCoordinateValue(actionParams[4], out double distance) ? distance : (double?)null,
                            InitialFilter = actionParams[5],
                            CustomDataId = actionParams[6]
                        }
                    };

                    // Unlike OpenSynoRio, the context travels as the message argument and is not
                    // stored.
                    MessagingCenter.Send<INotificationService, NotificationIAMContext>(this, "OpenIAM", notificationIAMContext);
                }

                // Runs for any non-blank click name, whether or not it matched OpenMap.
                OneSignal.Current.ClearAndroidOneSignalNotifications();
            }
        }
    }
}
