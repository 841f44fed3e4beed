/*
 * Round-trips object graphs through FastBinaryFormatter and sequences of values through
 * PacketCoder. Also checks Wildcard matching and SQL LIKE translation, FriendlyStringFormat, and
 * the stream and reader helpers. Each round trip writes to a MemoryStream and sets Position back
 * to 0 before reading; otherwise reading would start at the end of what was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Runtime.Serialization;
using SourceCode.Text.RegularExpressions;
using Xunit;

namespace SourceCode.Tests
{
    public class SerializationAndTextTests
    {
        [Serializable]
        public class Change
        {
            public string Name;
            public int[] Versions;
            public DateTime When;
            public Change Previous;
        }

        [Fact]
        public void FormatterRoundTripsAnObjectGraph()
        {
            // The nested Change leaves Versions and Previous null, so nulls travel through the
            // graph too.
            var graph = new Change { Name = "Form", Versions = new[] { 1, 2 }, When = new DateTime(2020, 5, 1), Previous = new Change { Name = "View" } };
            var formatter = new FastBinaryFormatter();
            var stream = new MemoryStream();

            formatter.Serialize(stream, graph);
            stream.Position = 0;
            var copy = (Change)formatter.Deserialize(stream);

            Assert.Equal("Form", copy.Name);
            Assert.Equal(new[] { 1, 2 }, copy.Versions);
            Assert.Equal(graph.When, copy.When);
            Assert.Equal("View", copy.Previous.Name);
        }

        [Serializable]
        public class TypeHolder
        {
            public Type Kind;
            public List<int> Numbers;
        }

        [Fact]
        public void FormatterRoundTripsOpenAndClosedGenericTypes()
        {
            var formatter = new FastBinaryFormatter();
            var stream = new MemoryStream();

            // An open generic type as a field value beside a closed generic list.
            formatter.Serialize(stream, new TypeHolder { Kind = typeof(Dictionary<,>), Numbers = new List<int> { 4, 5 } });
            stream.Position = 0;
            var copy = (TypeHolder)formatter.Deserialize(stream);

            Assert.Equal(typeof(Dictionary<,>), copy.Kind);
            Assert.Equal(new[] { 4, 5 }, copy.Numbers);
        }

        [Fact]
        public void PacketCoderReadsValuesBackInOrderIncludingCompressedStrings()
        {
            // 5003 characters, mostly one repeated letter, for the compressed-string case; the
            // values are decoded in the order they were encoded.
            var longText = new string('x', 5000) + "end";
            var stream = new MemoryStream();
            PacketCoder.Encode(stream, longText);
            PacketCoder.Encode(stream, -123456);
            PacketCoder.Encode(stream, "short");
            PacketCoder.Encode(stream, 2.5d);

            stream.Position = 0;
            Assert.Equal(longText, PacketCoder.DecodeString(stream));
            Assert.Equal(-123456, PacketCoder.DecodeInt32(stream));
            Assert.Equal("short", PacketCoder.DecodeString(stream));
            Assert.Equal(2.5d, PacketCoder.DecodeDouble(stream));
        }

        [Fact]
        public void WildcardMatchesWithinPathSegments()
        {
            // Create matches despite the case differences in both the folder and the extension.
            Assert.True(Wildcard.Create("Forms/*.xml").IsMatch("forms/Leave.XML"));
            Assert.True(Wildcard.Create("Forms/*").IsMatch("Forms/Leave"));
            // A path-style '*' does not cross '/', so a file in a subfolder is not matched.
            Assert.False(Wildcard.Create("Forms/*").IsMatch("Forms/sub/Leave"));
            // With None, '*' crosses '/' and case counts: "ab/bC" fails only because of the
            // capital C.
            Assert.True(new Wildcard("a*c", WildcardOptions.None).IsMatch("ab/bc"));
            Assert.False(new Wildcard("a*c", WildcardOptions.None).IsMatch("ab/bC"));
        }

        [Fact]
        public void PathStyleStarBeforeLiteralTextStaysInItsSegment()
        {
            // The '*' before ".xml" must not reach across "sub/".
            Assert.False(Wildcard.Create("Forms/*.xml").IsMatch("Forms/sub/Leave.xml"));
        }

        [Fact]
        public void DecimalFormatAcceptsFractionalNumbers()
        {
            var lookup = new Dictionary<string, int> { { "days", 0 } };
            // The lookup maps "days" to argument index 0; the expected text uses ToString so the
            // decimal separator follows the current culture.
            Assert.Equal(2.5d.ToString() + " days", FriendlyStringFormat.Format("{days DECIMAL} days", lookup, 2.5d));
        }

        [Fact]
        public void WildcardTranslatesToSqlLike()
        {
            // '_' is a single-character wildcard in LIKE, so it is escaped as [_], while '*'
            // becomes %.
            Assert.Equal("Leave[_]%", Wildcard.WildcardToSqlLike("Leave_*", WildcardOptions.GlobalMatching));
            // With SingleMatches, '?' becomes '_' and the test expects the pattern to be wrapped
            // in %.
            Assert.Equal("%a_b%", Wildcard.WildcardToSqlLike("a?b", WildcardOptions.SingleMatches));
        }

        [Fact]
        public void StreamsCopyAndCompareByContent()
        {
            var source = new MemoryStream(new byte[] { 1, 2, 3, 4 });
            var target = new MemoryStream();

            // Called as a static method because an instance Stream.CopyTo would otherwise win over
            // the extension; it returns the 4 bytes copied.
            Assert.Equal(4, ExtensionMethods.CopyTo(source, target));
            Assert.True(source.CompareBytes(target));
            target.WriteByte(5);
            // One extra byte in the target makes the contents differ.
            Assert.False(source.CompareBytes(target));
            // Lines splits the reader's text at the newline.
            Assert.Equal(new List<string> { "a", "b" }, new List<string>(new StringReader("a\nb").Lines()));
        }
    }
}
