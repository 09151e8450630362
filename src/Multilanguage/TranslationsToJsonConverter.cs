/*
 * Serializes the service's translations into a JSON object string of key to value. The entries are
 * those whose keys start with any of the stored filter patterns, plus every SharedDomain entry.
 */
namespace Infrastructure.Core.Multilanguage
{
    using Newtonsoft.Json;

    public class TranslationsToJsonConverter
    {
        private readonly string[] filterPattern;
        private readonly TranslationService translationService;
        
        public TranslationsToJsonConverter(TranslationService translationService, params string[] filterPattern)
        {
            this.translationService = translationService;
            this.filterPattern = filterPattern;
        }

        public string Convert()
        {
            return JsonConvert.SerializeObject(translationService.GetTranslationsDictionary(filterPattern));
        }
    }
}
