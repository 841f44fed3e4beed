// Files of this part import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.Configuration.Support
{
}

namespace SourceCode.Design.Configuration
{
}

namespace SourceCode.Framework.Authentication
{
}

namespace SourceCode.Framework.ComponentModel
{
}

namespace SourceCode.Framework.ControlBuilder
{
}

namespace SourceCode.Framework.Design.Collections
{
}

namespace SourceCode.Framework.Design.ComponentModel
{
}

namespace SourceCode.Framework.Events
{
}

namespace SourceCode.Framework.Management
{
}

namespace SourceCode.Framework.Resources
{
}

namespace SourceCode.Framework.Rules
{
}

namespace SourceCode.Framework.Shared
{
}

namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.K2
{
}

namespace SourceCode.SharePoint.WebServices.Client
{
}

namespace SourceCode.SmartObjects.Authoring.Schema
{
}

namespace SourceCode.SmartObjects.Client.Select
{
}

namespace SourceCode.Workflow.Authoring.Exceptions
{
}

namespace SourceCode.Workflow.Authoring.Framework.Design
{
}

namespace SourceCode.Workflow.Authoring.IPC
{
}

namespace SourceCode.Workflow.Definition
{
}

namespace SourceCode.Workflow.Design.ItemReferences.EnvironmentField
{
}

namespace SourceCode.Workflow.Design.SharePoint.Controls
{
}

namespace SourceCode.Workflow.Design.VisualObjects
{
}

namespace SourceCode.Workflow.Design.Wizards
{
}

namespace SourceCode.XmlTools
{
}

namespace SourceCode.Framework.Design.UI
{
}

namespace SourceCode.Framework.Design.UITypeEditors
{
}

namespace SourceCode.Workflow.Design.Helpers
{
}

namespace SourceCode.Workflow.Design.SharePoint.SmartObjects
{
}

namespace SourceCode.Workflow.Design.SharePoint.SmartObjects.Common
{
}

namespace SourceCode.Workflow.ItemReferences.SmartObjectItem.Authoring
{
}
