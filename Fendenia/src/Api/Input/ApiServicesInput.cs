/*
 * Request for the webviewservices endpoint: the shared device, app and position blocks plus a
 * municipalityId as field 4.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiServicesInput : ApiInput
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
		/// Sent as field 4, separate from the id inside fendeniaInfo.
		/// </summary>
		[ProtoMember(4)] public int municipalityId { get; set; }
		
		/// <summary>
		/// The base constructor fills the three shared blocks, and municipalityId stays 0 until
		/// set.
		/// </summary>
		public ApiServicesInput() : base("webviewservices") {}
	}
}
