/*
 * Contract that lists every available language.
 */
using System.Collections.Generic;

namespace Infrastructure.Core.SharedDomain.Localization.Repositories
{
    public interface LanguageRepository
    {
        IEnumerable<Language> GetAll();
    }
}
