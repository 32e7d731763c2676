/*
 * Same shape as the area info pages input: three inherited members re-exposed under tags 1 to 3,
 * differing only in the string handed to the base constructor.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiCalendarInput : ApiInput
	{
		public ApiCalendarInput() : base("getcalendar") { }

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
