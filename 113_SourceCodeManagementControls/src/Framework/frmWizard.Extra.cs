namespace SourceCode.Management.Controls.Framework
{
}
