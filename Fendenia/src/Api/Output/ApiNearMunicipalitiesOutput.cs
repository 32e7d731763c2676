/*
 * ApiOutput response returning ApiMunicipality entries, each of which may hold nested children.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiNearMunicipalitiesOutput : ApiOutput
    {
        [ProtoMember(1)]
        public List<ApiMunicipality> municipalities { get; set; }
    }
}
