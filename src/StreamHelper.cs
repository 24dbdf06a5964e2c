/*
 * Helpers that work on a seekable stream. One copies a byte range into a new memory stream, and
 * the other returns the Base64-encoded SHA-1 of the whole stream. Both move the source stream's
 * position, and the returned part is left positioned at its end.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Box
{
    /// <summary>
    /// Provides additional methods for handling the ContentStream.
    /// </summary>
    internal static class StreamHelper
    {
        /// <summary>
        /// Reads a file part.
        /// </summary>
        /// <param name="stream">The content stream instance.</param>
        /// <returns>MemoryStream</returns>
        public static Stream GetFilePart(Stream stream, long partSize, long partOffset)
        {
            var buffer = new byte[4096];
            stream.Position = partOffset;
            int len;
            var memStream = new MemoryStream();

            do
            {
                len = stream.Read(buffer, 0, buffer.Length);
                if (len > 0)
                {
                    long bytesToWrite = len;
                    var lastRead = false;
                    // This read reaches or passes partSize, so only the remainder is written.
                    // Example with partSize 10000: the reads give 4096, then 8192, then 2 x 4096 +
                    // 1808. For partSize 0, the first read writes nothing and stops. If the stream
                    // ends first, the part is shorter.
                    if (memStream.Length + len >= partSize)
                    {
                        bytesToWrite = partSize - memStream.Length;
                        lastRead = true;
                    }
                    memStream.Write(buffer, 0, Convert.ToInt32(bytesToWrite));

                    if (lastRead)
                    {
                        break;
                    }
                }

            } while (len > 0);

            return memStream;
        }

        public static string GetSha1Hash(Stream stream)
        {
            // Rewinds first so the hash always covers the full stream, whatever was read before.
            stream.Position = 0;
            using (var sha1 = SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(stream));
            }
        }
    }
}
