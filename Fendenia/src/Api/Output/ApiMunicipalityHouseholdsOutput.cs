/*
 * ApiOutput response listing ApiHousehold entries, each with its own area id and street details.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiMunicipalityHouseholdsOutput : ApiOutput
    {
        [ProtoMember(1)]
        public List<ApiHousehold> households { get; set; }
    }
}
