/*
 * Request for the otoc endpoint: the shared blocks, then a municipalityId and a token string as
 * fields 4 and 5.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiOtocInput : ApiInput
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
		/// A separate field, independent of the municipality id that ApiFendeniaInfo fills from the
		/// stored municipality.
		/// </summary>
		[ProtoMember(4)] public int municipalityId { get; set; }
		[ProtoMember(5)] public string token { get; set; }
		
		public ApiOtocInput() : base("otoc") {}
	}
}
