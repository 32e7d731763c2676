/*
 * ApiOutput response carrying the same four fields ApiConnectorOutputNew holds under tags 14, 15,
 * 19 and 20, here numbered 1 to 4.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiServicesOutput : ApiOutput
    {
        [ProtoMember(1)]
        public bool forceRelocalize { get; set; }
        [ProtoMember(2)]
        public bool environmentalRequestEnabled { get; set; }
        [ProtoMember(3)]
        public List<ApiWebviewService> webviewServices { get; set; }
        [ProtoMember(4)]
        public string webviewServicesActivationPage { get; set; }
    }
}
