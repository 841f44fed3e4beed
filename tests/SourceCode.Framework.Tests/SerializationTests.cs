/*
 * Checks saving, loading and cloning of the Shape model, and the rules that bind parts to their
 * container. NewShape builds a shape with three simple properties and two parts. One test saves it
 * as XML text and loads it back with a separate SerializationInfoProvider, then compares guids,
 * values, part order and parent links. The other tests check that clones get new guids, that a
 * clone refuses the original's guid, and that a part stays with the container it was first added
 * to.
 */
using System;
using System.IO;
using SourceCode.Framework;
using Xunit;

namespace SourceCode.Framework.Tests
{
    public class SerializationTests
    {
        private static Shape NewShape()
        {
            Shape shape = new Shape { Name = "Box", Count = 3, Kind = ShapeKind.Circle };
            shape.Parts.Add(new Part { Label = "lid" });
            shape.Parts.Add(new Part { Label = "base" });
            return shape;
        }

        [Fact]
        public void SaveThenLoadGivesBackTheSameObjectTree()
        {
            Shape shape = NewShape();
            string xml;
            using (SerializationInfoProvider provider = new SerializationInfoProvider())
            using (StringWriter writer = new StringWriter())
            {
                // The XML is captured as text and loaded by a second provider, so nothing carries
                // over from saving except that text.
                provider.Save(shape, writer);
                xml = writer.ToString();
            }

            Shape loaded;
            using (SerializationInfoProvider provider = new SerializationInfoProvider())
                loaded = (Shape)provider.Load(new StringReader(xml));

            Assert.Equal(shape.Guid, loaded.Guid);
            Assert.Equal("Box", loaded.Name);
            Assert.Equal(3, loaded.Count);
            Assert.Equal(ShapeKind.Circle, loaded.Kind);
            Assert.Equal(new[] { "lid", "base" }, new[] { loaded.Parts[0].Label, loaded.Parts[1].Label });
            // Loaded parts point back to the loaded shape as their container and keep the guids
            // they were saved with.
            Assert.Same(loaded, loaded.Parts[0].Container);
            Assert.Equal(shape.Parts[1].Guid, loaded.Parts[1].Guid);
        }

        [Fact]
        public void CloneCopiesTheTreeUnderNewGuids()
        {
            Shape shape = NewShape();
            // The ICloneable path ends in Shape.Clone<T>, which clones each part under the new
            // shape, so guids change at every level.
            Shape clone = (Shape)((ICloneable)shape).Clone();

            Assert.NotEqual(shape.Guid, clone.Guid);
            Assert.NotEqual(shape.Parts[0].Guid, clone.Parts[0].Guid);
            Assert.Equal("lid", clone.Parts[0].Label);
            Assert.Same(clone, clone.Parts[0].Container);
        }

        [Fact]
        public void CloneRefusesTheOriginalsGuid()
        {
            Shape shape = NewShape();
            Exception error = Assert.ThrowsAny<Exception>(() => shape.Clone<Shape>(shape.Guid));
            Assert.Equal("Cannot use same Guid as the original.", error.Message);
        }

        [Fact]
        public void AnItemCannotMoveToAnotherContainer()
        {
            Shape first = NewShape();
            Shape second = new Shape();

            // A part already in one shape's list cannot be added to another shape's list.
            Assert.Throws<InvalidOperationException>(() => second.Parts.Add(first.Parts[0]));
        }

        [Fact]
        public void RemovingAnItemOfAnotherListLeavesItInPlace()
        {
            Shape first = NewShape();
            Shape second = NewShape();

            // Remove through ICollection<Part> returns false for a part from another list and
            // leaves that part's container unchanged.
            Assert.False(((System.Collections.Generic.ICollection<Part>)second.Parts).Remove(first.Parts[0]));
            Assert.Same(first, first.Parts[0].Container);
        }
    }
}
