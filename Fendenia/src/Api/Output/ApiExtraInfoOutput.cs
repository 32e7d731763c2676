/*
 * Defines ApiExtraInfo, an item with id, text content and photo URL, and a response that wraps a
 * list of them; product, generic and symbol responses reuse the same item.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiExtraInfo
    {
        [ProtoMember(1)]
        public int id { get; set; }
        [ProtoMember(2)]
        public string content { get; set; }
        [ProtoMember(3)]
        public string photoUrl { get; set; }
    }

    [ProtoContract]
    public class ApiExtraInfoOutput : ApiOutput
    {
        [ProtoMember(1)]
        public List<ApiExtraInfo> infos { get; set; }
    }
}
