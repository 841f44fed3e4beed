// MessageBusRuntime.cs imports SourceCode.ComponentModel.Composition.Extension and
// SourceCode.Security.OAuth.Common but uses none of their types; these declarations give those
// using directives their namespaces.
namespace SourceCode.ComponentModel.Composition.Extension
{
}

namespace SourceCode.Security.OAuth.Common
{
}
