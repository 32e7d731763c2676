/*
 * ApiOutput response whose single member is a list of ApiStreet entries.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiMunicipalityStreetsOutput : ApiOutput
    {
        [ProtoMember(1)]
        public List<ApiStreet> streets { get; set; }
    }
}
