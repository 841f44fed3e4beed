using System;

namespace SourceCode
{
    /// <summary>
    /// Flags combine, e.g. Abstract | Deployable is 5.
    /// </summary>
    [Flags]
    public enum ComplexTypeFlags
    {
        None = 0,
        Abstract = 1,
        System = 2,
        Deployable = 4,
        Dynamic = 8,
        BindInstances = 16,
        Instantiable = 32,
        Structure = 64,
        Type = 128,
        Generic = 256,
    }
}
