/*
 * Base class of the request types: its constructor snapshots device, app and position data and
 * creates an ApiTask for the endpoint. Execute hands the request and a callback to that task, and
 * ToProto or ToJson turn a request into bytes. Subclasses redeclare the three shared properties to
 * attach protobuf field numbers.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using ProtoBuf;

namespace Fendenia.Api.Input
{
	public abstract class ApiInput
	{
		public ApiDeviceInfo deviceInfo { get; set; }
		public ApiFendeniaInfo fendeniaInfo { get; set; }
		public ApiPosition userPosition { get; set; }

		/// <summary>
		/// There is one task for each input object, and it is kept out of JSON. Execute and Cancel
		/// both act on it.
		/// </summary>
		[JsonIgnore] protected ApiTask task;
		
		[JsonIgnore] public DataType dataType = DataType.PROTO;
		
		public ApiInput(string endpoint) {
			deviceInfo = new ApiDeviceInfo();
			fendeniaInfo = new ApiFendeniaInfo();
			userPosition = new ApiPosition();
			
			task = new ApiTask(endpoint);
		}
		
		/// <summary>
		/// Returns false and sends nothing while an earlier call on this same object is still
		/// running; otherwise it starts the call and returns true.
		/// </summary>
		public bool Execute<Toutput>(IApiCallback cb) {
			if(this.IsExecuting())
				return false;
			
			task.Execute<Toutput>(this, cb);
			return true;
		}

		public bool IsExecuting() {
			return task.IsExecuting();
		}
		
		public void Cancel() {
			task.Cancel();
		}

		public static byte[] ToProto(ApiInput input) {
			// Serializes into a memory buffer and returns its bytes as an array; the using block
			// disposes of the stream.
			using(MemoryStream ms = new MemoryStream()) {
				Serializer.Serialize(ms, input);
				return ms.ToArray();
			}
		}
		
		public static byte[] ToJson(ApiInput input) {
			String jsonText = JsonConvert.SerializeObject(input);
			return Encoding.UTF8.GetBytes(jsonText);
		}
	}
}
