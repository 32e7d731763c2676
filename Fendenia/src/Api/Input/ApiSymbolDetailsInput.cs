/*
 * Request for the symboldetailsnew endpoint, sending a symId as protobuf field 4 after the shared
 * device, app and position blocks.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiSymbolDetailsInput : ApiInput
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
		
		/// <summary>
		/// Stays 0 unless the caller sets it.
		/// </summary>
		[ProtoMember(4)] public int symId { get; set; }
		
		public ApiSymbolDetailsInput() : base("symboldetailsnew") {}
	}
}
