/*
 * Wraps another HttpContent so that its body is gzip-compressed while it is written to the
 * outgoing stream. The constructor copies the inner content's headers and adds the given name to
 * Content-Encoding. The body is compressed on the fly in SerializeToStreamAsync, so the final size
 * is never known in advance.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Fendenia.Api
{
    /// <summary>
    /// Wraps a content and sends it gzip-compressed, with the Content-Encoding header
    /// set to the given encoding name.
    /// </summary>
    public class CompressedContent : HttpContent
    {
        private readonly HttpContent originalContent;

        public CompressedContent(HttpContent content, string encodingType)
        {
            originalContent = content ?? throw new ArgumentNullException(nameof(content));

            foreach (var header in originalContent.Headers)
            {
                Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            Headers.ContentEncoding.Add(encodingType);
        }

        /// <summary>
        /// Reports no length because the compressed size exists only after writing, so HttpClient
        /// cannot send a precomputed Content-Length for this body.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = -1;
            return false;
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // leaveOpen is true, so disposing the GZipStream writes the gzip trailer without
            // closing the transport stream, which belongs to the caller.
            using (var compressed = new GZipStream(stream, CompressionMode.Compress, true))
            {
                await originalContent.CopyToAsync(compressed);
            }
        }
    }
}
