/*
 * Contract for an installable component: its identity and display names, an action to perform, its
 * dependencies with a read-only flag for whether they are met, and its targets. Execute runs the
 * component and Save serializes it to an XmlNode.
 */
using System.Collections.Generic;
using System.Xml;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Components
{
    public interface IComponent
    {
        #region Properties

        ComponentAction ComponentAction
        {
            get; set;
        }

        List<ComponentDependency> Dependencies
        {
            get; set;
        }

        bool DependenciesMet
        {
            get;
        }

        string DisplayName
        {
            get; set;
        }

        string ID
        {
            get; set;
        }

        string Name
        {
            get; set;
        }

        TargetList Targets
        {
            get; set;
        }

        #endregion

        #region Methods

        bool Execute(bool stamp = true);

        XmlNode Save();

        #endregion
    }
}
