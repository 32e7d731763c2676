/*
 * Request for the autocompleteutenzevie endpoint: an areaId and the text queryVia follow the
 * shared device, app and position blocks as fields 4 and 5.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiMunicipalityHouseholdStreetsInput : ApiInput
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
		/// Null when not set; ApiMunicipalityHouseholdsInput uses the same pair of fields at the
		/// same numbers.
		/// </summary>
		[ProtoMember(5)] public string queryVia { get; set; }
		
		public ApiMunicipalityHouseholdStreetsInput() : base("autocompleteutenzevie") {}
	}
}
