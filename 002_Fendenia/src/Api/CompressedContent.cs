using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Fendenia.Api
{
    /// <summary>
    /// Wraps a content and sends it gzip- or deflate-compressed, with the Content-Encoding header
    /// set to the given encoding name.
    /// </summary>
    public class CompressedContent : HttpContent
    {
        private readonly HttpContent originalContent;
        private readonly string encodingType;

        public CompressedContent(HttpContent content, string encodingType)
        {
            originalContent = content ?? throw new ArgumentNullException(nameof(content));
            this.encodingType = encodingType;

            foreach (var header in originalContent.Headers)
            {
                Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            Headers.ContentEncoding.Add(encodingType);
        }

        protected override bool TryComputeLength(out long length)
        {
            length = -1;
            return false;
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            Stream compressed = encodingType.IndexOf("deflate", StringComparison.OrdinalIgnoreCase) >= 0
                ? (Stream)new DeflateStream(stream, CompressionMode.Compress, true)
                : new GZipStream(stream, CompressionMode.Compress, true);
            using (compressed)
            {
                await originalContent.CopyToAsync(compressed);
            }
        }
    }
}
