/*
 * Protobuf request contract that re-exposes three ApiInput members under tags 1 to 3 by forwarding
 * to base, and adds its own ulong localMaxRowversion as tag 4.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
    [ProtoContract]
    public class ApiCommunicationsInput : ApiInput
    {
		public ApiCommunicationsInput() : base("getcommunications") { }

		[ProtoMember(1)]
		public new ApiDeviceInfo deviceInfo
		{
			get { return base.deviceInfo; }
			set { base.deviceInfo = value; }
		}

		[ProtoMember(2)]
		public new ApiFendeniaInfo fendeniaInfo
		{
			get { return base.fendeniaInfo; }
			set { base.fendeniaInfo = value; }
		}

		[ProtoMember(3)]
		public new ApiPosition userPosition
		{
			get { return base.userPosition; }
			set { base.userPosition = value; }
		}

		[ProtoMember(4)]
		public ulong localMaxRowversion { get; set; }
    }
}
