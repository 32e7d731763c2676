/*
 * ApiOutput response returning one string, msgHubRegId, in tag 1.
 */
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiRegisterDeviceOutput : ApiOutput
    {
        [ProtoMember(1)]
        public string msgHubRegId { get; set; }
    }

}
