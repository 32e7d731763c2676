/*
 * Request for the autocompleteutenzecivici endpoint. It repeats the areaId and queryVia fields of
 * ApiMunicipalityHouseholdStreetsInput at the same numbers and adds nomeVia and queryCivico as
 * fields 6 and 7.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiMunicipalityHouseholdsInput : ApiInput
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
		[ProtoMember(5)] public string queryVia { get; set; }
		/// <summary>
		/// These strings stay null unless the caller sets them.
		/// </summary>
		[ProtoMember(6)] public string nomeVia { get; set; }
		[ProtoMember(7)] public string queryCivico { get; set; }
		
		public ApiMunicipalityHouseholdsInput() : base("autocompleteutenzecivici") {}
	}
}
