using System.Web.UI;

// Stand-in (see the project file): the Ajax manager, which renders nothing of its own.
namespace Telerik.Web.UI
{
    public class RadAjaxManager : Control
    {
    }
}
