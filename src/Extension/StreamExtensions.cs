/*
 * Reads a whole stream as text from its start.
 */
using System.IO;

namespace Infrastructure.Core.Extension
{
    public static class StreamExtensions
    {
        public static string ConvertToString(this Stream source)
        {
            // Requires a seekable stream. The reader is not disposed, so the stream stays open.
            source.Position = 0;
            var reader = new StreamReader(source);
            return reader.ReadToEnd();
        }
    }
}
