/*
 * Defines ApiVirtualBin, a bin with id, description, integer color, raw icon bytes, flags and a
 * parentId; a response wrapping a list of them; and ApiVirtualBinWithMapFilter, pairing one bin id
 * with an array of filter bin ids.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiVirtualBin
    {
        [ProtoMember(1)]
        public int id { get; set; }
        [ProtoMember(2)]
        public string desc { get; set; }
        /// <summary>
        /// color is a plain int, so any channel packing is left to the reader.
        /// </summary>
        [ProtoMember(3)]
        public int color { get; set; }
        [ProtoMember(4)]
        public byte[] icon { get; set; }
        [ProtoMember(5)]
        public bool isDoorToDoor { get; set; }
        [ProtoMember(6)]
        public bool hasInfoPage { get; set; }
        [ProtoMember(7)]
        public int parentId { get; set; }
    }

    [ProtoContract]
    public class ApiVirtualBinsOutput : ApiOutput
    {
        [ProtoMember(1)]
        public List<ApiVirtualBin> vBins { get; set; }
    }

    [ProtoContract]
    public class ApiVirtualBinWithMapFilter
    {
        [ProtoMember(1)]
        public int virtualBinId { get; set; }
        [ProtoMember(2)]
        public int[] mapVirtualBinFilters { get; set; }
    }
}
