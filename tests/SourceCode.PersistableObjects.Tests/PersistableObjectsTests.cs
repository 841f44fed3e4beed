/*
 * Shreds persistable-object documents into ComplexType models and writes model changes back,
 * through a TestController that MEF composes with two extenders. Compose builds a container from
 * exactly the three nested types plus the given model, so the controller's import sees only
 * ProcessExtender and StepExtender. ProcessExtender nests its children inside the process type.
 * StepExtender gives each step a Title property, can make a step wait for another by Guid, and
 * copies a committed Title change back into the document in Alter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;
using Xunit;

namespace SourceCode.PersistableObjects.Tests
{
	/// <summary>
	/// Shreds process documents into model types and writes model changes back, through a controller
	/// and extenders composed by MEF the way the workflow runtime service composes its own.
	/// </summary>
	public class PersistableObjectsTests
	{
		/// <summary>
		/// Ties the extenders' PoExtenderExport to the controller's ImportMany; a different name on
		/// either side leaves the controller with no extenders.
		/// </summary>
		private const string Contract = "Test.Workflow";
		private const string DesignAssembly = "Test.Design, Version=1.0.0.0";
		private static readonly Guid ProcessGuid = new Guid("11111111-1111-1111-1111-111111111111");
		private static readonly Guid StepGuid = new Guid("22222222-2222-2222-2222-222222222222");

		[Export(typeof(TestController))]
		private sealed class TestController : PoExtenderControllerBase
		{
			/// <summary>
			/// MEF fills this with every IPoExtender exported under Contract, each created lazily
			/// and carrying its IHandlesPoTypeMetadata.
			/// </summary>
			[ImportMany(Contract, typeof(IPoExtender))]
			private IEnumerable<Lazy<IPoExtender, IHandlesPoTypeMetadata>> _extenderImports;

			protected override IEnumerable<Lazy<IPoExtender, IHandlesPoTypeMetadata>> ExtenderImports
			{
				get { return _extenderImports; }
			}
		}

		[PoExtenderExport(Contract)]
		[HandlesPoType("Test.Design.Process", DesignAssembly)]
		[HandlesType("Process", "urn:Test/Workflow")]
		private class ProcessExtender : PoExtenderBase
		{
			protected override TypeRef CreateBaseType()
			{
				// Puts Process above whatever base type PoExtenderBase creates; the shred test
				// shows the result still inherits from PersistableObject.
				return new TypeRef("Process", "urn:Test/Workflow", base.CreateBaseType());
			}

			protected override void Shred(PoShredInformation information, TypeRef typeRef)
			{
				// The children are listed now, so the completion callback adds this same set
				// whenever the controller runs it.
				var children = information.GetChildren().ToList();
				information.CompletesWith(x =>
				{
					var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
					children.AddTo(ct);
					return ct;
				});
			}
		}

		/// <summary>
		/// A step waits for the step its After attribute names, and writes a changed Title back.
		/// </summary>
		[PoExtenderExport(Contract)]
		[HandlesPoType("Test.Design.Step", DesignAssembly)]
		[HandlesType("Step", "urn:Test/Workflow")]
		private class StepExtender : PoExtenderBase
		{
			protected override FormalNamespace OnCreateNamespace(FormalNamespace formalNamespace, PoObject obj, GetItemOptions getOptions)
			{
				// Adds a Steps atom carrying the step's Name; with the tests' item name, a step
				// Approve ends up named Approve in urn:Test/Workflows?Expenses#Steps.
				return new FormalNamespace(formalNamespace, new FormalNamespaceAtom("Steps", (string)obj.PropertyValue("Name")));
			}

			protected override TypeRef CreateBaseType()
			{
				return new TypeRef("Step", "urn:Test/Workflow", base.CreateBaseType());
			}

			protected override void Shred(PoShredInformation information, TypeRef typeRef)
			{
				// A missing After attribute casts to null, and the step then completes without
				// waiting.
				var after = (Guid?)information.PoObject.Attribute("After");
				// Requires holds this step's completion until the object with that Guid is
				// shredded; if it never appears, the controller's Shred returns null.
				if (after != null)
					information.Requires(after.Value);
				information.CompletesWith(x =>
				{
					var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
					// Title sits in the step's own member namespace from Ns, is read-write, and
					// takes the text of the Title element as its value.
					ct.Members.Add(new Property("Title", Ns(ct), new TypeRef(DataType.String), AssignableModifiers.ReadWrite,
						new ValueRef((string)x.PoObject.PropertyValue("Title")), false));
					return ct;
				});
			}

			public override void Alter(PoAlterInformation alterInfo)
			{
				var title = alterInfo.ChangedItem as Property;
				// Only a changed Title property is written back; any other change reaching this
				// extender is ignored.
				if (title != null && title.Name == "Title")
				{
					var node = alterInfo.Replacement.Property("Title");
					// Clearing first means the node holds only the new value after the append.
					node.Clear();
					node.Append(title.GetValue());
				}
			}
		}

		/// <summary>
		/// The namespace of a type's own members: its namespace with its name appended.
		/// </summary>
		private static string Ns(ComplexType ct)
		{
			return new FormalNamespace(FormalNamespace.Parse(ct.Namespace), ct.Name).ToString();
		}

		private static TestController Compose(IQueryContext query)
		{
			// The TypeCatalog restricts discovery to these three types, and the model is exported
			// as IQueryContext for parts that import it; every call builds a fresh container.
			var container = new CompositionContainer(new TypeCatalog(typeof(TestController), typeof(ProcessExtender), typeof(StepExtender)));
			container.ComposeExportedValue<IQueryContext>(query);
			return container.GetExportedValue<TestController>();
		}

		private static PoDocument Load(string steps)
		{
			// Every document gets the fixed ProcessGuid and the Name Expenses, with the given
			// steps placed inside Steps.
			return PoDocument.Load(new StringReader(
				"<Process Type='Test.Design.Process' Assembly='" + DesignAssembly + "'><Guid>" + ProcessGuid + "</Guid>" +
				"<Name>Expenses</Name><Steps>" + steps + "</Steps></Process>"));
		}

		private static string Step(Guid guid, string name, string title, Guid? after = null)
		{
			// After is written only when given, so a step without it carries no such attribute.
			return "<Step Type='Test.Design.Step' Assembly='" + DesignAssembly + "'" + (after == null ? "" : " After='" + after + "'") +
				"><Guid>" + guid + "</Guid><Name>" + name + "</Name><Title>" + title + "</Title></Step>";
		}

		private static Property Title(ComplexType process, string step)
		{
			var ct = process.Members.OfType<ComplexType>().Single(x => x.Name == step);
			return ct.GetMember<Property>("Title", Ns(ct));
		}

		[Fact]
		public void Shred_TurnsAProcessDocumentIntoModelTypes()
		{
			var model = Model.Create("Expenses");
			var doc = Load(Step(StepGuid, "Approve", "Manager approval"));

			// The item name splits at '?': urn:Test/Workflows becomes the process namespace and
			// Expenses its name, as asserted below.
			var process = (ComplexType)Compose(model).Shred("urn:Test/Workflows?Expenses", doc, GetItemOptions.Create(null));

			Assert.Equal("Expenses", process.Name);
			Assert.Equal("urn:Test/Workflows", process.Namespace);
			Assert.True(process.IsInheritedFrom("PersistableObject", "urn:SourceCode/ComponentModel"));
			// The document root's Guid is kept as an OriginalGuid property among the process's
			// members.
			Assert.Equal(ProcessGuid, process.GetMember<Property>("OriginalGuid", Ns(process)).Value.GetValueTypeFromReference<Guid>());
			var step = process.Members.OfType<ComplexType>().Single();
			Assert.Equal("Approve", step.Name);
			Assert.Equal("urn:Test/Workflows?Expenses#Steps", step.Namespace);
			Assert.Equal("Step", step.BaseType.Name);
			Assert.Equal("Manager approval", Title(process, "Approve").GetValue());
		}

		[Fact]
		public void Alter_WritesCommittedModelChangesBackIntoTheDocument()
		{
			var model = Model.Create("Expenses");
			var controller = Compose(model);
			var doc = Load(Step(StepGuid, "Approve", "Manager approval"));
			var process = (ComplexType)controller.Shred("urn:Test/Workflows?Expenses", doc, GetItemOptions.Create(null));
			model.Members.Add(process);
			using (var changeset = model.CreateChangeset("Retitle"))
			{
				Title(process, "Approve").Value = new ValueRef("Director approval");
				changeset.Commit();
			}

			process.ForceUpdate();
			// Alter writes the committed Title into the same document Shred read, and the step
			// keeps its place under Steps.
			controller.Alter(process, doc);

			var step = doc.DescendantObjects(StepGuid).Single();
			Assert.Equal("Director approval", (string)step.PropertyValue("Title"));
			Assert.Same(doc.RootObject, step.Parent.Parent);
			Assert.Contains("<Title>Director approval</Title>", PoDocument.Load(new StringReader(doc.ToString())).ToString());
		}

		[Fact]
		public void Shred_WaitsForRequiredObjectsAndFailsWhenTheyNeverCome()
		{
			var model = Model.Create("Expenses");
			var controller = Compose(model);
			var checkGuid = Guid.NewGuid();

			// The first step waits for the second, which comes later in the document.
			var process = (ComplexType)controller.Shred("urn:Test/Workflows?Expenses",
				Load(Step(StepGuid, "Approve", "a", after: checkGuid) + Step(checkGuid, "Check", "b")), GetItemOptions.Create(null));
			// Approve waits for Check, which comes later in the document; both still come out in
			// document order.
			Assert.Equal(new[] { "Approve", "Check" }, process.Members.OfType<ComplexType>().Select(x => x.Name));

			// When the required Guid never appears, the whole Shred returns null, not a partial
			// process.
			Assert.Null(controller.Shred("urn:Test/Workflows?Expenses",
				Load(Step(StepGuid, "Approve", "a", after: Guid.NewGuid())), GetItemOptions.Create(null)));
		}

		[Fact]
		public void ForcedUpdateMarkers_AreRecognisedOnlyInTheirExactForm()
		{
			// ForceUpdate returns the type with one marker Property added, the only property it
			// then has.
			var ct = new ComplexType("Approve", "urn:Test/Workflows?Expenses#Steps").ForceUpdate();
			var marker = ct.Members.OfType<Property>().Single();
			Assert.True(marker.IsForcedUpdate());

			marker.Value = new ValueRef("something else");
			// A changed value stops the marker counting, while a standalone Boolean ForceUpdate
			// property in the ComponentModel namespace with value "True" counts.
			Assert.False(marker.IsForcedUpdate());
			var flag = new Property("ForceUpdate", "urn:SourceCode/ComponentModel", new TypeRef(DataType.Boolean), AssignableModifiers.Immutable, new ValueRef("True"), false);
			Assert.True(flag.IsForcedUpdate());
			// GetValueTypeFromReference parses numeric text and gives null for text that is not a
			// number.
			Assert.Equal(12, new ValueRef("12").GetValueTypeFromReference<int>());
			Assert.Null(new ValueRef("twelve").GetValueTypeFromReference<int>());
		}
	}
}
