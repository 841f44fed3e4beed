// Files of this part import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace com.sourcecode.environment.impl
{
}

namespace com.sourcecode.environmentsdk
{
}

namespace Microsoft.XmlDiffPatch
{
}

namespace SourceCode.EventBus.Management.Criteria
{
}

namespace SourceCode.Hosting.Client.WebForms
{
}

namespace SourceCode.Hosting.Client.WebService
{
}

namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.Management.Plugins.K2Server
{
}

namespace SourceCode.Security.UserRoleManager.Management.Criteria
{
}

namespace SourceCode.SecurityQuery.Services
{
}

namespace SourceCode.Workspace.AccessProviders
{
}

namespace SourceCode.WorkSpace.Utilities
{
}

namespace SourceCode.WorkSpace.Web.ActionFramework
{
}

namespace SourceCode.WorkSpace.Web.Helpers
{
}

namespace SourceCode.WorkSpace.Web.xoml
{
}

namespace SourceCode.WorkSpace.Web.Xml
{
}

namespace SourceCode.WorkSpace.Web.Xslt
{
}

namespace SourceCode.WorkSpace.Web.Xslt.RenderCatTree
{
}
