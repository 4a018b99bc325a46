/*
 * Reads a whole stream as text, or copies a stream while computing a hash over the bytes that pass
 * through.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FENRAVO.Common.Apps
{
    public static class StreamExtensions
    {
        private const int DefaultBufferSize = 1024;

        /// <summary>
        /// Disposes the stream after reading unless leaveOpen is true.
        /// </summary>
        public static string ToString(this Stream stream, bool leaveOpen)
        {
            // Because detectEncodingFromByteOrderMarks is true, a UTF-16 or UTF-32 byte-order mark
            // overrides UTF-8.
            using (var sr = new StreamReader(stream, Encoding.UTF8, true, DefaultBufferSize, leaveOpen: leaveOpen))
            {
                var data = sr.ReadToEnd();
                if (!leaveOpen)
                    stream.Dispose();
                return data;
            }
        }
        /// <summary>
        /// Same as ToString: the stream is disposed unless leaveOpen is true.
        /// </summary>
        public static async Task<string> ToStringAsync(this Stream stream, bool leaveOpen)
        {
            using (var sr = new StreamReader(stream, Encoding.UTF8, true, DefaultBufferSize, leaveOpen: leaveOpen))
            {
                var data = await sr.ReadToEndAsync();
                if (!leaveOpen)
                    stream.Dispose();
                return data;
            }
        }

        public static byte[] CopyToAndComputeHash(this Stream inputStream, Stream outputStream, HashAlgorithm hashAlgorithm)
        {
            // The CryptoStream hashes bytes as CopyTo pulls them from inputStream, so the output
            // receives the input unchanged. Disposing it also closes inputStream, while
            // outputStream and hashAlgorithm stay with the caller.
            using (var cryptoStream = new CryptoStream(inputStream, hashAlgorithm, CryptoStreamMode.Read))
            {
                cryptoStream.CopyTo(outputStream);
                // Reaching end of input can already finalize the transform, and a second
                // FlushFinalBlock throws, hence the check; Hash is available only after
                // finalizing.
                if(!cryptoStream.HasFlushedFinalBlock)
                    cryptoStream.FlushFinalBlock();
                return hashAlgorithm.Hash;
            }
        }
        public static async Task<byte[]> CopyToAndComputeHashAsync(this Stream inputStream, Stream outputStream, HashAlgorithm hasher, CancellationToken ct = default(CancellationToken))
        {
            using (var cryptoStream = new CryptoStream(inputStream, hasher, CryptoStreamMode.Read))
            {
                // Only the copy step receives the token; finishing the hash runs synchronously
                // afterwards.
                await FENRAVO.Common.StreamExtensions.CopyToAsync(cryptoStream, outputStream, ct);
                if (!cryptoStream.HasFlushedFinalBlock)
                    cryptoStream.FlushFinalBlock();
                return hasher.Hash;
            }
        }
    }
}
