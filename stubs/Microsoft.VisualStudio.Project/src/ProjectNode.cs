using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

// Stand-in for the managed package framework's project node: the project file, its folder, target framework, site and
// the project properties that the host's project system reads from and writes to the project file.
namespace Microsoft.VisualStudio.Project
{
    public abstract class ProjectNode : HierarchyNode
    {
        protected ProjectNode()
        {
            ProjectMgr = this;
        }

        /// <summary>Full path of the project file.</summary>
        public string ProjectFile { get; set; }

        /// <summary>Folder of the project file, with a trailing separator.</summary>
        public string ProjectFolder { get; set; }

        public virtual FrameworkName TargetFrameworkMoniker { get; set; }

        /// <summary>The host's service provider the project was sited with.</summary>
        public IServiceProvider Site { get; set; }

        private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The value of a project property, or null when the project does not set it.</summary>
        public virtual string GetProjectProperty(string propertyName)
        {
            properties.TryGetValue(propertyName, out string value);
            return value;
        }

        public virtual void SetProjectProperty(string propertyName, string propertyValue)
        {
            properties[propertyName] = propertyValue;
        }
    }
}
