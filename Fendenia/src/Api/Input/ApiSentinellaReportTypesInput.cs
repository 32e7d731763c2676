/*
 * Request for the reporttypes endpoint that carries only the shared device, app and position
 * blocks as protobuf fields 1 to 3.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiSentinellaReportTypesInput : ApiInput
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
		/// Uses the same endpoint name and fields as ApiDegradoTypesInput.
		/// </summary>
		public ApiSentinellaReportTypesInput() : base("reporttypes") {}
	}
}
