/*
 * Feeds process view XML to ViewFlow.CreateViewProcess and reads the JSON array it returns. It
 * checks the process fields and, for each activity, its start flag, events, icon, height, status
 * and instances. The constructor sets HttpContext.Current, and xUnit runs it again for each test.
 * An unknown view type gives an empty string, and the web view throws without an instance.
 */
using System;
using System.IO;
using System.Web;
using Newtonsoft.Json.Linq;
using SourceCode.Viewflow.HTML5Viewer.Model;
using Xunit;

namespace SourceCode.Scim.Viewflow.Tests
{
    public class ViewFlowModelTests
    {
        // A process view as the workflow server describes it: the start activity, and an activity
        // with a mail client event that ran twice.
        private const string Layout =
            "<ViewProcess>" +
            "<Process Name=\"Leave\" Version=\"2\" Start=\"Begin\" Folder=\"HR\" Desc=\"Leave &amp; pay\" ExpDur=\"\" />" +
            "<Act Name=\"Begin\" Loc=\"10,20\" Size=\"100,50\" />" +
            "<Act Name=\"Approve\" DisplayName=\"Approve &lt;now&gt;\" Loc=\"200,20\" Size=\"120,80\" Max=\"true\" StrOpn=\"true\">" +
            "<Evt Name=\"Task\" Type=\"clientevent\" EventType=\"SourceCode.Workflow.Design.Mail.MailEvent\" />" +
            "</Act>" +
            "<ActInst ActName=\"Approve\" ActInstID=\"3\" Status=\"Completed\" />" +
            "<ActInst ActName=\"Approve\" ActInstID=\"5\" Status=\"Active\" />" +
            "</ViewProcess>";

        public ViewFlowModelTests()
        {
            // Each test gets a current HTTP context with a localhost request and a response that
            // writes to a string.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
        }

        [Fact]
        public void TheProcessViewCarriesTheActivitiesTheirEventIconsAndTheLatestInstanceStatus()
        {
            // The result parses as a JSON array whose first object is the view; the view type is
            // passed in lower case and comes back as PROCESSVIEW.
            var view = (JObject)JArray.Parse(new ViewFlow().CreateViewProcess("processview", null, Layout))[0];

            // Desc keeps the entity as written, so the ampersand stays escaped in the JSON, and
            // the empty ExpDur is absent.
            Assert.Equal("Leave &amp; pay", (string)view["Process"]["Desc"]);
            Assert.Null(view["Process"]["ExpDur"]);
            Assert.Equal("PROCESSVIEW", (string)view["ProcessInstance"]["ViewType"]);
            var begin = view["Act"][0];
            var approve = view["Act"][1];
            // Begin is the Start activity named on the Process element, and it has no events.
            Assert.True((bool)begin["IsStart"]);
            Assert.Empty(begin["Evt"]);
            Assert.Equal("Approve &lt;now&gt;", (string)approve["DisplayName"]);
            // A struck-open activity loses the strip's height; the newest instance gives the status.
            Assert.Equal(80 - 26, (int)approve["Height"]);
            // Max set to true comes back as 1.
            Assert.Equal(1, (int)approve["Max"]);
            // Of instance 3, Completed, and instance 5, Active, the higher ID sets the status.
            Assert.Equal((int)ActivityStatus.Active, (int)approve["Status"]);
            // Type clientevent is written as ClientEvent, and the mail event type gives the icon
            // mail with a trailing semicolon.
            Assert.Equal("ClientEvent", (string)approve["Type"]);
            Assert.Equal("mail;", (string)approve["Evt"][0]["icon16"]);
            Assert.Equal(2, ((JArray)approve["ActInst"]).Count);
        }

        [Fact]
        public void EachEventOfAnActivityTakesTheStatusOfItsOwnNewestInstance()
        {
            // The activity ran its task and its mail, then went back to the task.
            string layout =
                "<ViewProcess><Process Name=\"Leave\" /><Act Name=\"Approve\" Loc=\"200,20\" Size=\"120,80\">" +
                "<Evt Name=\"Task\" Type=\"clientevent\" /><Evt Name=\"Mail\" Type=\"serverevent\" /></Act>" +
                "<EventInst ActName=\"Approve\" EventName=\"Task\" EventInstID=\"6\" Status=\"Completed\" />" +
                "<EventInst ActName=\"Approve\" EventName=\"Mail\" EventInstID=\"7\" Status=\"Completed\" />" +
                "<EventInst ActName=\"Approve\" EventName=\"Task\" EventInstID=\"8\" Status=\"Active\" />" +
                "</ViewProcess>";
            var events = JArray.Parse(new ViewFlow().CreateViewProcess("processview", null, layout))[0]["Act"][0]["Evt"];

            // Task's instances 6 and 8 leave it Active, taken from 8, even though Mail's instance
            // 7 came between them; Mail stays Completed from 7.
            Assert.Equal((int)EventStatus.Active, (int)events[0]["Status"]);
            Assert.Equal((int)EventStatus.Completed, (int)events[1]["Status"]);
        }

        [Fact]
        public void AnUnknownViewGivesNothingAndTheWebViewNeedsTheInstance()
        {
            // ShapesView is not a known view and gives an empty string, while WebView with a null
            // instance throws ArgumentOutOfRangeException.
            Assert.Equal(string.Empty, new ViewFlow().CreateViewProcess("ShapesView", null, Layout));
            Assert.Throws<ArgumentOutOfRangeException>(() => new ViewFlow().CreateViewProcess("WebView", null, Layout));
        }
    }
}
