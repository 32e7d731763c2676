/*
 * Request for the reporttypes endpoint that sends nothing beyond the shared device, app and
 * position blocks as protobuf fields 1 to 3.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiDegradoTypesInput : ApiInput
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
		/// ApiSentinellaReportTypesInput passes the same endpoint name and sends the same fields.
		/// </summary>
		public ApiDegradoTypesInput() : base("reporttypes") {}
	}
}
