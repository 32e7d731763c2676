/*
 * Protobuf block describing the device: platform, platform version and device uid, copied from
 * SysUtils when the object is built.
 */
using Fendenia.Utils;
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiDeviceInfo
	{
		[ProtoMember(1)] public string platform { get; set; }
		[ProtoMember(2)] public string platformVersion { get; set; }
		[ProtoMember(3)] public string deviceUid { get; set; }

		public ApiDeviceInfo()
		{
			platform = SysUtils.platform;
			platformVersion = SysUtils.platformVersion;
			deviceUid = SysUtils.deviceUid;
		}
	}
}
