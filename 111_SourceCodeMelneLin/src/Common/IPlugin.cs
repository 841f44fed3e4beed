using System.Resources;

namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// A studio plug-in: named, with the resources of its texts, and loaded once with the application manager
    /// whose services it uses.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }

        string Text { get; }

        ResourceManager ResourceManager { get; }

        void Load(IApplicationManager AppManager);
    }
}
