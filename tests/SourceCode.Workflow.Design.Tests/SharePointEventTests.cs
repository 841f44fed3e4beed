using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.SharePoint.SitesWorkspaces;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    [Collection(EnvironmentHost.Collection)]
    public class SharePointEventTests
    {
        [Fact]
        public void ADocumentsEventWritesTheDocumentsToDeleteForTheRunTime()
        {
            var item = new DocumentEventItem { SelectedAction = new K2Field(new ValueTypePart("Delete")) };
            item.DeletionColl.Add(new DeletionItem(item, new K2Field(new ValueTypePart("http://sp/")), new K2Field(new ValueTypePart("Shared Documents")),
                new K2Field(new ValueTypePart("2024")), new K2Field(new DataFieldPart("Process", "FileName", DataTypes.String)), false, new K2Field(), string.Empty));

            var loaded = Kprx.Load<DocumentEventItem>(Kprx.Save(item));
            ((IExtenderConfigProvider)loaded).PrepareConfigurationForBuild();

            K2FieldPart[] parts = loaded.Extender.Configuration["DeletionDocuments"].Parts.Cast<K2FieldPart>().ToArray();
            Assert.StartsWith("<Documents><Document><SiteUrl>http://sp/</SiteUrl><DocLib>", string.Concat(parts.Select(p => p.Text)));
            // The library and the document name go to the run time with the SharePoint events' append option.
            DecoratorPart[] decorated = parts.OfType<DecoratorPart>().ToArray();
            Assert.Equal(2, decorated.Length);
            Assert.All(decorated, d => Assert.Equal(DecoratorPartOptions.AppendValue, d.DecoratorPartOption));
            Assert.IsType<DataFieldPart>(Assert.IsType<K2Field>(decorated[1].DecoratorChildPart).Parts[0]);
            Assert.Equal("Delete", loaded.Extender.Configuration["SelectedAction"].Text);
        }

        [Fact]
        public void ASitesEventWritesItsActionAndProcessFieldForTheRunTime()
        {
            var item = new SitesEventItem { ActionType = ActionType.CreateSite };
            item.SiteURL.Parts.Add(new ValueTypePart("http://sp/"));
            item.Title.Parts.Add(new DataFieldPart("Process", "Project", DataTypes.String));
            item.ProcessXmlField.Parts.Add(new DataFieldPart("Process", "Sites"));

            var loaded = Kprx.Load<SitesEventItem>(Kprx.Save(item));
            ((IExtenderConfigProvider)loaded).PrepareConfigurationForBuild();

            Assert.Equal("CreateSite", loaded.Extender.Configuration["ActionType"].Text);
            Assert.Equal("http://sp/", loaded.Extender.Configuration["SiteURL"].Text);
            Assert.Equal("Sites", loaded.Extender.Configuration["ProcessFieldName"].Text);
            Assert.Equal(string.Empty, loaded.Extender.Configuration["ProcessFieldXPath"].Text);
            Assert.Equal("Process", loaded.Extender.Configuration["FieldScope"].Text);
        }
    }
}
