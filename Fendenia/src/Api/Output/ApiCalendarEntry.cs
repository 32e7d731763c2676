/*
 * Protobuf contract for one calendar entry. Start, end, day and alarm travel as strings, so any
 * parsing falls to the reader. Only tagged properties serialize, and tag numbers must not change.
 */
using ProtoBuf;

namespace Fendenia.Api.Output
{
    [ProtoContract(ImplicitFields = ImplicitFields.None)]
    public class ApiCalendarEntry
    {
        [ProtoMember(1)]
        public int id { get; set; }

        [ProtoMember(2)]
        public int vBinId { get; set; }

        [ProtoMember(3)]
        public string start { get; set; }

        [ProtoMember(4)]
        public string end { get; set; }

        [ProtoMember(5)]
        public string day { get; set; }

        [ProtoMember(6)]
        public string alarm { get; set; }

        [ProtoMember(7)]
        public bool isNotifDisabled { get; set; }

        [ProtoMember(8)]
        public bool isSpecial { get; set; }
    }
}
