/*
 * Declares the app's logging contract: it inherits every member of the shared RenraLin logging
 * interface and adds void event methods, each taking the item, navigation context or ids that the
 * event concerns. No method returns a value, so callers get nothing back from logging an event.
 */
using ObraLor.DTOs;
using ObraLor.Models;

namespace ObraLor.Abstractions.Services
{
    /// <summary>
    /// App-level analytics events on top of the shared logging service.
    /// </summary>
    public interface ILoggingService : RenraLin.Logging.Abstractions.ILoggingService
    {
        /// <summary>
        /// Takes the whole navigation context instead of an item, unlike the SynoRio item events
        /// that follow.
        /// </summary>
        void LogSelectionEvent(SynoRioNavigationContext synoRioNavigationContext);
        void LogNewSynoRioEvent(SynoRioItem synoRioItem);
        void LogSeeSynoRioDetailsEvent(SynoRioItem item);
        void LogVisitUrlEvent(SynoRioItem item);
        void LogNavigationEvent(SynoRioItem item);
        void LogCallEvent(SynoRioItem item);
        void LogBannerItemClickedEvent(SynoRioBannerItem item);
        /// <summary>
        /// Displays and clicks of banner items are separate events with the same parameter type.
        /// </summary>
        void LogBannerItemDisplayedEvent(SynoRioBannerItem item);
        /// <summary>
        /// The navigation context is optional and adds where the result was computed.
        /// </summary>
        void LogCO2CalculatorCalculateEvent(string result, SynoRioNavigationContext synoRioNavigationContext = null);
        /// <summary>
        /// Mirrors the calculate event; callers that omit the context pass null.
        /// </summary>
        void LogCO2CalculatorShareEvent(string result, SynoRioNavigationContext synoRioNavigationContext = null);
        void LogUseWasteTypeRecognition(WasteTypeRecognitionResult wasteTypeRecognitionResult);
        void LogSeeWastePickupManagerDetailsEvent(WastePickupManager item);
        void LogWastePickupManagerCallEvent(WastePickupManager item);
        void LogWastePickupManagerVisitUrlEvent(WastePickupManager item);
        void LogRedeemPointsSucceededEvent(VirtualCardRedeemPointsItem item);
        /// <summary>
        /// Identifies the card and provider by two strings rather than an item; the history and map
        /// events below use the same pair.
        /// </summary>
        void LogPointsRankingVisitUrlEvent(string cardId, string providerId);
        void LogPointsProviderAddedEvent(VirtualCardAddRemovePointsProviderItem item);
        void LogPointsProviderRemovedEvent(VirtualCardAddRemovePointsProviderItem item);
        /// <summary>
        /// Creation is logged with the card id alone.
        /// </summary>
        void LogVirtualCardCreatedEvent(string cardId);
        /// <summary>
        /// Takes only the alert id, not the whole item.
        /// </summary>
        void LogWarningAlertSentEvent(string id);
        void LogWastePickupManagerEmailEvent(WastePickupManager item);
        void LogEmailEvent(SynoRioItem item);
        void LogShareSynoRioEvent(SynoRioItem item);
        void LogShareWastePickupManager(WastePickupManager item);
        void LogPointsHistoryVisitUrlEvent(string cardId, string providerId);
        void LogSeeMapEvent(string cardId, string providerId);
        void LogPointsAssignmentEvent(PointsAssignmentEventItem item);
        /// <summary>
        /// Like the alert event, notification and verification events take only a string id.
        /// </summary>
        void LogNotificationOpenedEvent(string id);
        void LogVerificationSystemSentEvent(string id);
    }
}
