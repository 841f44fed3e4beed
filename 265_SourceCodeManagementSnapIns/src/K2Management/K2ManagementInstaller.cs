/*
 * Lets installer tools find and register the snap-in through RunInstaller(true) and the
 * SnapInInstaller base.
 */
using System.ComponentModel;
using System.Configuration.Install;

using Microsoft.ManagementConsole;

namespace SourceCode.Management.SnapIns.K2Management
{
    [RunInstaller(true)]
    public class K2ManagementInstaller : SnapInInstaller
    {
        public K2ManagementInstaller()
            : base()
        {
        }
    }
}
