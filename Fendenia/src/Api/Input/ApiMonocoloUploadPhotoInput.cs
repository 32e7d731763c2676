/*
 * Request for the monocolouploadphoto endpoint, which adds the photo as raw bytes in protobuf
 * field 4 after the shared device, app and position blocks.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiMonocoloUploadPhotoInput : ApiInput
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
		/// Bytes are sent as given, since this class does no encoding or resizing.
		/// </summary>
		[ProtoMember(4)] public byte[] photo { get; set; }

		public ApiMonocoloUploadPhotoInput() : base("monocolouploadphoto") {
		}
	}
}
