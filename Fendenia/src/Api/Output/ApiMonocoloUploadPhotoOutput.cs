/*
 * ApiOutput response holding only an integer photoId in tag 1.
 */
using ProtoBuf;
using Newtonsoft.Json;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiMonocoloUploadPhotoOutput : ApiOutput
    {
        [ProtoMember(1)]
        public int photoId { get; set; }
    }
}
