using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory
{
    // xElement.SelectSingleNode(path), the call form the Active Directory pages use for the
    // designer's path lookup (MainApplication.SelectSingleNode).
    public static class XElementExtensions
    {
        public static XElement SelectSingleNode(this XElement xElement, string xPath)
        {
            return MainApplication.SelectSingleNode(xElement, xPath);
        }
    }
}
