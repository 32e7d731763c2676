/*
 * Protobuf item for one household: area id, street name, a street number kept as a string, and an
 * idUtenza string.
 */
using ProtoBuf;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiHousehold
    {
        [ProtoMember(1)]
        public int areaId { get; set; }
        [ProtoMember(2)]
        public string streetName { get; set; }
        [ProtoMember(3)]
        public string streetNumber { get; set; }
        [ProtoMember(4)]
        public string idUtenza { get; set; }
    }
}
