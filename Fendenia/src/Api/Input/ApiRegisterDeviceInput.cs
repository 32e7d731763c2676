/*
 * Request for the registerdevice endpoint, adding a gcmId string as field 4 to the shared blocks.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiRegisterDeviceInput : ApiInput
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
		/// Separate from msgHubRegId, which ApiFendeniaInfo fills from preferences and also sends.
		/// </summary>
		[ProtoMember(4)] public string gcmId { get; set; }

		public ApiRegisterDeviceInput() : base("registerdevice") {}
	}
}
