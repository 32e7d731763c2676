/*
 * Defines map point data: ApiPoi holds coordinates, several virtual bin ids, distance, customer
 * and owner fields and an icon key; ApiPoiIcon holds icon bytes per bin and key; ApiPoisOutput
 * returns lists of points, virtual bins and icons together.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiPoi
    {
        [ProtoMember(1)]
        public int id { get; set; }
        [ProtoMember(2)]
        public string desc { get; set; }
        [ProtoMember(3)]
        public double lat { get; set; }
        [ProtoMember(4)]
        public double lon { get; set; }
        /// <summary>
        /// Three bin fields coexist on a point: this single vBinId, the vBinIds array in tag 10 and
        /// vBinIdMain in tag 12.
        /// </summary>
        [ProtoMember(5)]
        public int vBinId { get; set; }
        [ProtoMember(6)]
        public string extendedInfo { get; set; }
        [ProtoMember(7)]
        public bool hasInfoPage { get; set; }
        [ProtoMember(8)]
        public bool isUserReported { get; set; }
        [ProtoMember(9)]
        public int areaId { get; set; }
        [ProtoMember(10)]
        public int[] vBinIds { get; set; }
        /// <summary>
        /// dist is a float while lat and lon are doubles, so it carries less precision than the
        /// coordinates.
        /// </summary>
        [ProtoMember(11)]
        public float dist { get; set; }
        [ProtoMember(12)]
        public int vBinIdMain { get; set; }
        [ProtoMember(13)]
        public int customerId { get; set; }
        [ProtoMember(14)]
        public string customerDesc { get; set; }
        [ProtoMember(15)]
        public int ownerId { get; set; }
        [ProtoMember(16)]
        public string ownerDesc { get; set; }
        [ProtoMember(17)]
        public bool isGreenEcoPoint { get; set; }
        /// <summary>
        /// ApiPoiIcon has a field of the same name and type, alongside the vBinId and
        /// isUserReported fields both classes share.
        /// </summary>
        [ProtoMember(18)]
        public string markerIconKey { get; set; }
    }

    [ProtoContract]
    public class ApiPoiIcon
    {
        [ProtoMember(1)]
        public int vBinId { get; set; }
        [ProtoMember(2)]
        public bool isMulti { get; set; }
        [ProtoMember(3)]
        public bool isUserReported { get; set; }
        [ProtoMember(4)]
        public string markerIconKey { get; set; }
        /// <summary>
        /// Raw icon bytes sent as a protobuf bytes field; the type itself fixes no image format.
        /// </summary>
        [ProtoMember(5)]
        public byte[] markerIcon { get; set; }
    }

    [ProtoContract]
    public class ApiPoisOutput : ApiOutput
    {
        [ProtoMember(1)]
        public List<ApiPoi> pois { get; set; }
        [ProtoMember(2)]
        public List<ApiVirtualBin> vBins { get; set; }
        [ProtoMember(3)]
        public List<ApiPoiIcon> markerIcons { get; set; }
    }
}
