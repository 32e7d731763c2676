/*
 * Request for the getgenericdetails endpoint: the shared device, app and position blocks go as
 * fields 1 to 3, and a genericId goes as field 4.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiGenericDetailsInput : ApiInput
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
		
		[ProtoMember(4)] public int genericId { get; set; }

		/// <summary>
		/// The endpoint name goes to ApiInput, whose constructor also fills the three shared
		/// blocks.
		/// </summary>
		public ApiGenericDetailsInput() : base("getgenericdetails") {}
	}
}
