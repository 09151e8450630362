/*
 * Checks Infrastructure.Core helpers and extension methods on small in-memory inputs without a
 * database: a sales network repository read from XML text, a JSON file repository, list and
 * DataTable conversion, validators, property access by name, an accent-blind LIKE pattern, text,
 * date, array, byte and stream extensions, enum string values and small exception types. Person
 * and Colour are the sample types, and no test changes data that another reads, so the tests can
 * run in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Infrastructure.Core.Database.SalesNetwork;
using Infrastructure.Core.Extension;
using Infrastructure.Core.FileSystem;
using Infrastructure.Core.Helpers;
using Infrastructure.Core.SharedDomain.StringEnum;
using Infrastructure.Core.SharedDomain.Validation;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class HelpersTests
    {
        /// <summary>
        /// Verbatim text, so each doubled quote is one quote. string.Format fills {0} with the
        /// sales company's VelvotraId, {1} with the connection string both companies share, and {2}
        /// with the services company's VelvotraId. The second network has empty Sales and Services.
        /// </summary>
        public const string SalesNetworksXml = @"<?xml version=""1.0""?>
<SalesNetworks>
  <SalesNetwork>
    <Code>NORTH</Code><Name>North</Name>
    <Brands><Brand>VW</Brand><Brand>SEAT</Brand></Brands>
    <Sales>
      <Company><Code>N1</Code><VelvotraId>{0}</VelvotraId><ConnectionString>{1}</ConnectionString></Company>
    </Sales>
    <Services>
      <Company><Code>N2</Code><VelvotraId>{2}</VelvotraId><ConnectionString>{1}</ConnectionString></Company>
    </Services>
  </SalesNetwork>
  <SalesNetwork><Code>SOUTH</Code><Name>South</Name><Brands><Brand>AUDI</Brand></Brands><Sales /><Services /></SalesNetwork>
</SalesNetworks>";

        private static SalesNetworkRepositoryXml Repository()
        {
            // With 11, "cs" and 12, company N1 under Sales gets id 11 and N2 under Services gets
            // id 12; these are the ids the lookups below use.
            return new SalesNetworkRepositoryXml(new StringReader(string.Format(SalesNetworksXml, 11, "cs", 12)));
        }

        [Fact]
        public void SalesNetworksAreReadFromXml()
        {
            var repository = Repository();
            Assert.Equal(new[] { "NORTH", "SOUTH" }, repository.FindAll().Select(n => n.Code));
            Assert.Equal("South", repository.Find("SOUTH").Name);
            Assert.Equal("N1", repository.FindCompany("11", "SEAT").Code);
            // Id 12 belongs to N2, which sits under Services, and VW is a brand of the same
            // network, yet null is expected, so a Services company does not satisfy this lookup.
            Assert.Null(repository.FindCompany("12", "VW"));
            // A brand that no network lists throws instead of giving null, unlike an unknown id
            // for a known brand.
            Assert.Throws<InvalidOperationException>(() => repository.FindCompany("11", "FIAT"));
        }

        public class Person
        {
            private string myName;
            private int myAge;
            public string Name { get { return myName; } set { myName = value; } }
            public int Age { get { return myAge; } set { myAge = value; } }
            public Person Partner { get; set; }
            public List<int> Scores { get; set; }
        }

        [Fact]
        public void JsonFileRepositoryReadsAFileOrGivesNothing()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "[{\"Name\":\"Ann\",\"Age\":30},{\"Name\":\"Bob\",\"Age\":40}]");

            Assert.Equal(new[] { "Ann", "Bob" }, new JsonFileRepository(file).GetAll<Person>().Select(p => p.Name));
            // A path with no file is expected to give an empty sequence instead of an exception.
            Assert.Empty(new JsonFileRepository(file + ".missing").TryGetAll<Person>());
        }

        [Fact]
        public void CollectionsConvertToDataTablesAndBack()
        {
            var people = new List<Person> { new Person { Name = "Ann", Age = 30 }, new Person { Name = "Bob", Age = 40 } };

            // The lower-case "name" still yields a column spelled "Name", so requested names match
            // properties without regard to case and the columns take the property's own spelling.
            var table = people.ConvertIListToDataTable("name", "Age");
            Assert.Equal(new[] { "Name", "Age" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "Ann 30", "Bob 40" }, CollectionHelper.ConvertTo<Person>(table).Select(p => p.Name + " " + p.Age));
            Assert.Null(CollectionHelper.CreateItem<Person>(null));

            var collections = CollectionHelper.GetCollections(new Person { Name = "Ann", Scores = new List<int> { 1 } });
            // Of that Person's properties, only Name and Scores hold non-null references; Age is
            // an int and Partner is null. Two entries are expected.
            Assert.Equal(2, collections.Count);
            Assert.Equal(new[] { 1, 2 }, new[] { 1, 2 }.ToObservableCollection());
        }

        [Fact]
        public void ValidatorsAcceptAndRefuse()
        {
            Assert.True(EmailValidator.IsValid("ann@example.com"));
            Assert.False(EmailValidator.IsValid("ann.example.com"));
            Assert.True(PhoneValidator.IsValid("600123123"));
            Assert.False(PhoneValidator.IsValid("600-123"));
            Assert.True(RegexValidator.IsValid("AB12", "^[A-Z]+[0-9]+$"));
            Assert.False(RegexValidator.IsValid("12AB", "^[A-Z]+[0-9]+$"));
        }

        [Fact]
        public void PropertiesAreClonedFoundAndSetByName()
        {
            var source = new Person { Name = "Ann", Age = 30, Partner = new Person { Name = "Bob" } };
            var target = new Person();

            PropertiesHelper.ClonePropertiesFrom(source, target);
            PropertiesHelper.SetPropertyValue("Age", target, 31);

            Assert.Equal("Bob", PropertiesHelper.FindPropertyValue("Partner.Name", target));
            // Bob has no Partner, so a null step in the path gives null rather than an exception.
            Assert.Null(PropertiesHelper.FindPropertyValue("Partner.Partner.Name", target));
            Assert.Equal(31, target.Age);
            // An unknown name throws, and PropertyName carries the whole path as passed, not only
            // its last part.
            Assert.Equal("Partner.Nope", Assert.Throws<PropertyNotFoundException>(() => PropertiesHelper.FindPropertyValue("Partner.Nope", target)).PropertyName);
            Assert.Throws<PropertyNotFoundException>(() => PropertiesHelper.SetPropertyValue("Nope", target, 1));
        }

        [Fact]
        public void AccentBlindLikePattern()
        {
            // Each vowel becomes a bracket class of its plain, accented and upper-case forms, so ó
            // and o share a class. Consonants are kept, and the space becomes %, letting LIKE
            // match any text between the words.
            Assert.Equal("C[aáàäâAÁÀÄÂ]m[iíìïîIÍÌÏÎ][oóòöôOÓÒÖÔ]n%R[oóòöôOÓÒÖÔ]j[oóòöôOÓÒÖÔ]", RepositorySqlHelper.ReplaceVocalsWithVocalsPattern("Camión Rojo"));
            Assert.Equal(string.Empty, RepositorySqlHelper.ReplaceVocalsWithVocalsPattern(null));
        }

        [Fact]
        public void TextAndDates()
        {
            Assert.True("Camión ROJO".ContainsIgnoringDiacriticsAndCaseSensitive("camion"));
            Assert.Equal(new[] { "a", "b" }, " a  b ".SplitWithoutSpaces());
            Assert.Equal("a b c", "a   b  c".RemoveSpaces());
            Assert.True("123".IsInt());
            Assert.False("12a".IsInt());
            Assert.Equal("2024-03-05", "20240305".ToDateFromStringIso8601Format().Value.ToIso8601DateFormat());
            Assert.Null("".ToDateFromStringIso8601Format());
            // Only the compact yyyyMMdd form parses here; empty text and the dashed form both give
            // null.
            Assert.Null("2024-03-05".ToDateFromStringIso8601Format());

            var utc = new DateTime(2024, 3, 5, 14, 7, 9, DateTimeKind.Utc);
            Assert.Equal("20240305 14:07:09", utc.ToSqlStringFormat());
            Assert.Equal("2024-03-05T14:07:09Z", utc.ToIso8601DateTimeFormat());
            Assert.Equal("2024-03-05", utc.ToIso8601DateFormat());
            Assert.Equal(string.Empty, DateTime.MinValue.ToIso8601DateTimeFormat());
            Assert.Equal(DateTimeKind.Utc, new DateTime(2024, 3, 5).WithUtcKind().Kind);

            Assert.Equal(new DateTime(2024, 3, 5), DateTimeHelper.ConvertToDateTime("05/03/2024", "es-ES"));
            // The same text is read day first under es-ES (5 March) and month first under en-US (3
            // May).
            Assert.Equal(new DateTime(2024, 5, 3), DateTimeHelper.ConvertToDateTime("05/03/2024", "en-US"));
        }

        [Fact]
        public void ArraysAndStreams()
        {
            var blank = "xxxx".ToCharArray();
            blank.FillWithBlank();
            var dataAndBlank = "xxxx".ToCharArray();
            dataAndBlank.FillWithDataAndBlank("ab");
            var dataOrBlank = "xxxx".ToCharArray();
            dataOrBlank.FillWithDataOrBlank("ab");

            // With "ab" on four characters, FillWithBlank sets all four to spaces, and
            // FillWithDataAndBlank writes the data and pads the rest with spaces.
            // FillWithDataOrBlank writes the data and leaves the rest as it was.
            Assert.Equal("    ", new string(blank));
            Assert.Equal("ab  ", new string(dataAndBlank));
            Assert.Equal("abxx", new string(dataOrBlank));
            // The bits are kept, not the values: 255 becomes -1 as a signed byte, and -1 turns
            // back into 255.
            Assert.Equal(new sbyte[] { -1, 1 }, new byte[] { 255, 1 }.ConvertToSigned());
            Assert.Equal(new byte[] { 255, 1 }, new sbyte[] { -1, 1 }.ConvertToUnsigned());

            var stream = new MemoryStream(Encoding.UTF8.GetBytes("text"));
            // The stream is moved one byte forward, yet the whole text is expected, so
            // ConvertToString reads from the start.
            stream.ReadByte();
            Assert.Equal("text", stream.ConvertToString());
        }

        public enum Colour
        {
            [StringValue("R")] Red,
            [StringValue("G")] Green,
            Blue
        }

        [Fact]
        public void StringValuesOfEnums()
        {
            Assert.Equal("G", Colour.Green.GetStringValue());
            Assert.Null(Colour.Blue.GetStringValue());
            Assert.Equal(Colour.Red, typeof(Colour).GetEnumValue("R"));
            Assert.Throws<ArgumentOutOfRangeException>(() => typeof(Colour).GetEnumValue("X"));
        }

        [Fact]
        public void SmallValues()
        {
            // The doubled trailing period is expected to come back as one.
            Assert.Equal("Saved.", new Message(1, SeverityLevel.Information, "Saved..").Text);
            Assert.Throws<ArgumentNullException>(() => new Message(1, SeverityLevel.Information, null));

            var error = new ValidationException("Name", "Required", "Name is required").ValidationErrors.Single();
            Assert.Equal("Name Required Name is required", error.PropertyName + " " + error.MessageKey + " " + error.DisplayMessage);

            Assert.Equal("id", Assert.Throws<ArgumentNullException>(() => ExceptionHelper.ThrowArgumentNullException(null, "id")).ParamName);
            Assert.Equal("id", Assert.Throws<ArgumentException>(() => ExceptionHelper.ThrowArgumentException(null, "id", "needed")).ParamName);
            ExceptionHelper.ThrowArgumentException(1, "id");

            var vin = SqlParameterHelper.ForVin("WVWZZZ1JZXW000001");
            // The parameter is non-Unicode and fixed-length, and its length is the 17 characters
            // of the sample value.
            Assert.True(vin.IsAnsi && vin.IsFixedLength);
            Assert.Equal(17, vin.Length);
        }
    }
}
