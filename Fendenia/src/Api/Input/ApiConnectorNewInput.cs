/*
 * Request for the getconnectornew endpoint, encoded with protobuf: fields 1 to 3 carry the shared
 * device, app and position blocks, and field 4 carries a municipality id.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiConnectorNewInput : ApiInput
	{
		/// <summary>
		/// Redeclared with new only to give it a protobuf field number; reads and writes go to the
		/// base property.
		/// </summary>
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
		/// Sent as field 4, separate from the municipality id carried inside fendeniaInfo.
		/// </summary>
		[ProtoMember(4)] public int municipalityId { get; set; }
		
		public ApiConnectorNewInput() : base("getconnectornew") {}
	}
}
