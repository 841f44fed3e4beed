/*
 * Checks two ways the workflow integration forms persist. TaskForm keeps its page and task type
 * through Kprx save, load and Clone. Task, association and instantiation forms are each rebuilt by
 * CreateObject from the XML that their own GetXML writes.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class TaskFormTests
    {
        [Fact]
        public void ATaskFormKeepsItsPageAndTaskTypeWhenSavedLoadedAndCloned()
        {
            var form = new TaskForm { PageType = ASPXPageTypes.ASPX, TaskType = 3 };

            var loaded = Kprx.Load<TaskForm>(Kprx.Save(form));
            Assert.Equal(ASPXPageTypes.ASPX, loaded.PageType);
            Assert.Equal(3, loaded.TaskType);
            // The clone is taken from the original form, not the loaded one.
            Assert.Equal(3, form.Clone<TaskForm>().TaskType);
        }

        [Fact]
        public void TheIntegrationFormsAreReadBackFromTheXmlTheyWrite()
        {
            var task = new TaskForm { FormsTechnology = FormsTechnologies.InfoPath, DefaultFormType = DefaultFormTypes.Simple, URL = "http://sp/task.aspx",
                Name = new K2Field(new ValueTypePart("Task")), FilePath = new K2Field(new ValueTypePart("/pages/task.aspx")), ContentTypeID = new K2Field(new ValueTypePart("0x0108")) };
            // This round trip goes through GetXML and CreateObject, not Kprx, so it tests a
            // separate serialisation path.
            TaskForm taskRead = TaskForm.CreateObject(task.GetXML());
            Assert.Equal(FormsTechnologies.InfoPath, taskRead.FormsTechnology);
            Assert.Equal(DefaultFormTypes.Simple, taskRead.DefaultFormType);
            Assert.Equal("/pages/task.aspx", taskRead.FilePath.DesignTimeValue);
            Assert.Equal("0x0108", taskRead.ContentTypeID.DesignTimeValue);

            var association = new AssociationForm { DefaultFormType = DefaultFormTypes.Basic, URL = "http://sp/a.aspx", PagePath = new K2Field(new ValueTypePart("/pages/a.aspx")) };
            AssociationForm associationRead = AssociationForm.CreateObject(association.GetXML());
            Assert.Equal(DefaultFormTypes.Basic, associationRead.DefaultFormType);
            // URL is a plain string here, unlike the K2Field paths read back through
            // DesignTimeValue.
            Assert.Equal("http://sp/a.aspx", associationRead.URL);

            var instantiation = new InstantiationForm { URL = "http://sp/i.aspx", PagePath = new K2Field(new ValueTypePart("/pages/i.aspx")) };
            InstantiationForm instantiationRead = InstantiationForm.CreateObject(instantiation.GetXML());
            Assert.Equal("/pages/i.aspx", instantiationRead.PagePath.DesignTimeValue);
            // This checks Clone on the original instantiation form, not on the one read back from
            // XML.
            Assert.Equal("http://sp/i.aspx", instantiation.Clone<InstantiationForm>().URL);
        }
    }
}
