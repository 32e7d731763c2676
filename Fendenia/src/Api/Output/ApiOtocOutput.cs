/*
 * ApiOutput response with snake_case members; protobuf reading goes by tags 1 to 5, while JSON
 * reading through ApiOutput.FromJson matches keys to these property names.
 */
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiOtocOutput : ApiOutput
    {
        [ProtoMember(1)]
        public bool otoc_active { get; set; }

        [ProtoMember(2)]
        public int request_id { get; set; }

        [ProtoMember(3)]
        public string start_url { get; set; }

        [ProtoMember(4)]
        public int otoc_project_id { get; set; }

        [ProtoMember(5)]
        public bool token_valid { get; set; }
    }
}
