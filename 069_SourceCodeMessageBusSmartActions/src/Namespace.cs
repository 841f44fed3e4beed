// SmartActionListener.cs imports SourceCode.ComponentModel but uses none of its types; this
// declaration gives that using directive its namespace.
namespace SourceCode.ComponentModel
{
}
