/*
 * Protobuf request contract that re-declares three inherited ApiInput members with new so they get
 * field tags 1 to 3, each property forwarding to the base member.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiAreaInfoPagesInput : ApiInput
	{
		public ApiAreaInfoPagesInput() : base("getareainfopages") { }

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
	}
}
