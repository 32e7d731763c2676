/*
 * Defines symbol contracts: ApiSym and ApiSymbolMaterial share category, material and bin fields
 * under different tag numbers; ApiSymbolIcon holds raw icon bytes keyed by icon, symbol and shape
 * ids; ApiSymbolDetailsNew groups a symbol's text with its icons; one response returns a single
 * symbol with related bins, parts and infos, another a flat icon list.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    /// <summary>
    /// ApiConnectorOutputNew carries an array of these in tag 13.
    /// </summary>
    [ProtoContract]
    public class ApiSym
    {
        [ProtoMember(1)]
        public int id { get; set; }
        [ProtoMember(2)]
        public string desc { get; set; }
        [ProtoMember(3)]
        public int categoryId { get; set; }
        [ProtoMember(4)]
        public string category { get; set; }
        [ProtoMember(5)]
        public int materialId { get; set; }
        [ProtoMember(6)]
        public string material { get; set; }
        [ProtoMember(7)]
        public int vBinId { get; set; }
    }

    /// <summary>
    /// Like ApiSym but without id and desc and with materialCode added, so tags 1 to 6 map to
    /// different fields than in ApiSym.
    /// </summary>
    [ProtoContract]
    public class ApiSymbolMaterial
    {
        [ProtoMember(1)]
        public int categoryId { get; set; }
        [ProtoMember(2)]
        public string category { get; set; }
        [ProtoMember(3)]
        public int materialId { get; set; }
        [ProtoMember(4)]
        public string material { get; set; }
        [ProtoMember(5)]
        public string materialCode { get; set; }
        [ProtoMember(6)]
        public int vBinId { get; set; }
    }

    [ProtoContract]
    public class ApiSymbolIcon
    {
        [ProtoMember(1)]
        public int iconId { get; set; }
        [ProtoMember(2)]
        public int symId { get; set; }
        [ProtoMember(3)]
        public int shapeId { get; set; }
        [ProtoMember(4)]
        public byte[] icon { get; set; }
    }

    [ProtoContract]
    public class ApiSymbolDetailsNew
    {
        [ProtoMember(1)]
        public int symId { get; set; }
        [ProtoMember(2)]
        public string desc { get; set; }
        [ProtoMember(3)]
        public string info { get; set; }
        [ProtoMember(4)]
        public List<ApiSymbolIcon> icons { get; set; }
    }

    [ProtoContract]
    public class ApiSymbolDetailsOutputNew : ApiOutput
    {
        [ProtoMember(1)]
        public ApiSymbolDetailsNew symbol { get; set; }
        [ProtoMember(2)]
        public List<ApiVirtualBin> vBins { get; set; }
        [ProtoMember(3)]
        public List<ApiProductPartNew> parts { get; set; }
        [ProtoMember(4)]
        public List<ApiExtraInfo> infos { get; set; }
    }

    [ProtoContract]
    public class ApiSymbolsOutput : ApiOutput
    {
        /// <summary>
        /// A flat list of icons; each icon's symId and shapeId are its only link back to a symbol
        /// here.
        /// </summary>
        [ProtoMember(1)]
        public List<ApiSymbolIcon> symbolIcons { get; set; }
    }
}
