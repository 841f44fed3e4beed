/*
 * Tests the forms client event and its parts through save, load, clone and runtime resolution. A
 * form part holds the forms server field, a runtime address, a state name and named parameters.
 * When the item is prepared for build, its extender is given an InternetUrl whose runtime data,
 * resolved through a ResolverManager, yields the form's address. Submit and load rules hold
 * mappings that are written as XML for the forms rule engine. Cloning must deep-copy parameter
 * dictionaries and tolerate a missing mapping target.
 */
using System;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Data.Resolvers;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.Enums;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Design.Tests;
using SourceCode.Workflow.Plugins.Forms.Environment;
using Xunit;
using ClientEvent = SourceCode.Workflow.Design.Forms.ClientEvent;
using ClientEventItem = SourceCode.Workflow.Design.Forms.ClientEventItem;

namespace SourceCode.Workflow.Plugins.Tests
{
    public class FormsClientEventTests
    {
        /// <summary>
        /// The resolved InternetUrl must begin with this runtime address.
        /// </summary>
        private const string RuntimeUrl = "https://forms.example.test/Runtime";
        private static readonly Guid FormId = new Guid("2c9a3f4e-5b6d-4e7f-8a9b-0c1d2e3f4a5b");

        /// <summary>
        /// Builds a form part bound to a forms server field, with the runtime address as a literal
        /// value. The state name ends up as the _State query value.
        /// </summary>
        private static FormPart Form(string state)
        {
            var server = new ArtifactLibraryFieldPart(new FormsServerField { FieldName = "Forms Server", FieldTypeId = "ft2" });
            return new FormPart(server, "Leave Request", FormId) { StateName = state, RuntimeUrl = new K2Field(new ValueTypePart(RuntimeUrl)) };
        }

        /// <summary>
        /// Resolves a field's runtime data the way the workflow server does, with its field and
        /// value resolvers.
        /// </summary>
        private static object Resolve(K2Field field)
        {
            // Uses a new manager for each call, registering a field resolver under the form part's
            // key and a value resolver under its fixed key. GetValue then evaluates the field's
            // serialised runtime data through them.
            using (var manager = new ResolverManager(null))
            {
                manager.Resolvers[FormPart.K2FieldResolverGUID] = new K2FieldResolver();
                manager.Resolvers["103F7A63-4B27-4e64-8283-630D4D352EEE"] = new ValueTypePartResolver();
                return manager.GetValue(field.GetGetRuntimeData());
            }
        }

        [Fact]
        public void AFormsClientEventKeepsItsSettingsAndGivesTheRunTimeTheFormsAddress()
        {
            var activity = new DefaultActivity { Name = "Approve" };
            var clientEvent = new ClientEvent { Name = "Approve Form" };
            activity.Events.Add(clientEvent);
            ClientEventItem item = clientEvent.ClientEventItem;
            item.Form = new K2Field(Form("Approval"));
            item.WorkflowStripLocation = WorkflowStripPosition.bottom;
            item.WorkflowActionsControl = new K2Field(new ControlPart("Leave Request", FormId, "Decision", Guid.NewGuid()));
            item.AllocateWorkflow = false;
            item.UseItemReference = ItemReferenceUsage.Use;
            item.SubmitRule.Action.ActionID = Guid.NewGuid();
            item.SubmitRule.Action.Mappings.Add(new WorkflowMapping { Source = new K2Field(new ControlPart("Leave Request", FormId, "Days", Guid.NewGuid())), Target = new K2Field(new DataFieldPart("Process", "Days", DataTypes.Integer)) });

            // Saving and loading through Kprx shows every setting survives serialisation, not just
            // the in-memory object.
            var loaded = Kprx.Load<ClientEventItem>(Kprx.Save(item));

            // The loaded item has a code extender, and PrepareConfigurationForBuild fills its
            // configuration before the URL is read below.
            Assert.IsType<CodeExtender>(loaded.Extender);
            Assert.Equal(WorkflowStripPosition.bottom, loaded.WorkflowStripLocation);
            Assert.False(loaded.AllocateWorkflow);
            Assert.Equal(ItemReferenceUsage.Use, loaded.UseItemReference);
            Assert.Equal(item.SubmitRule.Action.ActionID, loaded.SubmitRule.Action.ActionID);
            WorkflowMapping mapping = Assert.Single(loaded.SubmitRule.Action.Mappings.Cast<WorkflowMapping>());
            Assert.Equal("Days", ((DataFieldPart)mapping.Target.Parts[0]).DataFieldName);
            var form = Assert.IsType<FormPart>(Assert.Single(loaded.Form.Parts));
            Assert.Equal(FormId, form.ID);
            Assert.Equal("Approval", form.StateName);
            Assert.Equal("Forms Server", ((ArtifactLibraryFieldPart)form.FormsServerField.Parts[0]).FieldName);

            ((IExtenderConfigProvider)loaded).PrepareConfigurationForBuild();

            // The form name Leave Request is URL-encoded with a plus for the space, and the state
            // Approval goes in _State.
            Assert.Equal(RuntimeUrl + "/Form/Leave+Request/?_State=Approval", Resolve(loaded.Extender.Configuration["InternetUrl"]));
        }

        [Fact]
        public void TheFormsParametersAreUrlEncodedAtRunTimeAndEmptyOnesAreLeftOut()
        {
            FormPart form = Form("Review");
            form.FormParameters.Add("Ref", new K2Field(new DataFieldPart("Process", "Ref", DataTypes.String)));
            form.FormParameters.Add("Empty", new K2Field());
            form.FormParameters.Add("SN", new K2Field(new SerialNoFieldPart()));

            FormPart loaded = Kprx.Load<FormPart>(Kprx.Save(form));
            // The runtime data is HTML-encoded several levels deep. Decoding it eight times
            // flattens it so the plain markers below can be found, and extra decoding of already
            // plain text changes nothing.
            string data = new K2Field(loaded).GetGetRuntimeData();
            for (int level = 0; level < 8; level++)
                data = System.Net.WebUtility.HtmlDecode(data);

            // The data field is wrapped in the URL Encode function; the serial number goes as it is.
            Assert.Contains(">&Ref=<", data);
            // A parameter with an empty field adds nothing to the query string.
            Assert.DoesNotContain("Empty=", data);
            Assert.Contains("<MethodPath>SourceCode.Workflow.Functions.TextManipulation,SourceCode.Workflow.Functions|URLEncode</MethodPath>", data);
            // URLEncode occurs once, so only the data field is wrapped and the serial number is
            // not.
            Assert.Equal(data.IndexOf("URLEncode"), data.LastIndexOf("URLEncode"));
            Assert.Contains(">&SN=<", data);
        }

        [Fact]
        public void ARulesMappingsAreWrittenForTheFormsRuleEngineBySourceAndTarget()
        {
            Guid days = Guid.NewGuid();
            var item = new ClientEventItem();
            // The mappings are held by reference, so adding here changes the item's submit rule.
            PersistableObjectList<WorkflowMapping> mappings = item.SubmitRule.Action.Mappings;
            mappings.Add(new WorkflowMapping { Source = new K2Field(new ControlPart("Leave Request", FormId, "Days", days)), Target = new K2Field(new DataFieldPart("Process", "Days", DataTypes.Integer)) });
            mappings.Add(new WorkflowMapping { Source = new K2Field(new ValueTypePart("LR-"), new DataFieldPart("Destination", "Ref", DataTypes.String)), Target = new K2Field(new FormParameterPart("Ref")) });
            mappings.Add(new WorkflowMapping { Source = new K2Field(new ValueTypePart("Approved")), Target = new K2Field(new XmlFieldPart("Process", "Doc", "/Doc/State")) });

            // A single reference is written as the source itself; literal text, alone or joined to
            // a reference, goes to the server method that joins the sources.
            Assert.Equal("<Mappings><Mapping TargetType=\"ProcessDataField\" TargetID=\"Days\" SourceType=\"Control\" SourceID=\"" + days + "\" />" +
                "<Mapping TargetType=\"ContainingFormParameter\" TargetID=\"Ref\" SourceType=\"ServerMethod\" SourceID=\"Sources\"><SourceValue>" +
                "<Source SourceType=\"ServerMethod\">LR-</Source><Source SourceType=\"ExternalDataField\" SourceID=\"Ref\" /></SourceValue></Mapping>" +
                "<Mapping TargetType=\"ProcessXmlField\" TargetID=\"Doc\" TargetPath=\"/Doc/State\" SourceType=\"ServerMethod\" SourceID=\"Sources\"><SourceValue>Approved</SourceValue></Mapping></Mappings>",
                mappings.Write());
            // An empty mapping list writes an empty string, not an empty Mappings element.
            Assert.Equal(string.Empty, item.LoadRule.Action.Mappings.Write());
        }

        [Fact]
        public void AClonedFormPartHasItsOwnParameters()
        {
            FormPart form = Form("Review");
            form.FormParameters.Add("Ref", new K2Field(new ValueTypePart("LR-1")));

            // Clone must copy the parameter dictionary, so adding Days to the copy leaves the
            // original with just Ref.
            FormPart copy = form.Clone<FormPart>();
            copy.FormParameters.Add("Days", new K2Field(new ValueTypePart("3")));

            Assert.Equal(new[] { "Ref" }, form.FormParameters.Keys.Cast<string>());
            Assert.Equal("LR-1", copy.FormParameters["Ref"].DesignTimeValue);
            // Each parameter field is a separate object in the copy, not shared with the original.
            Assert.NotSame(form.FormParameters["Ref"], copy.FormParameters["Ref"]);
        }

        [Fact]
        public void AMappingWithoutATargetCanBeCloned()
        {
            var mapping = new WorkflowMapping { Source = new K2Field(new ValueTypePart("Approved")) };

            // The null Target must come through the clone as null without failing.
            WorkflowMapping copy = mapping.Clone<WorkflowMapping>();

            Assert.Equal("Approved", copy.Source.DesignTimeValue);
            Assert.Null(copy.Target);
        }
    }
}
