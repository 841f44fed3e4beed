// The SmartWizardRendering pieces import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.Design.Wizards
{
}

namespace SourceCode.Design.Wizards.Helpers
{
}

namespace SourceCode.Design.Wizards.Wizards
{
}

namespace SourceCode.Framework.Runtime
{
}

namespace SourceCode.Framework.Configuration
{
}

namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.Workflow.Design.Client
{
}

namespace SourceCode.Workflow.SmartWizards.Framework.Controls
{
}

namespace SourceCode.Workflow.Wizards.Forms.WizardBase
{
}
