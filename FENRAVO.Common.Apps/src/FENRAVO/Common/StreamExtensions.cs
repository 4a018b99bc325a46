/*
 * Cancellable copy with a fixed buffer size, forwarding to Stream's own overload.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FENRAVO.Common
{
    public static class StreamExtensions
    {
        /// <summary>
        /// The same size Stream uses when none is given.
        /// </summary>
        private const int DefaultBufferSize = 81920;

        public static Task CopyToAsync(this Stream source, Stream destination, CancellationToken ct)
        {
            return source.CopyToAsync(destination, DefaultBufferSize, ct);
        }
    }
}
