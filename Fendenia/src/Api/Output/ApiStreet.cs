/*
 * Protobuf item for one street: owning area id, name and an info page flag.
 */
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiStreet
    {
        [ProtoMember(1)]
        public int areaId { get; set; }
        [ProtoMember(2)]
        public string name { get; set; }
        [ProtoMember(3)]
        public bool hasInfoPage { get; set; }
    }
}
