/*
 * ApiOutput response whose only member, tag 1, is a list of ApiDegradoType entries.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiDegradoTypesOutput : ApiOutput
    {
        [ProtoMember(1)]
        public List<ApiDegradoType> report_types { get; set; }

    }
}
