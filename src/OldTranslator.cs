/*
 * Single-method contract that maps a resource key to a localized string.
 */
namespace Infrastructure.Core
{
    public interface OldTranslator
    {  
        string LocaleString(string resourceKey);
    }
}
