// DatabaseUpgrade.cs imports this namespace but uses none of its types; this declaration gives that
// using directive its namespace.
namespace SourceCode.Install.Common.Installers {}
