/*
 * Fills a fixed-size char buffer with a string padded by spaces. Data longer than the buffer
 * throws IndexOutOfRangeException.
 */
namespace Infrastructure.Core.Extension
{
    public static class CharArrayExtension
    {
        public static void FillWithBlank(this char[] source)
        {
            for (int i = 0; i < source.Length; i++)
            {
                source[i] = ' ';
            }
        }

        public static void FillWithDataAndBlank(this char[] source, string data)
        {
            // The buffer is blanked first, so writing "ab" into a four-char buffer gives "ab"
            // followed by two spaces.
            source.FillWithBlank();
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            for (var i = 0; i < data.Length; i++)
            {
                source[i] = data[i];
            }
        }

        public static void FillWithDataOrBlank(this char[] source, string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                source.FillWithBlank();
                return;
            }

            // Nothing is blanked here, so positions past the data keep their old contents: "ab"
            // written into "wxyz" gives "abyz".
            for (int i = 0; i < data.Length; i++)
            {
                source[i] = data[i];
            }
        }                
    }
}
