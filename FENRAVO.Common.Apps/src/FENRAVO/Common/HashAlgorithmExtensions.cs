/*
 * Adds an asynchronous ComputeHashAsync to HashAlgorithm. It reads a stream whose Length is
 * available in 4096-byte chunks and feeds each chunk to the hasher, finishing the hash on the
 * chunk that reaches the end.
 */
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace FENRAVO.Common
{
    public static class HashAlgorithmExtensions
    {
        /// <summary>
        /// Asynchronously computes cryptographic hash.
        /// </summary>
        /// <param name="hasher">Hash algorithm</param>
        /// <param name="inputStream">Stream.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Computed hash.</returns>
        public static async Task<byte[]> ComputeHashAsync(this HashAlgorithm hasher, Stream inputStream, CancellationToken ct)
        {
            // Resets the hasher so a reused instance starts a fresh hash.
            hasher.Initialize();

            var buffer = new byte[4096];
            long streamLength = inputStream.Length;

            while (true)
            {
                ct.ThrowIfCancellationRequested();

                var readLength = await inputStream.ReadAsync(buffer, 0, 4096, ct).ConfigureAwait(false);

                ct.ThrowIfCancellationRequested();

                // The end is found by comparing the position with the length captured before
                // reading, so the last chunk, which may be shorter than the buffer, goes to
                // TransformFinalBlock, after which Hash holds the result.
                if (inputStream.Position == streamLength)
                {
                    hasher.TransformFinalBlock(buffer, 0, readLength);
                    break;
                }

                hasher.TransformBlock(buffer, 0, readLength, null, 0);
            }

            return hasher.Hash;
        }
    }
}
