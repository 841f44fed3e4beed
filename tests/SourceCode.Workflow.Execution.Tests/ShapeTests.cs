/*
 * Runs shape classes through AssemblyExtender, handing it XML that names the shape's assembly and
 * type plus the shape's values. Each value is wrapped by RuntimeDataBuilder with TextResolver's
 * id, so the extender resolves it through TextResolver. The first test uses the extender from the
 * server's app domain; the others create and Init their own. Each then checks what the shape wrote
 * onto its rule context.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SourceCode.Framework.Data;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;
using SourceCode.Workflow.Shapes.Execution.Core;
using Xunit;

namespace SourceCode.Workflow.Execution.Tests
{
    /// <summary>
    /// Shapes run as the workflow server runs them: through the extender its setup names, in the
    /// app domain it makes for the process, against the server's own contexts.
    /// </summary>
    [Collection("Workflow server")]
    public class ShapeTests
    {
        [Fact]
        public void ALineRuleShapeRunsThroughTheServersExtenderInTheProcessAppDomain()
        {
            var process = new Process();
            var activity = new Activity(process);
            // The line below is tied to this outcome, so the line rule reads the activity
            // instance's result for "Approve".
            activity.m_Outcomes.Add(new Outcome(1, "Approve", "Approve", string.Empty));
            var line = new Line { m_Outcome = activity.m_Outcomes["Approve"] };
            var instance = new ProcessInstance(process);
            var activityInstance = new ActivityInstance(instance, activity, null);
            var context = new LineRuleContext(instance, new LineInstance(instance, line, activityInstance));
            string data = ShapeData(typeof(ConditionalOutcomeLineRule));

            // The extender comes from the server's app domain 0 under the name "AssemblyExtender",
            // not from a new instance.
            var extender = K2Server.AppDomainGet(0).GetExtender("AssemblyExtender");
            extender.Execute(context, data);
            // No outcome result is set yet, so the rule evaluates to false.
            Assert.False(context.LineRule);

            // Once the activity instance records Approve as true, running the same data again
            // makes the line rule true.
            activityInstance.SetOutcomeResult("Approve", true);
            extender.Execute(context, data);
            Assert.True(context.LineRule);
        }

        [Fact]
        public void ShapeValuesResolveThroughTheResolversTheExtenderDataNames()
        {
            var extender = new AssemblyExtender();
            // Init is given the name of the assembly that holds TextResolver.
            extender.Init(typeof(TextResolver).Assembly.GetName().Name);
            var process = new Process { m_Name = "Order" };
            var context = new ProcessStartRuleContext(new ProcessInstance(process));

            extender.Execute(context, ShapeData(typeof(ConditionalProcessStartRule), new XElement("Condition", Text("False"))));
            Assert.False(context.Start);
            // A false condition refuses the start, and the message names the process in quotes.
            Assert.Contains("'Order'", context.Message);

            // A key the data lacks, and a shape of another context, are refused.
            Assert.Throws<KeyNotFoundException>(() => extender.Execute(context, ShapeData(typeof(ConditionalProcessStartRule))));
            Assert.Throws<InvalidOperationException>(() => extender.Execute(context, ShapeData(typeof(ConditionalOutcomeLineRule))));
        }

        [Fact]
        public void ADestinationRuleAddsEachResolvedSetRowByItsType()
        {
            var extender = new AssemblyExtender();
            extender.Init(typeof(TextResolver).Assembly.GetName().Name);
            var process = new Process();
            var activityInstance = new ActivityInstance(new ProcessInstance(process), new Activity(process), null);
            var context = new DestinationRuleContext(activityInstance.ProcessInstance, activityInstance);
            // TextResolver splits this set into the rows [User, jane, joe] and [Queue, Managers].
            // That gives three destinations: the users jane and joe, then the queue Managers.
            var sets = new XElement("destinationSets", new XElement("set", Text("User,jane,joe;Queue,Managers").ToString()));

            extender.Execute(context, ShapeData(typeof(SimpleDestinationRule2),
                new XElement("DynamicQueues", Text("True")), new XElement("ResolveQueuesToUsers", Text("False")),
                new XElement("DestinationSets", Text(sets.ToString()))));

            Assert.True(context.DynamicQueues);
            Assert.False(context.ResolveQueuesToUsers);
            Assert.Equal(3, context.Destinations.Count);
            // Destinations keep row order, so the queue from the second row comes last, at index
            // 2.
            Assert.Equal(DestinationType.Queue, context.Destinations[2].Type);
            Assert.Equal("Managers", context.Destinations[2].Name);
        }

        private static string ShapeData(Type shape, params XElement[] values)
        {
            // The data root carries the shape's assembly and full type name as attributes, and
            // each value is a child element named after its key.
            return new XElement("Data", new XAttribute("assembly", shape.Assembly.FullName), new XAttribute("type", shape.FullName), values).ToString();
        }

        private static XElement Text(string text)
        {
            // The text is wrapped with TextResolver's id, so the extender resolves it through
            // TextResolver.
            return XElement.Parse(new RuntimeDataBuilder(TextResolver.ResolverId, text).ToString());
        }
    }

    /// <summary>
    /// A resolver for the tests: its data is the value, and "a,b;c" is read as rows when a table
    /// is asked for.
    /// </summary>
    public class TextResolver : RuntimeDataResolverBase
    {
        /// <summary>
        /// The id the extender data carries to pick this resolver; Text in ShapeTests writes it
        /// into each value.
        /// </summary>
        public const string ResolverId = "0C8D1E55-5B0B-4C8A-9E55-7E7C56F1C2A1";

        public override string Id
        {
            get { return ResolverId; }
        }

        public override object OnGetValue(string data)
        {
            // Data containing a comma becomes rows; for example "a,b;c" gives [["a","b"],["c"]],
            // and "False" with no comma is returned as the plain string.
            return data.Contains(",") ? Array.ConvertAll(data.Split(';'), row => row.Split(',')) : (object)data;
        }
    }
}
