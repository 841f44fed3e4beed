/*
 * Implementations build a web control from the navigation configuration and return it.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Configuration.Navigation;

namespace SourceCode.Forms.Controls.Web.ControlPack.Rendering.Navigation
{
    public interface INavigationRenderer
    {
        System.Web.UI.Control RenderNavigation(NavigationConfiguration configuration);
    }
}
