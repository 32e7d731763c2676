/*
 * Request for the monocologetstatus endpoint: the shared blocks as fields 1 to 3 and a photoId as
 * field 4.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiMonocoloGetStatusInput : ApiInput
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
		/// Stays 0 unless set; ApiMonocoloValidationInput sends its photoId under the same field
		/// number.
		/// </summary>
		[ProtoMember(4)] public int photoId { get; set; }

		public ApiMonocoloGetStatusInput() : base("monocologetstatus") {
		}
	}
}
