/*
 * Manual harness that times one near-municipalities request. The test method starts a shared
 * stopwatch, builds the input with device and app details and a fixed position, and fires Execute
 * without awaiting it. OnApiCallComplete later stops the watch and logs the elapsed time, then any
 * HTTP error, a null output, or the output type.
 */
using System;
using System.Diagnostics;
using System.Net;

using Xamarin.Forms;

using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Utils;

namespace Fendenia.Api.Test
{
    public class ApiTester : IApiCallback
    {
        private const string TAG = "ApiTester";
        /// <summary>
        /// The stopwatch is static and never reset: Stop only pauses it, so repeated tests
        /// accumulate elapsed time.
        /// </summary>
        private static Stopwatch stopwatch = new Stopwatch();

        public void Test_getnearmunicipalities()
        {
            stopwatch.Start();

            // Nested initializers such as deviceInfo = { ... } set properties on objects that
            // already exist, so those members must be non-null after construction.
            ApiNearMunicipalitiesInput apiInput = new ApiNearMunicipalitiesInput{
                deviceInfo = { platform = SysUtils.platform, platformVersion = SysUtils.platformVersion, deviceUid = SysUtils.deviceUid },
                fendeniaInfo = { appVersion = SysUtils.appVersion, appBuildNumber = SysUtils.appBuildNumber, municipalityId = 0, connectorTemplateId = 0, lang = "IT", msgHubRegId = "", idUtenza = "" },
                userPosition = { lat = 44.665732, lon = 9.286929, acc = 10}
            };

            // The query coordinates are copied from the user position, so both always match.
            apiInput.lat = apiInput.userPosition.lat;
            apiInput.lon = apiInput.userPosition.lon;

            Logger.Log(Logger.LogSeverity.INFO, TAG, "Test_getnearmunicipalities", "exec");
            // Execute is not awaited, so "done" is logged before any reply arrives.
            apiInput.Execute<ApiNearMunicipalitiesOutput>(this);
            Logger.Log(Logger.LogSeverity.INFO, TAG, "Test_getnearmunicipalities", "done");
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;

            // Format and display the TimeSpan value.
            string elapsedTime = String.Format("{0:000}", ts.TotalSeconds);

            Logger.Log(Logger.LogSeverity.INFO, TAG, "OnApiCallComplete", "elapsed : " + elapsedTime);

            if (result != HttpStatusCode.OK)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallComplete", "http error : " + result.ToString());
                return;
            }

            if (output == null)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallComplete", "output is null");
                return;
            }

            // An exact type comparison, so a subclass of ApiNearMunicipalitiesOutput would not be
            // logged.
            if (output.GetType() == typeof(ApiNearMunicipalitiesOutput))
            {
                Logger.Log(Logger.LogSeverity.INFO, TAG, "OnApiCallComplete", "output is of type : " + output.GetType()?.ToString());
            }
        }
    }
}
