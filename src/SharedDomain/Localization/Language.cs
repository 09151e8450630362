namespace Infrastructure.Core.SharedDomain.Localization
{
    /// <summary>
    /// A language that LanguageRepository lists.
    /// </summary>
    public class Language
    {
    }
}
