/*
 * Tests AutoGenerator and RuleInfoProvider: updating a form after its view has changed, deploying
 * a view with translations, and reading a view definition once. Definitions are built in memory,
 * and a FakeHostServer records deployment calls or returns a fixed definition. The tests then
 * inspect the changed definition, the arguments sent to the server or the object the provider
 * returns.
 */
using System;
using System.Linq;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using Xunit;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Utilities.Tests
{
    public class GenerationTests
    {
        [Fact]
        public void Update_DropsTheFormsMappingsToControlsItsViewNoLongerHas()
        {
            var view = new View();
            Control kept = view.Controls.Add("Name", "TextBox");
            var form = new Form();
            var area = new Area();
            form.Panels.Add(new Panel());
            form.Panels[0].Areas.Add(area);
            // The area item refers to the view by guid. The action below points at this item,
            // which ties its mappings to the view's controls.
            var item = new AreaItem(view.Guid);
            area.Items.Add(item);
            // Both definitions must have a base state before Update runs.
            Assert.NotNull(form.BaseState);
            Assert.NotNull(view.BaseState);
            var action = new Action(Guid.NewGuid()) { InstanceGuid = item.Guid };
            var handler = new Handler();
            handler.Actions.Add(action);
            var evnt = new Event();
            evnt.Handlers.Add(handler);
            form.Events.Add(evnt);
            action.Parameters.Add(new Mapping { SourceType = MappingSourceType.Value, TargetType = MappingTargetType.Control, TargetID = kept.Guid.ToString() });
            // This mapping targets a new guid that matches no control on the view, so Update
            // should remove it.
            action.Parameters.Add(new Mapping { SourceType = MappingSourceType.Value, TargetType = MappingTargetType.Control, TargetID = Guid.NewGuid().ToString() });

            new AutoGenerator(null).Update(new FormUpdater(form), new[] { new ViewUpdater(view) });

            // Only the mapping to the control the view still has remains.
            Assert.Equal(kept.Guid.ToString(), Assert.Single(action.Parameters.Cast<Mapping>()).TargetID);
        }

        [Fact]
        public void Deploy_SendsTheViewWithItsTranslationsKeyedByTheirText()
        {
            var view = new View { Name = "Customer_Capture" };
            view.Translations.Add(new SourceCode.Forms.Authoring.Translation { Value = "Dear" });
            // The server answers with the contexts it deployed: none here.
            var server = new FakeHostServer((method, args) => FakeHostServer.Answer(ax => ax.AddInt32(0)));

            new AutoGenerator(server).Deploy(view, "Customers", true);

            // The view's definition is the only string argument in the recorded calls that
            // contains the view name.
            string definition = server.Calls.SelectMany(c => c.Args).OfType<string>().Single(a => a.Contains("Customer_Capture"));
            // The expected key is the Base64 SHA-256 hash of the translation's UTF-8 text.
            string key = Convert.ToBase64String(System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes("Dear")));
            Assert.Contains("Key=\"" + key + "\"", definition);
        }

        [Fact]
        public void GetView_ReadsTheDefinitionOnceForTheRuleNames()
        {
            Guid guid = Guid.NewGuid();
            string definition = new View { Name = "Customer_Capture" }.ToXml();
            // The server answers every call with the same view XML, whatever guid is asked for.
            var provider = new RuleInfoProvider(new FakeHostServer((method, args) => definition));

            View view = provider.GetView(guid);

            Assert.Equal("Customer_Capture", view.Name);
            // A second call with the same guid returns the same instance, so the definition was
            // parsed only once.
            Assert.Same(view, provider.GetView(guid));
        }
    }
}
