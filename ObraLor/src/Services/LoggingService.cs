/*
 * Sends app analytics events and error reports to App Center. Each typed Log...Event method checks
 * its input, picks a fixed event name from the constants, and passes either a model's GetLogItem()
 * result to LogEventForObject or a small dictionary of ids straight to LogEvent. LogEventForObject
 * turns an object into string properties by reflection, merges any extra properties over them, and
 * then calls LogEvent, which hands the name and properties to Analytics.TrackEvent. Exceptions go
 * through LogException to Crashes.TrackError, except while a debugger is attached. The class keeps
 * no fields of its own, only constants.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Models;
using RenraLin.Logging;
using RenraLin.Logging.Abstractions;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace ObraLor.Services
{

    /// <summary>
    /// Implements the app's logging interface on top of the RenraLin base logger, overriding its
    /// event and exception entry points so both reach App Center.
    /// </summary>
    public class LoggingService : BaseLoggingService, ObraLor.Abstractions.Services.ILoggingService
    {
        #region Constants
        /// <summary>
        /// These strings are sent to Analytics as the event names, so changing one changes the name
        /// under which that event is recorded.
        /// </summary>
        const string SELECTION_EVENT = "Selection";
        const string NEWSYNORIO_EVENT = "NewSynoRio";
        const string VISITURL_EVENT = "VisitUrl";
        const string SEESYNORIODETAILS_EVENT = "SeeSynoRioDetails";
        const string NAVIGATE_EVENT = "Navigate";
        const string SHARESYNORIO_EVENT = "ShareSynoRio";
        const string SHAREWASTEPICKUP_EVENT = "ShareWastePickup";
        const string BANNERITEMCLICKED_EVENT = "BannerItemClicked";
        const string BANNERITEMDISPLAYED_EVENT = "BannerItemDisplayed";
        const string CO2CALCULATORCALCULATE_EVENT = "CO2CalculatorCalculate";
        const string CO2CALCULATORSHARE_EVENT = "CO2CalculatorShare";
        const string CALL_EVENT = "Call";
        const string EMAIL_EVENT = "Email";
        const string USEWASTETYPERECOGNITION_EVENT = "UseWasteTypeRecognition";
        const string SEEWASTEPICKUPDETAILS_EVENT = "SeeWastePickupDetails";
        const string WASTEPICKUP_CALL_EVENT = "WastePickupCall";
        const string WASTEPICKUP_EMAIL_EVENT = "WasteEmailCall";
        const string WASTEPICKUP_VISITURL_EVENT = "WastePickupVisitUrl";
        const string REDEEMPOINTSSUCCEEDED_EVENT = "RedeemPointsSucceeded";
        const string POINTSRANKINGVISITURL_EVENT = "PointsRankingVisitUrl";
        const string POINTSHISTORYVISITURL_EVENT = "PointsHistoryVisitUrl";
        const string SEEMAP_EVENT = "SeeMap";
        const string POINTSPROVIDERADDED_EVENT = "PointsProviderAdded";
        const string POINTSPROVIDERREMOVED_EVENT = "PointsProviderRemoved";
        const string VIRTUALCARDCREATED_EVENT = "VirtualCardCreated";
        const string WARNINGALERTSENT_EVENT = "WarningAlertSent";
        const string VERIFICATIONSYSTEMSENT_EVENT = "VerificationSystemSent";
        const string POINTSASSIGNMENT_EVENT = "PointsAssignment";
        const string POINTSASSIGNMENTDETAIL_EVENT = "PointsAssignmentDetail";
        const string NOTIFICATIONOPENED_EVENT = "NotificationOpened";

        /// <summary>
        /// Keys for the properties attached to the id-based events and the CO2 calculator events.
        /// </summary>
        const string CO2CALCULATOR_RESULT_EVENTPARAM = "Result";
        const string CARDID_EVENTPARAM = "CarId";
        const string PROVIDERID_EVENTPARAM = "ProviderId";
        const string ID_EVENTPARAM = "Id";

        #endregion

        #region Constructors

        public LoggingService() : base(null)
        {
        }

        #endregion

        #region Override

        /// <summary>
        /// Every event in this class ends here; null properties send the event by name alone.
        /// </summary>
        public override void LogEvent(string name, IDictionary<string, string> properties = null)
        {
            Analytics.TrackEvent(name, properties);
        }

        /// <summary>
        /// Flattens any object into event properties: each public property becomes a key holding
        /// its value's ToString(), or null when the value is null. Entries in additionalProperties
        /// then overwrite or extend these, so an item with Id = 5 and Name = "a" plus extra { Name:
        /// "b" } gives { Id: "5", Name: "b" }.
        /// </summary>
        public void LogEventForObject(
            string name, 
            object item, 
            IDictionary<string, string> additionalProperties = null)
        {
            if (item != null)
            {
                var t = item.GetType();
                // Reflection reads the runtime type, so a subclass passed as item contributes its
                // own extra properties too.
                var properties = t.GetProperties().ToDictionary(ks => ks.Name, es => es.GetValue(item)?.ToString());
                if (additionalProperties != null && additionalProperties.Any())
                {
                    // Assigning by key rather than calling Add lets an extra entry replace a
                    // reflected property of the same name without throwing.
                    additionalProperties.ToList().ForEach(e => properties[e.Key] = e.Value);
                }
                LogEvent(name, properties);
            }
            else
            {
                // With no object, only the extra properties are sent; if those are null or empty
                // as well, no event is logged at all.
                if (additionalProperties != null && additionalProperties.Any())
                {
                    LogEvent(name, additionalProperties);
                }
            }
        }

        /// <summary>
        /// A null exception is ignored. While a debugger is attached nothing is sent to Crashes, so
        /// debugging sessions add no reports; otherwise the error is reported with the given
        /// properties.
        /// </summary>
        public override void LogException(Exception exception, IDictionary<string, string> properties = null)
        {
            if (exception != null)
            {
                if (Debugger.IsAttached)
                {
                    if (properties != null)
                    {
                        foreach (KeyValuePair<string, string> entry in properties)
                        {
                        }
                    }
                }
                else
                {
                    Crashes.TrackError(exception, properties);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each typed method below drops a null argument silently and otherwise logs the object
        /// returned by its GetLogItem(), whose public properties become the event's properties.
        /// </summary>
        public void LogSelectionEvent(SynoRioNavigationContext synoRioNavigationContext)
        {
            if (synoRioNavigationContext != null)
            {
                LogEventForObject(SELECTION_EVENT, synoRioNavigationContext.GetLogItem());
            }
        }

        public void LogNewSynoRioEvent(SynoRioItem item)
        {
            if (item != null)
            {
                LogEventForObject(NEWSYNORIO_EVENT, item.GetLogItem());
            }
        }

        public void LogSeeSynoRioDetailsEvent(SynoRioItem item)
        {
            if (item != null)
            {
                LogEventForObject(SEESYNORIODETAILS_EVENT, item.GetLogItem());
            }
        }

        public void LogVisitUrlEvent(SynoRioItem item)
        {
            if (item != null)
            {
                LogEventForObject(VISITURL_EVENT, item.GetLogItem());
            }
        }

        public void LogNavigationEvent(SynoRioItem item)
        {
            if (item != null)
            {
                LogEventForObject(NAVIGATE_EVENT, item.GetLogItem());
            }
        }

        public void LogShareSynoRioEvent(SynoRioItem item)
        {
            if (item != null)
            {
                LogEventForObject(SHARESYNORIO_EVENT, item.GetLogItem());
            }
        }

        public void LogShareWastePickupManager(WastePickupManager item)
        {
            if (item != null)
            {
                LogEventForObject(SHAREWASTEPICKUP_EVENT, item.GetLogItem());
            }
        }

        public void LogCallEvent(SynoRioItem item)
        {
            if (item != null)
            {
                LogEventForObject(CALL_EVENT, item.GetLogItem());
            }
        }

        public void LogEmailEvent(SynoRioItem item)
        {
            if (item != null)
            {
                LogEventForObject(EMAIL_EVENT, item.GetLogItem());
            }
        }

        public void LogBannerItemClickedEvent(SynoRioBannerItem item)
        {
            if (item != null)
            {
                LogEventForObject(BANNERITEMCLICKED_EVENT, item.GetLogItem());
            }
        }

        public void LogBannerItemDisplayedEvent(SynoRioBannerItem item)
        {
            if (item != null)
            {
                LogEventForObject(BANNERITEMDISPLAYED_EVENT, item.GetLogItem());
            }
        }

        /// <summary>
        /// The result is required and is sent under the Result key; the navigation context is
        /// optional. With result "12.5" and no context, LogEventForObject gets a null item and
        /// sends only { Result: "12.5" }; with a context, its log item's properties are sent with
        /// Result added or overriding.
        /// </summary>
        public void LogCO2CalculatorCalculateEvent(string result, SynoRioNavigationContext synoRioNavigationContext = null)
        {
            if (result != null)
            {
                LogEventForObject(CO2CALCULATORCALCULATE_EVENT, synoRioNavigationContext?.GetLogItem(), new Dictionary<string, string> { { CO2CALCULATOR_RESULT_EVENTPARAM, result } });
            }
        }

        /// <summary>
        /// Same shape as the calculate event under the share event name; a null result logs
        /// nothing.
        /// </summary>
        public void LogCO2CalculatorShareEvent(string result, SynoRioNavigationContext synoRioNavigationContext = null)
        {
            if (result != null)
            {
                LogEventForObject(CO2CALCULATORSHARE_EVENT, synoRioNavigationContext?.GetLogItem(), new Dictionary<string, string> { { CO2CALCULATOR_RESULT_EVENTPARAM, result } });
            }
        }

        public void LogUseWasteTypeRecognition(WasteTypeRecognitionResult wasteTypeRecognitionResult)
        {
            if (wasteTypeRecognitionResult != null)
            {
                LogEventForObject(USEWASTETYPERECOGNITION_EVENT, wasteTypeRecognitionResult.GetLogItem());
            }
        }

        public void LogSeeWastePickupManagerDetailsEvent(WastePickupManager item)
        {
            if (item != null)
            {
                LogEventForObject(SEEWASTEPICKUPDETAILS_EVENT, item.GetLogItem());
            }
        }

        public void LogWastePickupManagerCallEvent(WastePickupManager item)
        {
            if (item != null)
            {
                LogEventForObject(WASTEPICKUP_CALL_EVENT, item.GetLogItem());
            }
        }

        public void LogWastePickupManagerEmailEvent(WastePickupManager item)
        {
            if (item != null)
            {
                LogEventForObject(WASTEPICKUP_EMAIL_EVENT, item.GetLogItem());
            }
        }

        public void LogWastePickupManagerVisitUrlEvent(WastePickupManager item)
        {
            if (item != null)
            {
                LogEventForObject(WASTEPICKUP_VISITURL_EVENT, item.GetLogItem());
            }
        }

        public void LogRedeemPointsSucceededEvent(VirtualCardRedeemPointsItem item)
        {
            if (item != null)
            {
                LogEventForObject(REDEEMPOINTSSUCCEEDED_EVENT, item.GetLogItem());
            }
        }

        /// <summary>
        /// Both ids are sent under fixed keys without checks, so a null id travels as a null
        /// property value.
        /// </summary>
        public void LogPointsRankingVisitUrlEvent(string cardId, string providerId)
        {
            LogEvent(POINTSRANKINGVISITURL_EVENT, new Dictionary<string, string> { { CARDID_EVENTPARAM, cardId }, { PROVIDERID_EVENTPARAM, providerId } });
        }

        public void LogPointsHistoryVisitUrlEvent(string cardId, string providerId)
        {
            LogEvent(POINTSHISTORYVISITURL_EVENT, new Dictionary<string, string> { { CARDID_EVENTPARAM, cardId }, { PROVIDERID_EVENTPARAM, providerId } });
        }

        public void LogSeeMapEvent(string cardId, string providerId)
        {
            LogEvent(SEEMAP_EVENT, new Dictionary<string, string> { { CARDID_EVENTPARAM, cardId }, { PROVIDERID_EVENTPARAM, providerId } });
        }

        public void LogPointsProviderAddedEvent(VirtualCardAddRemovePointsProviderItem item)
        {
            if (item != null)
            {
                LogEventForObject(POINTSPROVIDERADDED_EVENT, item.GetLogItem());
            }
        }

        public void LogPointsProviderRemovedEvent(VirtualCardAddRemovePointsProviderItem item)
        {
            if (item != null)
            {
                LogEventForObject(POINTSPROVIDERREMOVED_EVENT, item.GetLogItem());
            }
        }

        /// <summary>
        /// These single-id events are sent even when the id is null, unlike the notification event
        /// below.
        /// </summary>
        public void LogVirtualCardCreatedEvent(string cardId)
        {
            LogEvent(VIRTUALCARDCREATED_EVENT, new Dictionary<string, string> { { CARDID_EVENTPARAM, cardId } });
        }

        public void LogWarningAlertSentEvent(string id)
        {
            LogEvent(WARNINGALERTSENT_EVENT, new Dictionary<string, string> { { ID_EVENTPARAM, id } });
        }

        public void LogVerificationSystemSentEvent(string id)
        {
            LogEvent(VERIFICATIONSYSTEMSENT_EVENT, new Dictionary<string, string> { { ID_EVENTPARAM, id } });
        }

        public void LogNotificationOpenedEvent(string id)
        {
            // A null id skips the event here.
            if (id != null)
            {
                LogEvent(NOTIFICATIONOPENED_EVENT, new Dictionary<string, string> { { ID_EVENTPARAM, id } });
            }
        }

        /// <summary>
        /// Logs one summary event for the assignment, then one detail event per entry in
        /// PointsAssignmentDetailEventItems. Detail entries are passed as they are rather than
        /// through GetLogItem(), so their own public properties form each detail event.
        /// </summary>
        public void LogPointsAssignmentEvent(PointsAssignmentEventItem item)
        {
            LogEventForObject(POINTSASSIGNMENT_EVENT, item.GetLogItem());
            // Comparing with true treats a null list the same as an empty one: only the summary
            // event is logged.
            if (item.PointsAssignmentDetailEventItems?.Any() == true)
            {
                foreach (var pointsAssignmentDetail in item.PointsAssignmentDetailEventItems)
                {
                    LogEventForObject(POINTSASSIGNMENTDETAIL_EVENT, pointsAssignmentDetail);
                }
            }
        }

        #endregion
    }
}
