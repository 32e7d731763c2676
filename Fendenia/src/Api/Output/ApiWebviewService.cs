/*
 * Protobuf item for one webview service with display, URL, token, activation and ordering fields;
 * childServices nests further services of the same type.
 */
using ProtoBuf;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiWebviewService
    {
        [ProtoMember(1)]
		public string name { get; set; }
        [ProtoMember(2)]
		public string logoUrl { get; set; }
        [ProtoMember(3)]
		public string startUrl { get; set; }
        [ProtoMember(4)]
		public string tokenCookieName { get; set; }
        [ProtoMember(5)]
		public string activationCode { get; set; }
        [ProtoMember(6)]
		public string uniqueKey { get; set; }
        [ProtoMember(7)]
		public bool nativeNavigation { get; set; }
        [ProtoMember(8)]
		public int sortOrder { get; set; }
        /// <summary>
        /// Recursive array, so services form a tree whose depth only the payload limits.
        /// </summary>
        [ProtoMember(9)]
		public ApiWebviewService[] childServices { get; set; }
	}
}
