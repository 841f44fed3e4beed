// Files of this part import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.SmartObjects.Client.Design
{
}

namespace SourceCode.Design
{
}

namespace SourceCode.Design.SmartObjects
{
}

namespace SourceCode.Categories.Management
{
}

namespace SourceCode.Categories.DesignObjects
{
}

namespace SourceCode.Categories.Design
{
}

namespace SourceCode.Categories.Client.Core
{
}

namespace SourceCode.Categories.Server.SmartObjectConfiguration
{
}

namespace SourceCode.SecurityManagementAPI
{
}

namespace SourceCode.Framework.Runtime
{
}

namespace SourceCode.Framework.AttachedProperties
{
}

namespace SourceCode.Workflow.Activation
{
}

namespace SourceCode.Workflow.WizardFramework.Constants
{
}

namespace SourceCode.Workflow.Design.Components
{
}

namespace SourceCode.Workflow.Design.CoreServices
{
}

namespace SourceCode.Workflow.Design.ProcessMonitor
{
}

namespace SourceCode.ClientServerManagementUtilities.SmartObjectsWizard.Interfaces
{
}

namespace SourceCode.Workflow.ItemReferences.Base.Schemas
{
}

namespace SourceCode.Workflow.Management.OfflineWizard
{
}

namespace SourceCode.Workflow.Management.Vcs
{
}

namespace SourceCode.Workflow.Design.Splashers
{
}

namespace SourceCode.Workflow.Design.Authorization
{
}

namespace SourceCode.Workflow.Plugins.ObjectBrowser.Forms
{
}

namespace SourceCode.Workflow.Plugins.DataModel
{
}

namespace SourceCode.Workflow.Plugins.ResourceManager
{
}

namespace SourceCode.Workflow.Plugins.Common
{
}

namespace SourceCode.Workflow.Common.ObjectBrowser
{
}

namespace SourceCode.Workflow.VisualDesigners.Messages
{
}

namespace SourceCode.Workflow.VisualDesigners.ItemReferences
{
}

namespace SourceCode.Workflow.VisualDesigners.WorkflowDefinition
{
}

namespace SourceCode.Workflow.VisualDesigners.ProcessDesigner
{
}

namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.Workflow.Design.Wizards
{
}

namespace SourceCode.Workflow.Authoring.Exceptions
{
}

namespace SourceCode.Workflow.Design.Validation
{
}

namespace SourceCode.Workflow.Design.Activities
{
}

namespace SourceCode.Workflow.Management.OfflineWizard.Filter
{
}

namespace SourceCode.Framework.Configuration
{
}

namespace SourceCode.Workflow.VisualDesigners.Menu
{
}

namespace SourceCode.Workflow.VisualDesigners.Controls
{
}

namespace SourceCode.Utilities
{
}

namespace SourceCode.ResolverFramework
{
}

namespace SourceCode.Workflow.Design.Wizards.ErrorsProvider
{
}

namespace SourceCode.Workflow.Design.Activities.Forms
{
}

namespace SourceCode.SharePoint.WebServices.Client
{
}

namespace SourceCode.SharePoint.WebServices.Client.Metadata.Constants
{
}

namespace SourceCode.Workflow.SharePoint.Common
{
}

namespace SourceCode.Workflow.SharePoint.Offline
{
}

namespace SourceCode.Workflow.SharePoint.SmoWebReference
{
}

namespace SourceCode.Workflow.Plugins.ObjectBrowser.Enums
{
}

namespace SourceCode.Workflow.Common.Constants
{
}

namespace SourceCode.Workflow.Serialization
{
}
