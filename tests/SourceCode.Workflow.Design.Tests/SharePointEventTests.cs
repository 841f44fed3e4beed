/*
 * Builds SharePoint event items and saves and loads them with Kprx. It then calls
 * PrepareConfigurationForBuild on the loaded copy and checks the named Configuration entries
 * written into the extender for the run time. The integration step test also checks Clone. The
 * last test checks that disposing a list item's create collection leaves its item undisposed. All
 * tests join the EnvironmentHost collection, so xUnit runs them serially with others in it.
 */
using System;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.SharePoint.SitesWorkspaces;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    [Collection(EnvironmentHost.Collection)]
    public class SharePointEventTests
    {
        [Fact]
        public void ADocumentsEventWritesTheDocumentsToDeleteForTheRunTime()
        {
            // A Delete action with one deletion row. Site, library and folder are fixed text, and
            // the file name comes from the process data field FileName.
            var item = new DocumentEventItem { SelectedAction = new K2Field(new ValueTypePart("Delete")) };
            item.DeletionColl.Add(new DeletionItem(item, new K2Field(new ValueTypePart("http://sp/")), new K2Field(new ValueTypePart("Shared Documents")),
                new K2Field(new ValueTypePart("2024")), new K2Field(new DataFieldPart("Process", "FileName", DataTypes.String)), false, new K2Field(), string.Empty));

            // Configuration is prepared on the loaded copy, so the saved form must hold everything
            // the build reads.
            var loaded = Kprx.Load<DocumentEventItem>(Kprx.Save(item));
            ((IExtenderConfigProvider)loaded).PrepareConfigurationForBuild();

            K2FieldPart[] parts = loaded.Extender.Configuration["DeletionDocuments"].Parts.Cast<K2FieldPart>().ToArray();
            // Concatenating the parts' text gives the XML document the run time reads.
            Assert.StartsWith("<Documents><Document><SiteUrl>http://sp/</SiteUrl><DocLib>", string.Concat(parts.Select(p => p.Text)));
            // The library and the document name go to the run time with the SharePoint events' append option.
            DecoratorPart[] decorated = parts.OfType<DecoratorPart>().ToArray();
            // Exactly two decorated parts: the library and the document name.
            Assert.Equal(2, decorated.Length);
            Assert.All(decorated, d => Assert.Equal(DecoratorPartOptions.AppendValue, d.DecoratorPartOption));
            // The second decorated part wraps a field whose first part is the FileName data field,
            // not fixed text.
            Assert.IsType<DataFieldPart>(Assert.IsType<K2Field>(decorated[1].DecoratorChildPart).Parts[0]);
            Assert.Equal("Delete", loaded.Extender.Configuration["SelectedAction"].Text);
        }

        [Fact]
        public void ASitesEventWritesItsActionAndProcessFieldForTheRunTime()
        {
            var item = new SitesEventItem { ActionType = ActionType.CreateSite };
            item.SiteURL.Parts.Add(new ValueTypePart("http://sp/"));
            item.Title.Parts.Add(new DataFieldPart("Process", "Project", DataTypes.String));
            // The process XML field names a Process-scoped field called Sites, with no XPath.
            item.ProcessXmlField.Parts.Add(new DataFieldPart("Process", "Sites"));

            var loaded = Kprx.Load<SitesEventItem>(Kprx.Save(item));
            ((IExtenderConfigProvider)loaded).PrepareConfigurationForBuild();

            Assert.Equal("CreateSite", loaded.Extender.Configuration["ActionType"].Text);
            Assert.Equal("http://sp/", loaded.Extender.Configuration["SiteURL"].Text);
            // The data field part is split into the field name, an empty XPath and its scope,
            // "Process".
            Assert.Equal("Sites", loaded.Extender.Configuration["ProcessFieldName"].Text);
            Assert.Equal(string.Empty, loaded.Extender.Configuration["ProcessFieldXPath"].Text);
            Assert.Equal("Process", loaded.Extender.Configuration["FieldScope"].Text);
        }

        [Fact]
        public void AnIntegrationStepKeepsItsSiteAndSettingsWhenSavedLoadedAndCloned()
        {
            Guid site = Guid.NewGuid(), association = Guid.NewGuid();
            var item = new SharePointEventItem { SiteId = site, FeatureId = new K2Field(new ValueTypePart("feature-1")),
                SetParticipantsPermission = true, RunInAdvancedMode = true, WorkflowAssociationId = association };
            item.TaskMappingCollection.Add(new TaskMapping { Name = "Approve", K2Field = new K2Field(new ValueTypePart("Outcome")) });

            var loaded = Kprx.Load<SharePointEventItem>(Kprx.Save(item));
            Assert.Equal(site, loaded.SiteId);
            Assert.Equal("feature-1", loaded.FeatureId.DesignTimeValue);

            // Cloned from the original item, so this checks Clone on its own, apart from the save
            // and load.
            var copy = item.Clone<SharePointEventItem>();
            Assert.True(copy.SetParticipantsPermission);
            Assert.True(copy.RunInAdvancedMode);
            Assert.Equal(association, copy.WorkflowAssociationId);
            TaskMapping mapping = Assert.Single(copy.TaskMappingCollection);
            Assert.Equal("Approve", mapping.Name);
            Assert.Equal("Outcome", mapping.K2Field.DesignTimeValue);
        }

        [Fact]
        public void DisposingAListItemsCreateRowsLeavesTheEventItemInUse()
        {
            var item = new SharePoint.ListItems.ListItemEventItem();
            // The collection is created over the item. Disposing the collection must not dispose
            // the item it was given.
            new SharePoint.ListItems.CreateCollection(item).Dispose();
            Assert.False(item.IsDisposed);
        }
    }
}
