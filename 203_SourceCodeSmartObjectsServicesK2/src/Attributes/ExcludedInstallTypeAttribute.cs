/*
 * Attribute that carries a list of InstallType values. The constructor throws
 * ArgumentNullException only when null is passed explicitly; calling it with no arguments yields
 * an empty array. The getter returns the stored array as is.
 */
using System;

namespace SourceCode.SmartObjects.Services.K2Management.Attributes
{
    public class ExcludedInstallTypeAttribute : Attribute
    {
        private readonly InstallType[] _excludedInstallTypes;

        public ExcludedInstallTypeAttribute(params InstallType[] excludedInstallTypes)
        {
            if (excludedInstallTypes == null)
            {
                throw new ArgumentNullException(nameof(excludedInstallTypes));
            }

            this._excludedInstallTypes = excludedInstallTypes;
        }

        public InstallType[] ExcludedInstallTypes
        {
            get { return _excludedInstallTypes; }
        }
    }
}
