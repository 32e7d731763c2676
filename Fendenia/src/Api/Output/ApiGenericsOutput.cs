/*
 * Defines ApiGenericNew, an id and description pair, and a response listing them with a ulong row
 * version; ApiConnectorOutputNew carries the same two fields under tags 11 and 12.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiGenericNew
    {
        [ProtoMember(1)]
        public int ID { get; set; }
        [ProtoMember(2)]
        public string description { get; set; }
    }

    [ProtoContract]
    public class ApiGenericsOutputNew : ApiOutput
    {
        [ProtoMember(1)]
        public ulong maxRowversion { get; set; }
        [ProtoMember(2)]
        public List<ApiGenericNew> generics { get; set; }

    }
}
