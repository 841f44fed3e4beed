/*
 * Round-trips processes through GetXml and LoadProcessXml and runs copy and paste through the
 * process's selection and tool services. A static constructor puts a UserName input on the host
 * page once for the class, and MemoryClipboard keeps copied text in a field so paste can read it
 * back. Loading always targets a fresh process from NewProcess, never the source object.
 */
using System.Linq;
using System.Windows.Browser;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class ProcessTests
    {
        /// <summary>
        /// SetText always succeeds and overwrites; GetText returns the empty string until something
        /// is copied.
        /// </summary>
        class MemoryClipboard : IClipboard
        {
            public string Text = string.Empty;
            public bool SetText(string data) { Text = data; return true; }
            public string GetText() { return Text; }
        }

        static ProcessTests()
        {
            // The loader reads the signed-in user from the hosting page.
            if (HtmlPage.Document.GetElementById("UserName") == null)
            {
                // The element is created only when no UserName element exists, so the page never
                // gets a second one.
                HtmlElement user = HtmlPage.Document.CreateElement("input");
                user.Id = "UserName";
                user.SetAttribute("value", @"DOMAIN\designer");
                HtmlPage.Document.Body.AppendChild(user);
            }
        }

        static Process NewProcess()
        {
            Process process = new Process(null, "Default", "proj");
            process.Name = "Leave";
            Activity start = new Activity(process, 0);
            start.Name = start.DisplayName = "Start";
            process.Activities.Add(start);
            return process;
        }

        /// <summary>
        /// The line is created first with no target and passed to the Activity constructor, then
        /// pointed at the new activity, which sits one level below the source.
        /// </summary>
        static Activity AddActivity(Process process, Activity from, string name)
        {
            Line line = new Line(from, null);
            process.Lines.Add(line);
            Activity activity = new Activity(process, from.Level + 1, line);
            activity.Name = activity.DisplayName = name;
            line.To = activity;
            process.Activities.Add(activity);
            return activity;
        }

        [Fact]
        public void Saved_process_loads_back_with_its_task_groups_and_escalations()
        {
            Process process = NewProcess();
            Activity approve = AddActivity(process, process.StartActivity, "Approve");

            DestinationSet managers = new DestinationSet("Managers");
            Destination bob = new Destination("");
            bob.Name = @"DOMAIN\bob";
            bob.DisplayName = "bob";
            bob.Type = "User";
            managers.Destinations.Add(bob);
            approve.DestinationSets.Add(managers);
            // EscalateAfterValue is kept as a string and EscalateRepeat as a number; both must
            // come back unchanged.
            approve.MultiEscalations.Add(new Escalation { EscalationName = "Reminder", EscalationType = "email", EscalateAfter = true, EscalateAfterValue = "2", EscalateAfterValueUnit = "days", EscalateRepeat = 3 });
            // The pipe-separated value is stored as one string and must survive the round trip
            // whole.
            process.ContextBrowserParameters.Add("InfoPathFormTemplate", "a|b|c");

            // As the designer does before it loads: an empty process with its start activity.
            Process loaded = NewProcess();
            // loaded already has a Start activity, like the source, and the saved XML is read into
            // it.
            Process.LoadProcessXml(7, process.GetXml(), loaded, false);

            // Approve is found by name because the loaded activities are new objects.
            Activity again = loaded.Activities.Single(a => a.Name == "Approve");
            Assert.Equal("Managers", again.DestinationSets.Single().Name);
            Assert.Equal(@"DOMAIN\bob", again.DestinationSets[0].Destinations.Single().Name);
            Escalation escalation = again.MultiEscalations.Single();
            Assert.Equal("Reminder", escalation.EscalationName);
            Assert.True(escalation.EscalateAfter);
            Assert.Equal("2", escalation.EscalateAfterValue);
            Assert.Equal("days", escalation.EscalateAfterValueUnit);
            Assert.Equal(3, escalation.EscalateRepeat);
            Assert.Equal("a|b|c", loaded.ContextBrowserParameters["InfoPathFormTemplate"]);
        }
    

        [Fact]
        public void Copied_activity_pastes_at_the_selected_line_under_a_free_name()
        {
            // The clipboard is given to the process so the tool service's copy and paste go
            // through it.
            MemoryClipboard clipboard = new MemoryClipboard();
            Process process = new Process(clipboard, "Default", "proj");
            Activity start = new Activity(process, 0);
            start.Name = start.DisplayName = "Start";
            process.Activities.Add(start);
            Activity approve = AddActivity(process, start, "Approve");
            approve.DestinationSets.Add(new DestinationSet("Managers"));
            Line end = new Line(approve, null);
            process.Lines.Add(end);

            process.SelectionService.Add(approve);
            process.ToolService.OnCopy();
            // Clearing the selection and then selecting only the end line makes that line the
            // paste target.
            process.SelectionService.Clear();
            process.SelectionService.Add(end);
            process.ToolService.OnPaste(clipboard.GetText());

            // The copy is named Approve1 because Approve is already taken.
            Activity pasted = process.Activities.Single(a => a.DisplayName == "Approve1");
            Assert.Same(pasted, end.To);
            // Level 2 is one below Approve, the source of the end line the copy was pasted onto.
            Assert.Equal(2, pasted.Level);
            Assert.Equal("Managers", pasted.DestinationSets.Single().Name);
        }
    

        [Fact]
        public void Legacy_mail_escalation_loads_as_an_escalation_in_its_smallest_unit()
        {
            Process process = NewProcess();
            AddActivity(process, process.StartActivity, "Approve");
            XDocument xml = XDocument.Parse(process.GetXml());
            // A legacy Escalation element is appended to Approve's saved XML so the loader meets
            // it on reading.
            xml.Root.Element("Activities").Elements("Activity").Single(a => (string)a.Attribute("name") == "Approve").Add(XElement.Parse(
                "<Escalation repeat=\"2\" type=\"After\"><After><Days>1</Days><Hours>2</Hours><Minutes>0</Minutes><Seconds>30</Seconds></After><SilverlightEmail><To>bob</To></SilverlightEmail></Escalation>"));

            Process loaded = NewProcess();
            Process.LoadProcessXml(7, xml.ToString(), loaded, false);

            Escalation escalation = loaded.Activities.Single(a => a.Name == "Approve").MultiEscalations.Single();
            // The After parts are added in seconds: 1 day is 86400, 2 hours 7200, 0 minutes 0,
            // plus 30, giving 93630.
            Assert.Equal("93630", escalation.EscalateAfterValue);
            Assert.Equal("seconds", escalation.EscalateAfterValueUnit);
            // The mail element makes the type email, and its To element stays in the escalation's
            // XML.
            Assert.Equal("email", escalation.EscalationType);
            Assert.Contains("<To>bob</To>", escalation.GetXml());
        }
    }
}
