/*
 * Holds one process-wide OldTranslator in a static field, read and replaced through the static
 * Translator property.
 */
using System.Resources;
using Infrastructure.Core.Helpers;

namespace Infrastructure.Core
{    
    public class AidaApplication
    {
        public static OldTranslator Translator
        {
            get { return translation; }
            set { translation = value; }
        }
        static OldTranslator translation;

    }
}
