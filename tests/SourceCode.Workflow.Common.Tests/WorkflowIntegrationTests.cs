/*
 * Reads workflow integration settings from XML fragments through each type's CreateObject: form
 * events, start options and associated lists. The tests show how element values map to properties
 * and enums. They also show which defaults apply when newer elements are missing and which inputs
 * are refused.
 */
using System;
using SourceCode.Workflow.Common.WorkflowIntegration;
using Xunit;

namespace SourceCode.Workflow.Common.Tests
{
    /// <summary>
    /// The workflow integration settings, each read from its settings fragment.
    /// </summary>
    public class WorkflowIntegrationTests
    {
        /// <summary>
        /// {0} goes before the fixed elements and {1} after them, so one template serves fragments
        /// with or without FormsSource and ContentTypeID.
        /// </summary>
        private const string TaskForm = "<TaskForm>{0}<PageType>ASCX</PageType><Name>Approve</Name><PagePath>/forms</PagePath>" +
            "<URL>http://site/forms</URL><URN>urn:form</URN><AssemblyPath>Forms.dll</AssemblyPath><DefaultFormType>Simple</DefaultFormType>{1}</TaskForm>";

        [Fact]
        public void AFormEventIsReadFromTheSettings()
        {
            string xml = string.Format(TaskForm, "<FormsSource>Publish</FormsSource>", "<ContentTypeID>0x0108</ContentTypeID>");

            // Given "Task", CreateObject reads this TaskForm fragment; given "Start", further
            // down, the same fragment fails.
            WorkflowFormEventItem form = WorkflowFormEventItem.CreateObject(xml, "Task");

            Assert.Equal(FormsSources.Publish, form.FormsSource);
            Assert.Equal(ASPXPageTypes.ASCX, form.PageType);
            Assert.Equal(DefaultFormTypes.Simple, form.DefaultFormType);
            Assert.Equal("urn:form", form.URN);
            Assert.Equal("0x0108", form.ContentTypeID);
        }

        [Fact]
        public void OlderFormSettingsLeaveTheSourceUnspecifiedAndAnUnknownNameIsRefused()
        {
            WorkflowFormEventItem older = WorkflowFormEventItem.CreateObject(string.Format(TaskForm, "", ""), "Task");
            // With no FormsSource the source is Unspecified, and with no ContentTypeID the value
            // is an empty string, so fragments without these elements still load.
            Assert.Equal(FormsSources.Unspecified, older.FormsSource);
            Assert.Equal(string.Empty, older.ContentTypeID);

            // Enum names must match case: "publish" is refused with ArgumentException, while
            // "Publish" loads.
            Assert.Throws<ArgumentException>(() => WorkflowFormEventItem.CreateObject(string.Format(TaskForm, "<FormsSource>publish</FormsSource>", ""), "Task"));
            // Reading the same TaskForm fragment with "Start" ends in NullReferenceException.
            Assert.Throws<NullReferenceException>(() => WorkflowFormEventItem.CreateObject(string.Format(TaskForm, "", ""), "Start"));
        }

        [Fact]
        public void StartOptionsReadTheManualPermissionElementAndTheListsTheirTitles()
        {
            WorkflowStartOptions options = WorkflowStartOptions.CreateObject("<StartOptions><AllowStartManually>true</AllowStartManually>" +
                "<ManualPermissions>true</ManualPermissions><AllowStartOnItemCreated>false</AllowStartOnItemCreated>" +
                "<AllowStartOnItemChanged>True</AllowStartOnItemChanged><AllowStartOnMajorCheckIn>false</AllowStartOnMajorCheckIn></StartOptions>");
            // The ManualPermissions element sets RequireManageListPermission, and each
            // AllowStartOn element sets the matching AllowStart property.
            Assert.True(options.RequireManageListPermission);
            // "True" with a capital letter reads as true, the same as "true".
            Assert.True(options.AllowStartItemChanged);
            Assert.False(options.AllowStartItemCreated);

            Guid id = Guid.NewGuid();
            AssociatedSPList list = AssociatedSPList.CreateObject("<AssociatedSPList><Title>Tasks</Title><ID>" + id + "</ID><Description /><CreateNew>true</CreateNew></AssociatedSPList>");
            // The Title element becomes Name, and ID is parsed as a Guid.
            Assert.Equal("Tasks", list.Name);
            Assert.Equal(id, list.ID);
        }
    }
}
