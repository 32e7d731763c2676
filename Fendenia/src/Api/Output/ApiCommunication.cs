/*
 * Protobuf contract for one communication, carrying the text as both HTML and plain text plus
 * image URLs. Only ProtoMember-tagged properties serialize, and renumbering a tag would break
 * decoding of existing messages.
 */
using ProtoBuf;

namespace Fendenia.Api.Output
{
    [ProtoContract(ImplicitFields = ImplicitFields.None)]
    public class ApiCommunication
    {
        [ProtoMember(1)]
        public int id { get; set; }

        [ProtoMember(2)]
        public string source { get; set; }

        [ProtoMember(3)]
        public string date { get; set; }

        [ProtoMember(4)]
        public string htmlText { get; set; }

        [ProtoMember(5)]
        public int type { get; set; }

        [ProtoMember(6)]
        public string title { get; set; }

        [ProtoMember(7)]
        public string plainText { get; set; }

        [ProtoMember(8)]
        public string photoUrl { get; set; }

        [ProtoMember(9)]
        public string thumbnailUrl { get; set; }
    }
}
