/*
 * Request for the getnearmunicipalities endpoint, sending explicit lat and lon values as fields 4
 * and 5 next to the userPosition block.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiNearMunicipalitiesInput : ApiInput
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
		/// Kept apart from userPosition, which holds the position read when the object was built;
		/// both values stay 0 unless set.
		/// </summary>
		[ProtoMember(4)] public double lat { get; set; }
		[ProtoMember(5)] public double lon { get; set; }

		public ApiNearMunicipalitiesInput() : base("getnearmunicipalities") {}
	}
}
