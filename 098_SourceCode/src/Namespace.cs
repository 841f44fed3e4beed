// Files of this part import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.Workflow.Functions.Wizard
{
}

namespace SourceCode.Workflow.Functions.Wizard.Common
{
}

namespace SourceCode.ResolverFramework
{
}

namespace SourceCode.ResolverFramework.Design
{
}

namespace SourceCode.Framework.ResolverFramework
{
}

namespace SourceCode.Data.SmartObjects.Client
{
}

namespace SourceCode.Data.SmartObjects.Client.Metadata
{
}

namespace SourceCode.Data.SmartObjects.Client.MessageParts
{
}

namespace SourceCode.Workflow.Functions.Design.GenericFields
{
}

namespace SourceCode.Workflow.Functions.Design.GenericFields.Metadata
{
}

namespace SourceCode.Workflow.Functions.Design.GenericFields.MetaObjects
{
}

namespace SourceCode.Workflow.Functions.Design.Events.General
{
}

namespace SourceCode.Framework.Wizard
{
}

namespace SourceCode.Framework.Wizard.Design
{
}

namespace SourceCode.Workflow.Authoring.Response
{
}

namespace SourceCode.Workflow.Authoring.Service
{
}

namespace SourceCode.Workflow.Authoring.ServiceSettings
{
}

namespace SourceCode.Workflow.Design.ServiceInstance
{
}

namespace SourceCode.Workflow.Design.ResourceRequest
{
}

namespace SourceCode.Workflow.Design.AppliedAction
{
}

namespace SourceCode.Workflow.Design.ComponentModel
{
}

namespace SourceCode.Workflow.Design.ItemReferenceFilters
{
}

namespace SourceCode.Workflow.Design.InformationArchitect.SmartObjectEvents
{
}

namespace SourceCode.Workflow.Design.SmartFormat
{
}

namespace SourceCode.Workflow.InfoPath
{
}

namespace SourceCode.Workflow.Security
{
}

namespace SourceCode.Framework.Configuration
{
}

namespace SourceCode.Data.EnvironmentSettings.Client
{
}

namespace SourceCode.Environments.Client
{
}

namespace SourceCode.HostClientAPI
{
}
