namespace Infrastructure.Core.Multilanguage
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public class TranslationService
    {
        private const string SharedDomainPattern = "SharedDomain";
        private readonly TranslationProvider translationProvider;
        private readonly string cultureName;

        /// <summary>
        /// Recomputed on every access; with no culture name given, it follows the calling thread's
        /// UI culture at call time.
        /// </summary>
        private System.Globalization.CultureInfo CurrentLanguage
        {
            get
            {
                if (!string.IsNullOrEmpty(cultureName))
                {
                    return System.Globalization.CultureInfo.CreateSpecificCulture(cultureName);
                }

                return Thread.CurrentThread.CurrentUICulture;
            }
        }
        
        public TranslationService(TranslationProvider provider)
        {
            translationProvider = provider;
        }

        public TranslationService(TranslationProvider provider, string cultureName)
        {
            translationProvider = provider;
            this.cultureName = cultureName;
        }

        public virtual string Translate(string key, params object[] args)
        {
            var translation = translationProvider.Translate(key, CurrentLanguage, args);
            // A null from the provider means no translation; the fallback wraps the key in
            // exclamation marks so missing entries stand out on screen.
            return translation ?? DefaultValueWhenHasNotBeenSent(key, args);
        }

        private static string DefaultValueWhenHasNotBeenSent(string key)
        {
            return string.Format("!{0}!", key);
        }

        /// <summary>
        /// The key is wrapped first and then used as a format string, so "Hello {0}" with "Ann"
        /// yields "!Hello Ann!"; braces in a key that do not match args leave it unformatted.
        /// </summary>
        private static string DefaultValueWhenHasNotBeenSent(string key, params object[] args)
        {
            try
            {
                return string.Format(DefaultValueWhenHasNotBeenSent(key), args);
            }
            catch (System.FormatException)
            {
                return DefaultValueWhenHasNotBeenSent(key);
            }
        }

        public Dictionary<string, string> GetTranslationsDictionary(params string[] filterPatterns)
        {
            var translationsForCurrentCultureName = translationProvider.DictionaryForCulture(CurrentLanguage);
            var selectedTranslations = new Dictionary<string, string>();
            
            // Each pass rebuilds the dictionary; Union keeps a key matched by two patterns once.
            foreach (var filterPattern in filterPatterns)
            {
                selectedTranslations = selectedTranslations
                    .Union(translationsForCurrentCultureName.Where(x => x.Key.StartsWith(filterPattern)))
                    .ToDictionary(x => x.Key, x => x.Value);
            }

            // SharedDomain entries are always appended, once even when a filter pattern matches
            // them.
            return selectedTranslations
                .Union(translationsForCurrentCultureName.Where(x => x.Key.StartsWith(SharedDomainPattern)))
                .ToDictionary(x=> x.Key, x=> x.Value);
        }
    }
}
