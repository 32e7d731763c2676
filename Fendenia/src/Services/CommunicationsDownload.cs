/*
 * Fetches communications for the chosen municipality through one shared instance. Download sends
 * the stored row version, and the reply arrives in OnApiCallComplete, which saves it and
 * broadcasts CommunicationsUpdated. DataUpdater also calls Save with the communications that come
 * inside the connector, so both paths follow the same row version rule. No request is made while
 * no municipality is stored.
 */
using System.Collections.Generic;
using System.Net;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Utils;

namespace Fendenia.Services
{
    /// <summary>
    /// Downloads the communications newer than the stored row version (getcommunications).
    /// </summary>
    public class CommunicationsDownload : IApiCallback
    {
        private const string TAG = "CommunicationsDownload";

        private static CommunicationsDownload instance;
        private static readonly object instanceLock = new object();

        public static CommunicationsDownload GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new CommunicationsDownload();
                }
                return instance;
            }
        }

        public void Download()
        {
            if (RlmMunicipality.GetMunicipality() == null)
                return;
            ApiCommunicationsInput input = new ApiCommunicationsInput();
            // The row version is stored as a signed long and cast to ulong for the request. After
            // DeleteCommunications it is 0, the lowest value that can be sent.
            input.localMaxRowversion = (ulong)PrefsHelper.GetCommunicationsRowversion();
            input.Execute<ApiCommunicationsOutput>(this);
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // A non-OK status or an unexpected output type is only logged. Nothing is saved and no
            // message is sent, so the next call sends the old row version again.
            if (result != HttpStatusCode.OK || !(output is ApiCommunicationsOutput comms))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallComplete", "http error : " + result.ToString());
                return;
            }
            Save(comms.maxRowversion, comms.communications);
            // Sent even when Save stored nothing, for example when the reply's row version was not
            // newer.
            Messaging.SendMessage("CommunicationsUpdated");
        }

        /// <summary>
        /// Stores communications newer than the stored row version (equal or older: nothing) and
        /// stamps the update time.
        /// </summary>
        internal static void Save(ulong maxRowversion, List<ApiCommunication> communications)
        {
            // With a stored version of 40 and a reply of 45, the batch is saved and then 45 is
            // stored. A reply of 40 or lower writes nothing. If the save fails, the version stays
            // at 40.
            if ((ulong)PrefsHelper.GetCommunicationsRowversion() < maxRowversion
                && RlmCommunication.SaveCommunications(communications))
            {
                PrefsHelper.SetCommunicationsRowversion((long)maxRowversion);
            }
            // The update date is stamped in every case, even when nothing was newer or the save
            // failed.
            PrefsHelper.SetCommunicationsUpdateDate();
        }
    }
}
