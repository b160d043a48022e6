/*
 * Contract for virtual card operations: checking whether the service is disabled, fetching or
 * creating a card, adding or removing a points provider, and redeeming points. Most operations
 * accept optional callbacks for an unavailable service, a failure that carries a custom error
 * message, and a general failure, each defaulting to null.
 */
using System;
using System.Threading.Tasks;
using ObraLor.DTOs;
using ObraLor.Models;

namespace ObraLor.Abstractions.Services
{
    public interface IVirtualCardService
    {
        Task<bool> IsVirtualCardServiceDisable();

        Task<VirtualCard> GetVirtualCard(string cardId, string accessToken, Action serviceFailed = null);

        Task<VirtualCard> CreateVirtualCard(
            VirtualCardItem item,
            Action serviceNotAvailableAction = null,
            Action<string> serviceFailedCustomErrorAction = null,
            Action serviceFailed = null);

        Task<bool> AddPointsProvider(string username, string password,
            VirtualCardAddRemovePointsProviderItem item,
            Action serviceNotAvailableAction = null,
            Action<string> serviceFailedCustomErrorAction = null,
            Action serviceFailed = null);
        /// <summary>
        /// Takes the same arguments as AddPointsProvider: the username, the password and the item.
        /// </summary>
        Task<bool> RemovePointsProvider(string username, string password,
            VirtualCardAddRemovePointsProviderItem item,
            Action serviceNotAvailableAction = null,
            Action<string> serviceFailedCustomErrorAction = null,
            Action serviceFailed = null);

        /// <summary>
        /// Unlike the other operations here, this one takes an explicit request URL and returns a
        /// VirtualCardServiceResult.
        /// </summary>
        Task<VirtualCardServiceResult> RedeemPoints(string requestUrl, string username, string password, VirtualCardRedeemPointsItem item,
            Action serviceNotAvailableAction = null,
            Action<string> serviceFailedCustomErrorAction = null,
            Action serviceFailed = null);
    }
}
