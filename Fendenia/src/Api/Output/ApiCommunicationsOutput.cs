/*
 * Protobuf response read through the inherited ApiOutput helpers, carrying an int sequence number,
 * a ulong row version and a list of communications.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiCommunicationsOutput : ApiOutput
    {
        [ProtoMember(1)]
        public int notificationSeq { get; set; }
        [ProtoMember(2)]
        public ulong maxRowversion { get; set; }
        [ProtoMember(3)]
        public List<ApiCommunication> communications { get; set; }

    }
}
