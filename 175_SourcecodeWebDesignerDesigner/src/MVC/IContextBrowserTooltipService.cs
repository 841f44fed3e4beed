/*
 * Maps an init-data string to tooltip text for the context browser.
 */
namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IContextBrowserTooltipService
    {
        string GetTooltip(string initData);
    }
}
