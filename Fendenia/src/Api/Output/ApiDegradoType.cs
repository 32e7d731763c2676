/*
 * Protobuf item pairing an integer report type id with its name, listed by ApiDegradoTypesOutput.
 */
using ProtoBuf;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiDegradoType
    {
        [ProtoMember(1)]
        public int reportTypeId { get; set; }
        [ProtoMember(2)]
        public string reportTypeName { get; set; }
    }
}
