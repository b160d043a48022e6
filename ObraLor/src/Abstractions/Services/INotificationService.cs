/*
 * Contract for registering for push notifications and location, and for adding or removing
 * subscriptions for favourites, a virtual card and virtual card points providers, singly or in
 * batches.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObraLor.Models;

namespace ObraLor.Abstractions.Services
{
    public interface INotificationService
    {
        void RegisterForPushNotifications();
        void RegisterForLocation();
        Task AddFavSubscription(string id);
        Task AddFavSubscriptions(IList<string> ids);
        void Init();
        Task RemoveFavSubscription(string id);
        Task RemoveFavSubscriptions(IList<string> ids);
        Task AddVirtualCardSubscription(string cardId);
        /// <summary>
        /// Takes no card id, unlike AddVirtualCardSubscription.
        /// </summary>
        Task RemoveVirtualCardSubscription();
        Task AddVirtualCardPointsProviderSubscription(string providerId);
        Task RemoveVirtualCardPointsProviderSubscription(string providerId);
        Task RemoveVirtualCardPointsProviderSubscriptions(IList<string> ids);
        /// <summary>
        /// Receives the providers as a dictionary from string key to Points, unlike the batch
        /// methods that take lists of ids.
        /// </summary>
        Task RefreshVirtualCardPointsProviderSubscriptions(Dictionary<string, Points> pointsProviders);
    }
}
