/*
 * Protobuf block with latitude, longitude and accuracy copied from Globals.CurrentPosition in the
 * constructor. It therefore holds the position known when the request object was built, not when
 * it is sent.
 */
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiPosition
	{
		[ProtoMember(1)] public double lat { get; set; }
		[ProtoMember(2)] public double lon { get; set; }
		[ProtoMember(3)] public float acc { get; set; }

		public ApiPosition()
		{
			FendeniaPosition position = Globals.CurrentPosition;
			
			lat = position.lat;
			lon = position.lon;
			acc = position.acc;
		}
	}
}
