// FrameworkBase.cs and WebFramework.WCF.svc.cs import SourceCode.WebDesigner.UtilsForms but use none of its types;
// this declaration gives their using directives its namespace.
namespace SourceCode.WebDesigner.UtilsForms
{
}
