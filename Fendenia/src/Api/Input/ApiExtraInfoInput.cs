/*
 * Request for the getextrainfo endpoint: the shared device, app and position blocks as protobuf
 * fields 1 to 3, plus one integer id as field 4.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiExtraInfoInput : ApiInput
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
		/// Stays 0 unless the caller sets it before Execute.
		/// </summary>
		[ProtoMember(4)] public int id { get; set; }

		public ApiExtraInfoInput() : base("getextrainfo") {}
	}
}
