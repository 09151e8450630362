/*
 * Exercises the localization layer through four paths: database-backed translations with a Spanish
 * fallback and marked misses, culture-to-language-id mapping, JSON-file translations with an
 * English fallback, and a static extension that translates through whichever service is assigned
 * to it. The database test seeds rows for company 1801 before creating services, and the file
 * tests write uniquely named temporary files.
 */
using System;
using System.Globalization;
using System.IO;
using Infrastructure.Core.Multilanguage;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class TranslationTests
    {
        [Fact]
        public void DatabaseTranslationsFallBackToSpanishAndMarkMissingKeys()
        {
            // Language 1 holds the fallback texts and language 2 the English ones; Screen.Only
            // exists only in language 1, and Other.Key lies outside the Screen prefix.
            StandIn.Run(StandIn.NewCompany(1801), @"
                insert into gen.Localization (locKey, value, languageId) values
                    ('Screen.Title', 'Title', 2), ('Screen.Title', 'Titulo', 1), ('Screen.Only', 'Solo', 1),
                    ('Screen.Hello', 'Hello {0}', 2), ('Other.Key', 'Other', 2), ('SharedDomain.Ok', 'OK', 2)");

            var english = VelvotraTranslationServiceFactory.Create(1801, "en-GB");
            // ja-JP resolves to language id 1 (see CulturesResolveToLanguageIds), so this service
            // answers with the language-1 texts.
            var unknownCulture = VelvotraTranslationServiceFactory.Create(1801, "ja-JP", StandIn.Central);

            Assert.Equal("Title", english.Translate("Screen.Title"));
            Assert.Equal("Solo", english.Translate("Screen.Only"));
            Assert.Equal("!Screen.None!", english.Translate("Screen.None"));
            Assert.Equal("Hello Ann", english.Translate("Screen.Hello", "Ann"));
            // The missing key is used as the format string, so {0} is filled with Ann before the
            // exclamation marks are added.
            Assert.Equal("!Screen.None Ann!", english.Translate("Screen.None {0}", "Ann"));
            Assert.Equal("Titulo", unknownCulture.Translate("Screen.Title"));
            // Screen.Only and Other.Key are left out, yet SharedDomain.Ok appears even though only
            // the Screen prefix is passed.
            Assert.Equal("{\"Screen.Title\":\"Title\",\"Screen.Hello\":\"Hello {0}\",\"SharedDomain.Ok\":\"OK\"}",
                new TranslationsToJsonConverter(english, "Screen").Convert());
            // Overlapping prefixes such as Screen and Screen.T still yield each key once.
            Assert.Equal(new[] { "Screen.Title", "Screen.Hello", "SharedDomain.Ok" }, english.GetTranslationsDictionary("Screen", "Screen.T", "SharedDomain").Keys);
        }

        [Fact]
        public void CulturesResolveToLanguageIds()
        {
            Assert.Equal(4, CultureIdResolver.Resolve(new CultureInfo("fr-CA")));
            Assert.Equal(1, CultureIdResolver.Resolve(new CultureInfo("ja-JP")));
            Assert.Equal("en-US", CultureIdResolver.GetCultureName(2));
            // An unknown id such as 99 maps back to es-ES.
            Assert.Equal("es-ES", CultureIdResolver.GetCultureName(99));
        }

        [Fact]
        public void JsonFileTranslationsFallBackToEnglish()
        {
            var path = Path.Combine(Path.GetTempPath(), "texts" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(path + "_en.json", "{\"Save\":\"Save\",\"Close\":\"Close\"}");
            File.WriteAllText(path + "_de.json", "{\"Save\":\"Speichern\"}");
            // No it file is written, and the fr file cannot be parsed, so both cultures must fall
            // back to the English file.
            File.WriteAllText(path + "_fr.json", "not json");

            Assert.Equal("Speichern", FileTranslationServiceFactory.CreateJson("de-DE", path).Translate("Save"));
            Assert.Equal("Close", FileTranslationServiceFactory.CreateJson("de-DE", path).Translate("Close"));
            Assert.Equal("Save", FileTranslationServiceFactory.CreateJson("it-IT", path).Translate("Save"));

            // The parse failure is written to the console as an error naming JsonReaderException,
            // and Save still resolves through English.
            var output = Logs.CaptureConsole(() => Assert.Equal("Save", FileTranslationServiceFactory.CreateJson("fr-FR", path).Translate("Save")));
            Assert.Contains("[Error][JsonReaderException]", output);
        }

        [Fact]
        public void TranslateExtensionTranslatesThroughItsServiceOrGivesTheKey()
        {
            var path = Path.Combine(Path.GetTempPath(), "xaml" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(path + "_en.json", "{\"Window.Title\":\"Main window\"}");
            try
            {
                // TranslationService is static and shared, so it is cleared here and again in
                // finally; with no service, Translate returns the key unchanged.
                TranslateExtension.TranslationService = null;
                Assert.Equal("Window.Title", TranslateExtension.Translate("Window.Title"));

                TranslateExtension.TranslationService = FileTranslationServiceFactory.CreateJson("en-US", path);
                Assert.Equal("Main window", TranslateExtension.Translate("Window.Title"));
            }
            finally
            {
                TranslateExtension.TranslationService = null;
            }
        }
    }
}
