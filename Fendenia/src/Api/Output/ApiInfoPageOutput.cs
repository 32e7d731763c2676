/*
 * ApiOutput response carrying a single content string in tag 1.
 */
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiInfoPageOutput : ApiOutput
    {
        [ProtoMember(1)]
        public string content { get; set; }
    }
}
