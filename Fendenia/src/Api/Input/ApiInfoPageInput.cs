/*
 * Request for the getinfopage endpoint: after the shared blocks, it sends a template type and the
 * poi, virtual bin and area ids as fields 4 to 7. ApiInfoPageType lists named template numbers.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiInfoPageInput : ApiInput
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
		/// A plain int, so an ApiInfoPageType value needs a cast to be stored here. Any id left
		/// unset goes out as 0.
		/// </summary>
		[ProtoMember(4)] public int templateType { get; set; }
		[ProtoMember(5)] public int poiId { get; set; }
		[ProtoMember(6)] public int virtualBinId { get; set; }
		[ProtoMember(7)] public int areaId { get; set; }

		public ApiInfoPageInput() : base("getinfopage") {}
	}

	/// <summary>
	/// The numbers are explicit and skip 7, 12 and 14. Keep each one as written, because
	/// templateType carries the raw int.
	/// </summary>
	public enum ApiInfoPageType {
		SCHEDA_INFORMATIVA_CUSTOMER = 1,
		SCHEDA_INFORMATIVA_COMUNE = 2,
		SCHEDA_INFORMATIVA_POI = 3,
		SCHEDA_INFORMATIVA_VIRTUAL_BIN = 4,
		SCHEDA_INFORMATIVA_DEGRADO = 5,
		SCHEDA_INFORMATIVA_SUBAREA = 6,
		SCHEDA_INFORMATIVA_DISCLAIMER = 8,
		SCHEDA_INFORMATIVA_POI_SEGNALAZIONE = 9,
		SCHEDA_INFORMATIVA_COMUNE_NON_COPERTO = 10,
		SCHEDA_INFORMATIVA_COMUNE_NON_COPERTO_ADV = 11,
		SCHEDA_INFORMATIVA_FENDENIA_INFO_PAGE = 13,
		SCHEDA_INFORMATIVA_SEGNALAZIONE_NUOVI_POI = 15,
		SCHEDA_INFORMATIVA_REGISTRAZIONE_CODICE = 16,
	}
}
