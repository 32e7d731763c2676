/*
 * Abstract base for responses with static readers that turn a byte array into any type T, as
 * protobuf through protobuf-net or as UTF-8 JSON through Newtonsoft.Json.
 */
using ProtoBuf;
using Newtonsoft.Json;
using System.Text;
using System.IO;

namespace Fendenia.Api.Output
{
    public abstract class ApiOutput
    {
        public static T FromProto<T>(byte[] buf)
        {
            using (var ms = new MemoryStream(buf))
            {
                var res = Serializer.Deserialize<T>(ms);
                return res;
            }
        }

        public static T FromJson<T>(byte[] buf)
        {
            // A null buf throws here, before any parsing starts.
            var stringOutput = Encoding.UTF8.GetString(buf, 0, buf.Length);

            var res = JsonConvert.DeserializeObject<T>(stringOutput);
            return res;
        }
    }
}
