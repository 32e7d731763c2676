/*
 * Memberless ApiOutput response type; reading a payload into it yields an object carrying no data.
 */
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiMonocoloValidationOutput : ApiOutput
    {
    }
}
