using System;
using System.Runtime.Versioning;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using SourceCode.VisualStudio;
using Xunit;

namespace SourceCode.VisualStudio.Tests
{
    /// <summary>The package's project property page and project properties as Visual Studio's frame and automation use them.</summary>
    public class ProjectPropertyPageTests
    {
        private sealed class Project : Microsoft.VisualStudio.Project.ProjectNode, System.IServiceProvider
        {
            public object GetService(Type serviceType) => null;
        }

        private sealed class Page : GeneralPropertyPage
        {
            public void Bind() => BindProperties();
            public int Apply() => ApplyChanges();
        }

        [Fact]
        public void PageShowsTheProjectsFrameworkAndAppliesAnUnchangedOneWithoutReloading()
        {
            var fx = new FrameworkName(".NETFramework,Version=v4.8");
            var project = new Project { TargetFrameworkMoniker = fx };
            project.Site = project;
            var page = new Page { ProjectMgr = project };

            page.Bind();
            Assert.Equal(fx, page.TargetFrameworkMoniker);

            page.TargetFrameworkMoniker = new FrameworkName(".NETFramework,Version=v4.8");
            Assert.True(page.IsDirty);
            Assert.Equal(VSConstants.S_OK, page.Apply());
            Assert.False(page.IsDirty);
            Assert.Same(fx, project.TargetFrameworkMoniker);
        }

        [Fact]
        public void PageWithoutAProjectRefusesToApply()
        {
            var page = new Page();
            page.Bind();
            Assert.Null(page.TargetFrameworkMoniker);
            Assert.Equal(VSConstants.E_INVALIDARG, page.Apply());
        }

        private sealed class Sink : IPropertyNotifySink
        {
            public void OnChanged(int dispID) { }
            public void OnRequestEdit(int dispID) { }
        }

        [Fact]
        public void ProjectPropertiesShareTheRootNamespaceAndTakePropertyNotifySinks()
        {
            var node = new SourceCode.VisualStudio.ProjectNode();
            var properties = new SourceCode.VisualStudio.ProjectNodeProperties(node);

            properties.DefaultNamespace = "Sales.Workflows";
            Assert.Equal("Sales.Workflows", properties.RootNamespace);

            Guid sinkType = typeof(IPropertyNotifySink).GUID;
            ((IConnectionPointContainer)properties).FindConnectionPoint(ref sinkType, out IConnectionPoint point);
            Assert.NotNull(point);
            point.Advise(new Sink(), out uint cookie);
            Assert.NotEqual(0u, cookie);
        }
    }
}
