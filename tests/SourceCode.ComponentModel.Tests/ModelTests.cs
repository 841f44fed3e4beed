/*
 * Tests the component model end to end: building a model, saving it as a package and loading it
 * back, XML serialising a single item, committing, reverting, applying and abandoning changesets,
 * resolving references by name and namespace, validation, and the dependency graph. BuildModel
 * gives each test a fresh model holding an Order type with a Total of 12.5 and a Submit method
 * whose Reason defaults to "late", plus a Region variable set to "EMEA". Order and Total find
 * those items again in any model, loaded copies included. Tests that need file content first
 * attach a FileItem to Order and then write through its stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Serialization;
using Xunit;

namespace SourceCode.ComponentModel.Tests
{
	public class ModelTests
	{
		private const string Ns = "urn:test/Sales";

		/// <summary>
		/// Each call builds new objects, so no state carries from one test into another.
		/// </summary>
		private static Model BuildModel()
		{
			var model = Model.Create("Sales");
			var order = new ComplexType("Order", Ns);
			order.Members.Add(new Property("Total", Ns, new TypeRef(DataType.Decimal), AssignableModifiers.ReadWrite, new ValueRef(12.5m), false));
			order.Members.Add(new Method("Submit", Ns, null, new Parameter("Reason", Ns, new TypeRef(DataType.String), new ValueRef("late"))));
			model.Members.Add(order);
			model.Members.Add(new Variable("Region", Ns, new TypeRef(DataType.String), new ValueRef("EMEA")));
			return model;
		}

		private static ComplexType Order(Model model)
		{
			// Single throws if the model holds a second complex type, so this is called only
			// before a test adds one, as the name-query test does.
			return model.Members.OfType<ComplexType>().Single();
		}

		private static Property Total(Model model)
		{
			// Members are found by name and namespace; the same call returns null when nothing
			// matches, as the changeset tests rely on.
			return Order(model).GetMember<Property>("Total", Ns);
		}

		[Fact]
		public void SaveAndLoad_RoundTripsItemsFileContentPropertiesAndChangesets()
		{
			var model = BuildModel();
			var order = Order(model);
			order.Definition = new FileItem("Order.xml", Ns, null);
			// The content is written and the stream closed before the model is saved, so the
			// package holds the full text.
			using (var content = order.Definition.Create())
			{
				var bytes = Encoding.UTF8.GetBytes("<order/>");
				content.Write(bytes, 0, bytes.Length);
			}
			model.ModelProperties["PackageTool"] = "1";
			// A committed changeset becomes version 1, which the loaded model must report at the
			// end.
			using (var changeset = model.CreateChangeset("Raise total"))
			{
				Total(model).Value = new ValueRef(20m);
				changeset.Commit();
			}

			var package = new MemoryStream();
			model.Save(package);
			package.Position = 0;
			// The stream is rewound before loading, since Save leaves the position at the end of
			// what it wrote.
			var loaded = Model.Load(package, null);

			var loadedOrder = Order(loaded);
			// Item ids survive save and load, which is why the original id also finds the loaded
			// Order in the model's item lookup.
			Assert.Equal(order.Id, loadedOrder.Id);
			Assert.Equal(20m, ((ValueRef)Total(loaded).Value).Value);
			Assert.Equal("late", ((ValueRef)loadedOrder.GetMember<Method>("Submit", Ns).Parameters[0].Value).Value);
			Assert.Equal("EMEA", ((ValueRef)loaded.OfType<Variable>().Single().Value).Value);
			Assert.Same(loadedOrder, loaded.GetModelItem<ComplexType>(order.Id));
			using (var reader = new StreamReader(loadedOrder.Definition.OpenRead()))
				Assert.Equal("<order/>", reader.ReadToEnd());
			Assert.Equal("1", loaded.ModelProperties["PackageTool"]);
			Assert.Equal(1u, loaded.GetRequiredService<IChangesetManagerService>().LatestVersion);
		}

		[Fact]
		public void XmlSerializer_RoundTripsAComplexType()
		{
			var order = Order(BuildModel());
			var xml = new StringBuilder();
			using (var writer = XmlWriter.Create(xml))
				XmlSerializationFactory.GetSerializer().Serialize(writer, order);

			INamedItem copy;
			using (var reader = XmlReader.Create(new StringReader(xml.ToString())))
				copy = XmlSerializationFactory.GetDeserializer().Deserialize(reader);

			Assert.Equal(order, copy);
			Assert.Equal(12.5m, ((ValueRef)((ComplexType)copy).GetMember<Property>("Total", Ns).Value).Value);
		}

		[Fact]
		public void ValueRef_ClonesATimeValue()
		{
			// A Time value given as the text "10:30" yields a 10 h 30 min TimeSpan in the clone.
			var start = new ValueRef(DataType.Time, "10:30");

			Assert.Equal(new TimeSpan(10, 30, 0), start.CreateClone().Value);
		}

		private static void Write(FileItem file, string text)
		{
			using (var stream = file.OpenWrite())
			{
				var bytes = Encoding.UTF8.GetBytes(text);
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		private static string Read(FileItem file)
		{
			using (var reader = new StreamReader(file.OpenRead()))
				return reader.ReadToEnd();
		}

		[Fact]
		public void Changesets_RevertAndApplyPropertyMemberAndFileContentChanges()
		{
			var model = BuildModel();
			var order = Order(model);
			order.Definition = new FileItem("Order.xml", Ns, null);
			Write(order.Definition, "v1");
			using (var changeset = model.CreateChangeset("Edit order"))
			{
				Total(model).Value = new ValueRef(99m);
				order.Members.Add(new Property("Customer", Ns, new TypeRef(DataType.String), AssignableModifiers.ReadWrite, null, false));
				Write(order.Definition, "v2");
				changeset.Commit();
			}
			var manager = model.GetRequiredService<IChangesetManagerService>();

			// Revert(0) returns to the state before version 1: Total is back to 12.5, the added
			// Customer member is gone and the file reads "v1" again.
			manager.Revert(0);
			Assert.Equal(12.5m, ((ValueRef)Total(model).Value).Value);
			Assert.Null(order.GetMember<Property>("Customer", Ns));
			Assert.Equal("v1", Read(order.Definition));

			// Apply(1) redoes all three kinds of change recorded in version 1.
			manager.Apply(1);
			Assert.Equal(99m, ((ValueRef)Total(model).Value).Value);
			Assert.NotNull(order.GetMember<Property>("Customer", Ns));
			Assert.Equal("v2", Read(order.Definition));
		}

		[Fact]
		public void UncommittedChangeset_IsRolledBackWhenDisposed()
		{
			var model = BuildModel();
			// Disposing without Commit rolls the rename back, and no version is recorded, so
			// LatestVersion stays 0.
			using (model.CreateChangeset("Abandoned"))
				Order(model).Name = "Invoice";

			Assert.Equal("Order", Order(model).Name);
			Assert.Equal(0u, model.GetRequiredService<IChangesetManagerService>().LatestVersion);
		}

		[Fact]
		public void Queries_ResolveReferencesToDeclarations()
		{
			var model = BuildModel();
			var order = Order(model);

			// A TypeRef resolves to its declaration only when both name and namespace match; the
			// other namespace finds nothing.
			Assert.Same(order, model.GetItem(GetItemOptions.Create(new TypeRef("Order", Ns))).Result);
			Assert.Null(model.GetItem(GetItemOptions.Create(new TypeRef("Order", "urn:test/Other"))).Result);
			// FindItems accepts a wildcard name, so "Ord*" matches Order.
			var found = model.FindItems(QueryItemOptions.Create(new TypeRef("Ord*", Ns))).Result.Single();
			Assert.Equal("Order", found.Name);
			// The default query context resolves built-in data types with no model at all.
			Assert.Equal("Int32", StandardQueryContext.Default.GetItem(GetItemOptions.Create(new TypeRef(DataType.Int32))).Result.Name);
		}

		[Fact]
		public void NameQueries_FindTheReferencesToAnItemAndTheItemsThatDependOnIt()
		{
			var model = BuildModel();
			var order = Order(model);
			var customer = new ComplexType("Customer", Ns);
			model.Members.Add(customer);
			order.Members.Add(new Property("Buyer", Ns, new TypeRef("Customer", Ns), AssignableModifiers.ReadWrite, null, false));

			// The Buyer property's TypeRef is the only reference to Customer, and the model maps
			// Customer's id to that reference's id.
			var reference = model.GetItemReferences("Customer", Ns).Single();
			Assert.Equal(new[] { reference.Id }, model.GetItemReferenceIds(customer.Id));
			Assert.Equal(new[] { customer.Id }, model.GetModelItemIdsByName("Customer", Ns));
			// Order depends on Customer through Buyer; Region refers to no type, so it is not a
			// dependent.
			var dependents = model.GetDependents("Customer", Ns, true);
			Assert.Contains(order, dependents);
			Assert.DoesNotContain(model.OfType<Variable>().Single(), dependents);
		}

		[Fact]
		public void SaveAndLoad_KeepsComplexTypeFlagsBeyondThirtyTwoBits()
		{
			var model = BuildModel();
			// Both flags must come back unchanged from a package save and load.
			Order(model).Flags = ComplexTypeFlags.Deployable | ComplexTypeFlags.IsForm;
			var package = new MemoryStream();
			model.Save(package);
			package.Position = 0;

			Assert.Equal(ComplexTypeFlags.Deployable | ComplexTypeFlags.IsForm, Order(Model.Load(package)).Flags);
		}

		[Fact]
		public void Validation_ReportsUnresolvedReferencesAndBuildsTheExternalModel()
		{
			var model = BuildModel();
			var missing = new TypeRef("Customer", "urn:test/Crm");
			Order(model).Members.Add(new Property("Buyer", Ns, missing, AssignableModifiers.ReadWrite, null, false));

			// The Buyer property points into a namespace the model lacks, so validation reports
			// exactly one TypeNotFound error, with Customer as its source.
			var results = model.Validate(new CachedQueryContext("base", CacheOptions.EnableCaching));

			var error = results.Errors.Single();
			Assert.Equal(StandardValidationCodes.TypeNotFound, error.Code);
			Assert.Equal("Customer", error.Source.Name);

			// Building the external-references model for the same unresolved reference yields a
			// model holding a complex type named Customer.
			var external = ExternalReferencesModel.Build(model, new CachedQueryContext("base", CacheOptions.EnableCaching));
			Assert.Equal("Customer", external.Members.OfType<ComplexType>().Single().Name);
		}

		[Fact]
		public void DependencyGraph_ResolvesDependenciesFirstAndGroupsCycles()
		{
			var graph = new Dependencies.DependencyGraph<uint>();
			// Add takes a key followed by the keys it depends on: 3 needs 2, 2 needs 1, and 1
			// needs nothing.
			graph.Add(3u, 2u);
			graph.Add(2u, 1u);
			graph.Add(1u);
			// 4 and 5 depend on each other, which forms a cycle.
			graph.Add(4u, 5u);
			graph.Add(5u, 4u);

			var groups = graph.Resolve().ToList();

			// Flattening the groups in resolve order puts every dependency ahead of the items that
			// need it: 1, then 2, then 3.
			var order = groups.SelectMany(g => g.Keys).ToList();
			Assert.True(order.IndexOf(1u) < order.IndexOf(2u) && order.IndexOf(2u) < order.IndexOf(3u));
			Assert.Equal(new uint[] { 4u, 5u }, groups.Single(g => g.Keys.Contains(4u)).Keys.OrderBy(k => k));
			// Only the group holding the 4–5 cycle is marked cyclic; the chain 1–2–3 has none.
			Assert.Equal(new[] { true }, groups.Where(g => g.IsCyclic).Select(g => g.Keys.Contains(4u)));
		}

		[Fact]
		public void DependencyGraph_GetAllHoldsTheDependenciesAndTheDependents()
		{
			var graph = new Dependencies.DependencyGraph<uint>();
			graph.Add(3u, 2u);
			graph.Add(2u, 1u);
			graph.Add(1u);

			// From 2, the result holds 2 itself, its dependency 1 and its dependent 3.
			Assert.Equal(new uint[] { 1u, 2u, 3u }, graph.GetAll(2u, true).OrderBy(k => k));
		}

		[Fact]
		public void ModelItemSet_RejectsADeclarationOwnedByAnotherParent()
		{
			var model = BuildModel();
			var total = Total(model);
			var other = new ComplexType("Invoice", Ns);

			// Total already belongs to Order, so adding it to another type's members throws
			// instead of moving it.
			Assert.Throws<InvalidOperationException>(() => other.Members.Add(total));
		}

		[Fact]
		public void Deserializer_RejectsStreamsOlderThanVersion7()
		{
			// The stream declares apiver 6, below the lowest version the deserializer reads.
			var xml = "<ct id=\"1\" name=\"Order\" itemtype=\"10\" apiver=\"6\" />";
			using (var reader = XmlReader.Create(new StringReader(xml)))
				Assert.Throws<NotSupportedException>(() => XmlSerializationFactory.GetDeserializer().Deserialize(reader));
		}

		[Fact]
		public void Changesets_RejectASecondCommitAndARevertPastTheCurrentVersion()
		{
			var model = BuildModel();
			var changeset = model.CreateChangeset("Once");
			Order(model).Name = "Invoice";
			changeset.Commit();

			// A changeset commits only once; a second Commit throws.
			Assert.Throws<InvalidOperationException>(() => changeset.Commit());
			((IDisposable)changeset).Dispose();
			// After one commit the current version is 1, so reverting to 5 is out of range.
			Assert.Throws<ArgumentOutOfRangeException>(() => model.GetRequiredService<IChangesetManagerService>().Revert(5));
		}

		[Fact]
		public void Changesets_ListTheCurrentOnesAfterARevert()
		{
			var model = BuildModel();
			// The two commits create versions 1 and 2, each changing Total.
			foreach (var total in new[] { 20m, 30m })
				using (var changeset = model.CreateChangeset("Raise total"))
				{
					Total(model).Value = new ValueRef(total);
					changeset.Commit();
				}
			var changesets = model.GetRequiredService<IChangesetManagerService>();
			changesets.Revert(1);

			// After reverting to version 1 only the first changeset is current, so the changeset
			// list and Total's change list each hold a single entry.
			Assert.Single(changesets.GetChangesets(0, 0));
			Assert.Single(changesets.GetChanges(Total(model).Id, 0, 0));
		}
	}
}
