/*
 * Request for the getpois endpoint: the shared blocks plus an array of vBinIds as field 4.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiPoisInput : ApiInput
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
		/// Null when unset; ApiVirtualBinsInput has the same field at the same number.
		/// </summary>
		[ProtoMember(4)] public int[] vBinIds { get; set; }

		public ApiPoisInput() : base("getpois") {}
	}
}
