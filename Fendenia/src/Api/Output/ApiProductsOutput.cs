/*
 * Defines product part contracts: ApiProductPart is a flat part with its own id, while
 * ApiProductPartNew drops the id and adds a list of ApiProductPartDetailsNew entries holding a
 * bin, a type, next event date and times as strings, and a map filter.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    /// <summary>
    /// Tag numbers differ from ApiProductPartNew, where tag 1 is a string description instead of an
    /// int id, so bytes written for one type must not be read as the other.
    /// </summary>
    [ProtoContract]
    public class ApiProductPart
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
        public string materialCode { get; set; }
        [ProtoMember(8)]
        public int vBinId { get; set; }
    }

    [ProtoContract]
    public class ApiProductPartDetailsNew
    {
        [ProtoMember(1)]
        public int vBinId { get; set; }
        [ProtoMember(2)]
        public int type { get; set; }
        /// <summary>
        /// Date and times travel as plain strings, so any parsing and format checks happen wherever
        /// they are read.
        /// </summary>
        [ProtoMember(3)]
        public string nextEventDate { get; set; }
        [ProtoMember(4)]
        public string nextEventStartTime { get; set; }
        [ProtoMember(5)]
        public string nextEventEndTime { get; set; }
        [ProtoMember(6)]
        public int[] mapFilter { get; set; }
    }
    
    [ProtoContract]
    public class ApiProductPartNew
    {
        [ProtoMember(1)]
        public string desc { get; set; }
        [ProtoMember(2)]
        public int categoryId { get; set; }
        [ProtoMember(3)]
        public string category { get; set; }
        [ProtoMember(4)]
        public int materialId { get; set; }
        [ProtoMember(5)]
        public string material { get; set; }
        [ProtoMember(6)]
        public string materialCode { get; set; }
        [ProtoMember(7)]
        public int vBinId { get; set; }
        [ProtoMember(8)]
        public List<ApiProductPartDetailsNew> partDetails { get; set; }
    }
}
