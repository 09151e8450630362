/*
 * Turns an encoded string back into text in three steps: it XORs each pair of hex digits with a
 * digit character of the salt's decimal form, strips the digit padding, and moves the last three
 * characters to the front.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Infrastructure.Core.Database
{
    public class PasswordDecode
    {
        public static string Decode(string encodedString, string salt)
        {
            var data = string.Empty;
            var saltDec = StringToDec(salt);
            var counter = 0;

            // Each step reads two characters, so the input needs an even length. The XOR uses the
            // digit character's code: salt "A" gives "65", and pair "41" (65) XOR '6' (54) gives
            // 119, which is 'w'.
            for (var i = 0; i < encodedString.Length; i += 2)
            {
                var k = encodedString.Substring(i, 2);
                var b = StringToHex(k);
                var x = saltDec[counter];
                var y = b ^ x;
                data += (char)y;
                counter = ++counter % saltDec.Length;
            }

            return SortString(RemoveDigitPadding(data));
        }

        private static string SortString(string data)
        {
            // Needs at least three characters. For example, "abcdef" becomes "defabc".
            var length = data.Length - 3;
            var sortedString = data.Substring(length, 3) + data.Substring(0, length);
            return sortedString;
        }

        private static string RemoveDigitPadding(string paddedString)
        {
            var response = string.Empty;
            // Walking backwards, each digit that is kept drops the character just before it, so
            // "x5ab" becomes "5ab".
            for (var i = paddedString.Length - 1; i >= 0; i--)
            {
                response = paddedString[i] + response;
                if (IsDigit(paddedString[i])) i--;
            }
            return response;
        }

        private static bool IsDigit(char c)
        {
            return '0' <= c && c <= '9';
        }

        private static string StringToDec(string salt)
        {
            return salt.Aggregate(string.Empty, (current, c) => current + CharToDecimal(c));
        }

        private static string CharToDecimal(char character)
        {
            return Convert.ToInt32(character).ToString(CultureInfo.InvariantCulture);
        }

        private static int StringToHex(string hexString)
        {
            return Convert.ToInt32(hexString, 16);
        }
    }
}
