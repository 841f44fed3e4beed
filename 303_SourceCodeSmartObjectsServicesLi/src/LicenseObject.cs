using System;
using SourceCode.Licensing;

namespace SourceCode.SmartObjects.Services.Licensing
{
    /// <summary>
    /// A licence as the audit report lists it: its product and type, when it expires, the users it
    /// licenses against those it has, and the workflows it allows.
    /// </summary>
    class LicenseObject
    {
        public string Product { get; set; }
        public LicenseType Type { get; set; }
        public DateTime ExpireDate { get; set; }
        public int LicensedObjectsUsers { get; set; }
        public int UsedObjectsUsers { get; set; }
        public int Workflows { get; set; }
    }
}
