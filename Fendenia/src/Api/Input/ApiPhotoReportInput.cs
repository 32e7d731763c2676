/*
 * Request for the photoreport endpoint: after the shared blocks, it sends a type, a message, image
 * bytes and envReportType as fields 4 to 7. ApiPhotoReportType lists named numbers.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiPhotoReportInput : ApiInput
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
		/// A plain int, so an ApiPhotoReportType value needs a cast to be stored here.
		/// </summary>
		[ProtoMember(4)] public int type { get; set; }
		[ProtoMember(5)] public string msg { get; set; }
		[ProtoMember(6)] public byte[] image { get; set; }
		[ProtoMember(7)] public int envReportType { get; set; }

		public ApiPhotoReportInput() : base("photoreport") {}
	}

	/// <summary>
	/// The numbers are explicit and not contiguous (1, 2, 3, 10, 20), so keep each one as written.
	/// </summary>
	public enum ApiPhotoReportType {
		NUOVO_PRODOTTO = 1,
		SEGNALAZIONE_DI_ERRORE = 2,
		SEGNALAZIONE_SIMBOLINO = 3,
		SEGNALAZIONE_DEGRADO = 10,
		SEGNALAZIONE_POI = 20,
	}
}
