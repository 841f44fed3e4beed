/*
 * Tests the process view that renders a workflow drawing as JSON, in two modes. With
 * definitionOnly set, the view registered on the server returns the drawing with its setup-only
 * parts set to null. Otherwise a ShapesView built on an injected data service reads one instance's
 * run as a chain of result sets. It reports activity, event and line results keyed by the
 * drawing's internal ids. The nested TableDataService builds those result sets in memory, so the
 * order in which its constructor adds tables is the order the view reads them.
 */
using System;
using System.Data;
using Newtonsoft.Json.Linq;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.ShapesView;
using Xunit;

namespace SourceCode.Workflow.Execution.Tests
{
    /// <summary>
    /// The process view the workflow server loads from its setup: a drawing stripped for the
    /// viewer, and the drawing's shapes matched with an instance's run from the log database.
    /// </summary>
    [Collection("Workflow server")]
    public class ViewTests
    {
        /// <summary>
        /// One activity (internalId 1) holding one event (internalId 2), plus one link (internalId
        /// 3). The top-level configuration, the wizardDefinition, the colour and the event's form
        /// are the parts the definition-only render blanks, while outcomes and actions survive.
        /// </summary>
        private const string Definition = @"{""nodes"":[{""systemName"":""Approve"",""internalId"":1,""configuration"":{""outcomes"":[""Yes""],""colour"":""red""},
            ""wizardDefinition"":{""a"":1},""children"":[{""systemName"":""Task"",""internalId"":2,""configuration"":{""actions"":[""Yes""],""form"":""f""}}]}],
            ""links"":[{""systemName"":""Line1"",""internalId"":3}],""configuration"":{""b"":2}}";

        private readonly WorkflowServerFixture _fixture;

        public ViewTests(WorkflowServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TheServersShapesViewRendersTheDrawingForTheViewer()
        {
            var view = K2Server.m_ProcessViews["ShapesView"];
            var properties = new PropertyList();
            properties["definitionOnly"] = "true";

            var drawing = JObject.Parse(view.RenderProcessInstance(7, Definition, properties, _fixture.Logger));

            // Indexing a missing key would give a null token and the .Type access would throw, so
            // these checks prove each property is still present but holds JSON null.
            Assert.Equal(JTokenType.Null, drawing["configuration"].Type);
            var node = drawing["nodes"][0];
            Assert.Equal(JTokenType.Null, node["wizardDefinition"].Type);
            // Serialising with no formatting makes the comparison exact; colour is gone, leaving
            // only outcomes.
            Assert.Equal("{\"outcomes\":[\"Yes\"]}", node["configuration"].ToString(Newtonsoft.Json.Formatting.None));
            var task = node["children"][0]["configuration"];
            Assert.Equal("Yes", (string)task["actions"][0]);
            Assert.Equal(JTokenType.Null, task["form"].Type);
        }

        [Fact]
        public void AnInstanceRunIsMatchedToTheDrawingsShapesByName()
        {
            // Instance status 1 with event status 3 is the passing case, reported below as Status
            // 2 and Complete true; the other test varies only these two bytes.
            var view = new ShapesView(new TableDataService(status: 1, eventStatus: 3));
            var result = JObject.Parse(view.RenderProcessInstance(42, Definition, new PropertyList(), _fixture.Logger));

            var activity = result["ActivityResults"][0];
            Assert.Equal("1", (string)activity["Id"]);
            Assert.Equal(2, (int)activity["Status"]);
            Assert.True((bool)activity["Complete"]);
            Assert.Equal("2", (string)activity["EventResults"][0]["Id"]);
            Assert.Equal("3", (string)result["LineResults"][0]["Id"]);
            Assert.True((bool)result["LineResults"][0]["Complete"]);

            // The caller's hash of an unchanged run gives an empty answer.
            var properties = new PropertyList();
            properties["hash"] = (string)result["Hash"];
            // The same instance id and definition are used, and the data service reads the same
            // DataSet again, so the run is unchanged and the stored hash still matches.
            Assert.Equal("{}", view.RenderProcessInstance(42, Definition, properties, _fixture.Logger));
        }

        [Fact]
        public void AFailedEventOrAnInstanceInErrorMarksItsActivityFailed()
        {
            // Event status 4 alone turns activity 1 into Status 6 and not complete, even though
            // the instance status is the same 1 as in the passing case.
            var failedEvent = JObject.Parse(new ShapesView(new TableDataService(status: 1, eventStatus: 4)).RenderProcessInstance(43, Definition, new PropertyList(), _fixture.Logger));
            Assert.Equal(6, (int)failedEvent["ActivityResults"][0]["Status"]);
            Assert.False((bool)failedEvent["ActivityResults"][0]["Complete"]);

            // Instance status 0 with event status 2 also gives Status 6, so the instance's state
            // by itself can fail the activity.
            var inError = JObject.Parse(new ShapesView(new TableDataService(status: 0, eventStatus: 2)).RenderProcessInstance(44, Definition, new PropertyList(), _fixture.Logger));
            Assert.Equal(6, (int)inError["ActivityResults"][0]["Status"]);
        }

        /// <summary>
        /// The log database's result sets for one instance: one activity with one event, and one line.
        /// </summary>
        private class TableDataService : SourceCode.Workflow.Runtime.ShapesView.IDataService
        {
            /// <summary>
            /// Every result set lives in this one DataSet, and each Table call appends the next
            /// one.
            /// </summary>
            private readonly DataSet _data = new DataSet();

            /// <summary>
            /// Builds, in order: four empty sets, the instance row, the activity, the line, the
            /// event, two more empty sets, and a final row.
            /// </summary>
            public TableDataService(byte status, byte eventStatus)
            {
                DateTime now = DateTime.Now;
                // Four empty result sets come before the instance row, so the view has to step
                // past them.
                for (int i = 0; i < 4; i++)
                    Table();
                // Instance row: the status byte, two timestamps, two zeros and the folio.
                Table(status, now, now, 0, 0, "Order 42");
                // The activity row's name Approve matches the drawing node's systemName, which
                // ties it to internalId 1.
                Table(0, (byte)2, now, now, 100, "Approve", "Approve");
                // The line row's name Line1 matches the drawing's link, internalId 3.
                Table(0, 0, 0, (byte)1, 0, "Line1");
                // The event row carries the eventStatus byte, and its name Task matches the child
                // node with internalId 2.
                Table(0, eventStatus, 200, "Task", 0, now, now);
                Table();
                Table();
                // The final row holds the same 100 and 200 that appear in the activity and event
                // rows.
                Table(100, 200);
            }

            /// <summary>
            /// procInstId is ignored, so every instance id gets the same run. Each call opens a
            /// fresh reader over all tables, starting again at the first.
            /// </summary>
            public IDataReader ViewProcInst(int procInstId)
            {
                return _data.CreateDataReader();
            }

            /// <summary>
            /// Column types come from the row values, so a byte stays a byte rather than becoming
            /// an int. Values must be non-null because GetType is called on each. With no arguments
            /// the call adds an empty table with no columns or rows.
            /// </summary>
            private void Table(params object[] row)
            {
                var table = _data.Tables.Add();
                foreach (object value in row)
                    table.Columns.Add(null, value.GetType());
                if (row.Length > 0)
                    table.Rows.Add(row);
            }
        }
    }
}
