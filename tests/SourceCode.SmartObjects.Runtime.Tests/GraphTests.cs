using System.IO;
using System.Linq;
using System.Xml;
using SourceCode.Common.Graph;
using Xunit;

namespace SourceCode.SmartObjects.Runtime.Tests
{
    /// <summary>
    /// The graph that SQL queries over SmartObjects join by, and that the data graph is cached as.
    /// </summary>
    public class GraphTests
    {
        /// <summary>
        /// Values written as text, as the SmartObject graph writes its SmartObjects.
        /// </summary>
        private sealed class TextGraph : Graph<string, string>
        {
            protected override string ReadValueXml(XmlReader reader) => System.Xml.Linq.XElement.Load(reader).Value;

            protected override void WriteValueXml(string value, XmlWriter writer) => writer.WriteElementString("value", value);
        }

        private static TextGraph Chain()
        {
            // A - B - C, with the edge B - C added from C, and D on its own.
            var graph = new TextGraph();
            var a = graph.Vertices.Add("A", "a");
            var b = graph.Vertices.Add("B", null);
            var c = graph.Vertices.Add("C", "c");
            graph.Vertices.Add("D", "d");
            graph.Edges.Add(a, b).Tag = "AB";
            graph.Edges.Add(c, b).Tag = "CB";
            return graph;
        }

        [Fact]
        public void ShortestPathFollowsEdgesEitherWayAndIsNullWithoutOne()
        {
            var graph = Chain();

            var path = graph.TraverseShortestPath(graph.Vertices["A"], graph.Vertices["C"]);
            Assert.Equal(new[] { "B", "C" }, path.Keys.ToArray());
            Assert.Empty(graph.TraverseShortestPath(graph.Vertices["A"], graph.Vertices["A"]));
            Assert.Null(graph.TraverseShortestPath(graph.Vertices["A"], graph.Vertices["D"]));
            Assert.Null(graph.TraverseShortestPath(graph.Vertices["A"], graph.Vertices["Missing"]));
        }

        [Fact]
        public void GraphReadsBackWhatItWrites()
        {
            var text = new StringWriter();
            Chain().WriteXml(new XmlTextWriter(text));

            var graph = new TextGraph();
            using (var reader = new XmlTextReader(new StringReader(text.ToString())))
            {
                reader.Read();
                graph.ReadXml(reader);
            }

            Assert.Equal(new[] { "A", "B", "C", "D" }, graph.Vertices.Select(v => v.Key).ToArray());
            Assert.Equal(new[] { "a", null, "c", "d" }, graph.Vertices.Select(v => v.Value).ToArray());
            Assert.Equal("CB", graph.Edges.GetEdge(graph.Vertices["B"], graph.Vertices["C"]).Tag);
            Assert.Equal(2, graph.Edges.Count);
        }
    }
}
