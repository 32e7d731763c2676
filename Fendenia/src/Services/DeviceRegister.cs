/*
 * Sends the stored push token to the server through one shared instance and keeps the hub
 * registration id it returns. Register does nothing while no token is stored. The reply arrives in
 * OnApiCallComplete, which saves the id on success and only logs on failure, leaving any earlier
 * id in place.
 */
using System.Net;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Pref;
using Fendenia.Utils;

namespace Fendenia.Services
{
    /// <summary>
    /// Registers the push token with the server (registerdevice) and stores the hub id it returns.
    /// </summary>
    public class DeviceRegister : IApiCallback
    {
        private const string TAG = "DeviceRegister";

        private static DeviceRegister instance;
        private static readonly object instanceLock = new object();

        public static DeviceRegister GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new DeviceRegister();
                }
                return instance;
            }
        }

        public void Register()
        {
            string gcmId = PrefsHelper.GetRegistrationGcmId();
            // A null, empty or whitespace token means there is nothing to register, so no request
            // is made.
            if (string.IsNullOrWhiteSpace(gcmId))
                return;
            ApiRegisterDeviceInput input = new ApiRegisterDeviceInput();
            input.gcmId = gcmId;
            input.Execute<ApiRegisterDeviceOutput>(this);
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            if (result != HttpStatusCode.OK || !(output is ApiRegisterDeviceOutput reg))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallComplete", "http error : " + result.ToString());
                return;
            }
            // The id is stored exactly as it arrives in the reply, replacing any earlier one.
            PrefsHelper.SetRegistrationHubId(reg.msgHubRegId);
        }
    }
}
