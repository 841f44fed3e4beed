using Serilog;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.PdfConverter.Api.Converter
{
    /// <summary>
    /// Reads a file that may still be held open by its writer, retrying on IOException.
    /// </summary>
    public static class RecentlyWrittenFile
    {
        private const int MAX_ATTEMPTS = 10;
        private const int DELAY = 100;

        /// <summary>
        /// Only purpose of this method is to encapsulate the file read.
        /// It will atempt to read the file several times and only throw an exception if it cannot read one once.
        /// </summary>
        /// <param name="path">Complete path to the file</param>
        /// <param name="maxAttempts">Maximum number of attempts to access the file before throwing an exception</param>
        /// <param name="cancellationToken">A cancellation token representing the pending requests</param>
        /// <returns>A "TaskCompletionSource" containing a byte array. When awaited, it will return that array</returns>
        static async public Task<byte[]> ReadAllBytesAsync(string path, int maxAttempts = MAX_ATTEMPTS, CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<byte[]>();

            var result = default(byte[]);
            var attempts = 0;

            // A successful read never returns null; an empty file yields an empty array, so the
            // loop ends after any successful read.
            while (result == default(byte[]))
            {
                try
                {
                    attempts++;
                    result = await File.ReadAllBytesAsync(path, cancellationToken);
                    tcs.TrySetResult(result);
                }
                catch (IOException exception)
                {
                    // With the defaults, up to 9 waits of 100 ms come before the last IOException
                    // is rethrown. A maxAttempts of 1 or less rethrows the first failure.
                    if (attempts >= maxAttempts)
                    {
                        throw;
                    }
                    Log.Debug($"ReadAllRecentlyWrittenBytesAsync attempt: {attempts} Exception: {exception}");
                    // Cancellation during the wait is not an IOException, so it leaves the loop.
                    await Task.Delay(DELAY, cancellationToken);
                }
            }

            return await tcs.Task;
        }
    } // class
} // namespace
