/*
 * Sends one POST request to a fixed endpoint under a configured base URL, serializing the input as
 * JSON or protobuf and decoding the reply by its content type. Execute refuses to start while the
 * same endpoint name is registered in the shared ApiTaskList. Otherwise it registers the name,
 * awaits ExecuteAsync, hands the status and output to the callback on the main thread, and then
 * unregisters the name. ExecuteAsync turns failures into status codes: 415 for an unknown media
 * type and 500 for other exceptions. A cancelled request gives null, which skips the callback.
 * Request bodies over 1024 bytes are sent gzip-compressed.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Utils;

using Xamarin.Forms;

#pragma warning disable 1998
#pragma warning disable 4014

namespace Fendenia.Api
{
    public class ApiTask
    {
        /// <summary>
        /// These values are shared by every instance and, being static readonly, are computed once
        /// when the class is first used.
        /// </summary>
        private static readonly string TAG = StringUtils.Decrypt("FwUdZyo2IA==");
        private static readonly string appTypeJson = SysConstants.Setting("FENDENIA_API_JSON_TYPE", StringUtils.Decrypt("Fj0TTCkSPBAhEEE0UyoGPCBEGCg="));
        private static readonly string appTypeProto = SysConstants.Setting("FENDENIA_API_PROTO_TYPE", StringUtils.Decrypt("Fj0TTCkSPBAhEEQ8BzURPxtVEzlDCTU0IQ=="));
        private static readonly string encTypeGzip= SysConstants.Setting("FENDENIA_API_GZIP", StringUtils.Decrypt("MQ8dQw=="));
        private static readonly string encTypeDefl = SysConstants.Setting("FENDENIA_API_DEFLATE", StringUtils.Decrypt("MhASXyoxLg=="));
        private static readonly string x_header_name = SysConstants.Setting("FENDENIA_API_HEADER_NAME", StringUtils.Decrypt("DC4XDzQNJCExNlAjAAsVIzJQFyE0"));

        /// <summary>
        /// Only bodies strictly larger than this are compressed: a 1024-byte body goes plain, a
        /// 1025-byte body goes through CompressedContent.
        /// </summary>
        private static readonly int compressBytesThr = 1024;
        private static readonly object cbSyncLock = new object();

        private string apiBaseUrl;
        private string apiEndpoint;
        private string appGuid;

        /// <summary>
        /// Each ApiTask owns its own client, configured once in the constructor; Cancel aborts only
        /// this client's pending requests.
        /// </summary>
        private HttpClient client;
        private bool debug;

        /// <summary>
        /// The base address is the base URL plus "/" plus the endpoint, with no trailing slash,
        /// which affects how the relative uri in ExecuteAsync resolves.
        /// </summary>
        public ApiTask(string endpoint)
        {
            apiBaseUrl = SysConstants.Setting("FENDENIA_API_URL", SysConstants.ApiUrlProtocol + SysConstants.ApiUrl);
            apiEndpoint = endpoint;
            appGuid = SysConstants.Setting("FENDENIA_API_HEADER_VALUE", SysConstants.apiGuid);

            string api = apiBaseUrl + "/" + apiEndpoint;

            HttpClientHandler handler = new HttpClientHandler();
            // Decompression is enabled only where the handler supports it, but the Accept-Encoding
            // headers below are added either way.
            if (handler.SupportsAutomaticDecompression)
            {
                handler.AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip;
            }
            client = new HttpClient(handler);

            client.BaseAddress = new Uri(api);

            if (debug)
            {
                client.Timeout = TimeSpan.FromMilliseconds(1800 * 1000); // 30min
            }
            else
            {
                client.Timeout = TimeSpan.FromMilliseconds(30 * 1000); // 30 sec
            }

            // Accept advertises only the protobuf type, yet ExecuteAsync also decodes JSON
            // replies.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(appTypeProto));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue(encTypeGzip));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue(encTypeDefl));
            // The custom header carries the app GUID on every request this client sends.
            client.DefaultRequestHeaders.Add(x_header_name, appGuid);
        }

        /// <summary>
        /// The in-flight check is by endpoint name in a static list, so any ApiTask for the same
        /// endpoint blocks this call. Toutput is the type decoded from the reply, and it is cast to
        /// ApiOutput for the callback.
        /// </summary>
        public async Task Execute<Toutput>(ApiInput input, IApiCallback cb)
        {
            if (ApiTaskList.Contains(apiEndpoint))
            {
                return;
            }

            ApiTaskList.Add(apiEndpoint);
            ApiTaskResult result = await ExecuteAsync<Toutput>(input);

            // With a callback, the name stays registered until the callback has run on the main
            // thread, so IsExecuting stays true during dispatch. A null result (cancellation or
            // timeout) or a missing callback frees the name at once.
            if (cb != null && result != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cb.OnApiCallComplete(input, result.StatusCode, (ApiOutput)result.OutputData);
                    ApiTaskList.Remove(apiEndpoint);
                });
            }
            else
            {
                ApiTaskList.Remove(apiEndpoint);
            }
        }

        /// <summary>
        /// Unregistering happens first; the pending PostAsync then throws TaskCanceledException,
        /// ExecuteAsync returns null and no callback runs.
        /// </summary>
        public void Cancel()
        {
            ApiTaskList.Remove(apiEndpoint);
            client.CancelPendingRequests();
        }

        /// <summary>
        /// Reports whether any task with this endpoint name is registered, not only this instance.
        /// </summary>
        public bool IsExecuting()
        {
            if (ApiTaskList.Contains(apiEndpoint))
            {
                return true;
            }
            return false;
        }

        private async Task<ApiTaskResult> ExecuteAsync<Toutput>(ApiInput input)
        {
            ApiTaskResult taskResult = new ApiTaskResult();

            byte[] inputDataBytes;
            HttpContent inputData;

            // The request format comes from input.dataType; any other value returns 415 without
            // touching the network.
            if (input.dataType == DataType.JSON)
            {
                inputDataBytes = ApiInput.ToJson(input);
                inputData = new ByteArrayContent(inputDataBytes);
                inputData.Headers.ContentType = new MediaTypeHeaderValue(appTypeJson);
            }
            else if (input.dataType == DataType.PROTO)
            {
                inputDataBytes = ApiInput.ToProto(input);
                inputData = new ByteArrayContent(inputDataBytes);
                inputData.Headers.ContentType = new MediaTypeHeaderValue(appTypeProto);
            }
            else
            {
                taskResult.StatusCode = System.Net.HttpStatusCode.UnsupportedMediaType;
                return taskResult;
            }

            // A relative uri equal to the endpoint replaces the last segment of the base address,
            // which is that same endpoint. For example, base .../api/getcalendar plus getcalendar
            // posts to .../api/getcalendar.
            string uri = apiEndpoint;
            try
            {
                HttpResponseMessage outputData;

                if (inputDataBytes.Length > compressBytesThr)
                {
                    outputData = await client.PostAsync(uri, new CompressedContent(inputData, encTypeGzip));
                }
                else
                {
                    outputData = await client.PostAsync(uri, inputData);
                }

                // Any status other than 200, including other 2xx codes, returns that status with
                // null output.
                taskResult.StatusCode = outputData.StatusCode;
                taskResult.OutputData = null;
                if (outputData.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return taskResult;
                }

                //read output
                string outputContentType;
                byte[] outputDataBytes;
                // A reply without a Content-Type header makes ContentType null; the resulting
                // exception is caught and the task returns 200 with null output.
                try
                {
                    outputContentType = outputData.Content.Headers.ContentType.MediaType;
                    outputDataBytes = await outputData.Content.ReadAsByteArrayAsync();
                }
                catch
                {
                    return taskResult;
                }

                // The format is chosen by comparing the media type without regard to case. An
                // unmatched type turns a 200 into 415 with null output.
                if (string.Equals(outputContentType, appTypeJson, StringComparison.OrdinalIgnoreCase))
                {
                    //get object from json
                    Toutput outputJson = ApiOutput.FromJson<Toutput>(outputDataBytes);

                    taskResult.OutputData = outputJson;
                }
                else if (string.Equals(outputContentType, appTypeProto, StringComparison.OrdinalIgnoreCase))
                {
                    //get object from protobuf
                    Toutput outputProtoBuf = ApiOutput.FromProto<Toutput>(outputDataBytes);

                    taskResult.OutputData = outputProtoBuf;
                }
                else
                {
                    //unhandled output media-type...
                    taskResult.StatusCode = System.Net.HttpStatusCode.UnsupportedMediaType;
                }

                return taskResult;
            }
            catch (TaskCanceledException)
            {
                return null;
            }
            catch (Exception)
            {
                taskResult.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                taskResult.OutputData = null;
                return taskResult;
            }
        }
    }
}
