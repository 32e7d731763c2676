/*
 * Reply pairing the virtual bin list (tag 1) with calendar entries (tag 2); ApiTask delivers it to
 * callbacks as an ApiOutput.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Fendenia.Api.Output
{
    [ProtoContract(ImplicitFields = ImplicitFields.None)]
    public class ApiCalendarOutput : ApiOutput
    {
        [ProtoMember(1)]
        public List<ApiVirtualBin> vBins { get; set; }

        [ProtoMember(2)]
        public List<ApiCalendarEntry> calendar { get; set; }
    }
}
