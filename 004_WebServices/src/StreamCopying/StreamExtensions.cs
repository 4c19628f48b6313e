/*
 * Copies one stream into another asynchronously through a single reusable buffer. After each chunk
 * is written, it can report the running count of bytes written so far.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
namespace StreamCopying {
    static class StreamExtensions {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static async Task CopyToAsync(this Stream source, Stream destination, int bufferSize, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken)) {
            byte[] buffer = new byte[bufferSize];
            int bytesRead;
            long totalCopied = 0;
            // The loop stops when a read returns zero, which marks the end of the source. For
            // example, reads of 4096, 4096 and 1808 bytes would report 4096, 8192 and then 10000.
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0) {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                totalCopied += bytesRead;
                if (progress != null) {
                    progress.Report(totalCopied);
                }
            }
        }
    }
}
