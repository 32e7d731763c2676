/*
 * Request for the monocolosetvalidation endpoint: after the shared blocks, it sends a photoId, a
 * correct flag and a genericId as fields 4 to 6.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiMonocoloValidationInput : ApiInput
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
		
		[ProtoMember(4)] public int photoId { get; set; }
		/// <summary>
		/// Left false unless the caller sets it.
		/// </summary>
		[ProtoMember(5)] public bool correct { get; set; }
		[ProtoMember(6)] public int genericId { get; set; }

		public ApiMonocoloValidationInput() : base("monocolosetvalidation") {
		}
	}
}
