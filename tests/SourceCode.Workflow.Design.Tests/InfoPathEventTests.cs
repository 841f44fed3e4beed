/*
 * Covers three InfoPath event behaviours: the build configuration of a browser-enabled template
 * deployed to a SharePoint library, the saving of a workflow integration task's start fields, and
 * the saving again of a reloaded item with a file-system template. Each test either round-trips
 * through Kprx or reads the extender configuration written by PrepareConfigurationForBuild.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    [Collection(EnvironmentHost.Collection)]
    public class InfoPathEventTests
    {
        [Fact]
        public void ABrowserEnabledSharePointTemplateHasItsFormsSavedToItsLibraryAtRunTime()
        {
            var template = new FormTemplateItem { DeploymentLocation = FormTemplateLocations.SharePoint, DeployBrowserEnable = true };
            template.DeploymentSPSiteUrl.Parts.Add(new ValueTypePart("http://sp"));
            template.DeploymentFormLibraryTitle.Parts.Add(new ValueTypePart("Expense Forms"));
            // An explicit web service site is set so the test can show that the deployment site
            // takes its place.
            template.InfoPathWebServiceSiteUrl = new K2Field(new ValueTypePart("http://other"));

            var item = new InfoPathClientEventItem { FormTemplate = template };
            ((IExtenderConfigProvider)item).PrepareConfigurationForBuild();

            var configuration = item.Extender.Configuration;
            // Forms of a browser-enabled template deployed to SharePoint are saved to the same
            // place and library the template was deployed to.
            Assert.Equal("SharePoint", configuration["DeploymentLocation"].Text);
            Assert.Equal("SharePoint", configuration["SaveFormLocation"].Text);
            Assert.Equal("Expense Forms", configuration["SaveFormDocumentLibraryTitle"].Text);
            // A SharePoint template's forms call the web service under the deployment site.
            Assert.Equal("http://sp/_layouts/K2", configuration["InfoPathWebServiceSiteUrl"].Text);
        }

        [Fact]
        public void AWorkflowIntegrationTaskKeepsItsStartFieldsInTheSavedProcess()
        {
            var item = new SharePointEventItem();
            item.RuntimeFields.Add(new RuntimeField { Name = new K2Field(new ValueTypePart("Amount")), Required = true, RuntimeFieldType = RuntimeFieldType.DataField });
            item.RuntimeFields.Add(new RuntimeField { Name = new K2Field(new ValueTypePart("Title")), RuntimeFieldType = RuntimeFieldType.SharePointField });

            var loaded = Kprx.Load<SharePointEventItem>(Kprx.Save(item));

            // Both fields come back and can be found by the text of their Name, which acts as the
            // collection key.
            Assert.Equal(2, loaded.RuntimeFields.Count);
            Assert.Equal(RuntimeFieldType.SharePointField, loaded.RuntimeFields["Title"].RuntimeFieldType);
            // Amount was marked required, so the reloaded task still reports required fields.
            Assert.True(loaded.HasRequiredFields());
        }

        [Fact]
        public void ALoadedItemSavedAgainKeepsItsChosenTemplate()
        {
            var template = new FormTemplateItem { Location = FormTemplateLocations.FileSystem, Path = new K2Field(new ValueTypePart(@"c:\forms\expense.xsn")) };
            var loaded = Kprx.Load<InfoPathClientEventItem>(Kprx.Save(new InfoPathClientEventItem { FormTemplate = template }));

            // The saved form records the chosen template as its location and path joined by a bar.
            Assert.Contains(@"FileSystem|c:\forms\expense.xsn", Kprx.Save(loaded));
        }
    }
}
