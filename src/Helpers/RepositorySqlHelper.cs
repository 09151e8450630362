using System;
using System.Text.RegularExpressions;

namespace Infrastructure.Core.Helpers
{
    public static class RepositorySqlHelper
    {
        /// <summary>
        /// Reemplaza las vocales (con acento o sin) por el patron adecuado para utilizar en un LIKE de SQL de manera CASE sensitive
        /// </summary>        
        public static string ReplaceVocalsWithVocalsPattern(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return string.Empty;
            }

            var filterString = RemoveAccentsWithRegEx(filter);
            filterString = ReplaceVocalsWithoutAccentsWithVocalsPattern(filterString);
            // Spaces become %, so the words match with any text between them.
            filterString = filterString.Replace(" ", "%");

            return filterString;
        }

        private static string RemoveAccentsWithRegEx(string inputString)
        {
            // The | inside each class is a literal character, so pipes in the input also turn into
            // vowels. Plain capital vowels turn lowercase too, so the next step covers them. The
            // regexes are rebuilt on every call.
            var regexLowerA = new Regex("[á|à|ä|â|A|Á|À|Ä|Â]", RegexOptions.Compiled);
            var regexLowerE = new Regex("[é|è|ë|ê|E|É|È|Ë|Ê]", RegexOptions.Compiled);
            var regexLowerI = new Regex("[í|ì|ï|î|I|Í|Ì|Ï|Î]", RegexOptions.Compiled);
            var regexLowerO = new Regex("[ó|ò|ö|ô|O|Ó|Ò|Ö|Ô]", RegexOptions.Compiled);
            var regexLowerU = new Regex("[ú|ù|ü|û|U|Ú|Ù|Ü|Û]", RegexOptions.Compiled);

            inputString = regexLowerA.Replace(inputString, "a");
            inputString = regexLowerE.Replace(inputString, "e");
            inputString = regexLowerI.Replace(inputString, "i");
            inputString = regexLowerO.Replace(inputString, "o");
            inputString = regexLowerU.Replace(inputString, "u");

            return inputString;
        }

        /// <summary>
        /// This order is safe because none of the replacement patterns contains a lowercase vowel
        /// that a later step would replace again.
        /// </summary>
        private static string ReplaceVocalsWithoutAccentsWithVocalsPattern(string filterString)
        {
            filterString = filterString.Replace("a", "[aáàäâAÁÀÄÂ]");
            filterString = filterString.Replace("e", "[eéèëêEÉÈËÊ]");
            filterString = filterString.Replace("i", "[iíìïîIÍÌÏÎ]");
            filterString = filterString.Replace("o", "[oóòöôOÓÒÖÔ]");
            filterString = filterString.Replace("u", "[uúùüûUÚÙÜÛ]");
   
            return filterString;
        }
    }
}
