/*
 * Request for the getproductnew endpoint, adding a barcode string as protobuf field 4 after the
 * shared device, app and position blocks.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiProductNewInput : ApiInput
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
		/// Sent as given, and null when not set.
		/// </summary>
		[ProtoMember(4)] public string barcode { get; set; }

		public ApiProductNewInput() : base("getproductnew") {}
	}
}
