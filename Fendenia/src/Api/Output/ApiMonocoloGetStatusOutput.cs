/*
 * ApiOutput response with a jobCompleted flag plus a product result, a generic id and name, and
 * generic details, nesting two other ApiOutput types as members.
 */
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiMonocoloGetStatusOutput : ApiOutput
    {
        [ProtoMember(1)]
        public bool jobCompleted { get; set; }

        [ProtoMember(2)]
        public ApiProductNewOutput product { get; set; }

        [ProtoMember(3)]
        public int genericId { get; set; }

        [ProtoMember(4)]
        public string genericName { get; set; }

        [ProtoMember(5)]
        public ApiGenericDetailsOutput generic { get; set; }
    }
}
