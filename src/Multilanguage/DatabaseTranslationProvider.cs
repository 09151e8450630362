/*
 * Two translation providers that look up a key in a per-culture dictionary, fall back to a default
 * culture's dictionary, and return null when neither has the key. Each loads a culture's
 * dictionary on first request and keeps it for the life of the instance. The database provider
 * reads gen.Localization rows and falls back to es-ES. The JSON provider reads a file named by the
 * two-letter culture prefix and falls back to en-US.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Infrastructure.Core.Database;
using Infrastructure.Core.Logging;
using Insights = Infrastructure.Core.Logging.Insights;

namespace Infrastructure.Core.Multilanguage
{
    public class DatabaseTranslationProvider : TranslationProvider
    {
        private readonly IDictionary<CultureInfo, IDictionary<string, string>> loadedLanguages = new Dictionary<CultureInfo, IDictionary<string, string>>();
        private readonly ConnectionProvider conn;
        private static readonly CultureInfo DefaultCulture = new CultureInfo("es-ES");

        public DatabaseTranslationProvider(ConnectionProvider connection)
        {
            this.conn = connection;
        }

        /// <summary>
        /// Two-argument calls inside the class bind to this overload rather than to the public
        /// params one, because a non-params match wins overload resolution.
        /// </summary>
        private string Translate(string key, CultureInfo language)
        {
            var dic = DictionaryForCulture(language);
            if (dic.ContainsKey(key))
            {
                return dic[key];
            }
            // The default dictionary is loaded and cached on the first fallback; when the language
            // is already es-ES, the same dictionary is checked twice.
            if (DefaultLanguageDictionary().ContainsKey(key))
            {
                return DefaultLanguageDictionary()[key];
            }

            return null;
        }

        #region interface
        public string Translate(string key, CultureInfo language, params object[] args)
        {
            // Without arguments the stored text is returned as is, so braces in it are never
            // treated as format items.
            if (!args.Any())
            {
                return Translate(key, language);
            }

            // A missing key gives null here too, left for the caller's fallback.
            var translation = Translate(key, language);
            // E.g. stored "Hello {0}" with the argument "world" gives "Hello world"; malformed
            // braces make string.Format throw a FormatException.
            return translation == null ? null : string.Format(translation, args);
        }

        public IDictionary<string, string> DictionaryForCulture(CultureInfo language)
        {
            if (!loadedLanguages.ContainsKey(language))
            {
                // CultureInfo keys compare by culture, so two separately created es-ES instances
                // share one entry.
                loadedLanguages[language] = LoadLanguageFromDatabase(language);
            }
            return loadedLanguages[language];
        }
        #endregion

        private IDictionary<string, string> DefaultLanguageDictionary()
        {
            return DictionaryForCulture(DefaultCulture);
        }

        private IDictionary<string, string> LoadLanguageFromDatabase(CultureInfo language)
        {
            const string query = @"SELECT locKey,value
                               FROM gen.Localization AS loc
                               WHERE loc.languageId = @language";

            // The id comes from CultureIdResolver, so an unknown culture loads the es-ES rows
            // under its own key; duplicate locKey rows make ToDictionary throw.
            var translations = conn.Query<dynamic>(query, new { language = CultureIdResolver.Resolve(language) });
            return translations.ToDictionary(k => k.locKey as string, v => v.value as string);
        }
    }

    public class JsonTranslationProvider : TranslationProvider
    {
        private readonly IDictionary<CultureInfo, IDictionary<string, string>> loadedLanguages = new Dictionary<CultureInfo, IDictionary<string, string>>();
        private readonly string path;
        private static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");

        public JsonTranslationProvider(string path)
        {
            this.path = path;
        }

        private string Translate(string key, CultureInfo language)
        {
            var dic = DictionaryForCulture(language);
            if (dic.ContainsKey(key))
            {
                return dic[key];
            }
            if (DefaultLanguageDictionary().ContainsKey(key))
            {
                return DefaultLanguageDictionary()[key];
            }

            return null;
        }

        public string Translate(string key, CultureInfo language, params object[] args)
        {
            if (!args.Any())
            {
                return Translate(key, language);
            }

            var translation = Translate(key, language);
            return translation == null ? null : string.Format(translation, args);
        }

        public IDictionary<string, string> DictionaryForCulture(CultureInfo language)
        {
            if (!loadedLanguages.ContainsKey(language))
            {
                loadedLanguages[language] = LoadLanguageFromFile(language);
            }
            return loadedLanguages[language];
        }

        private IDictionary<string, string> DefaultLanguageDictionary()
        {
            return DictionaryForCulture(DefaultCulture);
        }

        private IDictionary<string, string> LoadLanguageFromFile(CultureInfo language)
        {
            // E.g. path "lang/texts" with fr-FR reads "lang/texts_fr.json", or
            // "lang/texts_en.json" when that file is missing; in that case the default content is
            // cached under fr-FR.
            var fileName = path + "_" + GetCultureString(language) + ".json";
            if (!System.IO.File.Exists(fileName))
            {
                fileName = path + "_" + GetCultureString(DefaultCulture) + ".json";
            }

            try
            {
                using (var r = new System.IO.StreamReader(fileName))
                {
                    string json = r.ReadToEnd();
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<IDictionary<string, string>>(json);
                }
            }
            catch (Exception e)
            {
                // The failure is logged and an empty dictionary is returned, which the caller
                // caches, so that culture is not read again.
                Insights.Tracker.Exception(e);
                return new Dictionary<string, string>();
            }
        }

        private static string GetCultureString(CultureInfo language)
        {
            // Takes the first two characters of the name, e.g. en-GB gives en, so all English
            // cultures share one file.
            return language.Name.Substring(0, 2);
        }
    }
}
