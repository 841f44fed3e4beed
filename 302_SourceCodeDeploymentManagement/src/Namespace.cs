// ISession.cs imports SourceCode.ComponentModel.Compare and SourceCode.ComponentModel.PackageItem, and
// Session.cs imports SourceCode.Security.AccessControl and SourceCode.Security.OAuth.Common, but they
// use none of their types; these declarations give those using directives their namespaces.
namespace SourceCode.ComponentModel.Compare
{
}

namespace SourceCode.ComponentModel.PackageItem
{
}

namespace SourceCode.Security.AccessControl
{
}

namespace SourceCode.Security.OAuth.Common
{
}
