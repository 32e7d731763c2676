/*
 * Protobuf response for one product: identity, brand, barcode, description and image URL, lists of
 * virtual bins, ApiProductPartNew parts and extra info, and a numeric response type with its text;
 * ApiMonocoloGetStatusOutput nests it as product.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiProductNewOutput : ApiOutput
    {
        [ProtoMember(1)]
        public int id { get; set; }
        [ProtoMember(2)]
        public string brand { get; set; }
        [ProtoMember(3)]
        public string barcode { get; set; }
        [ProtoMember(4)]
        public string desc { get; set; }
        [ProtoMember(5)]
        public List<ApiVirtualBin> vBins { get; set; }
        [ProtoMember(6)]
        public List<ApiProductPartNew> parts { get; set; }
        [ProtoMember(7)]
        public List<ApiExtraInfo> infos { get; set; }
        [ProtoMember(8)]
        public string image_url { get; set; }
        /// <summary>
        /// Integer code whose text counterpart travels separately in tag 10.
        /// </summary>
        [ProtoMember(9)]
        public int response_type { get; set; }
        [ProtoMember(10)]
        public string response_type_desc { get; set; }
    }
}
