/*
 * Request for the errorreport endpoint: after the shared blocks in fields 1 to 3, it sends an
 * error code, a barcode, a message and a feedback flag as fields 4 to 7.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiErrorReportInput : ApiInput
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
		/// A plain int, so an ApiErrorReportType value needs a cast to be stored here.
		/// </summary>
		[ProtoMember(4)] public int error { get; set; }
		[ProtoMember(5)] public string barcode { get; set; }
		[ProtoMember(6)] public string msg { get; set; }
		[ProtoMember(7)] public bool feedback { get; set; }

		public ApiErrorReportInput() : base("errorreport") {}
	}

	/// <summary>
	/// The numbers are explicit and skip 2 to 5, so keep each one as written.
	/// </summary>
	public enum ApiErrorReportType {
		ERROR_TYPE_PRODOTTO_SBAGLIATO = 1,
		ERROR_TYPE_GENERICO_MANCANTE = 6,
	}
}
