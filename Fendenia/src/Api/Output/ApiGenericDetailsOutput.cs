/*
 * ApiOutput response bundling virtual bins, one ApiProductPartNew as the details, and extra info
 * items; ApiMonocoloGetStatusOutput nests it as its generic member.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiGenericDetailsOutput : ApiOutput
    {
        [ProtoMember(1)]
        public List<ApiVirtualBin> vBins { get; set; }
        [ProtoMember(2)]
        public ApiProductPartNew genericDetails { get; set; }
        [ProtoMember(3)]
        public List<ApiExtraInfo> infos { get; set; }
    }
}
