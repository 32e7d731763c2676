/*
 * Reply holding parent and child page lists under protobuf tags 1 and 2; as an ApiOutput, ApiTask
 * can decode it from either format.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Fendenia.Api.Output
{
    [ProtoContract(ImplicitFields = ImplicitFields.None)]
    public class ApiAreaInfoPagesOutput : ApiOutput
    {
        [ProtoMember(1)]
        public List<ApiAreaInfoPage> parentPages { get; set; }

        [ProtoMember(2)]
        public List<ApiAreaInfoPage> childPages { get; set; }
    }
}
