using System.ComponentModel.Design;
using ComponentFactory.Krypton.Toolkit;

namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// The studio shell as its plug-ins see it: the service container they share, the plug-ins loaded and the main form.
    /// </summary>
    public interface IApplicationManager : IServiceContainer
    {
        IPlugin[] Plugins { get; set; }

        KryptonForm MainForm { get; }
    }
}
