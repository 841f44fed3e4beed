using System;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    /// <summary>
    /// The runs a script takes part in; an executeOn attribute combines them with "|".
    /// </summary>
    [Flags]
    public enum ExecuteOnScenario
    {
        install = 1,
        upgrade = 2,
        any = install | upgrade
    }
}
