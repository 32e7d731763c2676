/*
 * Request for the symbols endpoint: a shapeId and a query string follow the shared blocks as
 * fields 4 and 5.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiSymbolsInput : ApiInput
	{
		[ProtoMember(1)]
		public new ApiDeviceInfo deviceInfo
		{
			get => base.deviceInfo;
			set { base.deviceInfo = value; }
		}

		[ProtoMember(2)]
		public new ApiFendeniaInfo fendeniaInfo
		{
			get => base.fendeniaInfo;
			set { base.fendeniaInfo = value; }
		}

		[ProtoMember(3)]
		public new ApiPosition userPosition
		{
			get => base.userPosition;
			set { base.userPosition = value; }
		}
		
		[ProtoMember(4)] public int shapeId { get; set; }
		/// <summary>
		/// Null unless the caller sets it.
		/// </summary>
		[ProtoMember(5)] public string query { get; set; }
		
		public ApiSymbolsInput() : base("symbols") {}
	}
}
