/*
 * Drives the sync of the chosen municipality through one shared instance. Start does nothing until
 * localization is done and a municipality is stored. It then requests the connector if the
 * connector was never synced or has expired, and otherwise asks CommunicationsDownload for
 * communications once those have expired. connectorInput limits this to one connector call at a
 * time, and Stop cancels that call and clears running so a late reply is dropped. SaveConnector
 * spreads a good reply over bins, calendar, generics, communications, web services, customer and
 * preferences, then announces the changes with messages.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Utils;
using Xamarin.Forms;

namespace Fendenia.Services
{
    /// <summary>
    /// Keeps the local data of the chosen municipality in step with the server: downloads the
    /// connector (getconnectornew) when it is not synced or has expired, otherwise refreshes the
    /// communications once they have expired.
    /// </summary>
    public class DataUpdater : IApiCallback
    {
        private const string TAG = "DataUpdater";

        private static DataUpdater instance;
        private static readonly object instanceLock = new object();

        /// <summary>
        /// The connector call in flight, or null when there is none. Start checks it to avoid a
        /// second request, and OnApiCallComplete accepts only the reply of this exact object.
        /// </summary>
        private ApiConnectorNewInput connectorInput;
        /// <summary>
        /// Start sets it to true even when it returns early, and Stop sets it to false. Any reply
        /// that arrives while it is false is ignored.
        /// </summary>
        private bool running;

        public static DataUpdater GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new DataUpdater();
                }
                return instance;
            }
        }

        public void Start()
        {
            running = true;
            RlmMunicipality municipality = RlmMunicipality.GetMunicipality();
            if (!PrefsHelper.GetLocalizationStatus() || municipality == null)
                return;

            if (!PrefsHelper.GetConnectorStatus() || PrefsHelper.HasConnectorExpired())
            {
                // A connector call is already running, so Start returns without starting another
                // or checking communications.
                if (connectorInput != null)
                    return;
                connectorInput = new ApiConnectorNewInput();
                connectorInput.municipalityId = municipality.municipalityId;
                connectorInput.Execute<ApiConnectorOutputNew>(this);
            }
            else if (PrefsHelper.HaveCommunicationsExpired())
            {
                CommunicationsDownload.GetInstance().Download();
            }
        }

        public void Stop()
        {
            running = false;
            // Cancellation is requested and the reference is dropped. If the cancelled call still
            // reports back, the reference check discards its reply.
            connectorInput?.Cancel();
            connectorInput = null;
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // A call cancelled by Stop, or replaced since, is not saved.
            if (!running || input != connectorInput)
                return;
            // Cleared before the result is checked, so after a failed call the next Start can
            // retry.
            connectorInput = null;

            if (result != HttpStatusCode.OK || !(output is ApiConnectorOutputNew connector))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallComplete", "http error : " + result.ToString());
                return;
            }
            SaveConnector(connector);
        }

        private void SaveConnector(ApiConnectorOutputNew connector)
        {
            // When the server asks to relocalize, only the localization flag is cleared and
            // nothing is saved. Start then returns early until localization is done again.
            if (connector.forceRelocalize)
            {
                // Municipality configuration changed server side
                PrefsHelper.SetLocalizationStatus(false);
                return;
            }

            // A missing bin list is saved as an empty list. Each status flag is set only when its
            // own save succeeds, and a failed save does not stop the steps after it.
            if (RlmBin.SaveBins(connector.vBins ?? new List<ApiVirtualBin>()))
                PrefsHelper.SetBinsStatus(true);
            if (RlmCalendarEntry.SaveCalendar(connector.calendar))
                PrefsHelper.SetCalendarStatus(true);

            // Follows the same rule as communications: with 10 stored and 12 received, the
            // generics are saved and then 12 is stored. A received value of 10 or lower skips the
            // save.
            if ((ulong)PrefsHelper.GetGenericsRowversion() < connector.genericsMaxRowversion
                && RlmGenericNew.SaveGenerics(connector.generics))
            {
                PrefsHelper.SetGenericsRowversion((long)connector.genericsMaxRowversion);
            }

            // Reuses CommunicationsDownload.Save, so these communications follow the same row
            // version rule and also stamp the communications update date.
            CommunicationsDownload.Save(connector.communicationsMaxRowversion, connector.communications);

            PrefsHelper.SetWebviewServicesActivationPage(connector.webviewServicesActivationPage);
            if (RlmWebviewService.SaveWebviewServices(connector.webviewServices ?? new List<ApiWebviewService>()))
                PrefsHelper.SetServicesUpdateDate();

            RlmCustomer.SaveCustomer(connector.customerId, connector.customerName, connector.areaLogoUrl);
            // A blank sub-area name leaves the stored one unchanged.
            if (!string.IsNullOrWhiteSpace(connector.subAreaName))
                RlmMunicipality.SaveSubAreaName(connector.subAreaName);
            PrefsHelper.SetShowAdv(connector.showPub);

            // Set after all the saves whatever their results, so Start treats the connector as
            // synced from this point.
            PrefsHelper.SetConnectorStatus(true);
            PrefsHelper.SetConnectorUpdateDate();

            // Alarms are rescheduled after the calendar has been saved. The null-conditional skips
            // this when no ICalendarAlarmUtils implementation is registered.
            if (PrefsHelper.GetCalendarAlarmsEnabled())
                DependencyService.Get<ICalendarAlarmUtils>()?.ScheduleAllAlarms();

            // The messages go out only after every save above has finished.
            Messaging.SendMessage("GenericsUpdated");
            Messaging.SendMessage("CommunicationsUpdated");
            Messaging.SendMessage("WebviewServicesUpdated");
            Messaging.SendMessage("CustomerUpdated");
        }
    }
}
