/*
 * Protobuf contract for one information page of an area. With ImplicitFields.None only
 * ProtoMember-tagged properties serialize, and the tag numbers must stay fixed to read existing
 * messages.
 */
using ProtoBuf;

namespace Fendenia.Api.Output
{
    [ProtoContract(ImplicitFields = ImplicitFields.None)]
    public class ApiAreaInfoPage
    {
        [ProtoMember(1)]
        public string pageName { get; set; }

        [ProtoMember(2)]
        public int pageType { get; set; }

        [ProtoMember(3)]
        public string externalLink { get; set; }

        [ProtoMember(4)]
        public string htmlContent { get; set; }

        [ProtoMember(5)]
        public int templateType { get; set; }

        [ProtoMember(6)]
        public int templatePoiId { get; set; }

        [ProtoMember(7)]
        public int templateVirtualBinId { get; set; }

        [ProtoMember(8)]
        public int templateAreaId { get; set; }
    }
}
