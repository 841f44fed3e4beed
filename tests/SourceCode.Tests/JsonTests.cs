using System.Text;
using SourceCode.Json;
using Xunit;

namespace SourceCode.Tests
{
    public class JsonTests
    {
        [Fact]
        public void DocumentWrittenByTheWriterReadsBack()
        {
            var builder = new StringBuilder();
            using (var writer = new JsonWriter(builder))
            {
                writer.WriteStartObject();
                // The quote and newline must come out as \" and \n escapes.
                writer.WriteNameValue("name", "Leave \"request\"\n");
                writer.WriteName("days");
                writer.WriteStartArray();
                writer.WriteValue(2);
                writer.WriteValue(3.5);
                writer.WriteEndArray();
                writer.WriteNameValue("approved", true);
                // A name with no value is written as null.
                writer.WriteNameValue("note");
                writer.WriteEndObject();
            }

            // Compact output with no whitespace; 2 is written as an integer and 3.5 as given.
            Assert.Equal("{\"name\":\"Leave \\\"request\\\"\\n\",\"days\":[2,3.5],\"approved\":true,\"note\":null}", builder.ToString());

            var reader = new JsonReader(builder.ToString());
            reader.Read();
            reader.ReadStartObject();
            Assert.Equal("name", reader.ReadName());
            Assert.Equal("Leave \"request\"\n", reader.ReadString());
            Assert.Equal("days", reader.ReadName());
            reader.ReadStartArray();
            Assert.Equal(2, reader.ReadNumberAsInt32());
            Assert.Equal(3.5, reader.ReadNumberAsDouble());
            reader.ReadEndArray();
            // ReadToField passes over "approved" without reading it and stops on "note".
            Assert.True(reader.ReadToField("note"));
            // A JSON null reads back as a null string.
            Assert.Null(reader.ReadString());
            reader.ReadEndObject();
        }

        [Fact]
        public void ReaderSkipsNestedValuesAndDecodesUnicodeEscapes()
        {
            var reader = new JsonReader("{\"skip\":{\"a\":[1,{\"b\":2}]},\"text\":\"caf\\u00e9\"}");
            reader.Read();
            reader.ReadStartObject();
            reader.ReadName();
            // Skip consumes the whole nested object, its array and inner object included, leaving
            // the reader on the next name.
            reader.Skip();

            Assert.Equal("text", reader.ReadName());
            Assert.Equal("café", reader.ReadString());
        }

        [Fact]
        public void ReaderJoinsASurrogatePairWrittenAsTwoEscapes()
        {
            var reader = new JsonReader("[\"\\ud83d\\ude00!\"]");
            reader.Read();
            reader.ReadStartArray();

            Assert.Equal("\ud83d\ude00!", reader.ReadString());
        }

        [Fact]
        public void ReadingTheWrongTokenNamesWhatWasFound()
        {
            var reader = new JsonReader("[true]");
            reader.Read();
            reader.ReadStartArray();

            var ex = Assert.Throws<JsonReaderException>(() => reader.ReadString());
            // The message names both the token found and the token expected.
            Assert.Equal("Invalid state for reading. Found Boolean, expected String.", ex.Message);
        }

        [Fact]
        public void WriterRefusesAValueWhereANameIsDue()
        {
            var writer = new JsonWriter(new StringBuilder());
            writer.WriteStartObject();

            // Inside an object a name must come first, so a bare value is refused.
            Assert.Throws<JsonWriterInvalidStateException>(() => writer.WriteValue(1));
        }
    }
}
