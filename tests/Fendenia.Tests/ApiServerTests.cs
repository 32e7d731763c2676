using System;
using System.Linq;
using System.Net;
using System.Threading;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Services;
using Xunit;

namespace Fendenia.Tests
{
    /// <summary>
    /// The app's own Api classes and data updater against the server replacement, in the app's
    /// process (MainActivity started, so answers come back on its main loop).
    /// </summary>
    public class ApiServerTests
    {
        private class Callback : IApiCallback
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public HttpStatusCode Status;
            public ApiOutput Output;

            public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
            {
                Status = result;
                Output = output;
                Done.Set();
            }
        }

        public ApiServerTests()
        {
            Assert.NotNull(AndroidHead.Activity);
            Environment.SetEnvironmentVariable("FENDENIA_API_URL", PhoneRun.ServerUrl);
        }

        private static ApiProductNewOutput Product(string barcode)
        {
            var cb = new Callback();
            Assert.True(new ApiProductNewInput { barcode = barcode }.Execute<ApiProductNewOutput>(cb));
            Assert.True(cb.Done.Wait(TimeSpan.FromSeconds(60)));
            Assert.Equal(HttpStatusCode.OK, cb.Status);
            return (ApiProductNewOutput)cb.Output;
        }

        [Fact]
        public void BarcodeLookupReturnsThePartsAndUnknownBarcodeTheNotFoundType()
        {
            ApiProductNewOutput known = Product("8001234500016");
            Assert.Equal(3, known.parts.Count);
            Assert.All(known.parts, p => Assert.Contains(known.vBins, b => b.id == p.vBinId));

            ApiProductNewOutput unknown = Product("8009999999991");
            Assert.Equal(1, unknown.response_type);
            Assert.Null(unknown.parts);
        }

        [Fact]
        public void ConnectorSyncStoresTheMunicipalitysData()
        {
            Assert.True(RlmMunicipality.SaveMunicipality(new ApiMunicipality { municipalityId = 101, name = "Valfiorita" }));
            PrefsHelper.SetLocalizationStatus(true);
            PrefsHelper.SetConnectorStatus(false);

            try
            {
                DataUpdater.GetInstance().Start();
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (!PrefsHelper.GetConnectorStatus() && DateTime.UtcNow < deadline)
                    Thread.Sleep(100);
            }
            finally
            {
                DataUpdater.GetInstance().Stop();
                PrefsHelper.SetLocalizationStatus(false);
            }

            Assert.True(PrefsHelper.GetConnectorStatus());
            var realm = RlmDb.getInstance();
            Assert.NotEmpty(realm.All<RlmBin>());
            Assert.NotEmpty(realm.All<RlmCalendarEntry>());
            Assert.NotEmpty(realm.All<RlmGenericNew>());
            Assert.NotEmpty(realm.All<RlmCommunication>());
            Assert.Contains(realm.All<RlmWebviewService>(), s => s.enabled);
            Assert.Equal(10, RlmCustomer.GetCustomer().customerId);
            Assert.True(PrefsHelper.GetGenericsRowversion() > 0 && PrefsHelper.GetCommunicationsRowversion() > 0);
        }
    }
}
