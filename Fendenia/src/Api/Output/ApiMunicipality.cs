/*
 * Protobuf item describing an area with its ids, name, centre coordinates, province, display
 * flags, customer name and logo URL; parentId and the children list let areas nest, and
 * ApiNearMunicipalitiesOutput returns a list of them.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiMunicipality
    {
        [ProtoMember(1)]
        public int municipalityId { get; set; }
        [ProtoMember(2)]
        public string name { get; set; }
        /// <summary>
        /// Centre latitude and longitude are doubles, the same type ApiPoi uses for its
        /// coordinates.
        /// </summary>
        [ProtoMember(3)]
        public double centerLat { get; set; }
        [ProtoMember(4)]
        public double centerLon { get; set; }
        [ProtoMember(5)]
        public string province { get; set; }
        [ProtoMember(6)]
        public int connectorTemplateId { get; set; }
        [ProtoMember(7)]
        public int customerId { get; set; }
        [ProtoMember(8)]
        public int parentId { get; set; }
        [ProtoMember(9)]
        public string markerInfoTitle { get; set; }
        [ProtoMember(10)]
        public string markerInfoLink { get; set; }
        [ProtoMember(11)]
        public bool environmentalRequestEnabled { get; set; }
        [ProtoMember(12)]
        public bool hasInfoPage { get; set; }
        /// <summary>
        /// Self-referencing list, so entries form a tree of any depth; when a protobuf payload has
        /// no children, protobuf-net leaves the property null rather than empty, so readers should
        /// check for null.
        /// </summary>
        [ProtoMember(13)]
        public List<ApiMunicipality> children { get; set; }
        [ProtoMember(14)]
        public bool streetsEnabled { get; set; }
        [ProtoMember(15)]
        public bool displayStreet { get; set; }
        [ProtoMember(16)]
        public int geoLocationType { get; set; }
        [ProtoMember(17)]
        public bool forceShowInfoPage { get; set; }
        [ProtoMember(18)]
        public bool showPub { get; set; }
        [ProtoMember(19)]
        public string customerName { get; set; }
        [ProtoMember(20)]
        public string areaLogoUrl { get; set; }
    }
}
