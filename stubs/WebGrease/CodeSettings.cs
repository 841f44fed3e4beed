// Stand-in (see the project file): the settings a script bundle is minified with.
namespace Microsoft.Ajax.Utilities
{
    public class CodeSettings
    {
    }
}
