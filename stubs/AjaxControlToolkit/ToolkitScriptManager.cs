using System.Web.UI;

// Stand-in (see the project file): the toolkit's script manager, which renders the page's script references as
// ASP.NET's script manager does (the pages set its script mode and add their script references).
namespace AjaxControlToolkit
{
    public class ToolkitScriptManager : ScriptManager
    {
    }
}
