/*
 * Maps cultures to numeric language ids and back, falling back to es-ES (id 1) when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Core.Helpers;

namespace Infrastructure.Core.Multilanguage
{
    public static class CultureIdResolver
    {
        private static readonly Dictionary<string, int> CultureIds = new Dictionary<string, int>
        {
            {"es-ES", 1},
            {"en-US", 2},
            {"en-GB", 2},
            {"de-DE", 3},
            {"fr-FR", 4},
            {"pt-PT", 5}
        };

        private const string DefaultCulture = "es-ES";    

        public static int Resolve(System.Globalization.CultureInfo culture)
        {
            // Lookup order is the exact name, then the first key starting with the two-letter
            // language, then the default; e.g. en-AU gives 2 and it-IT gives 1.
            if (!CultureIds.ContainsKey(culture.Name))
            {
                if (!CultureIds.Any(x => x.Key.StartsWith(culture.TwoLetterISOLanguageName)))
                {
                    return CultureIds[DefaultCulture];
                }
                return CultureIds.First(x => x.Key.StartsWith(culture.TwoLetterISOLanguageName)).Value;
            }
            return CultureIds[culture.Name];
        }

        public static string GetCultureName(int languageId)
        {
            // Id 2 has two names, so the first entry enumerated wins; an unknown id yields a
            // default pair with a null key, which gives es-ES.
            return CultureIds.FirstOrDefault(x => x.Value == languageId).Key??DefaultCulture;
        }
    }
}
