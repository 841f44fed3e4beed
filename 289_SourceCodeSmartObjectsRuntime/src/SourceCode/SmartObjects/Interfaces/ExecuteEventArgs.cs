using System;

namespace SourceCode.SmartObjects.Interfaces
{
    /// <summary>
    /// An executed broker package, as the package log renders it: the request and the response.
    /// </summary>
    public class ExecuteEventArgs : EventArgs
    {
        public ExecuteEventArgs(ExecutePackageType packageType, string packageIn, string packageOut)
        {
            PackageType = packageType;
            PackageIn = packageIn;
            PackageOut = packageOut;
        }

        public ExecutePackageType PackageType { get; }

        public string PackageIn { get; }

        public string PackageOut { get; }
    }
}
