// Eight filter expressions import SourceCode.HostClientAPI, and two classes of part 161 import
// SourceCode.Hosting.Common; they use none of their types. These declarations give those using
// directives their namespaces.
namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.Hosting.Common
{
}
