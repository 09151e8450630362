/*
 * Builds a TranslationService for the given culture name over a JsonTranslationProvider that reads
 * path-prefixed JSON files such as path_en.json.
 */
namespace Infrastructure.Core.Multilanguage
{
    public static class FileTranslationServiceFactory
    {     
        public static TranslationService CreateJson(string cultureName, string path)
        {
            return GetJsonTranslationService(cultureName, path);
        }

        private static TranslationService GetJsonTranslationService(string cultureName, string path)
        {
            // Provider  
            var transProvider = new JsonTranslationProvider(path);
            
            // service
            return new TranslationService(transProvider, cultureName);
        }
    }
}
