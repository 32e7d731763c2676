/*
 * Request for the getgenericsnew endpoint: the shared blocks as fields 1 to 3, plus
 * localMaxRowversion, an unsigned 64-bit value, as field 4.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiGenericsNewInput : ApiInput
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
		/// Defaults to 0 when the caller does not set it.
		/// </summary>
		[ProtoMember(4)] public ulong localMaxRowversion { get; set; }

		public ApiGenericsNewInput() : base("getgenericsnew") {}
	}
}
