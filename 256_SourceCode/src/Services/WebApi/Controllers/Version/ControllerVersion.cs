using System;

namespace SourceCode.Services.WebApi.Controllers.Version
{
    /// <summary>
    /// A version of the REST API's controllers, major.minor, as requests name it and the
    /// controller namespaces (V1_0, V1_1, V1_2) hold it.
    /// </summary>
    public class ControllerVersion
    {
        public ControllerVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public int Major { get; private set; }

        public int Minor { get; private set; }

        /// <summary>True when this version comes before major.minor.</summary>
        public bool LessThan(int major, int minor)
        {
            return Major < major || (Major == major && Minor < minor);
        }

        public override string ToString()
        {
            return Major + "." + Minor;
        }
    }
}
