// Files of the control pack import this namespace but use none of its types, and no assembly of the build declares
// it; this declaration gives those using directives their namespace.
namespace SourceCode.HostClientAPI {}
