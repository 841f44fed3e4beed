using System;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Framework.Data;
using SourceCode.KO;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using Xunit;
using Activity = SourceCode.KO.Activity;
using Event = SourceCode.KO.Event;
using Process = SourceCode.KO.Process;

namespace SourceCode.Workflow.Execution.Tests
{
    /// <summary>
    /// The mail shape: designed with its design item, built into the runtime data of its event,
    /// and run by the workflow server through the extender and the resolvers of its setup.
    /// </summary>
    [Collection("Workflow server")]
    public class MailShapeTests
    {
        /// <summary>
        /// A server event of the process whose layer holds the shape's runtime data, as the
        /// server loads it from the process definition.
        /// </summary>
        internal static ServerEventInstance ServerEvent(string data, bool singleInstance = false)
        {
            var process = new Process { m_Name = "Order", m_FullName = @"Sales\Order" };
            var activity = new Activity(process) { m_Name = "Approve" };
            var serverEvent = new Event(activity) { m_Name = "Notify", m_Code = Guid.NewGuid() };
            var instance = new ProcessInstance(process) { m_Originator = new User(null) { m_Email = "ann@example.test" } };
            instance.m_Layer = new Layer { { serverEvent.m_Code, new LayerEntry { m_ExtenderName = "AssemblyExtender", m_ExtenderData = data } } };
            var activityInstance = new ActivityInstance(instance, activity, null);
            return new ServerEventInstance(instance, new ActivityInstanceDestination(instance, activityInstance), serverEvent);
        }

        [Fact]
        public void AMailEventDesignedWithItsShapeIsSentByTheWorkflowServer()
        {
            var item = new EmailEventItem();
            item.BaseItem.From = new K2Field(new ValueTypePart("Workflow <wf@example.test>"));
            item.BaseItem.To = new K2Field(new ValueTypePart("joe@example.test"));
            item.BaseItem.Subject = new K2Field(new ValueTypePart("Order 7"));
            item.BaseItem.Body = new K2Field(new ValueTypePart("<p>Approved</p>"));
            item.BaseItem.Priority = EmailPriority.High;
            item.BaseItem.ToOriginator = true;
            ((IExtenderConfigProvider)item).PrepareConfigurationForBuild();
            var serverEvent = ServerEvent(((IExtender)item.Extender).GetRuntimeData());

            using (var smtp = new SmtpStandIn())
            {
                serverEvent.ExecServerEvent();

                Assert.Equal(EventInstStatus.Completed, serverEvent.Status);
                var mail = Assert.Single(smtp.Mails);
                Assert.Contains("Subject: Order 7", mail);
                Assert.Contains("To: joe@example.test, ann@example.test", mail);
                Assert.Contains("Priority: urgent", mail);
                Assert.Contains("<wf@example.test>", mail.Substring(mail.IndexOf("From:")));
                Assert.Contains("<p>Approved</p>", mail);
            }
        }
    }
}
