/*
 * Tests the persistable-object DOM: loading XML into a PoDocument, reading objects, attributes and
 * property values through typed casts, building the same tree through constructors, and writing it
 * back. PoConvert is checked for fixed text forms of values, including under a changed thread
 * culture. Containers keep each node under a single parent and a document under a single root, and
 * a refused move leaves both trees as they were. Guid lookups follow replacements and removals,
 * and PoType parses and compares type names.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SourceCode.PersistableObjects.Dom;
using Xunit;

namespace SourceCode.PersistableObjects.Tests
{
	public class DomTests
	{
		/// <summary>
		/// Type name first, then the assembly name after the first comma.
		/// </summary>
		private const string StepType = "Test.Design.Step, Test.Design, Version=1.0.0.0";

		[Fact]
		public void Document_ReadsAndWritesAPersistableObjectDocument()
		{
			var doc = PoDocument.Load(new StringReader(
				"<Process Type='Test.Design.Process' Assembly='Test.Design, Version=1.0.0.0' Version='2'>" +
				"<Guid>11111111-1111-1111-1111-111111111111</Guid><Name>Expenses</Name>" +
				"<Steps><Step Type='Test.Design.Step' Assembly='Test.Design, Version=1.0.0.0'>" +
				"<Guid>22222222-2222-2222-2222-222222222222</Guid><Name>Approve</Name><Script><![CDATA[a<b]]></Script></Step></Steps>" +
				"</Process>"));

			var process = doc.RootObject;
			// The Type and Assembly XML attributes combine into one PoType, type first.
			Assert.Equal((PoType)"Test.Design.Process, Test.Design, Version=1.0.0.0", process.ObjectType);
			Assert.Equal(2, (int)process.Attribute("Version"));
			Assert.Equal("Expenses", (string)process.PropertyValue("Name"));
			// The step is found by its Guid child anywhere below the root; its parent is the Steps
			// object, with the process above that.
			var step = doc.DescendantObjects(new Guid("22222222-2222-2222-2222-222222222222")).Single();
			Assert.Same(process, step.Parent.Parent);
			Assert.Equal((PoType)StepType, step.ObjectType);
			Assert.True(step.Property("Script").Values().Single().IsCData);

			// Built through the API, written out and read again, the document comes back the same.
			var built = new PoDocument(new PoObject("Process", process.ObjectType, process.Guid,
				new PoAttribute("Version", 2),
				new PoObject("Name", null, null, "Expenses"),
				new PoObject("Steps", null, null, step.Clone())));
			// Both sides pass through XElement first, so only structure and values count, not
			// whitespace or quoting; the next line checks that writing and reloading the built
			// document gives identical text.
			Assert.Equal(XElement.Parse(doc.ToString()).ToString(), XElement.Parse(built.ToString()).ToString());
			Assert.Equal(built.ToString(), PoDocument.Load(new StringReader(built.ToString())).ToString());
		}

		[Fact]
		public void Values_AreWrittenAndReadInTheirFixedTextForms()
		{
			// 600 ms makes the fraction .6000000, seven digits as the expected text shows.
			var when = new DateTime(2020, 1, 2, 3, 4, 5, 600);
			var obj = new PoObject("Item", null, null,
				new PoAttribute("From", DateTime.MinValue), new PoAttribute("To", DateTime.MaxValue),
				new PoAttribute("On", true), new PoAttribute("Off", false),
				new PoObject("When", null, null, when), new PoObject("Data", null, null, new PoValue(new byte[] { 1, 2, 255 })));

			var xml = obj.ToString();
			// MinValue and MaxValue are written as min and max, and true as 1; reading them back
			// restores the exact values.
			Assert.Contains("From=\"min\"", xml);
			Assert.Contains("To=\"max\"", xml);
			Assert.Contains("On=\"1\"", xml);
			Assert.Contains(">2020-01-02T03:04:05.6000000<", xml);
			// The bytes 1, 2, 255 are written as AQL/, and PoConvert reads that text back into the
			// same array.
			Assert.Contains(">AQL/<", xml);

			var read = PoDocument.Load(new StringReader(xml)).RootObject;
			Assert.Equal(DateTime.MinValue, (DateTime)read.Attribute("From"));
			Assert.Equal(DateTime.MaxValue, (DateTime)read.Attribute("To"));
			Assert.True((bool)read.Attribute("On"));
			Assert.False((bool)read.Attribute("Off"));
			Assert.Equal(when, (DateTime)read.Property("When"));
			Assert.Equal(new byte[] { 1, 2, 255 }, PoConvert.ChangeType<byte[]>(read.PropertyValue("Data")));
			// Only "1" reads as true, and a missing property as null.
			Assert.False((bool)new PoAttribute("x", "true"));
			// A property that isn't there casts to a null int? instead of throwing.
			Assert.Null((int?)read.Property("Missing"));
		}

		[Fact]
		public void Containers_KeepOneParentPerNodeAndOneRootPerDocument()
		{
			var name = new PoObject("Name", null, null, "A");
			var first = new PoObject("First", null, null, name);
			var second = new PoObject("Second", null, null);

			// name already belongs to first, so second can neither take it nor remove it; Clear on
			// first releases it, after which Append succeeds and reparents it.
			var ex = Assert.Throws<InvalidOperationException>(() => second.Append(name));
			Assert.Equal("The provided node already has a different parent", ex.Message);
			Assert.Throws<ArgumentOutOfRangeException>(() => second.RemoveChild(name));
			first.Clear();
			second.Append(name);
			Assert.Same(second, name.Parent);

			var doc = new PoDocument(first);
			ex = Assert.Throws<InvalidOperationException>(() => doc.Append(new PoObject("Other", null, null)));
			Assert.Equal("The singular root element of this document is already set.", ex.Message);
			ex = Assert.Throws<InvalidOperationException>(() => new PoValue(1).ReplaceWith(new PoValue(2)));
			Assert.Equal("The node being replaced must be parented.", ex.Message);
			// second is not a child of the document, so there is nothing for it to replace.
			var aex = Assert.Throws<ArgumentOutOfRangeException>(() => doc.ReplaceChild(second, first));
			Assert.StartsWith("The provided node is not contained by this container.", aex.Message);

			// Setting RootObject swaps the root and detaches the old one, which leaves first
			// without a parent.
			doc.RootObject = second;
			Assert.Same(second, doc.RootObject);
			Assert.Null(first.Parent);
		}

		[Fact]
		public void ReplaceChild_RefusesANodeThatAnotherContainerHolds()
		{
			var name = new PoObject("Name", null, null, "A");
			var first = new PoObject("First", null, null, name);
			var old = new PoObject("Old", null, null);
			var second = new PoObject("Second", null, null, old);

			// name still belongs to first; the next two checks show the refusal changes nothing:
			// name keeps its parent and second still holds only old.
			Assert.Throws<InvalidOperationException>(() => second.ReplaceChild(old, name));
			Assert.Same(first, name.Parent);
			Assert.Same(old, second.Nodes().Single());
		}

		[Fact]
		public void Dates_KeepTheirTextFormUnderACultureWithAnotherTimeSeparator()
		{
			// A clone of the invariant culture with '.' as time separator is set on the thread, to
			// show that PoConvert's date text ignores the current culture; finally restores the
			// culture so later tests on this thread are unaffected.
			var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			culture.DateTimeFormat.TimeSeparator = ".";
			var saved = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = culture;
			try
			{
				var when = new DateTime(2020, 1, 2, 3, 4, 5, 600);
				Assert.Equal("2020-01-02T03:04:05.6000000", PoConvert.ChangeType<string>(when));
				Assert.Equal(when, PoConvert.ChangeType<DateTime>("2020-01-02T03:04:05.6000000"));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = saved;
			}
		}

		[Fact]
		public void Document_FindsObjectsByGuidThroughReplacementsAndDropsRepeatedInstances()
		{
			var guid = Guid.NewGuid();
			var doc = PoDocument.Load(new StringReader(
				"<Root><A><Guid>" + guid + "</Guid><Name>first</Name></A><B><Guid>" + guid + "</Guid><Name>copy</Name></B></Root>"));
			// Load keeps only the first object with a given Guid, so B, which repeats A's Guid, is
			// dropped.
			Assert.Equal(new[] { "A" }, doc.RootObject.Objects().Select(x => x.Name));

			var a = doc.DescendantObjects(guid).Single();
			var replacement = new PoObject("A", null, guid, "second");
			a.ReplaceWith(replacement);
			// The lookup finds the replacement, not the detached original; after removal the
			// document no longer finds it, though the removed subtree still finds itself.
			Assert.Same(replacement, doc.DescendantObjects(guid).Single());

			doc.RootObject.RemoveChild(replacement);
			Assert.Empty(doc.DescendantObjects(guid));
			Assert.Same(replacement, replacement.DescendantObjectsAndSelf(guid).Single());
		}

		[Fact]
		public void Types_SplitAtTheFirstCommaAndCompareWithoutCase()
		{
			var type = (PoType)StepType;
			Assert.Equal("Test.Design.Step", type.Type);
			Assert.Equal("Test.Design, Version=1.0.0.0", (string)type.Assembly);
			var other = PoType.GetType("TEST.DESIGN, version=1.0.0.0", "test.design.step");
			Assert.True(type == other);
			Assert.Equal(type.GetHashCode(), other.GetHashCode());
			Assert.False(type == PoType.GetType("Test.Design, Version=2.0.0.0", "Test.Design.Step"));
			Assert.Equal("Test.Design.Step", (string)PoType.GetType("Test.Design.Step"));
			Assert.Same(PoAssembly.GetPoAssembly("Test.Design, Version=1.0.0.0"), type.Assembly);
			// An assembly name whose version is not a number throws FileLoadException.
			Assert.Throws<FileLoadException>(() => PoAssembly.GetPoAssembly("Bad, Version=x"));
		}
	}
}
