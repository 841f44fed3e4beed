// K2ObjectDesigner imports this namespace of Visual Studio's workflow designer but uses none of
// its types; this declaration gives that using directive its namespace.
namespace System.Workflow.Design {}
