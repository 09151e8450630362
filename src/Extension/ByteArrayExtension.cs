/*
 * Converts each byte between signed and unsigned form into a new array. In an unchecked context,
 * -1 becomes 255 and 200 becomes -56.
 */
using System;

namespace Infrastructure.Core.Extension
{
    public static class ByteArrayExtension
    {
        public static byte[] ConvertToUnsigned(this sbyte[] source)
        {
            return Array.ConvertAll(source, b => (byte)b);
        }

        public static sbyte[] ConvertToSigned(this byte[] source)
        {
            return Array.ConvertAll(source, b => (sbyte)b);
        }
    }
}
