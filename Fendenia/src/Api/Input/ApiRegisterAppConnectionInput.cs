/*
 * Request for the registerapp endpoint: after the shared blocks, it sends appName, appUserUid and
 * fendeniaUserUid strings as fields 4 to 6.
 */
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiRegisterAppConnectionInput : ApiInput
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
		/// All three stay null until the caller sets them, since no defaults are filled in here.
		/// </summary>
		[ProtoMember(4)] public string appName { get; set; }
		[ProtoMember(5)] public string appUserUid { get; set; }
		[ProtoMember(6)] public string fendeniaUserUid { get; set; }

		public ApiRegisterAppConnectionInput() : base("registerapp") {}
	}
}
