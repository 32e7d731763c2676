/*
 * Request for the getmunicipalitystreets endpoint, adding only an areaId as field 4 to the shared
 * device, app and position blocks.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiMunicipalityStreetsInput : ApiInput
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
		
		[ProtoMember(4)] public int areaId { get; set; }
		
		/// <summary>
		/// The ApiInput constructor fills the shared blocks before this body runs.
		/// </summary>
		public ApiMunicipalityStreetsInput() : base("getmunicipalitystreets") {}
	}
}
