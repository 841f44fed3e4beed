/*
 * Composes a WorkflowExtenderController with MEF from its own assembly and shreds process
 * documents built from XML strings into a model ComplexType. It then writes model changes back
 * into the same document with Alter. Shred sets the static ProcessExtender.Name only for the
 * duration of the call. Alter edits the PoDocument in place, and Reload serialises and reparses it
 * so assertions read what a saved document holds. The tests cover data fields, activities, event
 * items, assembly references, user field parts, and the exceptions for unsupported items and
 * project references.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.Workflow.Extenders;
using Xunit;

namespace SourceCode.Runtime.Services.Workflow.Tests
{
	/// <summary>
	/// Shreds workflow process documents into their model and writes model changes back, through the
	/// extender controller and extenders that MEF composes from this part's assembly, the way the
	/// workflow deployment service imports its controller.
	/// </summary>
	public class WorkflowExtenderTests
	{
		/// <summary>
		/// These assembly names fill the Assembly attributes of the document's typed objects.
		/// </summary>
		private const string Design = "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
		private const string Authoring = "SourceCode.Workflow.Authoring, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
		private const string ActiveDirectory = "SourceCode.Workflow.Design.ActiveDirectory, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
		/// <summary>
		/// The process's model name, which also forms the activity field namespace and the assembly
		/// namespaces.
		/// </summary>
		private const string Name = @"Finance\Expenses";
		/// <summary>
		/// The event and its executable item point at each other through these Guids, the event
		/// through EventItemGuid and the item through Parent ref. After Alter, the item is found
		/// again by ItemGuid.
		/// </summary>
		private static readonly Guid EventGuid = new Guid("33333333-3333-3333-3333-333333333333");
		private static readonly Guid ItemGuid = new Guid("44444444-4444-4444-4444-444444444444");

		private static WorkflowExtenderController Compose(IQueryContext query)
		{
			// The catalog holds only the controller's assembly, so every extender the controller
			// imports comes from there.
			var container = new CompositionContainer(new AssemblyCatalog(typeof(WorkflowExtenderController).Assembly));
			// The query context is the one export the catalog lacks; the tests supply a model for
			// it.
			container.ComposeExportedValue<IQueryContext>(query);
			// Under MEF, GetExportedValue throws if the controller or its imports cannot be
			// composed.
			return container.GetExportedValue<WorkflowExtenderController>();
		}

		/// <summary>
		/// Shreds as the deployment service does: the process extender names the process.
		/// </summary>
		private static ComplexType Shred(WorkflowExtenderController controller, PoDocument doc)
		{
			// Name is static, so it is set just for this call and reset in finally. The reset runs
			// even when Shred throws, as the exception test makes it do.
			ProcessExtender.Name = Name;
			try
			{
				return (ComplexType)controller.Shred("urn:SourceCode/Workflows", doc, GetItemOptions.Create(new TypeRef(Name, "urn:SourceCode/Workflows")));
			}
			finally
			{
				ProcessExtender.Name = null;
			}
		}

		/// <summary>
		/// A process with the Approve activity, its Decide event and that event's Active Directory item.
		/// </summary>
		private static PoDocument Load(string dataFields, string activityFields = "", string more = "")
		{
			// The activity's single event refers to a CreateUserEventItem whose Domain holds one
			// value part, corp. dataFields and activityFields fill the process and activity
			// DataFields, and more is appended inside Process after ExecutableItems.
			return PoDocument.Load(new StringReader(
				"<Process Type='SourceCode.Workflow.Design.DefaultProcess' Assembly='" + Authoring + "'>" +
				"<Guid>11111111-1111-1111-1111-111111111111</Guid><Name>Expenses</Name><CurrentView>ProcessView</CurrentView>" +
				"<DataFields>" + dataFields + "</DataFields>" +
				"<Activities><Activity><Guid>22222222-2222-2222-2222-222222222222</Guid><Name>Approve</Name><DisplayName>Manager approval</DisplayName>" +
				"<DataFields>" + activityFields + "</DataFields>" +
				"<Events><Event><Guid>" + EventGuid + "</Guid><Name>Decide</Name><EventItemGuid>" + ItemGuid + "</EventItemGuid></Event></Events></Activity></Activities>" +
				"<ExecutableItems><CreateUserEventItem Type='SourceCode.Workflow.Design.ActiveDirectory.CreateUserEventItem' Assembly='" + ActiveDirectory + "'>" +
				"<Guid>" + ItemGuid + "</Guid><Parent ref='" + EventGuid + "' />" +
				"<Domain><Parts><ValueTypePart><Value>corp</Value></ValueTypePart></Parts></Domain></CreateUserEventItem></ExecutableItems>" +
				more + "</Process>"));
		}

		private static string Field(string name, string type, string value, string more = "")
		{
			// more goes after Value inside the DataField, where the Hidden and MetaData elements
			// are placed.
			return "<DataField><Name>" + name + "</Name><Type>" + type + "</Type><Value>" + value + "</Value>" + more + "</DataField>";
		}

		private static PoDocument Reload(PoDocument doc)
		{
			// The round trip through ToString shows only what Alter put into the document's
			// serialised form.
			return PoDocument.Load(new StringReader(doc.ToString()));
		}

		[Fact]
		public void Shred_TurnsAProcessDocumentIntoItsModel()
		{
			// Amount, of type Integer with value 12, becomes an int property; CurrentView also
			// becomes a property.
			var process = Shred(Compose(Model.Create("Expenses")), Load(Field("Amount", "Integer", "12")));

			Assert.Equal(Name, process.Name);
			Assert.True(process.IsInheritedFrom("Process", "urn:SourceCode/Workflow"));
			Assert.Equal(12, process.GetMember<Property>("Amount").Value.GetValueTypeFromReference<int>());
			Assert.Equal("ProcessView", process.GetMember<Property>("CurrentView").GetValue());
			var activity = process.GetMember<ComplexType>("Approve");
			Assert.Equal("Manager approval", activity.DisplayName);
			// The event item is the EventItem member of the Decide event, and it derives from
			// ActiveDirectoryEvent.
			var item = activity.GetMember<ComplexType>("Decide").GetMember<ComplexType>("EventItem");
			Assert.True(item.IsInheritedFrom("ActiveDirectoryEvent", "urn:SourceCode/Workflow"));
			// The item's Domain value, corp, appears as the process variable Active Directory
			// Domain, holding a value reference.
			Assert.Equal("corp", process.GetMember<Variable>("Active Directory Domain").Value.GetValueRefFromReference().Value);
		}

		[Fact]
		public void Alter_WritesModelChangesBackIntoTheDocument()
		{
			var model = Model.Create("Expenses");
			var controller = Compose(model);
			var doc = Load(Field("Amount", "Integer", "12"));
			var process = Shred(controller, doc);
			// The process is added to the model first, so the edits below belong to the model's
			// changeset.
			model.Members.Add(process);
			using (var changeset = model.CreateChangeset("Edit"))
			{
				process.GetMember<Property>("Amount").Value = new ValueRef(DataType.Int32, 40);
				process.GetMember<ComplexType>("Approve").DisplayName = "Director approval";
				process.GetMember<Variable>("Active Directory Domain").Value = new ValueRef("sales");
				changeset.Commit();
			}

			// As the deployment writes a process back: forced, then altered.
			process.ForceUpdate();
			// Alter changes doc itself; the assertions read doc, not a result of the call.
			controller.Alter(process, doc);

			var root = Reload(doc).RootObject;
			// DataFields holds only Amount here, so Single finds its value: 40 has replaced 12.
			// The activity's display name has changed, and the Domain of the item found by
			// ItemGuid is now sales.
			Assert.Equal("40", (string)root.Properties("DataFields").Properties("DataField").Properties("Value").Single());
			Assert.Equal("Director approval", (string)root.Properties("Activities").Properties("Activity").Properties("DisplayName").Single());
			Assert.Equal("sales", (string)root.DescendantObjects(ItemGuid).Properties("Domain").Properties("Parts").Properties("ValueTypePart").Properties("Value").Single());
		}

		[Fact]
		public void DataFields_KeepTheirTypeScopeAndActivity()
		{
			// The Guid value is random, so the test shows it comes through as the same Guid, not a
			// fixed one.
			var reference = Guid.NewGuid();
			var model = Model.Create("Expenses");
			var controller = Compose(model);
			var doc = Load(
				Field("Reference", "guid", reference.ToString()) + Field("Key", "text", "k", "<Hidden>1</Hidden><MetaData>System</MetaData>") + Field("Approver", "string", "process"),
				Field("Approver", "string", "activity"));
			var process = Shred(controller, doc);

			var field = process.GetMember<Property>("Reference");
			Assert.Equal(DataType.Guid, field.ReturnType.DataType);
			Assert.Equal(reference, field.Value.GetValueTypeFromReference<Guid>());
			var key = process.GetMember<Property>("Key");
			// With Hidden and System metadata, Key comes out private and read-only.
			Assert.Equal(MemberScope.Private, key.Scope);
			Assert.Equal(AssignableModifiers.ReadOnly, key.ModifierAttributes);

			// The activity's field stands in the activity's namespace, and is written back to that
			// activity alone.
			var approver = process.GetMember<Property>("Approver", "urn:SourceCode/Workflows?" + Name + "#Activity.Approve/DataField");
			Assert.Equal("activity", approver.GetValue());
			model.Members.Add(process);
			using (var changeset = model.CreateChangeset("Edit"))
			{
				approver.Value = new ValueRef("Finance lead");
				changeset.Commit();
			}
			controller.Alter(process, doc);

			var root = Reload(doc).RootObject;
			// The process field named Approver still holds process, so the edit reached only the
			// activity's field.
			Assert.Equal("process", (string)root.Properties("DataFields").Properties("DataField").Where(x => (string)x.PropertyValue("Name") == "Approver").Properties("Value").Single());
			Assert.Equal("Finance lead", (string)root.Properties("Activities").Properties("Activity").Properties("DataFields").Properties("DataField").Properties("Value").Single());
		}

		[Fact]
		public void FloatDataFields_KeepDoublePrecision()
		{
			// 0.1 has no exact binary form, so an equal double shows the value was read as a
			// double and not narrowed through a float.
			var process = Shred(Compose(Model.Create("Expenses")), Load(Field("Rate", "Float", "0.1")));

			Assert.Equal(0.1, process.GetMember<Property>("Rate").Value.GetValueTypeFromReference<double>());
		}

		[Fact]
		public void AssemblyReferences_LinkTheLatestStoredVersionOfEachCopiedAssembly()
		{
			var model = Model.Create("Expenses");
			// Three stored versions of Rules.dll. As strings, 9 sorts after 10, so picking 10
			// shows the versions are compared as numbers.
			foreach (var version in new[] { "2", "10", "9" })
				model.Members.Add(new ComplexType("Rules.dll", new FormalNamespace("urn:SourceCode/Files/Workflow/Assembly", Name, new FormalNamespaceAtom("Version", version)).ToString()));
			// Rules.dll is copied by default, while Local.dll has CopyLocal set to 0.
			var doc = Load("", more:
				"<References><AssemblyReference><Path>C:\\libs\\Rules.dll</Path></AssemblyReference>" +
				"<AssemblyReference><Path>C:\\libs\\Local.dll</Path><CopyLocal>0</CopyLocal></AssemblyReference></References>");

			var references = Shred(Compose(model), doc).References.OfType<TypeRef>().ToList();

			// Local.dll, which is not copied, yields no reference.
			var rules = Assert.Single(references);
			Assert.Equal("Rules.dll", rules.Name);
			// The first atom of the reference's namespace names version 10.
			Assert.Equal("10", FormalNamespace.Parse(rules.Namespace)[0].ItemName);
			Assert.True(rules.Required);
		}

		[Fact]
		public void UserFieldParts_ReferenceTheirIdentityByGuidAndFollowItsRenames()
		{
			// The part's Guid becomes the name of the member that carries its role reference.
			var part = Guid.NewGuid();
			var model = Model.Create("Expenses");
			var controller = Compose(model);
			var doc = Load("", more:
				"<Destinations><UserFieldPart Type='SourceCode.Workflow.Design.UserFieldPart' Assembly='" + Design + "'><Guid>" + part + "</Guid>" +
				"<ValueTypePartData><Value>Approvers</Value></ValueTypePartData><UserPartType>Role</UserPartType></UserFieldPart></Destinations>");
			var process = Shred(controller, doc);

			// The part is named by its object's Guid, the name the deployment finds it by.
			var role = Assert.Single(process.GetMember<ComplexType>(part.ToString()).References.OfType<TypeRef>());
			// A Role user part with the value Approvers gives a required reference into the roles
			// namespace.
			Assert.Equal("urn:SourceCode/Identities/Roles", role.Namespace);
			Assert.True(role.IsInheritedFrom("Role", "urn:SourceCode/Identities"));
			Assert.True(role.Required);

			model.Members.Add(process);
			using (var changeset = model.CreateChangeset("Rename"))
			{
				// When the process is altered, the renamed role is written back as the part's
				// Value.
				role.Name = "Approvers 2";
				changeset.Commit();
			}
			controller.Alter(process, doc);

			Assert.Equal("Approvers 2", (string)Reload(doc).DescendantObjects(part).Properties("ValueTypePartData").Properties("Value").Single());
		}

		[Fact]
		public void Shred_StopsAtUnsupportedItemsAndProjectReferences()
		{
			var controller = Compose(Model.Create("Expenses"));

			// A client event item of an unsupported type stops shredding with SkipException, and a
			// project reference stops it with ProjectRefException.
			Assert.Throws<SkipException>(() => Shred(controller, Load("", more:
				"<Forms><InfoPathClientEventItem Type='SourceCode.Workflow.Design.InfoPath.InfoPathClientEventItem' Assembly='" + Design + "'>" +
				"<Guid>" + Guid.NewGuid() + "</Guid></InfoPathClientEventItem></Forms>")));
			Assert.Throws<ProjectRefException>(() => Shred(controller, Load("", more:
				"<References><ProjectReference><Path>Rules.csproj</Path></ProjectReference></References>")));
		}
	}
}
