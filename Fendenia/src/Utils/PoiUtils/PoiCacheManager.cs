/*
 * Keeps the locally stored points of interest, icons and bins in step with the server.
 * UpdateIfExpired lets only one caller run at a time; it starts a POI request, with itself as
 * callback, when the cached data has expired and the connector status is on, and otherwise it
 * broadcasts "PoisNotUpdated". OnApiCallComplete saves the response on a background task and
 * records the update date only if every save succeeded, reporting progress through Messaging.
 * Clear cancels the request and wipes the stored data and the update date.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Services;

namespace Fendenia.Utils.PoiUtils
{
    public class PoiCacheManager : Fendenia.Api.IApiCallback
    {
        private const string TAG = "PoiCacheManager";

        /// <summary>
        /// Lazily created singleton; the lock on the type stops two threads from each creating an
        /// instance.
        /// </summary>
        private static PoiCacheManager manager;

        public static PoiCacheManager GetInstance()
        {
            lock (typeof(PoiCacheManager))
            {
                if (manager == null)
                {
                    manager = new PoiCacheManager();
                }

                return manager;
            }
        }

        private static readonly object syncObject = new object();

        public void UpdateIfExpired()
        {
            // TryEnter does not wait, so a caller arriving while another check holds the lock
            // returns at once and sends no message.
            if (Monitor.TryEnter(syncObject))
            {
                try
                {
                    ApiPoisInput req = new ApiPoisInput();
                    // Returns before checking expiry when the request object reports that a
                    // request is already in flight.
                    if (req.IsExecuting())
                    {
                        return;
                    }

                    bool connectorStatus = PrefsHelper.GetConnectorStatus();
                    // For a bool, connectorStatus != false means true. When either condition
                    // fails, the else branch sends "PoisNotUpdated".
                    if (PrefsHelper.HasPOIsCacheExpired() && connectorStatus != false)
                    {
                        if (req == null)
                        {
                            req = new ApiPoisInput();
                        }

                        if (req.IsExecuting())
                        {
                            return;
                        }

                        // Without a stored municipality, the request keeps whatever position
                        // ApiPoisInput starts with.
                        RlmMunicipality municipality = RlmMunicipality.GetMunicipality();
                        if (municipality != null)
                        {
                            req.userPosition.lat = municipality.centerLat;
                            req.userPosition.lon = municipality.centerLon;
                        }

                        // A false return is only logged and no message is sent, so listeners hear
                        // nothing about this attempt.
                        if (!req.Execute<ApiPoisOutput>(this))
                        {
                            Logger.Log(Logger.LogSeverity.ERROR, TAG,
                                "UpdatePois",
                                "Execute nok...");
                        }
                    }
                    else
                    {
                        Messaging.SendMessage("PoisNotUpdated");
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Log(Logger.LogSeverity.ERROR, TAG,
                        "UpdatePois",
                        e.ToString());

                    FirebaseExceptionLogger.LogException(e);
                }
                finally
                {
                    // This also runs on the early returns inside the try, so the lock is released
                    // on every path.
                    Monitor.Exit(syncObject);
                }
            }
        }

        public void Cancel()
        {
            ApiPoisInput req = new ApiPoisInput();
            req.Cancel();
        }

        public void Clear()
        {
            Cancel();

            RlmPoi.Clear();
            RlmPoiIcon.Clear();
            PrefsHelper.ClearPOIsUpdateDate();
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // Failures are logged, and the method returns without sending a message or touching
            // the update date.
            if (result != HttpStatusCode.OK)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG,
                    "OnApiCallComplete",
                    "http error : " + result.ToString());
                return;
            }

            if (output == null)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG,
                    "OnApiCallComplete",
                    "output is null");
                return;
            }

            ApiPoisOutput data = (ApiPoisOutput)output;

            // Saving happens off the callback thread. The task is not awaited, so this method
            // returns before the data is stored.
            Task.Run(() =>
            {
                Messaging.SendMessage("PoisUpdating");

                if (SavePoiData(data))
                {
                    PrefsHelper.SetPOIsUpdateDate();

                    Messaging.SendMessage("PoisUpdated");
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves bins, then icons, then POIs, and stops at the first failure. The bins status is
        /// set true as soon as the bins are saved, even if a later step fails, while the caller
        /// records the update date only when all three saves succeed.
        /// </summary>
        private bool SavePoiData(ApiPoisOutput data)
        {
            if (RlmBin.SaveBins(data.vBins))
            {
                PrefsHelper.SetBinsStatus(true);
            }
            else
            {
                return false;
            }

            if (!RlmPoiIcon.SavePoiIcons(data.markerIcons))
            {
                return false;
            }

            return RlmPoi.SavePois(data.pois);
        }
    }
}
