using System.Web.UI.WebControls;
using System.Web.UI;

// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class RadTreeView : WebControl
    {
        public RadTreeView()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public bool RegisterWithScriptManager { get; set; } = true;

        public bool EnableEmbeddedScripts { get; set; } = true;

        public string Xml { get; private set; }

        /// <summary>
        /// Only stores the XML; Telerik builds nodes from it.
        /// </summary>
        public void LoadXml(string xml)
        {
            Xml = xml;
        }
    }
}
