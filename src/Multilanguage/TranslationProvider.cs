/*
 * Translates a key for a culture with format arguments, or returns that culture's whole
 * key-to-text dictionary.
 */
using System.Collections.Generic;
using System.Globalization;
  
namespace Infrastructure.Core.Multilanguage
{
    public interface TranslationProvider
    {     
        string Translate(string key, CultureInfo language, params object[] args);
        IDictionary<string, string> DictionaryForCulture(CultureInfo language);
    }
}
